// Stand-in for Unity (UnityEngine.UI): ScrollRect and GridLayoutGroup, their state only (nothing is laid out).
namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : MonoBehaviour
    {
        public float verticalNormalizedPosition { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class GridLayoutGroup : MonoBehaviour { }
}
