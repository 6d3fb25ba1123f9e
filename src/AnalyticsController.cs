/*
 * Sends level and game progress to Unity Analytics as named custom events. Each event carries a
 * user_id taken from UserId, plus fields specific to that event. The first instance to wake
 * becomes the static Instance, and callers reach it through that field.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class AnalyticsController : MonoBehaviour
{
    public static AnalyticsController Instance;

    void Awake()
    {
        // Keeps the first instance; any later copy destroys its whole GameObject, not just this
        // component.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void LevelExit(string levelId)
    {
        string eventName = "level_exit";
        var eventData = new Dictionary<string, object>();
        eventData.Add("user_id", UserId());
        eventData.Add("level_id", levelId);
        Analytics.CustomEvent(eventName, eventData);
    }

    public void LevelStarted(string levelId)
    {
        string eventName = "level_started";
        var eventData = new Dictionary<string, object>();
        eventData.Add("user_id", UserId());
        eventData.Add("level_id", levelId);
        Analytics.CustomEvent(eventName, eventData);
    }

    public void LevelRestarted(string levelId)
    {
        string eventName = "level_restarted";
        var eventData = new Dictionary<string, object>();
        eventData.Add("user_id", UserId());
        eventData.Add("level_id", levelId);
        Analytics.CustomEvent(eventName, eventData);
    }

    /// <summary>
    /// Adds seconds and perfect as int fields next to user_id and level_id, making four fields in
    /// all.
    /// </summary>
    public void LevelFinished(string levelId, int seconds, int perfect)
    {
        string eventName = "level_finished";
        var eventData = new Dictionary<string, object>();
        eventData.Add("user_id", UserId());
        eventData.Add("level_id", levelId);
        eventData.Add("seconds", seconds);
        eventData.Add("perfect", perfect);
        Analytics.CustomEvent(eventName, eventData);
    }

    public void GameFinished()
    {
        string eventName = "game_finished";
        var eventData = new Dictionary<string, object>();
        eventData.Add("user_id", UserId());

        Analytics.CustomEvent(eventName, eventData);
    }

    public void MapLevelFinished()
    {
        string eventName = "map_level_finished";
        var eventData = new Dictionary<string, object>();
        eventData.Add("user_id", UserId());

        Analytics.CustomEvent(eventName, eventData);
    }

    /// <summary>
    /// Returns a fixed string, so every event sent carries the same user_id value.
    /// </summary>
    string UserId()
    {
        return "not_initialized";
    }
}
