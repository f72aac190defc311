using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// Setting up a room of one's own in the online lobby: six seat cells and the game type, then the
/// room waiting for players (RoomCreated, shown through singleRoom) and its begin button. Also holds
/// the seat sprites the room participants use.
/// </summary>
public class CreateRoomViewController : MonoBehaviour
{
	public GameObject createRoomPanel;
	public GameObject RoomCreated;
	public LobbyRoom singleRoom;
	public Button beginButton;

	public OnlineOptionsPlayerCell[] cells;
	public GameTypeSelector[] gameTypeSelectors;

	public GameType gameType = GameType.OBJECTIVE_GAME_TYPE;
	// Seats closed in the set-up; counted by the seat cells.
	public int blockedUsers;

	public Sprite joinPr;
	public Sprite PcPr;
	public Sprite closedPr;
	public Sprite join;
	public Sprite Pc;
	public Sprite closed;
	public Sprite PlusIcon;
	public Sprite SwordsIcon;

	public static CreateRoomViewController Instance
	{
		get
		{
			return FindObjectOfType(typeof(CreateRoomViewController)) as CreateRoomViewController;
		}
	}

	/// <summary>
	/// Opens the set-up in place of the lobby's main panel, with the current game type selected.
	/// </summary>
	public void Show()
	{
		OnlineGameOptionsViewController.Instance.mainPanel.SetActive(false);
		RoomCreated.SetActive(false);
		createRoomPanel.SetActive(true);

		bool anySelected = false;
		foreach (GameTypeSelector selector in gameTypeSelectors)
		{
			anySelected = anySelected || selector.enabled;
		}
		if (!anySelected)
		{
			foreach (GameTypeSelector selector in gameTypeSelectors)
			{
				if (selector.gameType == gameType)
				{
					selector.enable();
					break;
				}
			}
		}
	}

	/// <summary>
	/// For the create button: asks the server for a room with the seats as set (closed, computer
	/// or open; seats 3 and 5 closed without premium) and this player in seat 0.
	/// </summary>
	public void Create()
	{
		Hashtable[] slots = new Hashtable[6];
		for (int i = 0; i < slots.Length; i++)
		{
			slots[i] = new Hashtable{ { "SlotState", SlotState.READY } };
		}
		foreach (OnlineOptionsPlayerCell cell in cells)
		{
			if (cell.position <= 0 || cell.position >= slots.Length)
				continue;
			if (cell.cpu)
				slots[cell.position]["SlotState"] = SlotState.CPU;
			else if (cell.blocked)
				slots[cell.position]["SlotState"] = SlotState.BLOCKED;
		}
		if (!Premium.HasPremium())
		{
			slots[3]["SlotState"] = SlotState.BLOCKED;
			slots[5]["SlotState"] = SlotState.BLOCKED;
		}

		Online.Send(new Hashtable{ { "Command", "CreateMatchLobby" },
			{ "GameType", (int)gameType },
			{ "Slots", slots },
			{ "Data", new Hashtable{
				{ "Slot", 0 },
				{ "Username", PlayerPrefs.GetString("PlayerName") },
				{ "UserId", PlayerPrefs.GetString("PlayerID") } } } });

		OnlineGameOptionsViewController.Instance.waitingForLobbyCreation = true;
	}

	/// <summary>
	/// The server made the room and put this player in it.
	/// </summary>
	public void MatchCreated()
	{
		createRoomPanel.SetActive(false);
		RoomCreated.SetActive(true);
	}

	/// <summary>
	/// For the begin button: asks the server to start the match of the room this player is in.
	/// </summary>
	public void Begin()
	{
		beginButton.interactable = false;
		Online.Send(new Hashtable{ { "Command", "StartMatch" } });
	}
}
