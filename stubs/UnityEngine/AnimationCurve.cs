// Stands in for UnityEngine.AnimationCurve and Keyframe: Hermite segments by the tangents, clamped outside the keys.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keyframe has no tangent weights or weighted mode here, so Evaluate never applies the
    /// weighting that Unity supports.
    /// </summary>
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    /// <summary>
    /// There are no preWrapMode or postWrapMode settings here, so Evaluate always clamps, where
    /// Unity can also loop or ping-pong outside the keys.
    /// </summary>
    public class AnimationCurve
    {
        List<Keyframe> list = new List<Keyframe>();

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public Keyframe[] keys
        {
            get { return list.ToArray(); }
            set
            {
                list = new List<Keyframe>(value);
                list.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        public int length { get { return list.Count; } }

        public static AnimationCurve EaseInOut(float t0, float v0, float t1, float v1)
        {
            return t0 == t1 ? new AnimationCurve(new Keyframe(t0, v0)) : new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1));
        }

        public int AddKey(float time, float value)
        {
            int i = 0;
            while (i < list.Count && list[i].time < time)
            {
                i++;
            }
            if (i < list.Count && list[i].time == time)
            {
                return -1;
            }
            list.Insert(i, new Keyframe(time, value));
            Keyframe p = list[Math.Max(i - 1, 0)], n = list[Math.Min(i + 1, list.Count - 1)];
            float s = n.time == p.time ? 0f : (n.value - p.value) / (n.time - p.time);
            list[i] = new Keyframe(time, value, s, s);
            return i;
        }

        public float Evaluate(float t)
        {
            int n = list.Count;
            if (n == 0)
            {
                return 0f;
            }
            if (t <= list[0].time)
            {
                return list[0].value;
            }
            if (t >= list[n - 1].time)
            {
                return list[n - 1].value;
            }
            int i = 1;
            while (list[i].time < t)
            {
                i++;
            }
            Keyframe k0 = list[i - 1], k1 = list[i];
            float dt = k1.time - k0.time;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
            {
                return k0.value;
            }
            float u = (t - k0.time) / dt, u2 = u * u, u3 = u2 * u;
            return (2f * u3 - 3f * u2 + 1f) * k0.value + (u3 - 2f * u2 + u) * k0.outTangent * dt
                + (u3 - u2) * k1.inTangent * dt + (-2f * u3 + 3f * u2) * k1.value;
        }
    }
}
