// Stand-in for UnityEngine.GameObject: components, activation, tags, Find.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool isAsset;
        internal Scene sceneRef;
        Transform tr;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, new Type[0])
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            isAsset = Engine.assetDepth > 0;
            Engine.Register(this);
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            tr = rect ? new RectTransform() : new Transform();
            Attach(tr);
            foreach (Type t in components)
            {
                if (t != typeof(Transform) && t != typeof(RectTransform))
                {
                    AddComponent(t);
                }
            }
        }

        internal void Attach(Component c)
        {
            c.gameObjectRef = this;
            components.Add(c);
        }

        public Transform transform
        {
            get { return tr; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any string is accepted here, whereas Unity throws for a tag that is not defined in the
        /// Tag Manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// No range check is made here, whereas Unity logs an error and keeps the old layer for
        /// values outside 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public bool CompareTag(string t)
        {
            return tag == t;
        }

        public bool activeSelf
        {
            get { return activeSelfFlag; }
        }

        public bool activeInHierarchy
        {
            get { return !isAsset && ActiveChain(); }
        }

        internal bool ActiveChain()
        {
            for (Transform t = tr; t != null; t = t.parentRef)
            {
                if (!t.gameObject.activeSelfFlag)
                {
                    return false;
                }
            }
            return !destroyed;
        }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value)
            {
                return;
            }
            activeSelfFlag = value;
            Engine.Refresh(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform))
            {
                if (tr is RectTransform)
                {
                    return tr;
                }
                RectTransform rt = new RectTransform();
                rt.Replace(tr);
                components[components.IndexOf(tr)] = rt;
                rt.gameObjectRef = this;
                tr = rt;
                return rt;
            }
            foreach (object a in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                RequireComponent r = (RequireComponent)a;
                foreach (Type req in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                {
                    if (req != null && !req.IsAbstract && GetComponent(req) == null)
                    {
                        AddComponent(req);
                    }
                }
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            Engine.Refresh(this, false);
            return c;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            Collect(typeof(T), false, true, list);
            return list.ToArray();
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> list = new List<Component>();
            Collect(type, false, true, list);
            return list.ToArray();
        }

        internal void Collect<T>(Type type, bool children, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !ActiveChain())
            {
                return;
            }
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed)
                {
                    list.Add((T)(object)c);
                }
            }
            if (children)
            {
                foreach (Transform child in tr.children)
                {
                    child.gameObject.Collect(type, true, includeInactive, list);
                }
            }
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            Collect(typeof(T), true, includeInactive, list);
            return list.Count > 0 ? list[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            Collect(typeof(T), true, includeInactive, list);
            return list.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            return (T)(object)GetComponentInParent(typeof(T));
        }

        public Component GetComponentInParent(Type type)
        {
            for (Transform t = tr; t != null; t = t.parentRef)
            {
                if (t.gameObject.ActiveChain())
                {
                    Component c = t.gameObject.GetComponent(type);
                    if (c != null)
                    {
                        return c;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The options argument is ignored, so no error is logged when nothing receives the
        /// message, whereas Unity with RequireReceiver logs an error in that case.
        /// </summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            Engine.Send(this, methodName, value);
        }

        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            Engine.Send(this, methodName, value);
            foreach (Transform child in tr.children)
            {
                child.gameObject.BroadcastMessage(methodName, value, options);
            }
        }

        /// <summary>
        /// Only an exact match on the object's own name is found, whereas Unity also accepts a path
        /// such as "Parent/Child" and walks the hierarchy to resolve it.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in Engine.Live())
            {
                if (go.activeInHierarchy && go.name == name)
                {
                    return go;
                }
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            GameObject[] all = FindGameObjectsWithTag(tag);
            return all.Length > 0 ? all[0] : null;
        }

        /// <summary>
        /// A tag that matches no object gives an empty array even if that tag was never defined,
        /// whereas Unity throws a UnityException for an undefined tag.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in Engine.Live())
            {
                if (go.activeInHierarchy && go.tag == tag)
                {
                    list.Add(go);
                }
            }
            return list.ToArray();
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
