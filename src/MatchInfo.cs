/*
 * Shared inspector data for selectable match options: a sprite plus Russian and English names,
 * exposed read-only; subclasses add the type.
 */
using UnityEngine;

[System.Serializable]
public class MatchInfo
{
    public string NameRu
    {
        get => _nameRu;
    }

    public string NameEn
    {
        get => _nameEn;
    }

    public Sprite Icon
    {
        get => _icon;
    }

    [SerializeField]
    private Sprite _icon;
    [SerializeField]
    private string _nameRu;
    [SerializeField]
    private string _nameEn;
}
