/// <summary>
/// The server's record of one connected client.
/// </summary>
public class ServerClient : IUserInformationProvider
{
    public bool IsReady => UserInformation != null;
    public ServerUserInformation UserInformation { get; set; }
}
