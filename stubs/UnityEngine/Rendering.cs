// Part of the stand-in for the Unity engine: shaders, materials, meshes and renderers.
// They are plain holders of what the game sets: nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        private Shader(string name) { this.name = name; }

        // The same Shader object for the same name, as the game compares them.
        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out Shader shader)) shaders[name] = shader = new Shader(name);
            return shader;
        }
    }

    public class Material : Object
    {
        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Shader shader { get; set; }

        // Nothing reads these: nothing is drawn.
        public Texture mainTexture { set { } }
        public Color color { set { } }
        public void SetMatrix(string propertyName, Matrix4x4 matrix) { }
    }

    // Nothing reads a mesh back: nothing is drawn.
    public sealed class Mesh : Object
    {
        public Vector3[] vertices { set { } }
        public Vector2[] uv { set { } }
        public int[] triangles { set { } }

        public void Clear() { }
    }

    public sealed class MeshFilter : Component
    {
        private Mesh meshValue;
        private bool ownsMesh;

        // As in Unity, reading mesh gives this filter its own copy of a shared mesh.
        public Mesh mesh
        {
            get
            {
                if (!ownsMesh || meshValue == null)
                {
                    meshValue = meshValue != null ? (Mesh)meshValue.CloneAsset() : new Mesh();
                    ownsMesh = true;
                }
                return meshValue;
            }
            set { meshValue = value; ownsMesh = true; }
        }

        public Mesh sharedMesh
        {
            get { return meshValue; }
            set { meshValue = value; ownsMesh = false; }
        }

        internal override void CopyFrom(Component original, Cloner cloner) { sharedMesh = ((MeshFilter)original).meshValue; }
    }

    public class Renderer : Component
    {
        private Material materialValue;

        public bool castShadows { get; set; } = true;
        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial
        {
            get { return materialValue; }
            set { materialValue = value; }
        }

        internal override void CopyFrom(Component original, Cloner cloner)
        {
            Renderer r = (Renderer)original;
            sharedMaterial = r.materialValue;
            castShadows = r.castShadows;
            receiveShadows = r.receiveShadows;
        }
    }

    public class MeshRenderer : Renderer { }

    // Editor drawing aids: nothing is drawn.
    public static class Gizmos
    {
        public static Color color { set { } }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}
