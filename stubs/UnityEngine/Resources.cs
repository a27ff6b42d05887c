// Stand-in for UnityEngine.Resources (Unity engine): game data assets registered by folder (by the start or the tests), loaded with LoadAll.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, List<Object>> folders = new Dictionary<string, List<Object>>();

        public static void Register(string folder, Object asset)
        {
            folder = folder.Trim('/');
            if (!folders.TryGetValue(folder, out var list)) folders[folder] = list = new List<Object>();
            list.Add(asset);
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var found = new List<T>();
            if (folders.TryGetValue(path.Trim('/'), out var list))
                foreach (var o in list) if (o is T t) found.Add(t);
            return found.ToArray();
        }
    }
}
