using UnityEngine;

/// <summary>
/// Saved and sent as its number; the server and the lobby read 1 as the secret objectives game.
/// </summary>
public enum GameType
{
	STRATEGIC_GAME_TYPE = 0,
	OBJECTIVE_GAME_TYPE = 1,
	MILLION_GAME_TYPE = 2
}
