// Drives the game as the example does: a fresh scene, typed commands, the printed log.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Game
{
    /// <summary>
    /// Replaced on every Restart, so Log holds only what was printed since the last start.
    /// </summary>
    static StringWriter log = new StringWriter();

    /// <summary>What the game has printed since it started.</summary>
    public static string Log { get { return log.ToString(); } }

    /// <summary>Starts a fresh scene on fresh PlayerPrefs, set first to the given key/value pairs.</summary>
    public static void Start(params object[] prefs)
    {
        // Cleared first so that no test sees another test's prefs.
        PlayerPrefs.DeleteAll();
        // Pairs of key and value. An int goes to SetInt and any other value is cast to string. An
        // odd count throws at prefs[i + 1].
        for (int i = 0; i < prefs.Length; i += 2)
        {
            if (prefs[i + 1] is int n)
            {
                PlayerPrefs.SetInt((string)prefs[i], n);
            }
            else
            {
                PlayerPrefs.SetString((string)prefs[i], (string)prefs[i + 1]);
            }
        }
        Restart();
    }

    /// <summary>Starts the scene again on the PlayerPrefs as they are.</summary>
    public static void Restart()
    {
        // The check-in's time request goes to a closed local port unless a test points it at the time server.
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:9");
        log = new StringWriter();
        Console.SetOut(log);
        // The same seed on every start, so random draws repeat from run to run.
        UnityEngine.Random.InitState(1);
        Scene.Load(null);
    }

    /// <summary>Runs typed commands, one a line, and returns what they printed.</summary>
    public static string Do(params string[] commands)
    {
        // Commands that print nothing are dropped before the join.
        return string.Join("\n", commands.Select(Commands.Run).Where(o => o != ""));
    }

    public static string Show(string path)
    {
        return Commands.Run("show " + path);
    }

    public static bool Active(string path)
    {
        Transform t = Commands.Find(path);
        // A path that is not found counts as inactive.
        return t != null && t.gameObject.activeInHierarchy;
    }

    /// <summary>Starts stubs/timeserver.py on a free port; the proxy address to point the game's HTTP at.</summary>
    public static Process TimeServer(out string proxy)
    {
        // Port 0 lets the OS pick a free port. The listener is stopped again so the Python server
        // can bind it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        string root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Game.sln")))
        {
            // GetDirectoryName of "/a/b/" returns "/a/b", so the trailing slash is trimmed to
            // really go up one level.
            root = Path.GetDirectoryName(root.TrimEnd('/'));
        }
        Process server = Process.Start("python3", Path.Combine(root, "stubs", "timeserver.py") + " " + port);
        proxy = "http://127.0.0.1:" + port;
        // Polls up to 100 × 50 ms = 5 s for the server to accept connections, then returns either
        // way.
        for (int i = 0; i < 100; i++)
        {
            try
            {
                new TcpClient("127.0.0.1", port).Dispose();
                break;
            }
            catch (SocketException)
            {
                System.Threading.Thread.Sleep(50);
            }
        }
        return server;
    }

    public const string Chat = "Canvas/Chat/ChatGo(Clone)";
}
