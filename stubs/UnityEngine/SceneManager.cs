// Stand-in for UnityEngine.SceneManagement: scenes built by the start's registered builders.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Scene contents come from builders passed to RegisterSceneBuilder, not from scene files. A
    /// load is queued and runs only when Tick is called. For Single mode it first destroys root
    /// objects outside the DontDestroyOnLoad scene; it then runs the builder and sends
    /// OnLevelWasLoaded to every live object.
    /// </summary>
    public enum LoadSceneMode { Single, Additive }

    internal sealed class SceneData
    {
        public string name;
        public int buildIndex;
    }

    public struct Scene
    {
        internal SceneData data;

        public string name
        {
            get { return data == null ? null : data.name; }
        }

        public int buildIndex
        {
            get { return data == null ? -1 : data.buildIndex; }
        }
    }

    public static class SceneManager
    {
        static readonly List<string> buildScenes = new List<string>();
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<KeyValuePair<AsyncOperation, Action>> pending = new List<KeyValuePair<AsyncOperation, Action>>();
        static SceneData active, building;
        internal static readonly Scene DontDestroyScene = new Scene { data = new SceneData { name = "DontDestroyOnLoad", buildIndex = -1 } };

        public static void SetBuildScenes(params string[] names)
        {
            buildScenes.Clear();
            buildScenes.AddRange(names);
        }

        public static void RegisterSceneBuilder(string name, Action build)
        {
            builders[name] = build;
        }

        internal static bool InBuild(int index)
        {
            return index >= 0 && index < buildScenes.Count;
        }

        internal static Scene TargetScene
        {
            get { return building != null ? new Scene { data = building } : GetActiveScene(); }
        }

        public static Scene GetActiveScene()
        {
            if (active == null)
            {
                active = new SceneData { name = "", buildIndex = -1 };
            }
            return new Scene { data = active };
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            LoadSceneAsync(sceneBuildIndex);
        }

        public static void LoadScene(string sceneName)
        {
            LoadSceneAsync(sceneName);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            if (!InBuild(sceneBuildIndex))
            {
                Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it is not in the build settings.");
                return null;
            }
            return LoadSceneAsync(buildScenes[sceneBuildIndex]);
        }

        /// <summary>
        /// Unity logs an error and returns null for a name not in the build settings. This stub
        /// queues any name, and a name with no builder loads an empty scene whose buildIndex is -1.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            AsyncOperation op = new AsyncOperation();
            pending.Add(new KeyValuePair<AsyncOperation, Action>(op, () => Load(sceneName, mode)));
            return op;
        }

        internal static void Tick()
        {
            while (pending.Count > 0)
            {
                KeyValuePair<AsyncOperation, Action> p = pending[0];
                pending.RemoveAt(0);
                p.Value();
                p.Key.finished = true;
            }
        }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in Engine.Live())
                {
                    if (!go.destroyed && go.transform.parentRef == null && go.sceneRef.data != DontDestroyScene.data)
                    {
                        Engine.DestroyNow(go);
                    }
                }
            }
            SceneData scene = new SceneData { name = sceneName, buildIndex = buildScenes.IndexOf(sceneName) };
            if (mode == LoadSceneMode.Single)
            {
                active = scene;
            }
            Action build;
            building = scene;
            Engine.BeginDefer();
            try
            {
                if (builders.TryGetValue(sceneName, out build))
                {
                    build();
                }
                foreach (GameObject go in Engine.Live())
                {
                    if (go.sceneRef.data == scene && go.transform.parentRef == null)
                    {
                        Engine.Serialized(go, false);
                    }
                }
            }
            catch (Exception e)
            {
                Engine.Report(e);
            }
            finally
            {
                building = null;
                Engine.EndDefer();
            }
            foreach (GameObject go in Engine.Live())
            {
                Engine.Send(go, "OnLevelWasLoaded", scene.buildIndex);
            }
        }

        internal static void ResetAll()
        {
            pending.Clear();
            active = null;
            building = null;
        }
    }
}
