// Stand-in for the AppsFlyer SDK: rich events are only printed.
using System.Collections.Generic;
using System.Linq;

public static class AppsFlyer
{
    /// <summary>
    /// Prints "[AppsFlyer] name {key=value, …}".
    /// </summary>
    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        var text = "[AppsFlyer] " + eventName;
        if (eventValues != null && eventValues.Count > 0)
        {
            text += " {" + string.Join(", ", eventValues.Select(p => p.Key + "=" + p.Value)) + "}";
        }
        UnityEngine.Debug.Log(text);
    }
}
