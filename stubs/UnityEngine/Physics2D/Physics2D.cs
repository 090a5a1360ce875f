// Stands in for UnityEngine.Physics2D: casts and overlaps against the live 2D colliders, and a plain fixed step with contact messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5;
        public static Vector2 gravity = new Vector2(0f, -9.81f);
        internal static readonly List<Collider2D> colliders = new List<Collider2D>();
        internal static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
        static readonly int[] ignored = new int[32];
        static Dictionary<long, Pair> pairs = new Dictionary<long, Pair>();

        sealed class Pair
        {
            public Collider2D a, b;
            public Rigidbody2D ra, rb;
            public bool trigger;
            public Vector2 n, pt, rel;
        }

        sealed class Item
        {
            public Collider2D col;
            public Rigidbody2D rb;
            public Shape2D s;
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            ignored[layer1] = ignore ? ignored[layer1] | 1 << layer2 : ignored[layer1] & ~(1 << layer2);
            ignored[layer2] = ignore ? ignored[layer2] | 1 << layer1 : ignored[layer2] & ~(1 << layer1);
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return CircleCast(origin, 0f, direction, distance, layerMask);
        }

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit2D> hits = Cast(origin, radius, direction, distance, layerMask);
            return hits.Count > 0 ? hits[0] : default(RaycastHit2D);
        }

        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, radius, direction, distance, layerMask).ToArray();
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            List<Collider2D> found = new List<Collider2D>();
            Vector2 n, pt;
            foreach (Collider2D c in Live())
            {
                Shape2D s = c.Shape();
                if (s != null && (layerMask & 1 << c.gameObject.layer) != 0 && s.Depth(point, radius, out n, out pt) > 0f)
                {
                    found.Add(c);
                }
            }
            return found.ToArray();
        }

        static List<Collider2D> Live()
        {
            colliders.RemoveAll(c => c == null);
            return colliders.FindAll(c => c.Live());
        }

        static void Sweep(Vector2 q, Vector2 disp, float r, out Vector2 lo, out Vector2 hi)
        {
            Vector2 e = q + disp;
            lo = new Vector2(Math.Min(q.x, e.x) - r, Math.Min(q.y, e.y) - r);
            hi = new Vector2(Math.Max(q.x, e.x) + r, Math.Max(q.y, e.y) + r);
        }

        static List<RaycastHit2D> Cast(Vector2 q, float r, Vector2 dir, float dist, int mask)
        {
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            Vector2 d = dir.normalized, lo, hi, n, pt;
            bool still = d.sqrMagnitude == 0f;
            // An infinite distance caps the broad-phase box at 1e6 units, so colliders farther
            // along the cast are never hit, unlike Unity.
            Sweep(q, d * (float.IsInfinity(dist) ? 1e6f : dist), r, out lo, out hi);
            foreach (Collider2D c in Live())
            {
                Shape2D s = c.Shape();
                float t = 0f;
                if (s == null || (mask & 1 << c.gameObject.layer) == 0 || !s.Near(lo, hi))
                {
                    continue;
                }
                if (s.Depth(q, r, out n, out pt) > Shape2D.Slop)
                {
                    n = -d;
                }
                else if (still || !s.Sweep(q, r, d, dist, out t, out n, out pt))
                {
                    continue;
                }
                hits.Add(new RaycastHit2D { point = pt, normal = n, centroid = q + d * t, distance = t, fraction = dist > 0f && !float.IsInfinity(dist) ? t / dist : 0f, collider = c });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        public static bool Simulate(float step)
        {
            List<Item> items = new List<Item>();
            foreach (Collider2D c in Live())
            {
                items.Add(new Item { col = c, rb = c.Body(), s = c.Shape() });
            }
            Dictionary<long, Pair> now = new Dictionary<long, Pair>();
            bodies.RemoveAll(b => b == null);
            foreach (Rigidbody2D rb in bodies)
            {
                if (!rb.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (rb.target.HasValue)
                {
                    rb.position = rb.target.Value;
                    rb.target = null;
                    Refresh(items, rb);
                }
                // Kinematic and jointed bodies are not moved by velocity or gravity here, whereas
                // in Unity a kinematic body still moves by its velocity and a jointed one moves
                // under the joint's constraint.
                if (rb.isKinematic || rb.sleeping || rb.GetComponent<Joint2D>() != null)
                {
                    rb.force = Vector2.zero;
                    continue;
                }
                rb.v = (rb.v + (gravity * rb.gravityScale + rb.force / rb.mass) * step) / (1f + rb.drag * step);
                rb.force = Vector2.zero;
                Move(rb, items, now, step);
                Refresh(items, rb);
                rb.still = rb.v.sqrMagnitude < 1e-4f ? rb.still + step : 0f;
                if (rb.still >= 0.5f)
                {
                    rb.sleeping = true;
                    rb.v = Vector2.zero;
                }
            }
            Contacts(items, now);
            return true;
        }

        static void Refresh(List<Item> items, Rigidbody2D rb)
        {
            foreach (Item it in items)
            {
                if (it.rb == rb)
                {
                    it.s = it.col.Shape();
                }
            }
        }

        static bool Ignored(Collider2D a, Collider2D b)
        {
            return (ignored[a.gameObject.layer] & 1 << b.gameObject.layer) != 0;
        }

        static Vector2 V(Rigidbody2D rb)
        {
            return rb == null ? Vector2.zero : rb.v;
        }

        static void Move(Rigidbody2D rb, List<Item> items, Dictionary<long, Pair> now, float step)
        {
            CircleCollider2D cc = rb.GetComponent<CircleCollider2D>();
            Vector2 start = rb.position, n, pt;
            // Only a live, non-trigger CircleCollider2D on the body's own object stops its motion,
            // so a body with only box or polygon colliders, or with its circle on a child object,
            // moves straight through other colliders, unlike Unity.
            if (cc == null || !cc.Live() || cc.isTrigger)
            {
                rb.position = start + rb.v * step;
                return;
            }
            Shape2D me = cc.Shape();
            Vector2 q = me.c;
            float r = me.r, left = step;
            // After four hits in one step, the rest of that step's motion is dropped.
            for (int k = 0; k < 4 && left > 0f; k++)
            {
                Vector2 disp = rb.v * left, lo, hi;
                float len = disp.magnitude, bt = float.MaxValue, t;
                if (len < 1e-7f)
                {
                    break;
                }
                Vector2 d = disp / len, bn = Vector2.zero, bp = Vector2.zero;
                Item best = null;
                Sweep(q, disp, r, out lo, out hi);
                foreach (Item it in items)
                {
                    if (Solid(rb, cc, it) && it.s.Near(lo, hi) && it.s.Depth(q, r, out n, out pt) <= Shape2D.Slop && it.s.Sweep(q, r, d, len, out t, out n, out pt) && t < bt)
                    {
                        best = it;
                        bt = t;
                        bn = n;
                        bp = pt;
                    }
                }
                if (best == null)
                {
                    q += disp;
                    break;
                }
                q += d * bt;
                left -= left * bt / len;
                Add(now, cc, best.col, rb, best.rb, false, bn, bp, V(best.rb) - rb.v);
                Bounce(rb, best.rb, cc.sharedMaterial, best.col.sharedMaterial, bn);
            }
            foreach (Item it in items)
            {
                float depth;
                if (Solid(rb, cc, it) && (depth = it.s.Depth(q, r, out n, out pt)) > 0f)
                {
                    q += n * depth;
                    Add(now, cc, it.col, rb, it.rb, false, n, pt, V(it.rb) - rb.v);
                    Bounce(rb, it.rb, cc.sharedMaterial, it.col.sharedMaterial, n);
                }
            }
            rb.position = start + (q - me.c);
        }

        static bool Solid(Rigidbody2D rb, Collider2D cc, Item it)
        {
            return it.s != null && it.rb != rb && !it.col.isTrigger && !Ignored(cc, it.col);
        }

        static float Mat(PhysicsMaterial2D m, bool bounce)
        {
            return m == null ? (bounce ? 0f : 0.4f) : bounce ? m.bounciness : m.friction;
        }

        // Reflects the normal part of the velocity times the combined bounciness (none under Unity's 1 unit/s threshold);
        // friction takes at most a third of the tangential part, as a non-spinning disc starts rolling. A free body hit
        // that fast shares the impulse by mass; otherwise the other collider stands still.
        static void Bounce(Rigidbody2D rb, Rigidbody2D ob, PhysicsMaterial2D ma, PhysicsMaterial2D mb, Vector2 n)
        {
            Vector2 vo = Vector2.zero;
            float wb = 0f;
            if (ob != null && !ob.isKinematic && ob.GetComponent<Joint2D>() == null && Vector2.Dot(rb.v - ob.v, n) <= -1f)
            {
                vo = ob.v;
                wb = 1f / ob.mass;
            }
            Vector2 rel = rb.v - vo;
            float vn = Vector2.Dot(rel, n), wa = 1f / rb.mass;
            if (vn >= 0f)
            {
                return;
            }
            float e = -vn < 1f ? 0f : Math.Max(Mat(ma, true), Mat(mb, true)), f = (float)Math.Sqrt(Mat(ma, false) * Mat(mb, false));
            Vector2 vt = rel - n * vn, dv = n * (-(1f + e) * vn);
            float tl = vt.magnitude;
            if (tl > 0f)
            {
                dv -= vt * (Math.Min(tl / 3f, f * (1f + e) * -vn) / tl);
            }
            dv /= wa + wb;
            rb.v += dv * wa;
            if (wb > 0f)
            {
                ob.v -= dv * wb;
                ob.WakeUp();
            }
        }

        static void Add(Dictionary<long, Pair> now, Collider2D a, Collider2D b, Rigidbody2D ra, Rigidbody2D rb, bool trigger, Vector2 n, Vector2 pt, Vector2 rel)
        {
            if (a.GetInstanceID() > b.GetInstanceID())
            {
                Add(now, b, a, rb, ra, trigger, -n, pt, -rel);
                return;
            }
            long key = (long)a.GetInstanceID() << 32 | (uint)b.GetInstanceID();
            if (!now.ContainsKey(key))
            {
                now[key] = new Pair { a = a, b = b, ra = ra, rb = rb, trigger = trigger, n = n, pt = pt, rel = rel };
            }
        }

        static void Contacts(List<Item> items, Dictionary<long, Pair> now)
        {
            Vector2 n, pt, slop = new Vector2(Shape2D.Slop, Shape2D.Slop);
            for (int i = 0; i < items.Count; i++)
            {
                Item a = items[i];
                for (int j = i + 1; j < items.Count && a.s != null; j++)
                {
                    Item b = items[j];
                    bool trigger = a.col.isTrigger || b.col.isTrigger;
                    // A trigger pair is reported even when neither side has a Rigidbody2D, whereas
                    // Unity sends trigger messages only when at least one does.
                    if (b.s == null || a.rb == b.rb || Ignored(a.col, b.col) || !trigger && (a.rb == null || a.rb.isKinematic) && (b.rb == null || b.rb.isKinematic))
                    {
                        continue;
                    }
                    if (a.s.Near(b.s.min - slop, b.s.max + slop) && Shape2D.Touch(a.s, b.s, trigger ? 0f : Shape2D.Slop, out n, out pt))
                    {
                        Add(now, a.col, b.col, a.rb, b.rb, trigger, n, pt, V(b.rb) - V(a.rb));
                    }
                }
            }
            List<KeyValuePair<Pair, string>> sends = new List<KeyValuePair<Pair, string>>();
            foreach (KeyValuePair<long, Pair> kv in now)
            {
                Pair p = kv.Value, old;
                bool stay = pairs.TryGetValue(kv.Key, out old) && old.trigger == p.trigger;
                if (!stay || !((p.ra == null || p.ra.sleeping) && (p.rb == null || p.rb.sleeping)))
                {
                    sends.Add(new KeyValuePair<Pair, string>(p, stay ? "Stay2D" : "Enter2D"));
                }
            }
            foreach (KeyValuePair<long, Pair> kv in pairs)
            {
                if (!now.ContainsKey(kv.Key))
                {
                    sends.Add(new KeyValuePair<Pair, string>(kv.Value, "Exit2D"));
                    if (kv.Value.ra != null)
                    {
                        kv.Value.ra.WakeUp();
                    }
                    if (kv.Value.rb != null)
                    {
                        kv.Value.rb.WakeUp();
                    }
                }
            }
            pairs = now;
            foreach (KeyValuePair<Pair, string> s in sends)
            {
                Pair p = s.Key;
                string msg = (p.trigger ? "OnTrigger" : "OnCollision") + s.Value;
                bool exit = s.Value == "Exit2D";
                To(p.a, p.ra, msg, p.trigger ? (object)p.b : Hit(p.b, exit, p.n, p.pt, p.rel));
                To(p.b, p.rb, msg, p.trigger ? (object)p.a : Hit(p.a, exit, -p.n, p.pt, -p.rel));
            }
        }

        static Collision2D Hit(Collider2D other, bool exit, Vector2 n, Vector2 pt, Vector2 rel)
        {
            // At most one contact point is given, whereas Unity can report several, such as two
            // for a box resting flat on the ground.
            return new Collision2D { collider = other, relativeVelocity = exit ? Vector2.zero : rel, contacts = exit ? new ContactPoint2D[0] : new ContactPoint2D[] { new ContactPoint2D { point = pt, normal = n } } };
        }

        static void To(Collider2D self, Rigidbody2D body, string msg, object arg)
        {
            if (self == null || !self.gameObject.activeInHierarchy)
            {
                return;
            }
            self.gameObject.SendMessage(msg, arg, SendMessageOptions.DontRequireReceiver);
            if (body != null && body.gameObject != self.gameObject)
            {
                body.gameObject.SendMessage(msg, arg, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
