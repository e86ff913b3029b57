#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;
using Object = UnityEngine.Object;

#if UNITY_EDITOR
[InitializeOnLoad]
#endif
public class FHierarchyIcons
{
    #region Development
    
    static FHierarchyIcons()
    {
#if UNITY_EDITOR
        if (Application.isPlaying)
            return;
        EditorApplication.hierarchyWindowItemOnGUI += EvaluateIcons;
#endif
    }
    
    private static void EvaluateIcons(int instanceId, Rect selectionRect)
    {

    }

    private static void DrawIcon(string texName, Rect rect)
    {
    }

    private static Texture2D GetTex(string name)
    {
        return null;
    }

    #endregion
}

public static class FSceneIcons
{
    public static void SetGizmoIconEnabled(MonoBehaviour beh, bool on)
    {
        if (beh == null) return;
        SetGizmoIconEnabled(beh.GetType(), on);
    }

    public static void SetGizmoIconEnabled(System.Type type, bool on)
    {
#if UNITY_2019
        EditorAPIShim.SetIconEnabled(type.Name, on);
#endif
#if UNITY_2020_OR_NEWER
        EditorAPIShim2020.SetIconEnabled(type, on);
#endif
    }
}
