// Stand-in for Unity's UnityEngine.LayerMask (engine stand-in): Unity's built-in layers, and project layers numbered from 8 as first named.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        private static readonly Dictionary<string, int> s_Layers = new Dictionary<string, int>
        {
            { "Default", 0 },
            { "TransparentFX", 1 },
            { "Ignore Raycast", 2 },
            { "Water", 4 },
            { "UI", 5 }
        };

        public int value;

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            lock (s_Layers)
            {
                if (s_Layers.TryGetValue(layerName, out int layer))
                {
                    return layer;
                }
                // An unknown name is given the lowest free layer from 8 up and remembered, so
                // "Enemies" then "Pickups" become 8 and 9; Unity's NameToLayer returns -1 for a
                // name not set in the project.
                layer = 8;
                while (s_Layers.ContainsValue(layer))
                {
                    layer++;
                }
                if (layer > 31)
                {
                    return -1;
                }
                s_Layers[layerName] = layer;
                return layer;
            }
        }

        public static string LayerToName(int layer)
        {
            lock (s_Layers)
            {
                foreach (KeyValuePair<string, int> pair in s_Layers)
                {
                    if (pair.Value == layer)
                    {
                        return pair.Key;
                    }
                }
            }
            return "";
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer >= 0)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }

        public static implicit operator int(LayerMask mask) => mask.value;

        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };
    }
}
