// Stand-in for Unity.VisualScripting (Visual Scripting package): the extension methods the scripts call.
using UnityEngine;

namespace Unity.VisualScripting
{
    public static class ComponentHolderExtensions
    {
        // Adds the component to the GameObject that holds this component.
        public static T AddComponent<T>(this Component component) where T : Component => component.gameObject.AddComponent<T>();
    }

    public static class ColorExtensions
    {
        // "RRGGBBAA" in upper-case hexadecimal.
        public static string ToHexString(this Color color)
        {
            return $"{ToByte(color.r):X2}{ToByte(color.g):X2}{ToByte(color.b):X2}{ToByte(color.a):X2}";
        }

        static int ToByte(float v) => Mathf.RoundToInt(Mathf.Clamp01(v) * 255f);
    }
}
