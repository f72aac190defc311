using UnityEngine;

/// <summary>
/// A seat of an online room, numbered as the server sends it. READY is an open seat waiting for a
/// player and BLOCKED a closed one.
/// </summary>
public enum SlotState
{
	OPEN = 0,
	HUMAN = 1,
	CPU = 2,
	CLOSED = 3,
	READY = OPEN,
	BLOCKED = CLOSED
}
