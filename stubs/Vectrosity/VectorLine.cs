// Stands in for Vectrosity's VectorLine: keeps its points and settings on a GameObject with a MeshRenderer; drawing is not rebuilt.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public enum LineType
    {
        Continuous,
        Discrete
    }

    public enum Joins
    {
        Fill,
        Weld,
        None
    }

    public class VectorLine
    {
        public List<Vector3> points3;
        public bool active = true;
        public float textureScale;
        public float textureOffset;
        public float maxWeldDistance;
        public RectTransform rectTransform;
        GameObject go;

        /// <summary>
        /// Texture, width, line type and joins are ignored here, whereas Vectrosity's constructor
        /// uses them to build the line.
        /// </summary>
        public VectorLine(string name, List<Vector3> points, Texture texture, float width, LineType lineType, Joins joins)
        {
            points3 = points;
            go = new GameObject(name, typeof(RectTransform), typeof(MeshFilter), typeof(MeshRenderer));
            rectTransform = go.GetComponent<RectTransform>();
        }

        public int layer
        {
            get { return go.layer; }
            set { go.layer = value; }
        }

        public void Draw3D()
        {
        }

        public static void Destroy(ref VectorLine line)
        {
            if (line != null)
            {
                Object.Destroy(line.go);
            }
            line = null;
        }
    }
}
