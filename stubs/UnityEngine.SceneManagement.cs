// Stand-in of the Unity engine's scene management, for building and running the project outside Unity. Engine scenes
// are not written here: the host registers how each scene's objects are built, and loading the scene builds them next
// to the objects already there (additive loading, the only mode used).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Additive = 1 }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        /// <summary>How each scene's objects are built, by scene name; the host fills it.</summary>
        public static readonly Dictionary<string, Action> Builders = new Dictionary<string, Action>();
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager() { Engine.ResetHooks += Builders.Clear; }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (!Builders.TryGetValue(sceneName ?? "", out var build))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            build();
            sceneLoaded?.Invoke(new Scene { name = sceneName }, mode);
        }
    }
}
