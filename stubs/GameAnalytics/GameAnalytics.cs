// Stand-in for the analytics SDK (GameAnalyticsSDK): each call writes one line to the console.
using UnityEngine;

namespace GameAnalyticsSDK
{
    public enum GAProgressionStatus { Undefined, Start, Complete, Fail }

    public static class GameAnalytics
    {
        public static void Initialize() { Debug.Log("Analytics: initialize"); }
        public static void NewProgressionEvent(GAProgressionStatus status, string progression01) { Debug.Log("Analytics: " + status + " " + progression01); }
        public static void NewProgressionEvent(GAProgressionStatus status, string progression01, int score) { Debug.Log("Analytics: " + status + " " + progression01 + " " + score); }
    }
}
