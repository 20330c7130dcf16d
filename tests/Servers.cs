/*
 * Starts a game server process for tests on a loopback port nobody else is using, waits until it
 * says it is ready, and stops it on dispose. The xUnit "servers" collection makes one instance
 * shared by every test class in that collection. Tests use Redirect or Game to point a Host at the
 * local server.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

/// <summary>The server stand-in, run once for the tests that need an account or a game server.</summary>
public sealed class Servers : IDisposable
{
    readonly Process process;

    public readonly string Redirect;

    public Servers()
    {
        // Binding to port 0 makes the OS choose a free port. Stopping the listener right away
        // frees that port so the server can bind it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Redirect = $"https://game-server.example=http://127.0.0.1:{port}";
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "GameServer.dll"), "--http-port", port.ToString(), "--map-size", "150", "--seed", "3" })
            start.ArgumentList.Add(arg);
        process = Process.Start(start);
        // Blocks until the "Game server on" line appears, or until output ends.
        while (process.StandardOutput.ReadLine() is string line && !line.StartsWith("Game server on"))
        {
        }
        // Keeps reading the rest of the output so a full pipe never stalls the child process.
        process.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
    }

    public Host Game(string data = null) => new(data, Redirect);

    public void Dispose()
    {
        process.Kill();
        process.WaitForExit();
    }
}

[CollectionDefinition("servers")]
public class ServersCollection : ICollectionFixture<Servers>
{
}
