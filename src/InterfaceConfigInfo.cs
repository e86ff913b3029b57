/*
 * Asset created from the Weapon menu that stores three crosshair sprites and exposes them
 * read-only as CrosshairFirst, CrosshairSecond and CrosshairThird.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "InterfaceConfigInfo", menuName = "Weapon/New Interface Config")]
public class InterfaceConfigInfo : ScriptableObject
{
    [SerializeField]
    private Sprite _crosshairFirst;

    [SerializeField]
    private Sprite _crosshairSecond;

    [SerializeField]
    private Sprite _crosshairThird;

    public Sprite CrosshairFirst => _crosshairFirst;
    public Sprite CrosshairSecond => _crosshairSecond;
    public Sprite CrosshairThird => _crosshairThird;
}
