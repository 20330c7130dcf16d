/*
 * These tests register an account, open the multiplayer menu and reach a game server from the
 * shared "servers" collection, whose description reads "Serveur de test". ServerMenu types the
 * address and fetches the server; Joined then joins it and checks that the player starts at (100,
 * 100). Two games can join the same server, and each one's Show output reveals what it knows of
 * the other player.
 */
using System.IO;
using Xunit;
using static GameTests;

/// <summary>Find, join and play together, through the example's scenes and the game server stand-in.</summary>
[Collection("servers")]
public class MultiplayerTests
{
    readonly Servers servers;

    public MultiplayerTests(Servers servers) => this.servers = servers;

    Host ServerMenu(string name, string address = "127.0.0.1")
    {
        var host = AccountTests.Register(servers.Game(), name, "secret");
        // FetchServer starts the request; the caller waits before the description or the join
        // button show its result.
        host.Send("click Multiplayer", "type ServerIP " + address, "click FetchServer");
        return host;
    }

    Host Joined(string name)
    {
        // Half a second for the ping answer, then two seconds to join and build the server's
        // world.
        var host = ServerMenu(name).Send("wait 0.5", "click JoinServer", "wait 2");
        Assert.Equal((100, 100), Position(host.Show("Player(Clone)"), "Player(Clone)"));
        return host;
    }

    [Fact]
    public void FindingTheServerShowsItsDescriptionAndAllowsJoining()
    {
        using var host = ServerMenu("finder").Send("wait 0.5");
        Assert.Contains("text=\"Serveur de test\"", host.Show("ServerDescription"));
        Assert.Contains("interactable=True", host.Show("JoinServer"));
    }

    [Fact]
    public void ABadAddressIsRefused()
    {
        // An address that does not parse is refused at once, in red, and joining stays disabled.
        using var host = ServerMenu("typo", "not-an-address");
        Assert.Contains("text=\"Adresse IP invalide\", color=RGBA(1.000, 0.000, 0.000", host.Show("ServerDescription"));
        Assert.Contains("interactable=False", host.Show("JoinServer"));
    }

    [Fact]
    public void NoAnswerIsServerNotFoundAfterFiveSeconds()
    {
        using var host = ServerMenu("lonely", "127.0.0.2").Send("wait 4.5");
        Assert.Contains("text=\"Pinging server... (0.5s remaining)\"", host.Show("ServerDescription"));
        host.Send("wait 0.6");
        Assert.Contains("text=\"Server not found\"", host.Show("ServerDescription"));
        Assert.Contains("interactable=False", host.Show("JoinServer"));
    }

    [Fact]
    public void JoiningPlaysTheServersWorldWithoutSaving()
    {
        using var host = Joined("joiner");
        // The joined world takes the server's map size of 150 and seed 3.
        Assert.Contains("mapSize=150,", host.Show("TransmittedDataManager"));
        Assert.Contains("seed=3,", host.Show("TransmittedDataManager"));
        // Waiting 5.5 seconds passes the single-player auto save interval, yet no save is printed
        // and no file is written.
        host.Send("wait 5.5");
        Assert.DoesNotContain("Auto save!", host.Show("Player(Clone)"));
        Assert.Empty(Directory.GetFiles(Path.Combine(host.Data, "saves")));

        // The players' state sent again puts the own player on its cell, not that far further.
        host.Send("key d", "wait 0.6", "set TransmittedDataManager messageToSend get_players_state", "set TransmittedDataManager send true", "wait 0.5");
        Assert.Equal((101, 100), Position(host.Show("Player(Clone)"), "Player(Clone)"));
        Assert.True(host.Quit());
    }

    [Fact]
    public void TwoPlayersSeeEachOtherJumpAndLeave()
    {
        using var first = Joined("alpha");
        using var second = Joined("beta");
        Assert.Equal((100, 100), Position(second.Show("RemotePlayer(Clone)"), "RemotePlayer(Clone)"));
        // The first game needs a moment to learn that the second one has joined.
        first.Send("wait 0.2");
        Assert.Equal((100, 100), Position(first.Show("RemotePlayer(Clone)"), "RemotePlayer(Clone)"));

        first.Send("key d", "wait 0.6");
        Assert.Equal((101, 100), Position(first.Show("Player(Clone)"), "Player(Clone)"));
        // The step right reaches the other game through the server, which shows the remote player
        // on the new cell.
        second.Send("wait 0.6");
        Assert.Equal((101, 100), Position(second.Show("RemotePlayer(Clone)"), "RemotePlayer(Clone)"));

        Assert.True(first.Quit());
        // Once the first game quits, the second game removes its remote player.
        second.Send("wait 0.2");
        Assert.Contains("no object named RemotePlayer(Clone)", second.Show("RemotePlayer(Clone)"));
    }

    [Fact]
    public void TheInspectorSendsADebugMessage()
    {
        using var host = AccountTests.Register(servers.Game(), "debugger", "secret");
        // Setting send to true makes TransmittedDataManager send the "ping" message and turn the
        // switch back off; the server's answer then fills the description even though the menu did
        // not fetch it.
        host.Send("set TransmittedDataManager messageToSend ping", "set TransmittedDataManager send true", "wait 0.5");
        Assert.Contains("send=False", host.Show("TransmittedDataManager"));
        Assert.Contains("text=\"Serveur de test\"", host.Show("ServerDescription"));
    }
}
