// Stands in for Standard Assets' Water component: keeps its mode.
using UnityEngine;

namespace UnityStandardAssets.Water
{
    public class Water : MonoBehaviour
    {
        public enum WaterMode
        {
            Simple,
            Reflective,
            Refractive
        }

        public WaterMode waterMode = WaterMode.Refractive;
    }
}
