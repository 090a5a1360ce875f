// Stands in for Unity's art assets (Texture, Sprite, Material, Shader, Mesh, clips, controllers): blank objects that keep what is set.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width;
        public int height;
    }

    public class Texture2D : Texture
    {
        public Texture2D()
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// The depth argument is not kept here, where Unity's RenderTexture keeps it as its depth.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        /// <summary>
        /// Every sprite gets these fixed 100 by 100 pixel, one-unit defaults whatever its image,
        /// where Unity takes them from the texture and its import settings.
        /// </summary>
        public Texture2D texture = new Texture2D(100, 100);
        public Rect textureRect = new Rect(0f, 0f, 100f, 100f);
        public Bounds bounds = new Bounds(Vector3.zero, new Vector3(1f, 1f, 0f));
        public Vector2[] vertices = { new Vector2(-0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f) };
        public Vector2[] uv = { new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0f, 0f), new Vector2(1f, 0f) };
        public ushort[] triangles = { 0, 1, 2, 2, 1, 3 };
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        /// <summary>
        /// Any name gives a shader here, made and cached on first use, where Unity returns null
        /// when no shader has that name.
        /// </summary>
        public static Shader Find(string name)
        {
            Shader s;
            if (!found.TryGetValue(name, out s))
            {
                found[name] = s = new Shader { name = name };
            }
            return s;
        }

        /// <summary>
        /// Does nothing here, where Unity sets the matrix for all shaders.
        /// </summary>
        public static void SetGlobalMatrix(string name, Matrix4x4 value)
        {
        }
    }

    public class MaterialPropertyBlock
    {
        // Replaced, never changed in place, so shallow copies of the owner stay independent.
        internal Dictionary<string, object> props = new Dictionary<string, object>();

        internal static Dictionary<string, object> With(Dictionary<string, object> props, string key, object value)
        {
            Dictionary<string, object> d = new Dictionary<string, object>(props);
            d[key] = value;
            return d;
        }

        internal static T Read<T>(Dictionary<string, object> props, string key, T fallback)
        {
            object o;
            return props.TryGetValue(key, out o) && o is T ? (T)o : fallback;
        }

        public void SetFloat(string name, float value) { props = With(props, name, value); }
        public void SetColor(string name, Color value) { props = With(props, name, value); }
        public void SetTexture(string name, Texture value) { props = With(props, name, value); }
        public float GetFloat(string name) { return Read(props, name, 0f); }
        public Color GetColor(string name) { return Read(props, name, Color.white); }

        public void Clear()
        {
            props = new Dictionary<string, object>();
        }
    }

    public class Material : Object
    {
        public Shader shader;
        internal Renderer owner;
        Dictionary<string, object> props = new Dictionary<string, object>();

        public Material()
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            props = source.props;
        }

        void Set(string key, object value)
        {
            props = MaterialPropertyBlock.With(props, key, value);
        }

        T Get<T>(string key, T fallback)
        {
            return MaterialPropertyBlock.Read(props, key, fallback);
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return Get("_MainTex_Offset", Vector2.zero); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return Get("_MainTex_Scale", Vector2.one); } set { Set("_MainTex_Scale", value); } }

        public void SetFloat(string name, float value) { Set(name, value); }
        public float GetFloat(string name) { return Get(name, 0f); }
        public int GetInt(string name) { return (int)Get(name, 0f); }
        public void SetColor(string name, Color value) { Set(name, value); }
        public Color GetColor(string name) { return Get(name, Color.white); }
        public void SetVector(string name, Vector4 value) { Set(name, value); }
        public void SetTexture(string name, Texture value) { Set(name, value); }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
        public void SetTextureOffset(string name, Vector2 value) { Set(name + "_Offset", value); }
    }

    public class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        Vector2[] uvs = new Vector2[0];
        Vector2[] uvs2 = new Vector2[0];
        Vector4[] tans = new Vector4[0];
        Color[] cols = new Color[0];
        int[] tris = new int[0];
        public Bounds bounds;
        internal MeshFilter owner;

        // Like Unity, the getters hand out copies and the setters keep copies.
        public Vector3[] vertices
        {
            get { return (Vector3[])verts.Clone(); }
            set
            {
                verts = (Vector3[])value.Clone();
                if (verts.Length == 0)
                {
                    bounds = default(Bounds);
                    return;
                }
                Vector3 min = verts[0], max = verts[0];
                foreach (Vector3 v in verts)
                {
                    min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                    max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
                }
                bounds.SetMinMax(min, max);
            }
        }

        public int vertexCount { get { return verts.Length; } }
        public Vector2[] uv { get { return (Vector2[])uvs.Clone(); } set { uvs = (Vector2[])value.Clone(); } }
        public Vector2[] uv2 { get { return (Vector2[])uvs2.Clone(); } set { uvs2 = (Vector2[])value.Clone(); } }
        public Vector4[] tangents { get { return (Vector4[])tans.Clone(); } set { tans = (Vector4[])value.Clone(); } }
        public Color[] colors { get { return (Color[])cols.Clone(); } set { cols = (Color[])value.Clone(); } }
        public int[] triangles { get { return (int[])tris.Clone(); } set { tris = (int[])value.Clone(); } }

        /// <summary>
        /// Does nothing here.
        /// </summary>
        public void Optimize()
        {
        }

        internal Mesh Copy()
        {
            return new Mesh { name = name + " Instance", verts = verts, uvs = uvs, uvs2 = uvs2, tans = tans, cols = cols, tris = tris, bounds = bounds };
        }
    }

    public class AudioClip : Object
    {
        public float length;
    }

    public class AnimationClip : Object
    {
        public float length;
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
    }
}
