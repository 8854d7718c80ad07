using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>Starts the game as the host does, on a fresh engine, server and database.</summary>
static class Play
{
    /// <summary>
    /// Found once, when Play is first used. If no seed file exists, that first use fails.
    /// </summary>
    public static readonly string Seed = FindSeed();

    static string FindSeed()
    {
        // Walks from the test binary's directory up through each parent until one holds
        // data/database.json.
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            var seed = Path.Combine(dir.FullName, "data", "database.json");
            if (File.Exists(seed)) return seed;
        }
        throw new FileNotFoundException("data/database.json");
    }

    /// <summary>The shipped seed, with the changes given as path and JSON value pairs.</summary>
    public static string SeedWith(params (string path, string json)[] changes)
    {
        // Each path must name an existing token in the seed. The result goes to a new temp file
        // with a unique name, so the shipped seed is never changed.
        var root = JObject.Parse(File.ReadAllText(Seed));
        foreach (var (path, json) in changes) root.SelectToken(path).Replace(JToken.Parse(json));
        var file = Path.Combine(Path.GetTempPath(), "seed-" + Guid.NewGuid() + ".json");
        File.WriteAllText(file, root.ToString());
        return file;
    }

    public static void Fresh(string seed = null, string proxy = "http://127.0.0.1:9")
    {
        // The seed path becomes a file URI for the database to read. Unless Boot is given one, the
        // default proxy is used.
        Environment.SetEnvironmentVariable("FIREBASE_DATABASE_URL", new Uri(seed ?? Seed).AbsoluteUri);
        Environment.SetEnvironmentVariable("http_proxy", proxy);
        EngineLoop.Reset();
        PhotonNetwork.Reset();
        Firebase.Database.FirebaseDatabase.Reset();
        Facebook.Unity.FB.Reset();
        // A fixed seed makes random deals repeat from run to run.
        UnityEngine.Random.InitState(1);
    }

    /// <summary>Boots to the menu, with its cover gone.</summary>
    public static void Boot(string seed = null, string proxy = "http://127.0.0.1:9")
    {
        Fresh(seed, proxy);
        Layouts.Start();
        // The menu counts as ready once the loading screen's image no longer catches raycasts,
        // meaning its cover is gone.
        Assert.True(Settle(() => EngineLoop.ActiveScene == "Menu" && !Master.loadSceneManager.GetComponent<UnityEngine.UI.Image>().raycastTarget));
    }

    /// <summary>Steps frames, giving other threads time, until the condition holds (10 s at most).</summary>
    public static bool Settle(Func<bool> condition)
    {
        // The 10-second limit is wall-clock time, not engine time, and reaching it returns false
        // instead of throwing.
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            if (clock.Elapsed.TotalSeconds > 10) return false;
            EngineLoop.Step();
            Thread.Sleep(1);
        }
        return true;
    }

    public static GameObject Find(string name) { return EngineLoop.Find(name); }
    public static void Click(string name) { EngineLoop.Click(Find(name)); EngineLoop.Step(); }
    /// <summary>
    /// Both helpers hold the log's lock while scanning. Logged needs an exact whole-line match,
    /// while LoggedStart matches a prefix and skips null entries.
    /// </summary>
    public static bool Logged(string line) { lock (EngineLoop.Log) return EngineLoop.Log.Contains(line); }
    public static bool LoggedStart(string start) { lock (EngineLoop.Log) return EngineLoop.Log.Any(l => l != null && l.StartsWith(start)); }

    /// <summary>A loopback HTTP proxy that answers every request with 200 OK; its address.</summary>
    public static string Proxy()
    {
        // Port 0 lets the system pick a free port, which is returned in the address.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        new Thread(() =>
        {
            // Answers at most 20 connections, after which the background thread ends. Each request
            // is read once without parsing, and every reply is the same fixed 200 OK.
            for (int i = 0; i < 20; i++)
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                {
                    stream.Read(new byte[4096], 0, 4096);
                    var answer = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nok");
                    stream.Write(answer, 0, answer.Length);
                }
        }) { IsBackground = true }.Start();
        return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
    }
}
