// Runs the built example (or the master server stand-in) as a user does: typed lines in, screen text out.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class GameProcess : IDisposable
{
    public const string Master = "127.0.0.1:23467";
    readonly Process process;
    readonly BlockingCollection<string> lines = new BlockingCollection<string>();
    public readonly StringBuilder Log = new StringBuilder();

    GameProcess(string project, string assembly, string args)
    {
        string config = AppContext.BaseDirectory.Contains("/Release/") ? "Release" : "Debug";
        string root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "example", "Example.csproj"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
        string dll = Path.Combine(root, project, "bin", config, "net10.0", assembly + ".dll");
        ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + dll + "\" " + args)
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
        };
        info.Environment["MASTER_SERVER"] = Master;
        process = Process.Start(info);
        process.OutputDataReceived += (s, e) => { if (e.Data != null) lines.Add(e.Data); else lines.CompleteAdding(); };
        process.ErrorDataReceived += (s, e) => { if (e.Data != null) lines.Add(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
    }

    /// <summary>A game, started at its start menu.</summary>
    public static GameProcess Game() { return new GameProcess("example", "Example", ""); }

    /// <summary>A game that has confirmed this player name, at its start menu.</summary>
    public static GameProcess Named(string name)
    {
        GameProcess game = Game();
        game.Send("type NameInputField " + name, "click ConfirmNameButton");
        return game;
    }

    /// <summary>A game hosting as the named player with these host settings, at its lobby.</summary>
    public static GameProcess Host(string name, params string[] settings)
    {
        GameProcess game = Named(name);
        game.Send("click HostButton");
        game.Send(settings);
        game.Send("click CreateServerButton");
        game.WaitFor("level: Lobby");
        return game;
    }

    /// <summary>A game that has joined 127.0.0.1 by IP as the named player, at the given level.</summary>
    public static GameProcess Joined(string name, string level = "Lobby")
    {
        GameProcess game = Named(name);
        game.Send("click DirectConnectionButton", "type IPInputField 127.0.0.1", "click ConfirmConnectButton");
        game.WaitFor("level: " + level);
        return game;
    }

    /// <summary>The master server stand-in on the tests' port, once it listens.</summary>
    public static GameProcess MasterServer()
    {
        GameProcess master = new GameProcess("stubs/MasterServer", "MasterServer", Master.Split(':')[1]);
        master.ReadUntil(l => l.Contains("listening"), 20);
        return master;
    }

    public void Send(params string[] commands)
    {
        foreach (string c in commands) process.StandardInput.WriteLine(c);
        process.StandardInput.Flush();
    }

    /// <summary>Runs frames until the screen shows the text (right after the given commands); fails if it does not.</summary>
    public void WaitFor(string text, float seconds = 10, params string[] after)
    {
        Send(after.Append("waitfor " + text + " " + seconds).ToArray());
        string result = ReadUntil(l => l == "found: " + text || l == "timed out: " + text, seconds + 30);
        Assert.True(result == "found: " + text, "timed out waiting for '" + text + "'\n" + (process.HasExited ? Log.ToString() : Show()));
    }

    /// <summary>The screen as `show` prints it.</summary>
    public string Show()
    {
        Send("show");
        StringBuilder screen = new StringBuilder();
        string line = ReadUntil(l => l.StartsWith("level: "), 30);
        while (line != null && line != "end of screen")
        {
            screen.AppendLine(line);
            line = ReadUntil(l => true, 30);
        }
        return screen.ToString();
    }

    /// <summary>Waits for the process to end by itself.</summary>
    public bool Exited(int seconds) { return process.WaitForExit(seconds * 1000); }

    string ReadUntil(Func<string, bool> match, float seconds)
    {
        DateTime end = DateTime.UtcNow.AddSeconds(seconds);
        string line;
        while (lines.TryTake(out line, TimeSpan.FromSeconds(Math.Max(0, (end - DateTime.UtcNow).TotalSeconds))))
        {
            Log.AppendLine(line);
            if (match(line)) return line;
        }
        return null;
    }

    public void Dispose()
    {
        try { Send("quit"); } catch (IOException) { }
        if (!process.WaitForExit(5000)) process.Kill(true);
    }
}
