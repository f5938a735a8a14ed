/// <summary>
/// Notification permission states: not determined, authorized or denied.
/// </summary>
public enum OSNotificationPermission
{
		NotDetermined = 0,
		Authorized = 1,
		Denied = 2
}
