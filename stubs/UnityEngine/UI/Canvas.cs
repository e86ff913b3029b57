// Stand-in for Unity (UnityEngine): Canvas and CanvasGroup; a disabled canvas or a group that blocks no raycasts takes no clicks.
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        // Nothing is laid out or drawn, so there is nothing to bring up to date.
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
    }
}
