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
        private readonly Dictionary<string, Matrix4x4> matrices = new Dictionary<string, Matrix4x4>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source) : this(source.shader)
        {
            mainTexture = source.mainTexture;
            color = source.color;
            foreach (KeyValuePair<string, Matrix4x4> m in source.matrices) matrices[m.Key] = m.Value;
        }

        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }
        public Color color { get; set; } = Color.white;

        public void SetMatrix(string propertyName, Matrix4x4 matrix) { matrices[propertyName] = matrix; }

        public Matrix4x4 GetMatrix(string propertyName)
        {
            return matrices.TryGetValue(propertyName, out Matrix4x4 m) ? m : Matrix4x4.identity;
        }

        internal override Object CloneAsset() { return new Material(this) { name = name }; }
    }

    public sealed class Mesh : Object
    {
        private Vector3[] vertexArray = new Vector3[0];
        private Vector2[] uvArray = new Vector2[0];
        private int[] triangleArray = new int[0];

        public Vector3[] vertices { get { return (Vector3[])vertexArray.Clone(); } set { vertexArray = (Vector3[])value.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])uvArray.Clone(); } set { uvArray = (Vector2[])value.Clone(); } }
        public int[] triangles { get { return (int[])triangleArray.Clone(); } set { triangleArray = (int[])value.Clone(); } }

        public void Clear()
        {
            vertexArray = new Vector3[0];
            uvArray = new Vector2[0];
            triangleArray = new int[0];
        }

        internal override Object CloneAsset()
        {
            return new Mesh { name = name, vertexArray = vertexArray, uvArray = uvArray, triangleArray = triangleArray };
        }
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
        private bool ownsMaterial;

        public bool enabled { get; set; } = true;
        public bool castShadows { get; set; } = true;
        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial
        {
            get { return materialValue; }
            set { materialValue = value; ownsMaterial = false; }
        }

        // As in Unity, reading material gives this renderer its own copy.
        public Material material
        {
            get
            {
                if (!ownsMaterial && materialValue != null)
                {
                    materialValue = new Material(materialValue);
                    ownsMaterial = true;
                }
                return materialValue;
            }
            set { materialValue = value; ownsMaterial = true; }
        }

        internal override void CopyFrom(Component original, Cloner cloner)
        {
            Renderer r = (Renderer)original;
            sharedMaterial = r.materialValue;
            enabled = r.enabled;
            castShadows = r.castShadows;
            receiveShadows = r.receiveShadows;
        }
    }

    public class MeshRenderer : Renderer { }

    // Editor drawing aids: nothing is drawn.
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}
