using UnityEngine;

/// <summary>
/// Rounds follow this order; saved and sent as their number.
/// </summary>
public enum RoundType
{
	FIRST_REINFORCEMENTS_ROUND = 0,
	SECOND_REINFORCEMENTS_ROUND = 1,
	FIRST_ATTACK_ROUND = 2,
	NORMAL_ROUND = 3
}
