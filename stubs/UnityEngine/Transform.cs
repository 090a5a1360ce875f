// Stand-in for UnityEngine.Transform: hierarchy and local/world position, rotation, scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentRef;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 lp;
        Quaternion lr = Quaternion.identity;
        Vector3 ls = Vector3.one;

        internal virtual void CopyFrom(Transform src)
        {
            lp = src.lp;
            lr = src.lr;
            ls = src.ls;
        }

        internal void Replace(Transform old)
        {
            CopyFrom(old);
            parentRef = old.parentRef;
            if (parentRef != null)
            {
                parentRef.children[parentRef.children.IndexOf(old)] = this;
            }
            children.AddRange(old.children);
            foreach (Transform c in children)
            {
                c.parentRef = this;
            }
        }

        public Transform parent
        {
            get { return parentRef; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentRef)
            {
                return;
            }
            for (Transform t = p; t != null; t = t.parentRef)
            {
                if (t == this)
                {
                    return;
                }
            }
            Vector3 wp = position, s = lossyScale;
            Quaternion wr = rotation;
            if (parentRef == null)
            {
                gameObject.sceneRef = default(SceneManagement.Scene);
            }
            else
            {
                parentRef.children.Remove(this);
                if (p == null)
                {
                    gameObject.sceneRef = root.gameObject.sceneRef;
                }
            }
            parentRef = p;
            if (p != null)
            {
                p.children.Add(this);
            }
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                ls = new Vector3(Div(s.x, ps.x), Div(s.y, ps.y), Div(s.z, ps.z));
            }
            Engine.Refresh(gameObject);
        }

        static float Div(float a, float b)
        {
            return b == 0f ? 0f : a / b;
        }

        public int childCount
        {
            get { return children.Count; }
        }

        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException here, where Unity
        /// throws a UnityException for a child out of bounds.
        /// </summary>
        public Transform GetChild(int index)
        {
            return children[index];
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentRef != null)
                {
                    t = t.parentRef;
                }
                return t;
            }
        }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.children)
                {
                    if (c.name == part)
                    {
                        next = c;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                t = next;
            }
            return t;
        }

        public Transform FindChild(string n)
        {
            return Find(n);
        }

        /// <summary>
        /// This is private in this stub, while Unity's SetSiblingIndex is public. An index past the
        /// end is clamped to the last place, so SetAsLastSibling's int.MaxValue moves the transform
        /// to the end.
        /// </summary>
        void SetSiblingIndex(int index)
        {
            if (parentRef != null)
            {
                parentRef.children.Remove(this);
                parentRef.children.Insert(System.Math.Max(0, System.Math.Min(index, parentRef.children.Count)), this);
            }
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        public Vector3 localPosition
        {
            get { return lp; }
            set { lp = value; }
        }

        public Quaternion localRotation
        {
            get { return lr; }
            set { lr = value; }
        }

        public Vector3 localScale
        {
            get { return ls; }
            set { ls = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return lr.eulerAngles; }
            set { lr = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get { return parentRef == null ? lp : parentRef.TransformPoint(lp); }
            set { lp = parentRef == null ? value : parentRef.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentRef == null ? lr : parentRef.rotation * lr; }
            set { lr = parentRef == null ? value : Quaternion.Inverse(parentRef.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            get { return parentRef == null ? ls : Vector3.Scale(parentRef.lossyScale, ls); }
        }

        /// <summary>
        /// These are read-only here, while Unity's right and up also have setters that turn the
        /// transform to face the given direction.
        /// </summary>
        public Vector3 right
        {
            get { return rotation * Vector3.right; }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            for (Transform t = this; t != null; t = t.parentRef)
            {
                p = t.lr * Vector3.Scale(p, t.ls) + t.lp;
            }
            return p;
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentRef != null)
            {
                p = parentRef.InverseTransformPoint(p);
            }
            p = Quaternion.Inverse(lr) * (p - lp);
            return new Vector3(Div(p.x, ls.x), Div(p.y, ls.y), Div(p.z, ls.z));
        }

        public Vector3 TransformVector(Vector3 v)
        {
            for (Transform t = this; t != null; t = t.parentRef)
            {
                v = t.lr * Vector3.Scale(v, t.ls);
            }
            return v;
        }

        public Vector3 InverseTransformVector(Vector3 v)
        {
            if (parentRef != null)
            {
                v = parentRef.InverseTransformVector(v);
            }
            v = Quaternion.Inverse(lr) * v;
            return new Vector3(Div(v.x, ls.x), Div(v.y, ls.y), Div(v.z, ls.z));
        }

        public Vector3 TransformDirection(Vector3 d)
        {
            return rotation * d;
        }

        public Vector3 InverseTransformDirection(Vector3 d)
        {
            return Quaternion.Inverse(rotation) * d;
        }

        public void Translate(Vector3 t, Space relativeTo = Space.Self)
        {
            position += relativeTo == Space.World ? t : TransformDirection(t);
        }

        public void Rotate(Vector3 euler, Space relativeTo = Space.Self)
        {
            Quaternion q = Quaternion.Euler(euler);
            if (relativeTo == Space.Self)
            {
                lr = lr * q;
            }
            else
            {
                rotation = q * rotation;
            }
        }

        public void Rotate(float x, float y, float z, Space relativeTo = Space.Self)
        {
            Rotate(new Vector3(x, y, z), relativeTo);
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            Quaternion q = Quaternion.AngleAxis(angle, relativeTo == Space.Self ? TransformDirection(axis) : axis);
            rotation = q * rotation;
        }
    }
}
