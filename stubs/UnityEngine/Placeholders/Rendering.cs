// Stand-in for Unity (UnityEngine): renderers, meshes, materials, sprites, the scene's render settings and
// gizmos. Nothing is drawn: they hold the state the game sets.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        // A blank renderer stands for one of the scene's art, which has one material.
        Material[] _materials = { new Material() };
        [NonSerialized] bool _instanced;

        public bool enabled { get; set; } = true;

        /// <summary>The first material; on first use the renderer takes its own copies of its shared materials, as in Unity.</summary>
        public Material material
        {
            get => materials.Length > 0 ? _materials[0] : null;
            set
            {
                Material[] m = materials;
                if (m.Length == 0) m = new Material[1];
                m[0] = value;
                materials = m;
            }
        }

        public Material[] materials
        {
            get
            {
                if (!_instanced)
                {
                    _instanced = true;
                    for (int i = 0; i < _materials.Length; i++)
                        if (_materials[i] != null) _materials[i] = new Material(_materials[i]);
                }
                return (Material[])_materials.Clone();
            }
            set
            {
                _materials = (Material[])value.Clone();
                _instanced = true;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class Mesh : Object { }

    public sealed class Sprite : Object
    {
        // In pixels; a blank sprite is empty. The host's art sets it.
        public Rect rect { get; set; }
    }

    public sealed class Texture2D : Object { }

    public sealed class Material : Object
    {
        readonly Dictionary<string, float> _floats = new Dictionary<string, float>();

        public Material() { }
        public Material(Material source)
        {
            name = source.name + " (Instance)";
            color = source.color;
            foreach (var pair in source._floats) _floats[pair.Key] = pair.Value;
        }

        public Color color { get; set; } = Color.white;
        public void SetFloat(string name, float value) => _floats[name] = value;
        public float GetFloat(string name) => _floats.TryGetValue(name, out float v) ? v : 0f;
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; } = new Material { name = "Default-Skybox" };
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawMesh(Mesh mesh) { }
        public static void DrawWireMesh(Mesh mesh) { }
    }
}

namespace UnityEngine.Rendering
{
    // src names this namespace without using a type of it.
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
