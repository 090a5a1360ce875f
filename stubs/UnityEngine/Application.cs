// Stand-in for UnityEngine.Application: platform facts and the data folder set by the start.
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public enum SystemLanguage
    {
        Chinese = 6, English = 10, French = 14, German = 15, Italian = 21, Japanese = 22, Korean = 23,
        Portuguese = 28, Russian = 30, Spanish = 34, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42
    }

    public static class Application
    {
        static string dataPath = Path.Combine(Path.GetTempPath(), "GameData");
        public static int targetFrameRate = -1;
        /// <summary>
        /// Unity reads these from the device; here they are writable fields with fixed defaults.
        /// </summary>
        public static SystemLanguage systemLanguage = SystemLanguage.English;
        public static RuntimePlatform platform = RuntimePlatform.Android;
        public static bool isPlaying = true;
        public static bool isEditor = false;
        public static bool isWebPlayer = false;
        public static bool quitRequested;

        public static string persistentDataPath
        {
            get { return dataPath; }
        }

        public static void SetPersistentDataPath(string path)
        {
            Directory.CreateDirectory(path);
            dataPath = path;
        }

        /// <summary>
        /// Only raises a flag; Unity's Quit closes the player.
        /// </summary>
        public static void Quit()
        {
            quitRequested = true;
        }

        public static bool CanStreamedLevelBeLoaded(int levelIndex)
        {
            return SceneManagement.SceneManager.InBuild(levelIndex);
        }
    }
}
