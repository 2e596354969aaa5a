using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using GameServer;
using LastHero.Network;
using LastHero.Start;
using UnityEngine;
using UnityEngine.SceneManagement;

// The game as start/ joins it, against the server stand-in on a free loopback port, with a fresh data folder.
public sealed class Session : IDisposable
{
    public readonly Server Server;
    public readonly Game Game;
    readonly string _data = Path.Combine(Path.GetTempPath(), "lasthero-test-" + Guid.NewGuid().ToString("N"));
    readonly List<string> _requests = new List<string>();

    // prepare sets the server's switches before the game starts. The account has finished the tutorial unless newAccount.
    public Session(bool serverUp = true, Action<Server> prepare = null, bool newAccount = false)
    {
        // a new start of the app: the statics it keeps between scenes start over
        typeof(PalaceLevelupManager).GetField("_lastLevel", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0);
        typeof(Palace).GetField("_constructorData", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        Server = new Server(FreePort());
        if (!newAccount)
        {
            Server.Account.parameters["tutComplete"] = "1";
        }
        prepare?.Invoke(Server);
        Server.Log = line =>
        {
            lock (_requests)
            {
                _requests.Add(line);
            }
        };
        if (serverUp)
        {
            Server.Start();
        }
        Game = Game.Boot(Server.ConfigUrl, _data);
    }

    // "METHOD path status" of each request the server answered, in order.
    public List<string> Requests
    {
        get
        {
            lock (_requests)
            {
                return _requests.ToList();
            }
        }
    }

    public string Scene => SceneManager.GetActiveScene().name;

    // The lines of Game.Screen(), trimmed.
    public List<string> ScreenLines()
    {
        return Game.Screen().Split('\n').Select(line => line.Trim()).ToList();
    }

    // The scene is loaded with the account's data and the shutter is out of the way.
    public bool Shows(string scene)
    {
        return Scene == scene && GameManager.Instance != null && NetworkManager.IsLoaded && Game.Find("ShutterImage") == null;
    }

    // Game time runs here much faster than real time, so waits on the server's answers allow plenty of it.
    public const float AnswerTime = 120f;

    public bool WaitUntil(Func<bool> condition)
    {
        return Game.WaitUntil(condition, AnswerTime);
    }

    public void WaitFor(string scene)
    {
        Xunit.Assert.True(WaitUntil(() => Shows(scene)), "Not in " + scene + ". Screen:\n" + Game.Screen() + "\nLog:\n" + string.Join("\n", Game.Log.TakeLast(30)));
    }

    public void Dispose()
    {
        Server.Stop();
        PlayerLoop.Reset();
        try
        {
            Directory.Delete(_data, true);
        }
        catch (IOException)
        {
        }
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
