// Stand-in for Unity's player loop: object registry, lifecycle messages, frames, destroys, Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public static float frameDelta = 1f / 30f;
        public static readonly List<Exception> exceptions = new List<Exception>();
        internal static int assetDepth;
        internal static int deferDepth;
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<KeyValuePair<Object, double>> destroyQueue = new List<KeyValuePair<Object, double>>();
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        internal sealed class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public double due;
            public float rate;
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                RunFrame();
            }
        }

        public static void RunSeconds(float s)
        {
            RunFrames(Math.Max(1, (int)Math.Ceiling(s / frameDelta - 1e-4)));
        }

        public static void RunFrame()
        {
            Time.Advance(frameDelta);
            SceneManager.Tick();
            RunStarts();
            // Unlike Unity, which caps the fixed steps run in one frame through
            // Time.maximumDeltaTime, this loop runs every fixed step that is due, however long the
            // frame was.
            while (Time.fixedDeltaTime > 0f && Time.fixedTimeD + Time.fixedDeltaTime <= Time.timeD + 1e-6)
            {
                Time.fixedTimeD += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                try
                {
                    CallAll("FixedUpdate");
                    Physics2D.Simulate(Time.fixedDeltaTime);
                    Resume(typeof(WaitForFixedUpdate));
                }
                finally
                {
                    Time.inFixedStep = false;
                }
            }
            RunStarts();
            CallAll("Update");
            RunInvokes();
            Resume(null);
            CallAll("LateUpdate");
            Resume(typeof(WaitForEndOfFrame));
            RunDestroys();
            Input.EndFrame();
            behaviours.RemoveAll(b => b.destroyed);
            coroutines.RemoveAll(c => c.done);
        }

        public static void Reset()
        {
            // What an OnDestroy makes on the way (a singleton asked for) goes too.
            for (int pass = 0; pass < 3 && objects.Count > 0; pass++)
            {
                foreach (GameObject go in Live())
                {
                    if (!go.destroyed && go.transform.parentRef == null)
                    {
                        DestroyNow(go);
                    }
                }
            }
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            deferDepth = 0;
            assetDepth = 0;
            exceptions.Clear();
            SceneManager.ResetAll();
            Time.ResetAll();
            Input.ResetAll();
            Resources.ResetAll();
            PlayerPrefs.ResetAll();
        }

        public static GameObject Prefab(Func<GameObject> build)
        {
            assetDepth++;
            try
            {
                GameObject go = build();
                Serialized(go, false);
                return go;
            }
            finally
            {
                assetDepth--;
            }
        }

        internal static void Serialized(GameObject root, bool before)
        {
            foreach (ISerializationCallbackReceiver r in root.GetComponentsInChildren<ISerializationCallbackReceiver>(true))
            {
                if (before)
                {
                    r.OnBeforeSerialize();
                }
                else
                {
                    r.OnAfterDeserialize();
                }
            }
        }

        internal static void Register(GameObject go)
        {
            if (!go.isAsset)
            {
                go.sceneRef = SceneManager.TargetScene;
                objects.Add(go);
            }
        }

        internal static GameObject[] Live()
        {
            return objects.ToArray();
        }

        internal static void BeginDefer()
        {
            deferDepth++;
        }

        internal static void EndDefer()
        {
            if (--deferDepth == 0)
            {
                foreach (GameObject go in Live())
                {
                    if (go.transform.parentRef == null)
                    {
                        Refresh(go);
                    }
                }
            }
        }

        internal static void Refresh(GameObject go, bool children = true)
        {
            if (deferDepth > 0 || go.isAsset || go.destroyed)
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                Behaviour b = c as Behaviour;
                if (b == null || b.destroyed)
                {
                    continue;
                }
                MonoBehaviour mb = b as MonoBehaviour;
                if (go.activeInHierarchy)
                {
                    if (!b.awoken)
                    {
                        b.awoken = true;
                        if (mb != null)
                        {
                            behaviours.Add(mb);
                            Call(mb, "Awake");
                        }
                    }
                    if (b.enabledFlag && !b.live && go.activeInHierarchy && !b.destroyed)
                    {
                        b.live = true;
                        Call(mb, "OnEnable");
                    }
                    else if (!b.enabledFlag && b.live)
                    {
                        b.live = false;
                        Call(mb, "OnDisable");
                    }
                }
                else
                {
                    if (b.live)
                    {
                        b.live = false;
                        Call(mb, "OnDisable");
                    }
                    if (mb != null && !go.activeInHierarchy)
                    {
                        mb.StopAllCoroutines();
                    }
                }
            }
            if (children)
            {
                foreach (Transform child in go.transform.children.ToArray())
                {
                    Refresh(child.gameObject);
                }
            }
        }

        static MethodInfo FindMethod(Type type, string name, bool withArg)
        {
            Dictionary<string, MethodInfo> byName;
            if (!methods.TryGetValue(type, out byName))
            {
                methods[type] = byName = new Dictionary<string, MethodInfo>();
            }
            string key = withArg ? name + "/1" : name;
            MethodInfo found;
            if (!byName.TryGetValue(key, out found))
            {
                for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        int n = m.GetParameters().Length;
                        if (m.Name == name && (n == 0 || withArg && n == 1) && !m.IsGenericMethodDefinition && (found == null || n == 0))
                        {
                            found = m;
                        }
                    }
                }
                byName[key] = found;
            }
            return found;
        }

        internal static object Call(MonoBehaviour b, string name, object arg = null, bool withArg = false)
        {
            MethodInfo m = b == null ? null : FindMethod(b.GetType(), name, withArg);
            if (m == null)
            {
                return null;
            }
            try
            {
                return m.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException);
            }
            catch (ArgumentException e)
            {
                Report(e);
            }
            return null;
        }

        internal static void Report(Exception e)
        {
            exceptions.Add(e);
            Debug.LogException(e);
        }

        internal static void Send(GameObject go, string name, object arg)
        {
            if (!go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && mb.enabledFlag && !mb.destroyed)
                {
                    Call(mb, name, arg, true);
                }
            }
        }

        static void CallAll(string name)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.live && b.started && !b.destroyed)
                {
                    Call(b, name);
                }
            }
        }

        static void RunStarts()
        {
            for (int i = 0; i < behaviours.Count; i++)
            {
                MonoBehaviour b = behaviours[i];
                if (b.live && !b.started && !b.destroyed)
                {
                    b.started = true;
                    IEnumerator e = Call(b, "Start") as IEnumerator;
                    if (e != null)
                    {
                        b.StartCoroutine(e);
                    }
                }
            }
        }

        static void RunInvokes()
        {
            foreach (Invocation inv in invokes.ToArray())
            {
                if (inv.owner.destroyed)
                {
                    invokes.Remove(inv);
                }
                else if (Time.timeD >= inv.due - 1e-6 && invokes.Contains(inv))
                {
                    if (inv.rate > 0f)
                    {
                        inv.due += inv.rate;
                    }
                    else
                    {
                        invokes.Remove(inv);
                    }
                    Call(inv.owner, inv.method);
                }
            }
        }

        internal static void Resume(Type phase)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (!co.done && co.Ready(phase))
                {
                    co.Step();
                }
            }
        }

        internal static void QueueDestroy(Object obj, float t)
        {
            destroyQueue.Add(new KeyValuePair<Object, double>(obj, Time.timeD + t));
        }

        static void RunDestroys()
        {
            foreach (KeyValuePair<Object, double> kv in destroyQueue.ToArray())
            {
                if (kv.Value <= Time.timeD + 1e-6)
                {
                    destroyQueue.Remove(kv);
                    if (kv.Key)
                    {
                        DestroyNow(kv.Key);
                    }
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            GameObject go = obj as GameObject;
            Component comp = obj as Component;
            if (go != null)
            {
                List<GameObject> tree = new List<GameObject>();
                Gather(go, tree);
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        Disable(c);
                    }
                }
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        Kill(c);
                    }
                    g.destroyed = true;
                    objects.Remove(g);
                }
                Transform p = go.transform.parentRef;
                if (p != null)
                {
                    p.children.Remove(go.transform);
                    go.transform.parentRef = null;
                }
            }
            else if (comp != null)
            {
                if (comp is Transform)
                {
                    Debug.LogError("Destroying the Transform component is not permitted; destroy the GameObject instead.");
                    return;
                }
                Disable(comp);
                Kill(comp);
                comp.gameObject.components.Remove(comp);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        static void Gather(GameObject go, List<GameObject> tree)
        {
            tree.Add(go);
            foreach (Transform child in go.transform.children)
            {
                Gather(child.gameObject, tree);
            }
        }

        static void Disable(Component c)
        {
            Behaviour b = c as Behaviour;
            if (b != null && b.live)
            {
                b.live = false;
                Call(b as MonoBehaviour, "OnDisable");
            }
        }

        static void Kill(Component c)
        {
            if (c.destroyed)
            {
                return;
            }
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                mb.StopAllCoroutines();
                mb.CancelInvoke();
                if (mb.awoken)
                {
                    Call(mb, "OnDestroy");
                }
            }
            c.destroyed = true;
        }

        internal static T Clone<T>(T original, Transform parent, bool worldStays, Vector3? position, Quaternion rotation) where T : Object
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (srcGo == null)
            {
                T copy = (T)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject root;
            deferDepth++;
            try
            {
                List<Component> pairs = new List<Component>();
                Serialized(srcGo, true);
                root = CloneTree(srcGo, map, pairs);
                for (int i = 0; i < pairs.Count; i += 2)
                {
                    CopyFields(pairs[i], pairs[i + 1], map, 0);
                    Behaviour b = pairs[i] as Behaviour;
                    if (b != null)
                    {
                        ((Behaviour)pairs[i + 1]).enabledFlag = b.enabledFlag;
                    }
                }
                Serialized(root, false);
                root.name = srcGo.name + "(Clone)";
                Transform rt = root.transform, st = srcGo.transform;
                if (position.HasValue)
                {
                    rt.SetParent(parent, false);
                    rt.position = position.Value;
                    rt.rotation = rotation;
                }
                else if (parent != null && !worldStays)
                {
                    rt.SetParent(parent, false);
                }
                else
                {
                    rt.localPosition = st.position;
                    rt.localRotation = st.rotation;
                    rt.SetParent(parent, true);
                }
            }
            finally
            {
                deferDepth--;
            }
            Refresh(root);
            return original is GameObject ? (T)(object)root : (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<Component> pairs)
        {
            GameObject go = new GameObject(src.name);
            go.tag = src.tag;
            go.layer = src.layer;
            go.activeSelfFlag = src.activeSelfFlag;
            map[src] = go;
            if (src.transform is RectTransform)
            {
                go.AddComponent(typeof(RectTransform));
            }
            go.transform.CopyFrom(src.transform);
            map[src.transform] = go.transform;
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed)
                {
                    continue;
                }
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(cc);
                map[c] = cc;
                pairs.Add(c);
                pairs.Add(cc);
            }
            foreach (Transform child in src.transform.children)
            {
                GameObject cg = CloneTree(child.gameObject, map, pairs);
                cg.transform.parentRef = go.transform;
                go.transform.children.Add(cg.transform);
            }
            return go;
        }

        static bool IsEngineType(Type t)
        {
            string ns = t.Namespace ?? "";
            return ns.StartsWith("UnityEngine") || ns.StartsWith("TMPro");
        }

        static bool Serializable(Type t)
        {
            // A nested collection such as List<List<int>> or a jagged int[][] counts as
            // serializable here, because arrays and lists recurse into their element type, whereas
            // Unity's serializer does not serialize nested lists or arrays of arrays.
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || IsEngineType(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            }
            if (t.IsGenericType)
            {
                return t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]);
            }
            return (t.Namespace ?? "").StartsWith("System") ? false : t.IsSerializable;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            for (Type t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool engine = IsEngineType(t);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (engine || (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType)))
                    {
                        f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
                    }
                }
            }
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            object mapped = null;
            // A delegate stored in a copied field (a public UnityAction field passes Serializable
            // as an engine type) is carried over into the clone here, with targets remapped to
            // their cloned objects, whereas Unity's serializer does not serialize delegate fields,
            // so Instantiate leaves them unset.
            if (v is Delegate)
            {
                Delegate result = null;
                foreach (Delegate d in ((Delegate)v).GetInvocationList())
                {
                    bool remap = d.Target is Object && map.TryGetValue(d.Target, out mapped);
                    result = Delegate.Combine(result, remap ? Delegate.CreateDelegate(d.GetType(), mapped, d.Method) : d);
                }
                return result;
            }
            // A null field of a serializable class stays null in the copy here, whereas Unity's
            // serializer gives such a field a new default instance.
            if (v == null || v is string || v.GetType().IsValueType)
            {
                return v;
            }
            if (v is Object)
            {
                return map.TryGetValue(v, out mapped) ? mapped : v;
            }
            if (depth > 10)
            {
                return v;
            }
            // Two fields that point at the same plain serializable object get one shared copy here
            // through the map, whereas Unity's serializer, without SerializeReference, writes each
            // reference as a separate value, so the clone would hold two independent objects.
            if (map.TryGetValue(v, out mapped))
            {
                return mapped;
            }
            Type t = v.GetType();
            if (v is Array)
            {
                Array a = (Array)v;
                Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = copy;
                for (int i = 0; i < a.Length; i++)
                {
                    copy.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                }
                return copy;
            }
            if (v is IList && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(t);
                map[v] = list;
                foreach (object o in (IList)v)
                {
                    list.Add(CopyValue(o, map, depth + 1));
                }
                return list;
            }
            if (t.IsGenericType && (t.Namespace ?? "") == "System.Collections.Generic")
            {
                try
                {
                    return Activator.CreateInstance(t, v);
                }
                catch (MissingMethodException)
                {
                    return v;
                }
            }
            if (t.IsSerializable && !(t.Namespace ?? "").StartsWith("System") || IsEngineType(t))
            {
                object copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true)
                    : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
                map[v] = copy;
                CopyFields(v, copy, map, depth + 1);
                return copy;
            }
            return v;
        }
    }
}
