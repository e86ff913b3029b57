/*
 * Asset created from the Effect menu, holding the NameRu and NameEn text fields and an icon
 * sprite, all exposed read-only.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Effect", menuName = "Effect/New effect")]
public class EffectData : ScriptableObject
{
    [TextArea]
    [SerializeField]
    private string _nameRu;

    [TextArea]
    [SerializeField]
    private string _nameEn; 

    [SerializeField]
    private Sprite _icon;

    public string NameRu => _nameRu;

    public string NameEn => _nameEn;
    public Sprite Icon => _icon;
}
