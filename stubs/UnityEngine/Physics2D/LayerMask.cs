// Stands in for UnityEngine.LayerMask: a layer bit mask and the project's fixed table of layer names.
using System;

namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly string[] names = new string[32];
        int mask;

        static LayerMask()
        {
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            names[8] = "Ball";
            names[9] = "BallPool";
            names[10] = "Scenario";
        }

        public int value
        {
            get { return mask; }
            set { mask = value; }
        }

        public static implicit operator int(LayerMask m)
        {
            return m.mask;
        }

        public static implicit operator LayerMask(int v)
        {
            return new LayerMask { mask = v };
        }

        public static int NameToLayer(string name)
        {
            return name == null ? -1 : Array.IndexOf(names, name);
        }

        public static string LayerToName(int layer)
        {
            return layer >= 0 && layer < 32 ? names[layer] ?? "" : "";
        }

        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (string n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0)
                {
                    m |= 1 << l;
                }
            }
            return m;
        }

        /// <summary>
        /// Unity's LayerMask has no such method, since its names come from project settings; a
        /// layer outside 0 to 31 throws IndexOutOfRangeException here.
        /// </summary>
        public static void SetLayerName(int layer, string name)
        {
            names[layer] = name;
        }
    }
}
