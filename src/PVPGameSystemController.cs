using UnityEngine;

/// <summary>
/// Runs the PvP match on the client: the lobby sets the seed on its level generator and initializes it to build the
/// arena.
/// </summary>
public class PVPGameSystemController : MonoBehaviour
{
    public static PVPGameSystemController Instance;

    public ProceduralLevelGenerator LevelGenerator;

    /// <summary>
    /// True once the arena of the last Initialize has been generated.
    /// </summary>
    public bool IsFinished => LevelGenerator.IsFinished;

    private void Awake()
    {
        Instance = this;
    }

    public void Initialize()
    {
        LevelGenerator.Initialize();
    }
}
