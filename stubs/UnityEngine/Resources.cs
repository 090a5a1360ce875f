// Stand-in for UnityEngine.Resources: text files beside the assembly, ScriptableObject assets (a .asset file: JSON
// naming its class in m_Script, with the serialized fields it sets), prefabs registered by the start, blank art.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static void RegisterPrefab(string path, Func<GameObject> build)
        {
            prefabs[path] = build;
            loaded.Remove(path + "|" + typeof(GameObject));
        }

        internal static void ResetAll()
        {
            loaded.Clear();
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type type)
        {
            if (typeof(Component).IsAssignableFrom(type))
            {
                GameObject go = (GameObject)Load(path, typeof(GameObject));
                return go.GetComponent(type);
            }
            if (type == typeof(Object))
            {
                string found = FindFile(path);
                type = prefabs.ContainsKey(path) || found == null ? typeof(GameObject) : found.EndsWith(".asset") ? typeof(ScriptableObject) : typeof(TextAsset);
            }
            string key = path + "|" + type;
            Object asset;
            if (loaded.TryGetValue(key, out asset) && asset)
            {
                return asset;
            }
            string leaf = path.Substring(path.LastIndexOf('/') + 1);
            if (type == typeof(GameObject))
            {
                Func<GameObject> build;
                // A path with no registered prefab still gives a blank GameObject named after its
                // last part, where Unity returns null for a path it cannot find.
                asset = Engine.Prefab(prefabs.TryGetValue(path, out build) ? build : () => new GameObject(leaf));
            }
            else if (type == typeof(TextAsset))
            {
                string file = FindFile(path);
                if (file == null)
                {
                    return null;
                }
                asset = new TextAsset { bytes = File.ReadAllBytes(file), name = leaf };
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(type) && FindFile(path) is string assetFile)
            {
                asset = ReadAsset(assetFile);
                asset.name = leaf;
            }
            else
            {
                // Any other type, found or not, is made blank, where Unity would return null for a
                // missing asset.
                asset = (Object)Activator.CreateInstance(type, true);
                asset.name = leaf;
            }
            loaded[key] = asset;
            return asset;
        }

        // A ScriptableObject of the class that m_Script names, its serialized fields set from the file's other keys.
        static Object ReadAsset(string file)
        {
            JsonElement root = JsonDocument.Parse(File.ReadAllText(file)).RootElement;
            Type type = typeof(Resources).Assembly.GetType(root.GetProperty("m_Script").GetString(), true);
            Object asset = (Object)Activator.CreateInstance(type, true);
            JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
            foreach (JsonProperty p in root.EnumerateObject())
            {
                FieldInfo f = type.GetField(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null)
                {
                    f.SetValue(asset, p.Value.Deserialize(f.FieldType, options));
                }
            }
            return asset;
        }

        static string FindFile(string path)
        {
            string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir))
            {
                return null;
            }
            foreach (string f in Directory.GetFiles(dir))
            {
                if (Path.GetFileNameWithoutExtension(f) == Path.GetFileName(full))
                {
                    return f;
                }
            }
            return null;
        }

        public static ResourceRequest LoadAsync(string path)
        {
            // Loads at once, so the request is already done when it is returned.
            ResourceRequest r = new ResourceRequest { asset = Load(path) };
            r.finished = true;
            return r;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            // Always loads exactly the three paths ending in /0, /1 and /2, where Unity returns
            // every asset in the folder, however many there are.
            T[] all = new T[3];
            for (int i = 0; i < all.Length; i++)
            {
                all[i] = Load<T>(path + "/" + i);
            }
            return all;
        }

        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            List<Object> found = new List<Object>();
            // Only components on the objects that Engine.Live lists are gathered, where Unity's
            // version also returns loaded assets.
            foreach (GameObject go in Engine.Live())
            {
                found.AddRange(go.GetComponents(type));
            }
            Array arr = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++)
            {
                arr.SetValue(found[i], i);
            }
            return (Object[])arr;
        }

        /// <summary>
        /// Does nothing here.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation { finished = true };
        }
    }
}
