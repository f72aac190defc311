using UnityEngine;

/// <summary>
/// The six continents of the board.
/// </summary>
public enum contName
{
	AFRICA = 0,
	AMENORTE = 1,
	AMESUR = 2,
	ASIA = 3,
	EUROPA = 4,
	OCEANIA = 5
}
