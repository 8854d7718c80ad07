// Stand-in for the social network's sign-in SDK (Facebook.Unity, Facebook.MiniJSON): init, login and
// Graph requests answered from a small graph that a test's own call sets (FB.SetGraph); a picture is a
// blank 128x128 texture; unknown ids, and no graph at all, answer an error.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result);

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
    }

    public interface ILoginResult : IResult { }

    public interface IGraphResult : IResult
    {
        Texture2D Texture { get; }
    }

    class Result : ILoginResult, IGraphResult
    {
        public string Error { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; }
        public string RawResult { get; set; }
        public Texture2D Texture { get; set; }
    }

    /// <summary>Stand-in's own: one user of the graph, with the ids of its friends.</summary>
    public class GraphUser
    {
        public string id, name;
        public List<string> friends = new List<string>();
    }

    public static class FB
    {
        static Dictionary<string, GraphUser> graph;
        static string meId;
        static HideUnityDelegate onHideUnity;
        static bool cancelLogin;

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get; private set; }

        /// <summary>Stand-in's own: the graph that answers, and which of its users signs in; null for none.</summary>
        public static void SetGraph(string signedInId, params GraphUser[] users)
        {
            meId = signedInId;
            graph = users.Length == 0 ? null : users.ToDictionary(u => u.id);
            IsLoggedIn = false;
        }

        /// <summary>Stand-in's own: the SDK hides the game (false) or shows it again (true).</summary>
        public static void ShowGame(bool isUnityShown) { onHideUnity?.Invoke(isUnityShown); }

        /// <summary>Stand-in's own: the player closes the next login dialog, which answers no error and no session.</summary>
        public static void CancelNextLogin() { cancelLogin = true; }

        /// <summary>Stand-in's own: back to an SDK that was never initialised.</summary>
        public static void Reset() { IsInitialized = IsLoggedIn = cancelLogin = false; onHideUnity = null; graph = null; meId = null; }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
        {
            IsInitialized = true;
            FB.onHideUnity = onHideUnity;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp() { Debug.Log("FB: app activated"); }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            if (cancelLogin)
            {
                cancelLogin = IsLoggedIn = false;
                callback?.Invoke(new Result());
                return;
            }
            bool known = graph != null && meId != null && graph.ContainsKey(meId);
            IsLoggedIn = known;
            callback?.Invoke(new Result { Error = known ? null : "Login failed: no account answered" });
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData = null)
        {
            callback?.Invoke(Answer(query));
        }

        static Result Answer(string query)
        {
            var match = Regex.Match(query, @"^/?([^/?]+)(/(picture|friends))?/?(\?fields=([\w,]+))?");
            var id = match.Groups[1].Value == "me" && IsLoggedIn ? meId : match.Groups[1].Value;
            if (graph == null || !match.Success || !graph.TryGetValue(id, out var user))
                return new Result { Error = "(#803) Some of the aliases you requested do not exist: " + id };
            switch (match.Groups[3].Value)
            {
                case "picture":
                    return new Result { Texture = new Texture2D(128, 128) { name = "picture " + id } };
                case "friends":
                    var data = user.friends.Where(graph.ContainsKey).Select(f => new JObject { ["name"] = graph[f].name, ["id"] = f });
                    return Json(new JObject { ["data"] = new JArray(data) });
                default:
                    var fields = match.Groups[5].Success ? match.Groups[5].Value.Split(',') : new[] { "id", "name" };
                    var answer = new JObject { ["id"] = user.id };
                    if (fields.Contains("name")) answer["name"] = user.name;
                    return Json(answer);
            }
        }

        static Result Json(JObject answer)
        {
            var raw = answer.ToString(Formatting.None);
            return new Result { RawResult = raw, ResultDictionary = (Dictionary<string, object>)MiniJSON.Json.Deserialize(raw) };
        }
    }
}

namespace Facebook.MiniJSON
{
    public static class Json
    {
        /// <summary>Objects as Dictionary&lt;string, object&gt;, arrays as List&lt;object&gt;.</summary>
        public static object Deserialize(string json) { return Plain(JToken.Parse(json)); }

        static object Plain(JToken token)
        {
            switch (token)
            {
                case JObject o: return o.Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
                case JArray a: return a.Select(Plain).ToList();
                case JValue v: return v.Value;
                default: return null;
            }
        }
    }
}
