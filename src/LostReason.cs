using UnityEngine;

/// <summary>
/// Why a player left the game. 0 is a player that has not lost; the server sends the number.
/// </summary>
public enum LostReason
{
	LOST_REASON_KILLED = 1,
	LOST_REASON_DISCONNECT = 2,
	LOST_REASON_OTHER_PLAYER_OBJECTIVE_ACHIEVED = 3
}
