using UnityEngine;

/// <summary>
/// The step of a player's turn. Sent between clients and saved as its number.
/// </summary>
public enum PlayerPhase
{
	NOTHING = 0,
	REINFORCEMENTS = 1,
	CONTINENT_REINFORCEMENTS = 2,
	ATTACK = 3,
	FORTIFY = 4,
	CARDS = 5,
	END_TURN = 6
}
