/*
 * Initializes the GameAnalytics SDK in Start when this component first runs.
 */
using GameAnalyticsSDK;
using UnityEngine;

public class GameAnalyticsManager : MonoBehaviour
{
    private void Start()
    {
        GameAnalytics.Initialize();
    }
}
