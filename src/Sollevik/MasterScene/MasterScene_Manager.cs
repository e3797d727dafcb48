using System;
using UnityEngine.SceneManagement;

namespace Sollevik.MasterScene
{
    /// <summary>
    /// Loads levels next to the master scene, which stays loaded, and tells when a level has
    /// finished loading.
    /// </summary>
    public static class MasterScene_Manager
    {
        public static event Action _onFinishedLoadingLevel;

        public static void LoadLevel(MasterScene_Selector level)
        {
            SceneManager.LoadScene(level.SceneName, LoadSceneMode.Additive);
            _onFinishedLoadingLevel?.Invoke();
        }
    }
}
