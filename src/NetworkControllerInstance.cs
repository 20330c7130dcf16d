/// <summary>
/// Pairs a username with the NetworkController spawned to represent that player.
/// </summary>
public class NetworkControllerInstance
{
    public readonly string username;

    public NetworkController networkController;

    public NetworkControllerInstance(string _username)
    {
        username = _username;
    }
}
