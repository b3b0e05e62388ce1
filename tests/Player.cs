using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

/// <summary>A copy of the game (the example) in a process of its own, as a player runs it: commands in, its log out.</summary>
sealed class Player : IDisposable
{
    /// <summary>
    /// Goes up from tests/bin/&lt;configuration&gt;/&lt;framework&gt;/ to the repository root.
    /// </summary>
    static readonly string Repo = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
    /// <summary>The version server's address, serving stubs/version-server's version.html.</summary>
    public static readonly string VersionUrl = Serve(File.ReadAllText(Path.Combine(Repo, "stubs/version-server/virtual_school/version.html")));
    readonly Process process;
    readonly StringBuilder log = new();

    public Player(string steamUser, string versionUrl = null, string lang = "en_US.UTF-8", string home = null)
    {
        var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "example.dll")) { RedirectStandardInput = true, RedirectStandardOutput = true };
        // The inherited STEAM_USER is dropped, so passing null starts the game without Steam.
        info.Environment.Remove("STEAM_USER");
        if (steamUser != null) info.Environment["STEAM_USER"] = steamUser;
        info.Environment["VERSION_URL"] = versionUrl ?? VersionUrl;
        info.Environment["LANG"] = lang;
        // Each player gets a fresh HOME unless one is given.
        info.Environment["HOME"] = home ?? Directory.CreateTempSubdirectory().FullName;
        process = Process.Start(info);
        // This runs on another thread, hence the lock. At the end of output, Data is null and only
        // adds an empty line.
        process.OutputDataReceived += (_, e) => { lock (log) log.AppendLine(e.Data); };
        process.BeginOutputReadLine();
    }

    /// <summary>A name of its own for each test's player, so that tests run side by side.</summary>
    public static string User(string name) => name + Guid.NewGuid().ToString("N")[..6];

    public string Log { get { lock (log) return log.ToString(); } }
    /// <summary>
    /// Waits up to 10 s for the process to end.
    /// </summary>
    public bool HasExited => process.WaitForExit(10000);
    public void Send(params string[] commands) { foreach (var c in commands) process.StandardInput.WriteLine(c); }

    /// <summary>Waits until the log, from offset `from`, holds `text`; returns that part of the log.</summary>
    public string WaitFor(string text, int from = 0)
    {
        // Polls every 50 ms for up to 30 s.
        for (var end = DateTime.Now.AddSeconds(30); DateTime.Now < end; Thread.Sleep(50))
            if (Log[from..] is var part && part.Contains(text)) return part;
        throw new TimeoutException($"no \"{text}\" in:\n{Log[from..]}");
    }

    /// <summary>What the player sees on the next frame.</summary>
    public string Screen()
    {
        // Only output after this command counts, so an earlier screen can't satisfy the wait.
        var from = Log.Length;
        Send("screen");
        // The cursor line is taken as the end of the screen print.
        return WaitFor("cursor visible=", from);
    }

    /// <summary>Looks at the screen until it shows `text`.</summary>
    public string ScreenWith(string text)
    {
        for (var end = DateTime.Now.AddSeconds(30); DateTime.Now < end; Thread.Sleep(100))
            if (Screen() is var screen && screen.Contains(text)) return screen;
        throw new TimeoutException($"no \"{text}\" on screen:\n{Log}");
    }

    /// <summary>The room's ID that the in-game menu shows.</summary>
    public string RoomId()
    {
        ScreenWith("ChooseCharacter");
        Send("key Escape");
        var screen = ScreenWith("RoomID [Text \"ID: ");
        Send("key Escape");
        // The ID runs from the prefix to the next quote.
        return screen.Split("RoomID [Text \"ID: ")[1].Split('"')[0];
    }

    /// <summary>alice creates a room; `roomId` is its ID.</summary>
    public static Player Host(out string roomId, string home = null)
    {
        var alice = new Player(User("alice"), home: home);
        alice.ScreenWith("CreateRoom");
        alice.Send("click CreateRoom");
        roomId = alice.RoomId();
        return alice;
    }

    public void Join(string roomId)
    {
        ScreenWith("JoinRoom");
        Send($"set InputField - Join Room={roomId}", "click JoinRoom");
    }

    /// <summary>alice creates a room and takes avatar 1; bob, whose system writes decimals with a comma, joins it and takes avatar 2.</summary>
    public static Player Room(out Player bob, string home = null)
    {
        var alice = Host(out var roomId, home);
        alice.Send("click Character1");
        // bob's de_DE locale makes any culture-dependent number formatting in the sync show up.
        bob = new Player(User("bob"), lang: "de_DE.UTF-8");
        bob.Join(roomId);
        bob.ScreenWith("ChooseCharacter");
        bob.Send("click Character2");
        alice.ScreenWith("Nickname [Text \"bob");
        bob.ScreenWith("Nickname [Text \"alice");
        return alice;
    }

    /// <summary>The end of input ends the game, which leaves its room.</summary>
    public void Dispose()
    {
        // Closing input ends the game. If it has not exited after 5 s, it is killed.
        process.StandardInput.Close();
        if (!process.WaitForExit(5000)) process.Kill();
    }

    /// <summary>An HTTP server on this machine that answers every request with `body`; returns its version address.</summary>
    public static string Serve(string body)
    {
        // Port 0 lets the system pick a free port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                using var client = await listener.AcceptTcpClientAsync();
                var stream = client.GetStream();
                // One read, of up to 8192 bytes, takes in the request unparsed; every request gets
                // the same answer.
                await stream.ReadAsync(new byte[8192]);
                // Content-Length counts UTF-8 bytes, not characters.
                await stream.WriteAsync(Encoding.UTF8.GetBytes($"HTTP/1.1 200 OK\r\nContent-Length: {Encoding.UTF8.GetByteCount(body)}\r\nConnection: close\r\n\r\n{body}"));
            }
        });
        return $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/virtual_school/version.html";
    }
}
