/*
 * Copies sprites onto a fixed set of WeaponViewCollector images, pairing them by index.
 */
using UnityEngine;
using UnityEngine.UI;

public class Interface_MobileInput_WeaponView : MonoBehaviour
{
    [SerializeField]
    private WeaponViewCollector[] _collectors;

    public void Set(Sprite[] sprites)
    {
        // The loop runs over the collectors, so sprites needs at least that many entries, and any
        // extra entries are ignored.
        for (int i = 0; i < _collectors.Length; i++)
        {
            _collectors[i].SetImage(sprites[i]);
        }
    }
}
