using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the board: nations sorted by id, continents and the island group, plus queries on
/// ownership and save/restore of per-nation state.
/// </summary>
public class Map : MonoBehaviour
{
	public Nation[] nations;
	public Continent[] continents;
	public Nation[] islands;
	public int initialReinforcementCount;
	public int minRoundReinforcementCount;

	/*
	 *  MÉTODOS PÚBLICOS
	 */

	// Return reference for continent of given name if it exists, null otherwise
	public Continent getContinentByContName(contName contName)
	{
		foreach (Continent cont in continents)
		{
			if (cont.contName == contName)
				return cont;
		}
		return null;
	}

	// Uso esto para ordenar la lista de nations del array nations. La idea es que los índices den el id de la nación al
	// ejecutar el método una sola vez luego de que todos los Nation se inicialicen.
	void Awake()
	{
		Nation[] nationsFromScene = FindObjectsOfType(typeof(Nation)) as Nation[];
		int[] ids = new int[nationsFromScene.Length];
		for (int i = 0; i < ids.Length; i++)
		{
			ids[i] = nationsFromScene[i].nationId;
		}
		// Sorts nationsFromScene in step with ids, so afterwards nations[i] has the i-th smallest
		// nationId; save and restore rely on this fixed order.
		System.Array.Sort(ids, nationsFromScene);
		nations = nationsFromScene;
		
		// Each nation's continent link comes only from the continents' lists; a nation listed in
		// no continent keeps whatever continent was set on it.
		foreach (Continent continent in continents)
		{
			foreach (Nation nation in continent.nations)
			{
				nation.continent = continent;
			}
		}
	}

	/// <summary>
	/// True when the player owns every island; with an empty islands array it is true for any
	/// player.
	/// </summary>
	public bool islandsOwner(Player player)
	{
		foreach (Nation isla in islands)
		{
			if (isla.Owner != player)
				return false;
		}
		return true;
	}

	public bool AllNationsHaveOwner()
	{
		foreach (Nation n in nations)
		{
			if (n.Owner == null)
				return false;
		}
		return true;
	}

	/// <summary>
	/// A continent counts as owned only if every one of its nations belongs to the player; a
	/// continent with no nations is reported as owned by everyone.
	/// </summary>
	public List<Continent> GetContinentsOwnedByPlayer(Player player)
	{
		List<Continent> retVal = new List<Continent> ();
		foreach (Continent c in continents)
		{
			bool isConquered = true;
			foreach (Nation n in c.nations)
			{
				if (n.Owner != player)
				{
					isConquered = false;
					break;
				}
			}
			if (isConquered)
				retVal.Add (c);
		}
		return retVal;
	}

	public Nation GetNationWithId (int nationId)
	{
		foreach (Nation nation in nations)
		{
			if (nation.nationId == nationId)
				return nation;
		}
		return null;
	}

	/// <summary>
	/// Restores by position, not by id: entry i of "nations" is applied to nations[i], so the list
	/// must come from SaveState on a map with the same nation order and count.
	/// </summary>
	public void UpdateState (Hashtable mapHt)
	{
		ArrayList nationsHt = mapHt["nations"] as ArrayList;
		for (int i = 0; i < nations.Length; i++)
		{
			Nation nation = nations[i];
			Hashtable nationHt = nationsHt [i] as Hashtable;
			nation.UpdateState (nationHt);
		}
	}

	/// <summary>
	/// Writes one table per nation in array order under "nations"; UpdateState reads them back by
	/// the same index.
	/// </summary>
	public void SaveState (Hashtable mapHt)
	{
		ArrayList nationsHt = new ArrayList();
		for (int i = 0; i < nations.Length; i++)
		{
			Nation nation = nations[i];
			Hashtable nationHt = new Hashtable ();
			nation.SaveState (nationHt);
			nationsHt.Add (nationHt);
		}
		mapHt ["nations"] = nationsHt;
	}


	/*
	 *  MÉTODOS PRIVADOS
	 */

	// Para chequear que la topología del mapa se haya hecho correctamente (relación bidireccional de las conexiones).
	// Debería no ser necesario al final del desarrollo de la aplicación.
	private void CheckConnections()
	{
		bool allConnectionsValid = true;
		// Reports every one-way link, where a lists b but b does not list a.
		foreach (Nation a in nations)
		{
			foreach (Nation b in a.connections)
			{
				if (!b.connections.Contains(a))
				{
					Debug.Log(b.name+" is not linked to "+a.name);
					allConnectionsValid = false;
				}
			}
		}
		if (allConnectionsValid)
			Debug.Log(this.gameObject.name+": connections are valid");
		else
			Debug.Log(this.gameObject.name+": connections INVALID");
	}
}
