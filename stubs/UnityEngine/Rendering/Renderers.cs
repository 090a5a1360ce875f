// Stands in for Unity's renderers (Renderer, SpriteRenderer, MeshRenderer, MeshFilter, lines, trails, TextMesh, LensFlare), Gizmos and Graphics: they keep what is set.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        static readonly List<string> sortingLayers = new List<string> { "Default" };
        Material[] mats = new Material[1];
        Dictionary<string, object> block = new Dictionary<string, object>();

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }

        public string sortingLayerName
        {
            get { return sortingLayerID >= 0 && sortingLayerID < sortingLayers.Count ? sortingLayers[sortingLayerID] : ""; }
            set
            {
                // An unknown name is added as a new layer here, and IDs are positions in this
                // shared list with Default at 0, where Unity's layers come from the project
                // settings and its IDs are not list positions.
                if (!sortingLayers.Contains(value))
                {
                    sortingLayers.Add(value);
                }
                sortingLayerID = sortingLayers.IndexOf(value);
            }
        }

        public Material sharedMaterial
        {
            get { return mats.Length > 0 ? mats[0] : null; }
            set { sharedMaterials = new[] { value }; }
        }

        // The array is replaced, never changed in place, so a copied renderer keeps its own.
        public Material[] sharedMaterials
        {
            get { return (Material[])mats.Clone(); }
            set { mats = (Material[])value.Clone(); }
        }

        // Like Unity, the first access gives this renderer its own copies of the shared materials.
        public Material[] materials
        {
            get
            {
                Material[] own = (Material[])mats.Clone();
                for (int i = 0; i < own.Length; i++)
                {
                    if (own[i] == null || own[i].owner != this)
                    {
                        own[i] = own[i] == null ? new Material() : new Material(own[i]) { name = own[i].name + " (Instance)" };
                        own[i].owner = this;
                    }
                }
                mats = own;
                return (Material[])own.Clone();
            }
            set { sharedMaterials = value; }
        }

        public Material material
        {
            get
            {
                if (mats.Length == 0)
                {
                    mats = new Material[1];
                }
                return materials[0];
            }
            set { sharedMaterial = value; }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            block = properties.props;
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.props = block;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
        public Mesh mesh { get; set; }
    }

    public class LineRenderer : Renderer
    {
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;

        public void SetColors(Color start, Color end)
        {
            startColor = start;
            endColor = end;
        }
    }

    public class TrailRenderer : Renderer
    {
        /// <summary>
        /// Nothing to clear, since no trail is kept.
        /// </summary>
        public void Clear()
        {
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        // Like Unity, the first access gives this filter its own copy of the shared mesh.
        public Mesh mesh
        {
            get
            {
                if (sharedMesh == null || sharedMesh.owner != this)
                {
                    sharedMesh = sharedMesh == null ? new Mesh() : sharedMesh.Copy();
                    sharedMesh.owner = this;
                }
                return sharedMesh;
            }
            set { sharedMesh = value; }
        }
    }

    public class TextMesh : Component
    {
        public string text { get; set; }
    }

    public class LensFlare : Behaviour
    {
        public float brightness { get; set; } = 1f;
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawIcon(Vector3 center, string name) { }
    }

    public static class Graphics
    {
        /// <summary>
        /// Copies nothing and runs no material here, so dest is left as it was.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }
}
