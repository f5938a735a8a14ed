/*
 * How a pool notifies its items: not at all, through an interface, SendMessage or
 * BroadcastMessage.
 */
using UnityEngine;

public enum PoolItemNotificationType
{
	None = 0,
	Interface = 1,
	SendMessage = 2,
	BroadcastMessage = 3
}
