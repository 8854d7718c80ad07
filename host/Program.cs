using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: builds the boot scene, runs the player loop until the menu is up, then reads typed
/// commands that stand in for the player's touches and keys and for the menu's own buttons.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        // The settings that the README names, where the start command left them out: the seed that
        // ships with the game, and a loopback proxy, so that no request leaves this machine.
        if (Environment.GetEnvironmentVariable("FIREBASE_DATABASE_URL") == null)
            Environment.SetEnvironmentVariable("FIREBASE_DATABASE_URL", new Uri(Path.Combine(AppContext.BaseDirectory, "data", "database.json")).AbsoluteUri);
        if (Environment.GetEnvironmentVariable("http_proxy") == null)
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:9");
        Layouts.Start();
        // The database answers on other threads, so the boot waits in real time as well.
        var clock = Stopwatch.StartNew();
        while (EngineLoop.ActiveScene != "Menu" && clock.Elapsed.TotalSeconds < 30)
        {
            EngineLoop.Step();
            Thread.Sleep(1);
        }
        EngineLoop.Run(1);
        Console.WriteLine(Show("Menu"));
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim() == "quit") break;
            if (line.Trim().Length == 0) continue;
            var reply = Command(line.Trim());
            if (reply.Length > 0) Console.WriteLine(reply);
        }
    }

    /// <summary>Carries out one command and says what there is to say about it.</summary>
    public static string Command(string line)
    {
        var parts = line.Split(new[] { ' ' }, 2);
        var rest = parts.Length > 1 ? parts[1] : "";
        GameObject target;
        switch (parts[0])
        {
            case "click":
                if ((target = Live(rest)) == null) return "no active object named " + rest;
                EngineLoop.Click(target);
                break;
            case "type":
                // Names hold spaces: the longest leading words that name an input field.
                var cut = Enumerable.Range(1, rest.Length).Reverse().FirstOrDefault(i => (i == rest.Length || rest[i] == ' ') && EngineLoop.Find(rest.Substring(0, i))?.GetComponent<InputField>() != null);
                if (cut == 0) return "no input field in " + rest;
                EngineLoop.Find(rest.Substring(0, cut)).GetComponent<InputField>().text = cut < rest.Length ? rest.Substring(cut + 1) : "";
                break;
            case "key":
                if (!Enum.TryParse(rest, true, out KeyCode key)) return "no key " + rest;
                EngineLoop.PressKey(key);
                break;
            case "wait":
                if (!float.TryParse(rest, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var seconds)) return "wait SECONDS";
                EngineLoop.Run(seconds);
                return "";
            case "show":
                return Show(rest);
            case "mode":
                if (!Enum.TryParse(rest, true, out PLAYMODE mode)) return "modes: " + string.Join(", ", Enum.GetNames(typeof(PLAYMODE)));
                Master.general.playMode = mode;
                // The menu's computer button also picks the opponent, once per choice.
                if (mode == PLAYMODE.AI) Master.databaseManager.RandomUser();
                return "play mode " + mode;
            case "load":
                Master.loadSceneManager.LoadScene(rest);
                break;
            default:
                return "commands: click NAME, type NAME TEXT, key KEY, wait SECONDS, show NAME, mode PLAYMODE (AI also picks the opponent), load SCENE, quit";
        }
        EngineLoop.Step();
        return "";
    }

    static GameObject Live(string name)
    {
        return EngineLoop.Roots().Where(r => r.activeInHierarchy).SelectMany(r => r.GetComponentsInChildren<Transform>()).Select(t => t.gameObject).FirstOrDefault(g => g.name == name);
    }

    /// <summary>The names, active flags and texts of a subtree.</summary>
    public static string Show(string name)
    {
        var root = EngineLoop.Find(name);
        if (root == null) return "no object named " + name;
        var text = new StringBuilder();
        Write(root.transform, 0, text);
        return text.ToString().TrimEnd();
    }

    static void Write(Transform node, int depth, StringBuilder text)
    {
        var go = node.gameObject;
        text.Append(new string(' ', depth * 2)).Append(go.name);
        if (!go.activeSelf) text.Append(" (inactive)");
        var words = go.GetComponent<Text>()?.text ?? go.GetComponent<TMPro.TextMeshProUGUI>()?.text ?? go.GetComponent<InputField>()?.text;
        if (!string.IsNullOrEmpty(words)) text.Append(": \"").Append(words).Append('"');
        text.AppendLine();
        for (int i = 0; i < node.childCount; i++) Write(node.GetChild(i), depth + 1, text);
    }
}
