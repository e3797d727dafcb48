using System;

namespace Sollevik.MasterScene
{
    /// <summary>
    /// Picks a scene in the inspector for the MasterScene_Manager to load.
    /// </summary>
    [Serializable]
    public class MasterScene_Selector
    {
        public string SceneName;
    }
}
