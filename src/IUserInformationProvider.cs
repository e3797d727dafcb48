/// <summary>
/// Exposes a read-only readiness flag together with the server user information.
/// </summary>
public interface IUserInformationProvider
{
    // Properties
    bool IsReady { get; }
    ServerUserInformation UserInformation { get; }
}
