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
        // The fields are reached by name through reflection, so renaming them in the game breaks
        // every session here.
        typeof(Palace).GetField("_constructorData", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        Server = new Server(FreePort());
        if (!newAccount)
        {
            // "tutComplete" set to "1" skips the tutorial.
            Server.Account.parameters["tutComplete"] = "1";
        }
        prepare?.Invoke(Server);
        // The log is set after prepare, so only the game's requests are recorded. The lock is
        // there because Requests reads the list while the server adds to it.
        Server.Log = line =>
        {
            lock (_requests)
            {
                _requests.Add(line);
            }
        };
        // With serverUp false the game boots with nothing answering on the port.
        if (serverUp)
        {
            Server.Start();
        }
        // The game boots last, so the server's switches, log and listener are all in place first.
        Game = Game.Boot(Server.ConfigUrl, _data);
    }

    // Boots for the account as prepared, then taps the way from the palace to a scene.
    public static Session Goto(string button, string scene, Action<Account> prepare = null)
    {
        var session = new Session(prepare: server => prepare?.Invoke(server.Account));
        session.WaitFor("PalaceScene");
        session.Game.Tap(button);
        session.WaitFor(scene);
        return session;
    }

    // "METHOD path status" of each request the server answered, in order.
    public List<string> Requests
    {
        get
        {
            lock (_requests)
            {
                // A copy is returned, so callers can enumerate it while the server keeps adding.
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
        // The server stops and the player loop resets before the data folder goes. A delete that
        // fails on files still in use is ignored.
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
        // Port 0 lets the system pick a free port. The listener is stopped so the server can bind
        // that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}

// The content's ids the tests use (src/Content/*.json, and the seed's simple room).
static class Ids
{
    public const string Wheat = "229b2ecc-e773-d1d4-698b-de7458f421f1";
    public const string Flour = "aed0d7d4-6673-5210-9198-58179d358d70";
    public const string Fistman = "9cccc090-2ff4-5682-8d55-93882823d365";
    public const string Arena = "ef43dab2-6a26-541d-bc0b-2a6478f5f781";
    public const string ShootingRange = "faff717a-2262-512b-88ba-d989250d2787";
    public const string Mission1 = "75095339-86ee-5264-a25c-6fa1e700b789";
    public const string Mission2 = "4664c290-b8b4-5724-9bda-782b23e585b8";
    public const string Mission3 = "9f874106-146d-51bc-b081-42b399aecba9";
    public const string Mission4 = "19e21b4f-d232-593d-8d2b-6f926e75eebe";
    public const string GoldenChest = "ca97d27f-e697-52d9-b37e-51e9577125a3";
    public const string SimpleRoom = "00000003-0000-4000-8000-000000000000";
    public const string Door = "61cd8a1c-ccbf-5755-a7f5-39a9b8b3b8b6";
    public const string Table = "e1e5a66b-7a52-5bf2-ab32-45fb5b43a603";
    public const string Mill = "025ba460-40c9-5b61-b355-46e8b60ea22a";
    public const string StorageRoom = "fd6d2025-433e-5b50-a53e-d71d27272f6e";
    public const string Chandelier = "e46a2dac-5512-56a7-9dc9-990e8807c594";
}
