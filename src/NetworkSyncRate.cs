/// <summary>
/// How often a networked child object is synchronized.
/// </summary>
public enum NetworkSyncRate
{
    Never,
    Low,
    Medium,
    High
}
