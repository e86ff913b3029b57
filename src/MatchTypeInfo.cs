/*
 * Mode option entry adding a read-only MatchType plus Russian and English descriptions, which are
 * edited as multi-line text areas in the inspector.
 */
using UnityEngine;

[System.Serializable]
public class MatchTypeInfo : MatchInfo
{
    public MatchType Type
    {
        get => _type;
    }
    public string DescriptionRu
    {
        get => _descriptionRu;
    }

    public string DescriptionEn
    {
        get => _descriptionEn;
    }

    [SerializeField]
    private MatchType _type;

    [TextArea]
    [SerializeField]
    private string _descriptionRu;

    [TextArea]
    [SerializeField]
    private string _descriptionEn;

}
