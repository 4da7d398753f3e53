// Stand-in for the Unity Analytics heatmap plugin (UnityAnalyticsHeatmap; the real package can't be had here): a heatmap point becomes a custom event.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

namespace UnityAnalyticsHeatmap
{
    public static partial class HeatmapEvent
    {
        /// <summary>Sends "Heatmap." + name with the point (x, y, z) and the given extra values as a custom event.</summary>
        public static AnalyticsResult Send(string eventName, Vector3 v, Dictionary<string, object> options = null)
        {
            return Post(eventName, v, null, null, null, options);
        }

        public static AnalyticsResult Send(string eventName, Vector3 v, float time, Dictionary<string, object> options = null)
        {
            return Post(eventName, v, time, null, null, options);
        }

        public static AnalyticsResult Send(string eventName, Vector3 v, float rotation, float time, Dictionary<string, object> options = null)
        {
            return Post(eventName, v, time, new Vector3(0f, 0f, rotation), null, options);
        }

        public static AnalyticsResult Send(string eventName, Vector3 v, Vector3 destination, Dictionary<string, object> options = null)
        {
            return Post(eventName, v, null, null, destination, options);
        }

        public static AnalyticsResult Send(string eventName, Vector3 v, Vector3 destination, float time, Dictionary<string, object> options = null)
        {
            return Post(eventName, v, time, null, destination, options);
        }

        public static AnalyticsResult Send(string eventName, Transform trans, Dictionary<string, object> options = null)
        {
            return Post(eventName, trans.position, null, trans.rotation.eulerAngles, null, options);
        }

        public static AnalyticsResult Send(string eventName, Transform trans, float time, Dictionary<string, object> options = null)
        {
            return Post(eventName, trans.position, time, trans.rotation.eulerAngles, null, options);
        }

        private static AnalyticsResult Post(string eventName, Vector3 v, float? time, Vector3? rotation, Vector3? destination, Dictionary<string, object> options)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            if (options != null)
            {
                foreach (KeyValuePair<string, object> pair in options)
                {
                    data[pair.Key] = pair.Value;
                }
            }
            data["x"] = v.x;
            data["y"] = v.y;
            data["z"] = v.z;
            if (time.HasValue)
            {
                data["t"] = time.Value;
            }
            if (rotation.HasValue)
            {
                data["rx"] = rotation.Value.x;
                data["ry"] = rotation.Value.y;
                data["rz"] = rotation.Value.z;
            }
            if (destination.HasValue)
            {
                data["dx"] = destination.Value.x;
                data["dy"] = destination.Value.y;
                data["dz"] = destination.Value.z;
            }
            return Analytics.CustomEvent("Heatmap." + eventName, data);
        }
    }
}
