// Stand-in for Unity (UnityEngine.UI): Graphic, Text and Image, their state only.
namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Text : Graphic
    {
        string _text = "";
        // Unity's Text keeps "" when given null.
        public virtual string text { get => _text; set => _text = value ?? ""; }
    }

    public class Image : Graphic
    {
        float _fillAmount = 1f;

        public Sprite sprite { get; set; }
        public float fillAmount { get => _fillAmount; set => _fillAmount = Mathf.Clamp01(value); }

        public void SetNativeSize()
        {
            if (sprite != null) rectTransform.sizeDelta = sprite.rect.size;
        }
    }
}
