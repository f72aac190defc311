using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A group of nations; owning all of them gives value extra troops each turn.
/// </summary>
[System.Serializable]
public class Continent
{
	public contName contName;
	public List<Nation> nations = new List<Nation>();
	public int value;
}
