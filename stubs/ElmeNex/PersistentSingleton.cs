// Stands in for the studio framework's PersistentSingleton<T>: a Singleton kept across scene loads.
using UnityEngine;

namespace ElmeNex.Core
{
    public class PersistentSingleton<T> : Singleton<T> where T : MonoBehaviour
    {
        public static new T Instance
        {
            get
            {
                T instance = Singleton<T>.Instance;
                DontDestroyOnLoad(instance.gameObject);
                return instance;
            }
        }
    }
}
