/*
 * Editor preview that draws a prefab's meshes as gizmos while this object is selected. The meshes
 * are placed at this object's position, rotation and world scale, and drawn either solid or as
 * wireframe in the chosen color.
 */
using UnityEngine;

public class PrefabGizmoDrawer : MonoBehaviour
{
    [SerializeField]
    private GameObject prefabToDraw;

    [SerializeField]
    private Color gizmoColor = new Color(1, 1, 1, 0.5f);

    [SerializeField]
    private bool drawWireframe = false;

    void OnDrawGizmosSelected()
    {
        if (prefabToDraw == null) return;

        Gizmos.color = gizmoColor;
        DrawPrefab(prefabToDraw, transform.position, transform.rotation, transform.lossyScale);
    }

    void DrawPrefab(GameObject prefab, Vector3 position, Quaternion rotation, Vector3 scale)
    {
        // Includes the prefab root's own MeshFilter; inactive children are skipped by default.
        MeshFilter[] meshFilters = prefab.GetComponentsInChildren<MeshFilter>();

        foreach (var meshFilter in meshFilters)
        {
            // Filters that have no assigned mesh are skipped.
            if (meshFilter.sharedMesh == null)
            {
                continue;
            }
            Matrix4x4 matrix = Matrix4x4.TRS(position, rotation, scale);
            Gizmos.matrix = matrix;

            if (drawWireframe)
            {
                Gizmos.DrawWireMesh(meshFilter.sharedMesh);
            }
            else
            {
                Gizmos.DrawMesh(meshFilter.sharedMesh);
            }
        }
    }
}
