// Stands in for the shape math inside Unity's 2D physics: a collider's world circle or polygon, casts, depths, overlaps.
using System;

namespace UnityEngine
{
    internal sealed class Shape2D
    {
        internal const float Slop = 0.005f;
        public Vector2 c, min, max;
        public float r;
        public Vector2[] p;

        public static Shape2D Circle(Vector2 c, float r)
        {
            return new Shape2D { c = c, r = r, min = c - new Vector2(r, r), max = c + new Vector2(r, r) };
        }

        public static Shape2D Poly(Vector2[] p)
        {
            if (p.Length < 2)
            {
                return null;
            }
            Shape2D s = new Shape2D { p = p, min = p[0], max = p[0] };
            float area = 0f;
            for (int i = 0; i < p.Length; i++)
            {
                Vector2 a = p[i], b = p[(i + 1) % p.Length];
                area += a.x * b.y - b.x * a.y;
                s.min = new Vector2(Math.Min(s.min.x, a.x), Math.Min(s.min.y, a.y));
                s.max = new Vector2(Math.Max(s.max.x, a.x), Math.Max(s.max.y, a.y));
            }
            if (area < 0f)
            {
                Array.Reverse(p);
            }
            s.c = (s.min + s.max) * 0.5f;
            return s;
        }

        public bool Near(Vector2 lo, Vector2 hi)
        {
            return lo.x <= max.x + Slop && hi.x >= min.x - Slop && lo.y <= max.y + Slop && hi.y >= min.y - Slop;
        }

        static bool Inside(Vector2[] p, Vector2 q)
        {
            bool inside = false;
            for (int i = 0, j = p.Length - 1; i < p.Length; j = i++)
            {
                if ((p[i].y > q.y) != (p[j].y > q.y) && q.x < (p[j].x - p[i].x) * (q.y - p[i].y) / (p[j].y - p[i].y) + p[i].x)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        static Vector2 Out(Vector2 a, Vector2 b)
        {
            Vector2 e = (b - a).normalized;
            return new Vector2(e.y, -e.x);
        }

        // Penetration of the circle (q, r) into this shape (negative: the gap); n pushes the circle out, pt is on the surface.
        public float Depth(Vector2 q, float r, out Vector2 n, out Vector2 pt)
        {
            if (p == null)
            {
                Vector2 d = q - c;
                float m = d.magnitude;
                n = m > 1e-6f ? d / m : Vector2.up;
                pt = c + n * this.r;
                return this.r + r - m;
            }
            float best = float.MaxValue;
            pt = p[0];
            n = Vector2.up;
            for (int i = 0; i < p.Length; i++)
            {
                Vector2 a = p[i], b = p[(i + 1) % p.Length], e = b - a;
                float k = e.sqrMagnitude > 0f ? Mathf.Clamp01(Vector2.Dot(q - a, e) / e.sqrMagnitude) : 0f;
                Vector2 cp = a + e * k;
                float dd = (q - cp).sqrMagnitude;
                if (dd < best)
                {
                    best = dd;
                    pt = cp;
                    n = Out(a, b);
                }
            }
            float dist = (float)Math.Sqrt(best);
            bool inside = p.Length > 2 && Inside(p, q);
            if (dist > 1e-6f)
            {
                n = (q - pt) / (inside ? -dist : dist);
            }
            return inside ? r + dist : r - dist;
        }

        static float Toi(Vector2 rel, float rad, Vector2 d)
        {
            float b = Vector2.Dot(rel, d), c2 = rel.sqrMagnitude - rad * rad, disc = b * b - c2;
            if (b >= 0f || disc < 0f)
            {
                return float.PositiveInfinity;
            }
            return Math.Max(0f, -b - (float)Math.Sqrt(disc));
        }

        // First time t along the unit direction d at which the circle (q, r), not yet overlapping, meets this shape.
        public bool Sweep(Vector2 q, float r, Vector2 d, float maxT, out float t, out Vector2 n, out Vector2 pt)
        {
            t = float.PositiveInfinity;
            n = pt = Vector2.zero;
            if (p == null)
            {
                t = Toi(q - c, this.r + r, d);
                n = (q + d * t - c).normalized;
                pt = c + n * this.r;
                return t <= maxT;
            }
            for (int i = 0; i < p.Length; i++)
            {
                Vector2 a = p[i], b = p[(i + 1) % p.Length], e = b - a;
                float len = e.magnitude;
                if (len > 1e-7f)
                {
                    Vector2 u = e / len, no = new Vector2(u.y, -u.x);
                    float s0 = Vector2.Dot(q - a, no), dn = Vector2.Dot(d, no);
                    if (dn < 0f && s0 >= r - Slop)
                    {
                        float tf = Math.Max(0f, (s0 - r) / -dn), proj = Vector2.Dot(q + d * tf - a, u);
                        if (proj >= 0f && proj <= len && tf < t)
                        {
                            t = tf;
                            n = no;
                            pt = a + u * proj;
                        }
                    }
                }
                if (r > 0f)
                {
                    float tv = Toi(q - a, r, d);
                    if (tv < t)
                    {
                        t = tv;
                        pt = a;
                        n = (q + d * tv - a).normalized;
                    }
                }
            }
            return t <= maxT;
        }

        // Whether shapes a and b touch within tol; n points from b toward a.
        public static bool Touch(Shape2D a, Shape2D b, float tol, out Vector2 n, out Vector2 pt)
        {
            if (a.p == null)
            {
                return b.Depth(a.c, a.r, out n, out pt) > -tol;
            }
            if (b.p == null)
            {
                bool t = a.Depth(b.c, b.r, out n, out pt) > -tol;
                n = -n;
                return t;
            }
            n = (a.c - b.c).normalized;
            for (int i = 0; i < a.p.Length; i++)
            {
                Vector2 p1 = a.p[i], p2 = a.p[(i + 1) % a.p.Length], r = p2 - p1;
                for (int j = 0; j < b.p.Length; j++)
                {
                    Vector2 q1 = b.p[j], s = b.p[(j + 1) % b.p.Length] - q1;
                    float den = r.x * s.y - r.y * s.x;
                    if (Math.Abs(den) < 1e-12f)
                    {
                        continue;
                    }
                    Vector2 w = q1 - p1;
                    float ta = (w.x * s.y - w.y * s.x) / den, tb = (w.x * r.y - w.y * r.x) / den;
                    if (ta >= 0f && ta <= 1f && tb >= 0f && tb <= 1f)
                    {
                        pt = p1 + r * ta;
                        return true;
                    }
                }
            }
            pt = a.p[0];
            if (b.p.Length > 2 && Inside(b.p, pt))
            {
                return true;
            }
            pt = b.p[0];
            return a.p.Length > 2 && Inside(a.p, pt);
        }
    }
}
