// Stand-in for UnityEngine.LayerMask (Unity engine): layer bit masks; Unity's built-in layer names and, as user layers 8 and 9, the two project layers the game's code names (Interactibles, Buildings).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        private static readonly string[] builtInLayers = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "Interactibles", "Buildings" };

        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };

        // -1 for a name that is not a layer, as in Unity.
        public static int NameToLayer(string layerName) => layerName == null ? -1 : Array.IndexOf(builtInLayers, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
