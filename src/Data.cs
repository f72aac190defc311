using UnityEngine;
using System.Collections;

/// <summary>
/// Carries the settings of the game to start from the option screens to the Map scene. It lives on
/// its own object that survives scene loads.
/// </summary>
public class Data : MonoBehaviour
{
	public Hashtable ht;
	public bool online;
	public bool savedGame;
	public string matchId;
	public bool rejoining;

	private static Data instance;

	public static Data Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType(typeof(Data)) as Data;
				if (instance == null)
				{
					GameObject dataObject = new GameObject("Data");
					DontDestroyOnLoad(dataObject);
					instance = dataObject.AddComponent<Data>();
				}
			}
			return instance;
		}
	}

	public void SetOfflineAndStart(Hashtable settings)
	{
		Set(settings, false, false, null);
	}

	public void SetSavedGameAndStart(Hashtable savedGameState)
	{
		Set(savedGameState, false, true, null);
	}

	public void SetOnlineAndStart(string matchId, Hashtable game)
	{
		Set(game, true, false, matchId);
	}

	private void Set(Hashtable table, bool online, bool savedGame, string matchId)
	{
		this.ht = table;
		this.online = online;
		this.savedGame = savedGame;
		this.matchId = matchId;
		this.rejoining = false;
		Application.LoadLevel("Map");
	}
}
