using UnityEngine;

/// <summary>
/// Actions travel by name, so renaming a member breaks the protocol and saved actions.
/// </summary>
public enum PlayerActionType
{
	PLACE_TROOP_ACTION,
	SET_PLAYER_PHASE_ACTION,
	END_TURN_ACTION,
	ATTACK_ACTION,
	MOVE_TROOPS_ACTION,
	GIVE_CARD_ACTION,
	REINFORCE_AND_DELETE_CARDS_ACTION,
	SINGLE_NATION_REINFORCEMENT_ACTION
}
