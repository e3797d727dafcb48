/// <summary>
/// What the server knows about a client's user.
/// </summary>
[System.Serializable]
public class ServerUserInformation
{
    public string Username;
}
