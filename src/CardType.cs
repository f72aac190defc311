using UnityEngine;

/// <summary>
/// The symbol on a territory card. Saved and sent as its number, so the order must stay fixed.
/// </summary>
public enum CardType
{
	BALOON = 0,
	CANNON = 1,
	SHIP = 2,
	JOKER = 3
}
