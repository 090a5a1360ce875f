// Stands in for UnityEngine.Collider2D and its Circle, Box and Polygon shapes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        public PhysicsMaterial2D sharedMaterial;
        public bool isTrigger;
        Vector2 off;
        Shape2D cache;
        readonly List<Pose> poses = new List<Pose>();

        struct Pose
        {
            public Transform t;
            public Vector3 p, s;
            public Quaternion q;
        }

        protected Collider2D()
        {
            Physics2D.colliders.Add(this);
        }

        public Vector2 offset
        {
            get { return off; }
            set { off = value; Dirty(); }
        }

        public Bounds bounds
        {
            get
            {
                Shape2D s = Shape();
                if (s == null)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                Vector2 c = (s.min + s.max) * 0.5f;
                return new Bounds(new Vector3(c.x, c.y, transform.position.z), s.max - s.min);
            }
        }

        protected void Dirty()
        {
            cache = null;
        }

        internal Rigidbody2D Body()
        {
            return GetComponentInParent<Rigidbody2D>();
        }

        internal bool Live()
        {
            return enabled && gameObject.activeInHierarchy;
        }

        // Rebuilt only when the local pose of the collider's object or of a parent has changed since the last call.
        internal Shape2D Shape()
        {
            int i = 0;
            bool same = cache != null;
            for (Transform t = transform; t != null; t = t.parent, i++)
            {
                Pose o = new Pose { t = t, p = t.localPosition, s = t.localScale, q = t.localRotation };
                if (i == poses.Count)
                {
                    poses.Add(o);
                    same = false;
                    continue;
                }
                Pose c = poses[i];
                if (!ReferenceEquals(c.t, t) || c.p.x != o.p.x || c.p.y != o.p.y || c.s.x != o.s.x || c.s.y != o.s.y || c.q.x != o.q.x || c.q.y != o.q.y || c.q.z != o.q.z || c.q.w != o.q.w)
                {
                    poses[i] = o;
                    same = false;
                }
            }
            if (!same || i != poses.Count)
            {
                poses.RemoveRange(i, poses.Count - i);
                cache = Build(transform.position, transform.rotation, transform.lossyScale);
            }
            return cache;
        }

        internal Vector2 World(Vector3 p, Quaternion q, Vector3 s, Vector2 local)
        {
            local += off;
            return p + q * new Vector3(local.x * s.x, local.y * s.y, 0f);
        }

        internal abstract Shape2D Build(Vector3 p, Quaternion q, Vector3 s);
    }

    public class CircleCollider2D : Collider2D
    {
        float rad = 0.5f;

        public float radius
        {
            get { return rad; }
            set { rad = value; Dirty(); }
        }

        internal override Shape2D Build(Vector3 p, Quaternion q, Vector3 s)
        {
            return Shape2D.Circle(World(p, q, s, Vector2.zero), rad * Math.Max(Math.Abs(s.x), Math.Abs(s.y)));
        }
    }

    public class BoxCollider2D : Collider2D
    {
        Vector2 sz = Vector2.one;

        public Vector2 size
        {
            get { return sz; }
            set { sz = value; Dirty(); }
        }

        internal override Shape2D Build(Vector3 p, Quaternion q, Vector3 s)
        {
            Vector2 h = sz * 0.5f;
            return Shape2D.Poly(new Vector2[] { World(p, q, s, -h), World(p, q, s, new Vector2(h.x, -h.y)), World(p, q, s, h), World(p, q, s, new Vector2(-h.x, h.y)) });
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        Vector2[] pts = new Vector2[0];

        public Vector2[] points
        {
            get { return (Vector2[])pts.Clone(); }
            set { pts = value == null ? new Vector2[0] : (Vector2[])value.Clone(); Dirty(); }
        }

        internal override Shape2D Build(Vector3 p, Quaternion q, Vector3 s)
        {
            Vector2[] w = new Vector2[pts.Length];
            for (int i = 0; i < w.Length; i++)
            {
                w[i] = World(p, q, s, pts[i]);
            }
            return Shape2D.Poly(w);
        }
    }
}
