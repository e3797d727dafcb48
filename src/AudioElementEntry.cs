/// <summary>
/// A list of audio element entries to be used in the game.
/// The entries are organized into categories: UI, Sound, and Voice.
/// Each entry is represented by an enum value starting from 0.
/// This list can be expanded as needed to include more audio elements
/// in the game.
/// </summary>
public enum AudioElementEntry
{
    /// <summary>
    /// Values run contiguously from zero across categories, so inserting an entry shifts every
    /// later number.
    /// </summary>
    UI_1        = 0,

    Sound_2     = 1, 
    Sound_3     = 2, 
    Sound_4     = 3, 
    Sound_5     = 4, 
    Sound_6     = 5, 
    Sound_7     = 6, 
    Sound_8     = 7,
    Sound_9     = 8,
    Sound_10    = 9,

    /// <summary>
    /// Voice entries continue the shared numbering at ten rather than restarting.
    /// </summary>
    Voice_1     = 10, 
    Voice_2     = 11, 
    Voice_3     = 12, 
    Voice_4     = 13, 
    Voice_5     = 14
}
