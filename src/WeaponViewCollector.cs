/*
 * Wraps one UI Image so its sprite can be swapped.
 */
using UnityEngine;
using UnityEngine.UI;

public class WeaponViewCollector : MonoBehaviour
{
    [SerializeField]
    private Image _image;

    public void SetImage(Sprite sprite)
    {
        _image.sprite = sprite;
    }
}
