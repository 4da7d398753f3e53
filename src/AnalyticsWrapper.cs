/*
 * Sends gameplay analytics through Unity Analytics, either as plain custom events or as heatmap
 * events named with the active scene as a prefix. Each send first checks AnalyticsEnabled. It then
 * copies up to a per-overload limit of name/value pairs into a dictionary kept per event name,
 * sends it, and passes the result to CheckEventResult. That check can set invalidPlatform, which
 * stops all later sends, and it logs the request-limit error only once. The scene name comes from
 * a handler that Init registers after the first scene loads.
 */
using System;
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

public static class AnalyticsWrapper
{
	private const int MaxCustomEventParam = 10;
	/// <summary>
	/// Holds one parameter dictionary per raw, unprefixed event name. It is reused across calls, so
	/// keys set by an earlier call stay in it unless a later call writes the same name.
	/// </summary>
	private static Dictionary<string, Dictionary<string, object>> buffers = new Dictionary<string, Dictionary<string, object>> ();
	/// <summary>
	/// Set only by OnSceneChanged, so it stays null until the active scene changes after Init has
	/// subscribed.
	/// </summary>
	private static string currentScene;
	/// <summary>
	/// Latches on the first TooManyRequests result, so that error is logged once per run.
	/// </summary>
	private static bool maxEventReached = false;
	/// <summary>
	/// Set on an UnsupportedPlatform result. AnalyticsEnabled then returns false, so every later
	/// send returns early.
	/// </summary>
	private static bool invalidPlatform = false;
	/// <summary>
	/// Runs by itself once the first scene has loaded. It replaces the buffer dictionary and
	/// subscribes to active-scene changes.
	/// </summary>
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
	public static void Init()
	{
		buffers = new Dictionary<string, Dictionary<string, object>> ();
		SceneManager.activeSceneChanged += OnSceneChanged;	
	}
	private static void OnSceneChanged (Scene oldScene, Scene newScene)
	{
		currentScene = newScene.name;
	}
	public static string LevelName
	{
		get { return currentScene; }
	}
	public static void SendEvent(string eventName, params AnalyticsData[] data)
	{
		if (!AnalyticsEnabled ()) {
			return;
		}
		// Stays null when no data is given, so the event is sent with no parameters.
		Dictionary<string, object> buffer = null;
		if (data != null && data.Length > 0) {
			// Only the first 10 pairs are copied. For example, 12 pairs log a warning and pairs 11
			// and 12 are dropped. A repeated name keeps the later value.
			if (data.Length > MaxCustomEventParam) {
				MagicDebug.DebugLogWarning ("Too many events sent, taking only the first 10");
			}
			if (!buffers.TryGetValue (eventName, out  buffer)) {
				buffer = new Dictionary<string, object> ();
				buffers.Add (eventName, buffer);
			}
			for (int i = 0; i < data.Length && i < MaxCustomEventParam; i++) {
				buffer [data [i].name] = data [i].value;
			}
		}		
		AnalyticsResult result = Analytics.CustomEvent (eventName, buffer);
		CheckEventResult (result, eventName);
	
	}
	public static void SendHeatmapEvent(string eventName, Vector3 position, bool includeTime,  params AnalyticsData[] data)
	{
		if (!AnalyticsEnabled ()) {
			return;
		}
		Dictionary<string, object> buffer = null;
		if (data != null && data.Length > 0) {
			// Heatmap sends take fewer custom pairs, and one fewer when a time value is included.
			// For example, 8 pairs with includeTime give max 6, a warning, and the first 6 copied.
			int max = 7;
			if (includeTime)
				max--;
			if (data.Length > max) {
				MagicDebug.DebugLogWarning ("Too many events sent, taking only the first " + max);
			}
			if (!buffers.TryGetValue (eventName, out  buffer)) {
				buffer = new Dictionary<string, object> ();
				buffers.Add (eventName, buffer);
			}
			for (int i = 0; i < data.Length && i < max; i++) {
				buffer [data [i].name] = data [i].value;
			}
		}	

		// The buffer was looked up under the raw name, but the event is sent under the
		// scene-prefixed one. Plain and heatmap sends of the same name therefore share one buffer.
		eventName = FormatEventWithPrefix (eventName);
		AnalyticsResult result;
		if (includeTime) {
			result = UnityAnalyticsHeatmap.HeatmapEvent.Send (eventName, position, Time.timeSinceLevelLoad, buffer);
		} else {
			result = UnityAnalyticsHeatmap.HeatmapEvent.Send (eventName, position,  buffer);
		}
		CheckEventResult (result, eventName);
	
	}

	public static void SendHeatmapEvent(string eventName, Vector3 position, float rotation, bool includeTime,  params AnalyticsData[] data)
	{
		if (!AnalyticsEnabled ()) {
			return;
		}
		Dictionary<string, object> buffer = null;
		if (data != null && data.Length > 0) {
			int max = 6;
			if (includeTime)
				max--;
			if (data.Length > max) {
				MagicDebug.DebugLogWarning ("Too many events sent, taking only the first " + max);
			}
			if (!buffers.TryGetValue (eventName, out  buffer)) {
				buffer = new Dictionary<string, object> ();
				buffers.Add (eventName, buffer);
			}
			for (int i = 0; i < data.Length && i < max; i++) {
				buffer [data [i].name] = data [i].value;
			}
		}	

		eventName = FormatEventWithPrefix (eventName);
		AnalyticsResult result;
		if (includeTime) {
			result = UnityAnalyticsHeatmap.HeatmapEvent.Send (eventName, position, rotation, Time.timeSinceLevelLoad, buffer);
		} else {
			result = UnityAnalyticsHeatmap.HeatmapEvent.Send (eventName, position, rotation,  buffer);
		}
		CheckEventResult (result, eventName);
	
	}

	public static void SendHeatmapEvent(string eventName, Transform trans, bool includeTime,  params AnalyticsData[] data)
	{
		if (!AnalyticsEnabled ()) {
			return;
		}
		Dictionary<string, object> buffer = null;
		if (data != null && data.Length > 0) {
			int max = 4;
			if (includeTime)
				max--;
			if (data.Length > max) {
				MagicDebug.DebugLogWarning ("Too many events sent, taking only the first " + max);
			}
			if (!buffers.TryGetValue (eventName, out  buffer)) {
				buffer = new Dictionary<string, object> ();
				buffers.Add (eventName, buffer);
			}
			for (int i = 0; i < data.Length && i < max; i++) {
				buffer [data [i].name] = data [i].value;
			}
		}	

		eventName = FormatEventWithPrefix (eventName);
		AnalyticsResult result;
		if (includeTime) {
			result = UnityAnalyticsHeatmap.HeatmapEvent.Send (eventName, trans, Time.timeSinceLevelLoad, buffer);
		} else {
			result = UnityAnalyticsHeatmap.HeatmapEvent.Send (eventName, trans, buffer);
		}
		CheckEventResult (result, eventName);
	
	}

	public static void SendHeatmapEvent(string eventName, Vector3 startPos, Vector3 endPos, bool includeTime,  params AnalyticsData[] data)
	{
		if (!AnalyticsEnabled ()) {
			return;
		}
		Dictionary<string, object> buffer = null;
		if (data != null && data.Length > 0) {
			int max = 4;
			if (includeTime)
				max--;
			if (data.Length > max) {
				MagicDebug.DebugLogWarning ("Too many events sent, taking only the first " + max);
			}
			if (!buffers.TryGetValue (eventName, out  buffer)) {
				buffer = new Dictionary<string, object> ();
				buffers.Add (eventName, buffer);
			}
			for (int i = 0; i < data.Length && i < max; i++) {
				buffer [data [i].name] = data [i].value;
			}
		}	

		eventName = FormatEventWithPrefix (eventName);
		AnalyticsResult result;
		if (includeTime) {
			result = UnityAnalyticsHeatmap.HeatmapEvent.Send (eventName, startPos, endPos, Time.timeSinceLevelLoad, buffer);
		} else {
			result = UnityAnalyticsHeatmap.HeatmapEvent.Send (eventName, startPos, endPos, buffer);
		}
		CheckEventResult (result, eventName);
	
	}
	public static bool AnalyticsEnabled()
	{
		// All three must hold: the Unity service is on, no unsupported-platform result has been
		// seen, and the game's global settings allow analytics.
		return Analytics.enabled && !invalidPlatform && GlobalParam.GlobalSettingsInfo.analyticsEnabled;
	}
	/// <summary>
	/// Prefixes the name with the scene, or with "Unknown" before any scene change. For example,
	/// scene "Level1" and event "Death" give "Level1.Death".
	/// </summary>
	public static string FormatEventWithPrefix(string eventName)
	{
		string levelPrefix = LevelName;
		if (string.IsNullOrEmpty (levelPrefix)) {
			levelPrefix = "Unknown";
		}
		return levelPrefix + "." + eventName;
	}
	static void CheckEventResult(AnalyticsResult result, string name)
	{
		switch (result) {
		case AnalyticsResult.Ok:
			break;
		case AnalyticsResult.NotInitializedError:
			MagicDebug.DebugLogError ("SDK not initialized.");
			break;
		case AnalyticsResult.AnalyticsDisabled:
			MagicDebug.DebugLogError ("analytics disabled.");
			break;
		case AnalyticsResult.TooManyItems:
			MagicDebug.DebugLogError ("Too many events types.");
			break;
		case AnalyticsResult.SizeLimitReached:
			MagicDebug.DebugLogError ("Event data for '" + name + "' too big.");
			break;
		case AnalyticsResult.TooManyRequests:
			if (!maxEventReached) {
				maxEventReached = true;
				MagicDebug.DebugLogError ("Too many events sent.");
			}
			break;
		case AnalyticsResult.InvalidData:
			MagicDebug.DebugLogError ("Wrong data for event '" + name + "'.");
			break;
		case AnalyticsResult.UnsupportedPlatform:
			if (!invalidPlatform) {
				invalidPlatform = true;
				MagicDebug.DebugLogError ("Platform '" + Application.platform + "'is not supported");		
			}
			break;
		default:
			// Any result not listed above throws instead of being ignored.
			throw new ArgumentOutOfRangeException ();
		}
	}
}
