// Stand-in for Unity Analytics (UnityEngine.Analytics): custom events are only printed.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok
    }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName)
        {
            return CustomEvent(customEventName, null);
        }

        /// <summary>
        /// Prints "[Analytics] name {key=value, …}".
        /// </summary>
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            var text = "[Analytics] " + customEventName;
            if (eventData != null && eventData.Count > 0)
            {
                text += " {" + string.Join(", ", eventData.Select(p =>
                    p.Key + "=" + System.Convert.ToString(p.Value, CultureInfo.InvariantCulture))) + "}";
            }
            Debug.Log(text);
            // Always Ok here, whereas the real service can also report failures such as
            // NotInitialized.
            return AnalyticsResult.Ok;
        }
    }
}
