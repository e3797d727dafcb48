/// <summary>
/// A kill as the server reports it to the kill feed.
/// </summary>
[System.Serializable]
public struct KillFeedPacket
{
    public string Killer;
    public string Victim;
    public string KillType;
    public float Damage;
    public int KillStreak;
}
