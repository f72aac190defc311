/*
 * Builds the offline set-up scene in code. It makes a canvas with the options controller and six
 * seat objects, each with its own name field, click button and SeatLook, plus two game type
 * selectors that point at each other and the start, back, help and link buttons. The store panels
 * are added next, and only then is the upselling controller looked up and tied to three lock
 * buttons on seats 4 to 6.
 */
using UnityEngine;
using UnityEngine.UI;
using static GameHost.SceneKit;

namespace GameHost
{
	/// <summary>What a seat's picture shows: empty, computer or person.</summary>
	public class SeatLook : MonoBehaviour
	{
		public OptionsPlayerCell seat;
		public Text label;

		void Update()
		{
			// Checked in order, so a seat with both human and cpu set reads as a person, and one
			// with neither reads as empty. This runs every frame, so the label follows clicks
			// without any event.
			label.text = Localization.Instance.Localize(seat.human ? "SeatPerson" : seat.cpu ? "SeatComputer" : "SeatEmpty");
		}
	}

	public static partial class Scenes
	{
		/// <summary>
		/// The offline game's set-up: six seats (each click turns a seat from empty to computer, to person,
		/// to empty), the two game types, start, back and help, the locks over seats 4 to 6 that open the
		/// upselling, and the store.
		/// </summary>
		static partial void GameOptions()
		{
			GameObject canvas = Obj("Canvas");
			OfflineGameOptionsViewController options = Make<OfflineGameOptionsViewController>("OfflineGameOptionsViewController", canvas);
			GameObject root = options.gameObject;
			options.players = new OptionsPlayerCell[6];
			// Seat i is named Seat(i + 1) and gets position i, so the objects run from Seat1 to
			// Seat6 while the positions run from 0 to 5.
			for (int i = 0; i < 6; i++)
			{
				string seatName = "Seat" + (i + 1);
				OptionsPlayerCell seat = options.players[i] = Make<OptionsPlayerCell>(seatName, root);
				seat.position = i;
				seat.ofvc = options;
				SeatLook look = seat.gameObject.AddComponent<SeatLook>();
				look.seat = seat;
				look.label = Label(seatName + "Type", seat.gameObject);
				seat.playerName = Make<InputField>("PlayerName" + (i + 1), seat.gameObject);
				seat.playerName.text = "Nuevo jugador";
				seat.playerName.interactable = false;
				seat.hitbox = Button(seatName + "Button", seat.gameObject, seat, "click").gameObject;
				Fill(seat);
			}

			GameTypeSelector domination = Selector("WorldDomination", root, GameType.STRATEGIC_GAME_TYPE, 2, "WorldDomination", "TwoPlayersOrMore");
			GameTypeSelector objectives = Selector("SecretObjectives", root, GameType.OBJECTIVE_GAME_TYPE, 4, "SecretObjectivesType", "FourPlayersOrMore");
			// Each selector links to the other. World domination starts as the enabled,
			// highlighted type.
			domination.otherType = objectives;
			objectives.otherType = domination;
			domination.enabled = true;
			domination.highlighter.SetActive(true);

			options.StartButton = Button("StartButton", root, options, "StartGame");
			Button("BackButton", root, options, "Back");
			Button("HelpButton", root, options, "OpenHelp");
			Button("LinkButton", root, options, "OpenLink", "https://games.example/");
			Make<HelpShiftController>("HelpShiftController", canvas);

			StorePanels(canvas);
			// Looked up only after StorePanels has run. The cast leaves a missing controller as
			// null rather than failing.
			Component upselling = (Component)Object.FindObjectOfType(typeof(UpsellingController));
			options.restrictionButtons = new Button[3];
			// i runs from 3 to 5, so restrictionButtons[0] is LockedSeat4Button on Seat4, up to
			// index 2 on Seat6. Each one calls ShowUpselling and starts inactive.
			for (int i = 3; i < 6; i++)
			{
				Button locked = options.restrictionButtons[i - 3] = Button("LockedSeat" + (i + 1) + "Button", options.players[i].gameObject, upselling, "ShowUpselling");
				locked.gameObject.SetActive(false);
			}
			// Made only when none exists, so a second PublicityController is never added.
			if (Object.FindObjectOfType(typeof(PublicityController)) == null)
			{
				Make<PublicityController>("PublicityController");
			}
		}

		/// <summary>
		/// Builds a game type card with its type and player minimum (2 and 4 in GameOptions), a
		/// title, a player-count line and a Selected marker. The marker starts inactive until
		/// GameOptions turns on the default one.
		/// </summary>
		private static GameTypeSelector Selector(string name, GameObject parent, GameType type, int minPlayers, string top, string bottom)
		{
			GameTypeSelector selector = Make<GameTypeSelector>(name, parent);
			selector.gameType = type;
			selector.minPlayers = minPlayers;
			selector.topText = Localized(name + "Title", selector.gameObject, top);
			selector.Bottomtext = Localized(name + "Players", selector.gameObject, bottom);
			selector.highlighter = Localized(name + "Selected", selector.gameObject, "Selected").gameObject;
			selector.highlighter.SetActive(false);
			Button(name + "Button", selector.gameObject, selector, "SetType");
			return Fill(selector);
		}
	}
}
