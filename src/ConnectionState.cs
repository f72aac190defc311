using UnityEngine;

/// <summary>
/// CONNECTED must be the default: an online match starts in it without being set.
/// </summary>
public enum ConnectionState
{
	CONNECTED = 0,
	RECONNECTING = 1,
	SYNCHING = 2
}
