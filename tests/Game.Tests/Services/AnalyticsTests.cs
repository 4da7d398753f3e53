/*
 * Checks, through the host's record of sent analytics events, that the wrapper and the hooks class
 * send events while the global settings flag enables analytics and none while it does not, and
 * that a custom event is cut to ten parameters. Each test resets the shared world and calls
 * AnalyticsWrapper.Init before sending. It then reads Analytics.HostRecordedEvents, a list of name
 * and parameter-dictionary pairs in send order.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using Xunit;

namespace Services
{
    // Job 36: AnalyticsWrapper and the analytics hooks class send their events while the settings
    // enable analytics, and nothing when they don't.
    public class AnalyticsTests
    {
        /// <summary>
        /// Returns the recorded event names in send order, so a test can compare the whole sequence
        /// at once.
        /// </summary>
        static List<string> EventNames()
        {
            return Analytics.HostRecordedEvents.Select(e => e.Key).ToList();
        }

        [Fact]
        public void HooksSendEventsOnlyWhileTheSettingsEnableAnalytics()
        {
            ServicesWorld.Reset();
            AnalyticsWrapper.Init();
            EngineHost.RegisterScene("Forest", () => { });
            // The expected heatmap name below contains "Forest", which the heatmap call does not
            // pass, so the scene is loaded and a step run before anything is sent.
            SceneManager.LoadScene("Forest");
            EngineHost.Step();
            GlobalSettingsInfo.singleton.analyticsEnabled = true;

            UnrulyAnalytics.OnChangeMap("MainMenu", "Forest");
            AnalyticsWrapper.SendHeatmapEvent("Death", new Vector3(1f, 2f, 0f), false, new AnalyticsData("cause", "spikes"));

            Assert.Equal(new[] { "ChangeMap", "Heatmap.Forest.Death" }, EventNames());
            Dictionary<string, object> change = Analytics.HostRecordedEvents[0].Value;
            Assert.Equal("MainMenu", change["from"]);
            Assert.Equal("Forest", change["to"]);
            Dictionary<string, object> death = Analytics.HostRecordedEvents[1].Value;
            Assert.Equal("spikes", death["cause"]);
            // The y of the position passed above, 2, comes back as a parameter beside the custom
            // "cause" one.
            Assert.Equal(2f, death["y"]);

            GlobalSettingsInfo.singleton.analyticsEnabled = false;
            UnrulyAnalytics.OnEndLevel();
            UnrulyAnalytics.OnPlayerDash(null);
            // With the flag off, neither hook adds an event, so the count stays at the two sent
            // while it was on.
            Assert.Equal(2, Analytics.HostRecordedEvents.Count);
        }

        [Fact]
        public void ACustomEventKeepsOnlyItsFirstTenParameters()
        {
            ServicesWorld.Reset();
            AnalyticsWrapper.Init();
            GlobalSettingsInfo.singleton.analyticsEnabled = true;
            // Twelve parameters, p0 to p11; with the cap of ten, p10 and p11 are the ones expected
            // to be dropped.
            AnalyticsData[] data = Enumerable.Range(0, 12).Select(i => new AnalyticsData("p" + i, i)).ToArray();

            AnalyticsWrapper.SendEvent("Many", data);

            Dictionary<string, object> sent = Assert.Single(Analytics.HostRecordedEvents).Value;
            Assert.Equal(10, sent.Count);
            Assert.False(sent.ContainsKey("p10"));
        }
    }
}
