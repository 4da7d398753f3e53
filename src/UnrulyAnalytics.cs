using UnityEngine;

/// <summary>
/// The gameplay hooks of the analytics: each one hands its event on to AnalyticsWrapper, which
/// sends it only while analytics are enabled. Hooks about one player send a heatmap event at the
/// player's position.
/// </summary>
public static class UnrulyAnalytics
{
    public static void OnEndLevel()
    {
        AnalyticsWrapper.SendEvent("EndLevel", new AnalyticsData("level", AnalyticsWrapper.LevelName));
    }

    public static void OnChangeMap(string fromMap, string toMap)
    {
        AnalyticsWrapper.SendEvent("ChangeMap", new AnalyticsData("from", fromMap), new AnalyticsData("to", toMap));
    }

    public static void OnChangePlayer()
    {
        AnalyticsWrapper.SendEvent("ChangePlayer");
    }

    public static void OnGetPvPBonus()
    {
        AnalyticsWrapper.SendEvent("GetPvPBonus");
    }

    public static void OnPvpMatchStart()
    {
        AnalyticsWrapper.SendEvent("PvpMatchStart");
    }

    public static void OnPvpMatchEnd()
    {
        AnalyticsWrapper.SendEvent("PvpMatchEnd");
    }

    public static void OnStartPowerUp(PlayerControllerCustom player)
    {
        SendPlayerEvent("StartPowerUp", player);
    }

    public static void OnPlayerDash(PlayerControllerCustom player)
    {
        SendPlayerEvent("PlayerDash", player);
    }

    public static void OnPlayerGrab(PlayerControllerCustom player)
    {
        SendPlayerEvent("PlayerGrab", player);
    }

    private static void SendPlayerEvent(string eventName, PlayerControllerCustom player)
    {
        if (!player)
        {
            AnalyticsWrapper.SendEvent(eventName);
            return;
        }
        AnalyticsWrapper.SendHeatmapEvent(eventName, player.transform.position, true, new AnalyticsData("character", player.name));
    }
}
