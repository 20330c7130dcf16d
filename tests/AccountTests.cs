/*
 * Each test drives a game process through its login and registration panels by typed commands,
 * against the account server of the shared "servers" collection, then reads the state back with
 * Show. Register queues the whole form in one batch, so a test sees its outcome only through the
 * Show calls that follow it. Some tests start a second game on the first one's data directory,
 * which tests whether the sign-in is kept. The expected texts are the exact strings the game
 * prints, most of them in French.
 */
using System.IO;
using Xunit;

/// <summary>Register, log in, auto-login and log out through the Login and Menu scenes and the account API stand-in.</summary>
[Collection("servers")]
public class AccountTests
{
    readonly Servers servers;

    public AccountTests(Servers servers) => this.servers = servers;

    internal static Host Register(Host host, string name, string password, string confirm = null)
    {
        // The closing "wait 1" leaves time for the server's answer before any Show. With confirm
        // left null the confirmation repeats the password, so only a test that passes confirm gets
        // mismatching passwords.
        host.Send("wait 0.1", "click RegisterButton", "type RegisterUsername " + name, "type RegisterPassword " + password,
            "type RegisterConfirmPassword " + (confirm ?? password), "click RegisterSubmit", "wait 1");
        return host;
    }

    /// <summary>
    /// Builds the fragment that Show prints for the greeting label, quotes included, e.g.
    /// text="Connecté en tant que nora".
    /// </summary>
    static string Greeting(string name) => $"text=\"Connecté en tant que {name}\"";

    [Fact]
    public void RegisteringLogsInAndTheMenuGreetsTheName()
    {
        using var host = Register(servers.Game(), "nora", "secret");
        Assert.Contains(Greeting("nora"), host.Show("Username"));
        Assert.Contains("interactable=True", host.Show("Logout"));
        // Registering writes a hash_code entry into PlayerPrefs.json under the game's data
        // directory; the auto-login test depends on it.
        Assert.Contains("hash_code", File.ReadAllText(Path.Combine(host.Data, "PlayerPrefs.json")));
    }

    [Fact]
    public void ATakenNameIsRefused()
    {
        // The first game's Show waits until the name is registered, and disposing it ends that
        // process before the second game asks for the same name.
        using (var first = Register(servers.Game(), "taken", "one")) Assert.Contains(Greeting("taken"), first.Show("Username"));
        using var host = Register(servers.Game(), "taken", "two");
        Assert.Contains("text=\"Un compte utilise déjà ce pseudo\"", host.Show("RegisterError"));
    }

    [Fact]
    public void LogInWithTheRightPasswordOnly()
    {
        // Show is called only to wait until the registration has gone through.
        using (var first = Register(servers.Game(), "lena", "right")) first.Show("Username");
        using var host = servers.Game();
        host.Send("wait 0.1", "click LoginButton", "type LoginUsername lena", "type LoginPassword wrong", "click LoginSubmit", "wait 1");
        Assert.Contains("text=\"Nom d'utilisateur ou mot de passe incorrect\"", host.Show("LoginError"));
        // The username field keeps "lena", so only the password is typed again.
        host.Send("type LoginPassword right", "click LoginSubmit", "wait 1");
        Assert.Contains(Greeting("lena"), host.Show("Username"));
    }

    [Fact]
    public void EmptyFieldsAndDifferentPasswordsAreRefusedBeforeAsking()
    {
        using var host = Register(servers.Game(), "", "secret");
        Assert.Contains("text=\"Veuillez entrer un nom d'utilisateur et un mot de passe\"", host.Show("RegisterError"));
        // The password field still holds "secret" from Register, so the new confirmation no longer
        // matches it.
        host.Send("type RegisterUsername mia", "type RegisterConfirmPassword other", "click RegisterSubmit", "wait 1");
        Assert.Contains("text=\"Les deux mots de passe ne correspondent pas\"", host.Show("RegisterError"));
        // The login panel answers an empty form with an English message, unlike the French
        // registration errors.
        host.Send("click RegisterBack", "click LoginButton", "click LoginSubmit");
        Assert.Contains("text=\"Please enter both username and password.\"", host.Show("LoginError"));
    }

    [Fact]
    public void TheNextStartLogsInWithTheSavedHashCode()
    {
        string data;
        using (var first = Register(servers.Game(), "otto", "secret"))
        {
            first.Show("Username");
            // Quit must end the process within 20 seconds before a new game is started on the same
            // data directory.
            Assert.True(first.Quit());
            data = first.Data;
        }
        using var host = servers.Game(data).Send("wait 1");
        Assert.Contains(Greeting("otto"), host.Show("Username"));
    }

    [Fact]
    public void LoggingOutForgetsTheSignIn()
    {
        string data;
        using (var first = Register(servers.Game(), "ivan", "secret"))
        {
            first.Send("click Logout", "wait 0.2");
            Assert.Contains("MainPanel active", first.Show("MainPanel"));
            Assert.True(first.Quit());
            data = first.Data;
        }
        using var host = servers.Game(data).Send("wait 1");
        Assert.Contains("MainPanel active", host.Show("MainPanel"));
        // After logging out, the file still holds the key but with a null value, and the next
        // start stays on the main panel.
        Assert.Contains("\"hash_code\":null", File.ReadAllText(Path.Combine(data, "PlayerPrefs.json")));
    }
}
