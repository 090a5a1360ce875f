// Stands in for UnityEngine.Collider, RaycastHit and Physics: each collider is a unit box scaled by its transform, hit by RaycastAll.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
    }

    public struct RaycastHit
    {
        public Collider collider;
    }

    public static class Physics
    {
        public static RaycastHit[] RaycastAll(Ray ray)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                Bounds b = new Bounds(c.transform.position, c.transform.lossyScale);
                float near = 0f, far = float.PositiveInfinity;
                for (int i = 0; i < 3; i++)
                {
                    float o = ray.origin[i], d = ray.direction[i], t1 = (b.min[i] - o) / d, t2 = (b.max[i] - o) / d;
                    if (d == 0f)
                    {
                        far = o < b.min[i] || o > b.max[i] ? -1f : far;
                        continue;
                    }
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                // A ray that starts inside a box counts as a hit here because near stays 0,
                // whereas Unity's 3D raycasts skip colliders that contain the origin.
                if (near <= far)
                {
                    hits.Add(new RaycastHit { collider = c });
                }
            }
            return hits.ToArray();
        }
    }
}
