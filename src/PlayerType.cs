using UnityEngine;

/// <summary>
/// The offline options send 0 for a human seat and 1 for a computer seat.
/// </summary>
public enum PlayerType
{
	HUMAN_PLAYER_TYPE = 0,
	CPU_PLAYER_TYPE = 1,
	NONE_PLAYER_TYPE = 2
}
