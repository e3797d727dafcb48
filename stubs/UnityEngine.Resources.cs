// Stand-in of the Unity engine's Resources folder, for building and running the project outside Unity: the host
// registers the assets under their paths, and Load returns them.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        /// <summary>The host puts an asset under a path (as a file under a Resources folder would be).</summary>
        public static void Register(string path, Object asset) => assets[path] = asset;

        /// <summary>Null when nothing of type T is registered under the path.</summary>
        public static T Load<T>(string path) where T : Object => assets.TryGetValue(path, out var asset) ? asset as T : null;
        public static Object Load(string path) => Load<Object>(path);
    }
}
