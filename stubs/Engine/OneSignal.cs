// Stand-in for the OneSignal push SDK. Init and ids are answered at once; a notification is
// "opened" only through StandInOpenNotification. OSNotificationPermission lives in
// src/OSNotificationPermission.cs.
using System;
using System.Collections.Generic;

public static class OneSignal
{
    public enum OSInFocusDisplayOption
    {
        None,
        InAppAlert,
        Notification
    }

    public delegate void NotificationOpened(OSNotificationOpenedResult result);

    public delegate void IdsAvailableCallback(string playerID, string pushToken);

    public class UnityBuilder
    {
        internal string AppId;
        internal NotificationOpened OpenedHandler;
        internal OSInFocusDisplayOption DisplayOption = OSInFocusDisplayOption.InAppAlert;

        public UnityBuilder HandleNotificationOpened(NotificationOpened inNotificationOpenedDelegate)
        {
            OpenedHandler = inNotificationOpenedDelegate;
            return this;
        }

        public UnityBuilder InFocusDisplaying(OSInFocusDisplayOption display)
        {
            DisplayOption = display;
            return this;
        }

        /// <summary>
        /// Stores the opened handler; a later init replaces it.
        /// </summary>
        public void EndInit()
        {
            _openedHandler = OpenedHandler;
            UnityEngine.Debug.Log("[OneSignal] Init " + AppId + ", in focus: " + DisplayOption);
        }
    }

    private static NotificationOpened _openedHandler;

    private static readonly string _playerId = "push-" + Guid.NewGuid().ToString("N");
    private static readonly string _pushToken = "push-token-" + Guid.NewGuid().ToString("N");

    public static UnityBuilder StartInit(string appID, string googleProjectNumber)
    {
        return new UnityBuilder { AppId = appID };
    }

    /// <summary>
    /// Answers at once with this process's player id and push token.
    /// </summary>
    public static void IdsAvailable(IdsAvailableCallback inIdsAvailableDelegate)
    {
        UnityEngine.Debug.Log("[OneSignal] IdsAvailable: playerId " + _playerId);
        if (inIdsAvailableDelegate != null) inIdsAvailableDelegate(_playerId, _pushToken);
    }

    /// <summary>
    /// Raises the opened handler given at init, as if the player tapped a push carrying
    /// additionalData (which may be null).
    /// </summary>
    public static void StandInOpenNotification(Dictionary<string, object> additionalData)
    {
        if (_openedHandler == null)
        {
            UnityEngine.Debug.Log("[OneSignal] Notification opened, but no handler is set (EndInit not called)");
            return;
        }
        UnityEngine.Debug.Log("[OneSignal] Notification opened");
        _openedHandler(new OSNotificationOpenedResult
        {
            action = new OSNotificationAction { type = OSNotificationAction.ActionType.Opened },
            notification = new OSNotification { payload = new OSNotificationPayload { additionalData = additionalData } }
        });
    }
}

public class OSNotificationOpenedResult
{
    public OSNotificationAction action;
    public OSNotification notification;
}

public class OSNotificationAction
{
    public enum ActionType
    {
        Opened,
        ActionTaken
    }

    public string actionID;
    public ActionType type;
}

public class OSNotification
{
    public OSNotificationPayload payload;
}

public class OSNotificationPayload
{
    public Dictionary<string, object> additionalData;
}
