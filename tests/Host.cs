/*
 * Host runs the example game as a separate dotnet process on its own data directory, writes
 * commands to its standard input and collects its standard output into a buffer. Send only queues
 * commands; Expect then waits for text in the output and moves a mark past it, so each printed
 * line is matched at most once and the calls have to follow the order in which the game prints.
 * Show relies on this: it asks for a missing object right after the real one, and the "no object
 * named ShowEnd" answer marks where the output about the real one ends. MenuOffline and NewWorld
 * chain these calls into the usual first steps, and Dispose kills a game that is still running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit.Sdk;

/// <summary>The example host run as a user runs it: one process a game, commands on its standard input.</summary>
public sealed class Host : IDisposable
{
    // No account server: the web API's address points at a closed port of this machine.
    public const string Offline = "https://game-server.example=http://127.0.0.1:9";

    readonly Process process;
    readonly StringBuilder output = new();
    /// <summary>
    /// Index in the output just past the last text that Expect found; searches start here.
    /// </summary>
    int mark;

    public readonly string Data;

    public Host(string data = null, string redirect = Offline)
    {
        Data = data ?? Directory.CreateTempSubdirectory().FullName;
        var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
        foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "Example.dll"), "--data", Data })
            start.ArgumentList.Add(arg);
        // The game reads WEB_REDIRECT from its environment; each test can pass a different
        // redirect.
        start.Environment["WEB_REDIRECT"] = redirect;
        process = Process.Start(start);
        process.OutputDataReceived += (_, e) =>
        {
            // Output lines arrive on another thread, so every read and write of the buffer holds
            // this lock.
            lock (output) output.AppendLine(e.Data);
        };
        process.BeginOutputReadLine();
    }

    public string SaveFile(string world) => Path.Combine(Data, "saves", world + ".json");

    public Host Send(params string[] commands)
    {
        foreach (var command in commands)
            process.StandardInput.WriteLine(command);
        // Without the flush, commands could stay buffered and never reach the game.
        process.StandardInput.Flush();
        return this;
    }

    /// <summary>Waits for the text in what the game prints next, and returns what it printed up to there.</summary>
    public string Expect(string text, int seconds = 30)
    {
        var stopwatch = Stopwatch.StartNew();
        while (true)
        {
            lock (output)
            {
                var all = output.ToString();
                int at = all.IndexOf(text, mark, StringComparison.Ordinal);
                if (at >= 0)
                {
                    // The returned text runs from the old mark to the end of the match, the
                    // expected text included.
                    var seen = all[mark..(at + text.Length)];
                    mark = at + text.Length;
                    return seen;
                }
                // && binds tighter than ||: the search fails after the timeout, or one second
                // after the process has exited, which still leaves time for its last lines to be
                // read.
                if (stopwatch.Elapsed.TotalSeconds > seconds || process.HasExited && stopwatch.Elapsed.TotalSeconds > 1)
                    throw new XunitException($"'{text}' was not printed; the game printed:\n{all[mark..]}");
            }
            Thread.Sleep(20);
        }
    }

    /// <summary>Shows an object and returns what was printed about it.</summary>
    public string Show(string obj)
    {
        // The game prints its answer about obj before it answers about ShowEnd, so everything up
        // to "no object named ShowEnd" concerns obj.
        Send("show " + obj, "show ShowEnd");
        return Expect("no object named ShowEnd");
    }

    public Host MenuOffline()
    {
        Send("wait 0.1", "click LoginButton", "type LoginUsername ann", "type LoginPassword secret", "click LoginSubmit", "wait 0.5", "show MainMenu");
        // Waiting here means that a later Show or Expect starts after the menu has opened.
        Expect("MainMenu active");
        return this;
    }

    public Host NewWorld(string name)
    {
        MenuOffline().Send("click NewWorld", "wait 0.1", "type worldName " + name, "click CreateWorld", "wait 1", "show Player(Clone)");
        Expect("Player(Clone) active");
        return this;
    }

    public bool Quit(int seconds = 20)
    {
        Send("quit");
        // WaitForExit returns false if the game is still running when the time is up.
        return process.WaitForExit(seconds * 1000);
    }

    public bool Exited(int seconds) => process.WaitForExit(seconds * 1000);

    public void Dispose()
    {
        // Waiting after the kill means the process is gone, and its files are no longer in use,
        // once a test's using block ends.
        if (!process.HasExited) process.Kill();
        process.WaitForExit();
    }
}
