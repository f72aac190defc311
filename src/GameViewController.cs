/*
 * Drives one match's screen: it builds or restores the game model, relays each player's turn
 * events to the right on-screen tool, and turns button presses into player actions that are queued
 * locally and, online, also sent to the server. Start picks one of three setups (online, saved
 * game, new offline game), and each setup hooks the same four player event handlers that refresh
 * the tool, labels and banners. Online, Update polls one socket message per frame and sends a ping
 * every three seconds. A connection state (connected, reconnecting, synching) decides which server
 * commands are acted on, and a full resynch replaces the model when action ids drift. Offline
 * games are saved to a single file on pause or quit, and that file is erased when the match ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.IO;
using System;
using com.shephertz.app42.paas.sdk.csharp.storage;

// This script has to be attached as a component to the Game object that has the View as his child.
// This is the main module of the tegView module of the program. A GameViewController is the controller of the GameView.

public class GameViewController : MonoBehaviour {

	// online vs offline
	bool online;
	
	public Transform mapParent;

	// Indicates the current player turn phase eg "Reforzando"
	public Text StatusLabel;

	// Shows the current player turn phase in the player tool bar element. This Button is not intractable.
	public Button StatusButton;

	// Show the image and name and color of the current Player.
	public GameObject SlideBannerContainer;

	// All the Nation country names on the map. Use to show and hide the countryNames.
	public GameObject countryNames;

	// Object that contains the all the InGame Menu elements.
	public InGameMenuViewController igmvc;

	// Container for the Nation recieving troops when the player is Reinforcing.
	public GameObject incorporacion;

	// Indicates the number of troops that the player wants to add to the country.
	public Text AddToCountry;

	// Puts one troup in the nation.
	public Button Plus;

	// Takes out one troop in the nation.
	public Button Minus;

	// How many troops are available to play with.
	public Text AvailableUnits;

	// Accept the operation of adding troops/  >>> Message the player asking for confirmation
	public GameObject okButton;

	// Container for the battlefield
	public GameObject ataque;

	// country that attacks
	public Text FromCountry;

	// troops that are in the attacking country.
	public Text FromCountryTroops;

	// Ring image that indicates the color of the controlling player for the attacking country
	public Image FromCountryColorImg;

	// Container for the attacking country
	public GameObject FromCountryGO;

	// country owned by another player that is being attacked
	public Text ToCountry;

	// troops in the country owned by the other player
	public Text ToCountryTroops;

	// Image Ring indicating the color of the other player.
	public Image ToCountryRing;

	// Container for the country attacked Indicating which player owns it.
	public Image ToCountryColorImg;

	// Container for the country
	public GameObject ToCountryGO;

	// Indicates the text for the attacking button
	public Text attackButtonText;

	// Press to attack >> Message the player asking for confirmation
	public Button attackButton;

	// Press to cancel the current operation
	public Button cancelButton;

	// Players banner for all players (contains name, image, color and score)
	public PlayersBanner playersBanner;

	// Image for Current Player when adding troops indicating who he is. >>> Icon for the current player
	public Image currentPlayerAddTroopImage;

	// Counter for the number of troops the player is adding when reinforcing.
	public Text currentPlayerSelectedNationTroopsToAdd;

	// Button to display cards controller
	public Button cardsButton;

	/// <summary>
	/// Shown by UpdateCardExchangeButton only when the active local human holds a hand that can be
	/// exchanged, and hidden by EndPhase when the player leaves the reinforcement phases.
	/// </summary>
	public GameObject CardExchangeButton;

	/// <summary>
	/// Activated only when a new offline game is set up in secret-objective mode.
	/// </summary>
	public GameObject SecretObjectiveBanner;

	/// <summary>
	/// Opened by ShowObjective after the objective text and icon have been filled in.
	/// </summary>
	public GameObject SecretObjectivePanel;

	/// <summary>
	/// Set to the baloon, cannon or ship sprite according to the card type of the objective, or to
	/// cannon in world-domination mode.
	/// </summary>
	public Image objectiveIcon;

	public Text objectiveDescription;

	/// <summary>
	/// Made non-interactive during CPU turns when an offline game has other than exactly one human,
	/// and interactive again on a human's turn.
	/// </summary>
	public Button secretObjectiveButton;

	/// <summary>
	/// Hidden by ShowObjective in world-domination games.
	/// </summary>
	public Text commonObjectiveText;

	public Sprite baloon;

	public Sprite cannon;

	public Sprite ship;

	/// <summary>
	/// Shows the server's remaining turn seconds as minutes and two-digit seconds, e.g. 75 seconds
	/// becomes "1:15".
	/// </summary>
	public Text timerText;

	/// <summary>
	/// Fill is seconds/60, so 45 seconds draws 0.75 of the ring and anything from 60 seconds up
	/// draws it full.
	/// </summary>
	public Image timerImg;

	/// <summary>
	/// Activated only for online matches, by InitOnline.
	/// </summary>
	public GameObject timerObj;

	/// <summary>
	/// Quit hides this in offline games and shows ExitSavePanel so the player can choose to save or
	/// discard.
	/// </summary>
	public GameObject ExitPanel;

	public GameObject ExitSavePanel;

	public CardsViewController cardsViewController;

	public GameOverViewController gameOverViewController;

	public DiceDeckViewController diceDeckViewController;

	/// <summary>
	/// Its state is written to the "showDice" preference by ChangeDiceAnimation and restored from
	/// it in Start.
	/// </summary>
	public Toggle showDiceToggle;

	/// <summary>
	/// Used for the turn intro of a local player; remote and CPU turns get a
	/// SlideBannerPlayerChangeObj instance instead.
	/// </summary>
	public TurnChange turnChange;

	/// <summary>
	/// Prefab instantiated under SlideBannerContainer each time a non-local player's turn begins.
	/// </summary>
	public GameObject SlideBannerPlayerChangeObj;

	/// <summary>
	/// Prefab cloned once per call of createExplosionForNation.
	/// </summary>
	public GameObject explosion;

	/// <summary>
	/// Shown while a reconnect is in progress and hidden once a resynch is applied or the match
	/// turns out to be over.
	/// </summary>
	public GameObject reconnectPanel;

	public Text reconnectLabel;

	// Reference to the Model (The game)
	private Game game;
	
	/// <summary>
	/// Pending message texts per player, keyed by playerId; one empty list is added for each player
	/// during setup, and Dictionary.Add throws if two players share an id. While the active local
	/// player's list is non-empty, UpdatePlayerTool activates the message tool instead of the phase
	/// tool.
	/// </summary>
	private Dictionary<string, List<string>> messages;
	
	/// <summary>
	/// The tool currently receiving input; ActivatePlayerTool is the only method here that replaces
	/// it, and it is null while a non-local player is acting.
	/// </summary>
	public LocalPlayerTool playerTool;

	/// <summary>
	/// Seconds left in the online turn, overwritten by each TimerTick from the server and counted
	/// down locally between ticks without going below zero.
	/// </summary>
	private float onlineTurnTimer;

	/// <summary>
	/// Countdown to the next ping; Update resets it to three seconds after each send.
	/// </summary>
	private float pingTimer = 3.0f;

	/// <summary>
	/// Becomes true on the first TimerTick; until then the timer display is not updated.
	/// </summary>
	private bool onlineTimerRunning = false;

	/// <summary>
	/// Set true by InitOnline and false by OnDestroy.
	/// </summary>
	private bool receivingMessages;

	/// <summary>
	/// Shown in the reconnect label; reset to zero by SendPing before a fresh reconnect sequence
	/// begins.
	/// </summary>
	private int reconnectAttempts = 0;

	/// <summary>
	/// Seconds to wait before retrying while the socket is still closed; Reconnect sets it to 5 and
	/// Update counts it down.
	/// </summary>
	private float reconnectAgainDelay;

	/// <summary>
	/// Taken from Data.Instance when an online match starts and sent with pongs, resynch requests
	/// and game messages.
	/// </summary>
	private string matchId;

	/// <summary>
	/// Pings sent since the last Pong; SendPing triggers a reconnect once this exceeds 3.
	/// </summary>
	private int unansweredPings = 0;

	/// <summary>
	/// Chooses which of the three message handlers processes incoming server commands.
	/// </summary>
	private ConnectionState connectionState;

	/// <summary>
	/// Set by LeaveMatch so that the server's JoinRoomSuccess reply loads the next scene instead of
	/// being ignored.
	/// </summary>
	private bool leavingMatch = false;

	public bool OnlineGame{
		get{return this.online;}
		set{this.online = value;}
	}

	/// <summary>
	/// Searches the scene with FindObjectOfType on every access, so callers in hot paths should
	/// keep the result rather than read this repeatedly.
	/// </summary>
	public static GameViewController Instance{
		get{return FindObjectOfType(typeof(GameViewController)) as GameViewController;}
	}

	public Game Game{
		get{ return this.game; }
	}

	public Dictionary<string,List<string>> Messages{
		get{return this.messages;}
	}

	public string MatchId{
		get{return this.matchId;}
	}

	// This Method is call as soons as the Game start.
	void Start () {

		// Settings, mode and saved-game flag are handed over from the previous scene through
		// Data.Instance.
		System.Collections.Hashtable settings = Data.Instance.ht;
		this.online = Data.Instance.online;
		bool fromGameSaved = Data.Instance.savedGame;
		
		GameObject gameObj = GameObject.Find("Game");
		this.game = gameObj.GetComponent<Game>();
		// Subscribed before setup so that a game that finishes during setup still reaches the
		// finish handler; OnDestroy removes this subscription.
		this.game.OnGameDidFinishEvent += this.HandleGameOnGameDidFinishEvent;
		this.messages = new Dictionary<string, List<string>>(6);

		// A stored 0 turns the dice toggle off; when the key is missing, 1 is stored and the
		// toggle keeps its scene value.
		if (PlayerPrefs.HasKey("showDice")) {
			if (PlayerPrefs.GetInt ("showDice") == 0) {
				this.showDiceToggle.isOn = false;
			} 
		} else {
			PlayerPrefs.SetInt ("showDice", 1);
		}

		// Online takes priority over the saved-game flag, so a saved offline file is never loaded
		// into an online match.
		if(this.online){
			this.matchId = Data.Instance.matchId;
			this.InitOnline(settings);
		}else if(fromGameSaved){
			this.InitSaveGame(settings);
		}else{
			this.InitOffline(settings);
		}

		GoogleAnalytics.Client.CreateHit(GoogleAnalyticsHitType.EVENT);

		if(online){
			GoogleAnalytics.Client.SetEventCategory("Partidas_Online");
		}else{
			GoogleAnalytics.Client.SetEventCategory("Partidas_Offline");
		}
		if(this.game.GameType == GameType.OBJECTIVE_GAME_TYPE)
			GoogleAnalytics.Client.SetEventAction ("Comienzo_Objetivos_secretos");
		else
			GoogleAnalytics.Client.SetEventAction ("Comienzo_Dominacion_mundial");
		if(online){
			GoogleAnalytics.Client.SetEventLabel(this.matchId);
		}else{
			// The label is the human count plus "_Player", pluralised for any count other than
			// one, e.g. 1 gives "1_Player" and 3 gives "3_Players".
			GoogleAnalytics.Client.SetEventLabel(this.game.humanPlayersOnGame.ToString() + "_Player" + (this.game.humanPlayersOnGame == 1 ? String.Empty : "s"));
		}
		if(online){
			// Only online starts report the number of players as the event value.
			GoogleAnalytics.Client.SetEventValue(this.game.Players.Count);
		}
		GoogleAnalytics.Client.Send();
	}

	/// <summary>
	/// Restores the model from saved settings, then re-links every restored player to this game and
	/// to this controller's handlers, because those links are not rebuilt by UpdateState itself.
	/// </summary>
	private void InitSaveGame(System.Collections.Hashtable gameSettings){
		this.game.UpdateState(gameSettings);
		
		foreach(Player player in this.game.Players) {
			player.game = this.game;
			messages.Add(player.playerId,new List<string>());
			player.OnPlayerDidStartTurnEvent += this.HandlePlayerOnPlayerDidStartTurnEvent;
			player.OnActionDidExecuteEvent += this.HandlePlayerOnActionDidExecuteEvent;
			player.OnPlayerDidEndTurnEvent += this.HandlePlayerOnPlayerDidEndTurnEvent;
			player.OnPlayerDidLoseEvent += this.HandlePlayerOnPlayerDidLoseEvent;
			
			// Bots in a restored offline game stay enabled, unlike online, where InitOnline
			// disables them until the server assigns a controller.
			CPUPlayerController bot = player.GetComponent<CPUPlayerController>();
			
			if(bot != null){
				bot.gameViewController = this;
			}
		}
		
		// The banner is built only after Players holds the restored list.
		playersBanner.Init(this.game.Players);

		this.UpdatePlayerTool();
		this.UpdatePlayersTurnLabel();
		// The status label is set directly here because no turn-start event fires when a saved
		// game resumes.
		this.UpdateStatusLabel(this.game.GetActivePlayer());
	}

	// When starting with a offline game ...
	private void InitOffline(System.Collections.Hashtable gameSettings){

		// The three lists are parallel and indexed by seat: seat i's type, name and colour share
		// index i.
		ArrayList playersTypeArray = gameSettings["PlayerTypes"] as ArrayList; 
		ArrayList playerNamesArray = gameSettings["PlayerNames"] as ArrayList; 
		ArrayList playerColorsArray = gameSettings["PlayerColors"] as ArrayList;

		List<Player> players = new List<Player>();
		
		int i = 0;
		// i counts seats, including empty ones, so ids follow seat positions; for seats [HUMAN,
		// NONE, CPU] the players get ids "0" and "2".
		foreach(int element in playersTypeArray) {
	        PlayerType curType = (PlayerType) element;

			if(curType != PlayerType.NONE_PLAYER_TYPE){
				
				GameObject playerGO = new GameObject ("Player "+i);
				Player player = playerGO.AddComponent<Player>();

				switch(curType){
				   
				case PlayerType.CPU_PLAYER_TYPE:
				// Every CPU seat gets the HardCPUPlayerController, and its aggressiveness depends
				// only on the seat index.
				CPUPlayerController playerController = playerGO.AddComponent<HardCPUPlayerController>();
				playerController.Player = player;
				playerController.game = this.game;
				playerController.gameViewController = this;
				float aggressiveness = 1.0f;
				// Seats 0 to 5 get 1.0, 0.85, 1.1, 0.9, 1.2 and 0.8; any later seat keeps the
				// default of 1.0.
				switch(i){
				case 0:
					aggressiveness = 1.0f;
					break;
				case 1:
					aggressiveness = 0.85f;
					break;
				case 2:
					aggressiveness = 1.1f;
					break;
				case 3:
					aggressiveness = 0.9f;
					break;
				case 4:
					aggressiveness = 1.2f;
					break;
				case 5:
					aggressiveness = 0.8f;
					break;
				default:
					break;
				}
				player.Agressiveness = aggressiveness;
				break;

				case PlayerType.HUMAN_PLAYER_TYPE:
				// The human count later decides hot-seat behaviour for objectives, cards and
				// buttons, and supplies the analytics label.
				this.game.humanPlayersOnGame++;
				break;
					
				}
				
				player.playerType = curType; 
				player.playerName = playerNamesArray[i] as string;
				player.game = this.game;
				players.Add(player);
				player.colorId = (int) playerColorsArray[i];
				player.playerId = i.ToString();
				
				messages.Add(player.playerId,new List<string>());
				player.OnPlayerDidStartTurnEvent += this.HandlePlayerOnPlayerDidStartTurnEvent;
				player.OnActionDidExecuteEvent += this.HandlePlayerOnActionDidExecuteEvent;
				player.OnPlayerDidEndTurnEvent += this.HandlePlayerOnPlayerDidEndTurnEvent;
				player.OnPlayerDidLoseEvent += this.HandlePlayerOnPlayerDidLoseEvent;
				
			}
			i++;
		}

		// GameType is read from the settings only after all players exist.
		this.game.GameType = (GameType) ((int) gameSettings["GameType"]);
		this.game.InitialTroopCountPerNation = 1;

		List<Player> shuffledPlayers = new List<Player>();

		// Draws a random remaining player, appends it and removes it, so the play order is a
		// random permutation of the seats; for 4 players the first draw is |random| % 4, the next
		// % 3, and so on.
		while(players.Count>0){
			int r = Mathf.Abs(Arc4RandomNumberGenerator.CryptographicallyRandomNumber())%players.Count;
			
			Player p = players[r];
			shuffledPlayers.Add(p);
			players.Remove(p);
		}
			
		// Objectives, nations and cards are assigned after this line, so they follow the shuffled
		// order.
		this.game.Players = shuffledPlayers;

		if(this.game.GameType == GameType.OBJECTIVE_GAME_TYPE){
			// The objective pool is sized from the final player count before each player picks
			// one.
			ObjectiveManager.Instance.Init(this.game.Players.Count);
			foreach(Player player in this.game.Players){
				player.objectiveId = ObjectiveManager.Instance.PickObjective(player);
			}
			this.SecretObjectiveBanner.SetActive(true);
		}
			
		// Nations are dealt before the cards are created and before StartGame begins the first
		// turn.
		this.game.GiveOutNationsToPlayers();
		this.game.CreateCards();
			
		playersBanner.Init(this.game.Players);

		this.game.StartGame();
	}

	// When starting with an online game ...
	private void InitOnline(System.Collections.Hashtable gameSettings){

		Debug.Log ("initOnline "+gameSettings.toJson());

		// The whole model comes from the server's settings; no local shuffle or nation dealing
		// happens online.
		this.game.UpdateState(gameSettings);
		this.receivingMessages = true;
		this.timerObj.SetActive(true);

		foreach(Player player in this.game.Players){
			player.game = this.game;
			this.messages.Add(player.playerId,new List<string>());
			player.OnPlayerDidStartTurnEvent += this.HandlePlayerOnPlayerDidStartTurnEvent;
			player.OnActionDidExecuteEvent += this.HandlePlayerOnActionDidExecuteEvent;
			player.OnPlayerDidEndTurnEvent += this.HandlePlayerOnPlayerDidEndTurnEvent;
			player.OnPlayerDidLoseEvent += this.HandlePlayerOnPlayerDidLoseEvent;

			// Bots start disabled online; a HandleBot command later enables exactly one bot on the
			// client chosen to drive it.
			CPUPlayerController bot = player.GetComponent<CPUPlayerController>();

			if(bot != null){
				bot.gameViewController = this;
				bot.enabled = false;
			}
		}

		playersBanner.Init(this.game.Players);

		// The objective panel is opened at the start of every online match.
		Instance.ShowObjective();
		this.UpdatePlayerTool();
		this.UpdatePlayersTurnLabel();
		this.UpdateUserInterface();
	}

	/// <summary>
	/// Online-only work each frame: process at most one socket message, ping on a three-second
	/// cycle, count the turn timer down, and retry a stalled reconnect.
	/// </summary>
	void Update(){
		if(this.online){
			string message = Online.GetMessage();
			if(message != null){
				this.OnWebsocketMessageReceived(message);
			}

			this.pingTimer -= Time.deltaTime;

			if(this.pingTimer <= 0){
				this.SendPing ();
				this.pingTimer = 3.0f;
			}

			// The display freezes once the game is finished, even if ticks keep arriving.
			if(this.onlineTimerRunning && !this.Game.Finished){
				this.onlineTurnTimer -= Time.deltaTime;
				if(this.onlineTurnTimer<0){
					this.onlineTurnTimer = 0;
				}
				
				// Rounded to whole seconds before formatting, e.g. 59.6 shows as "1:00".
				int time = (int) Mathf.Round(onlineTurnTimer);
				this.timerText.text = String.Format("{0}:{1:00}", time/60, time%60);
				timerImg.fillAmount = time/60.0f;
			}

			// Retries only while the socket object exists and is still closed; once it opens, the
			// state waits for the server's Connected command.
			if(this.connectionState == ConnectionState.RECONNECTING){
				if(Online.Instance.websocket != null && !Online.Instance.websocket.IsOpen){
					reconnectAgainDelay -= Time.deltaTime;
					if(reconnectAgainDelay <= 0){
						this.Reconnect();
					}
				}
			}
		}
	}

	// Displays Country names
	public void ShowCountryNames(){
		// Acts as a toggle: a second press hides the names again.
		if(this.countryNames.activeSelf == true){
			this.HideCountryNames();
		}else{
			this.countryNames.SetActive(true);
		}
	}

	// Hides Country Names
	public void HideCountryNames(){
		this.countryNames.SetActive(false);
	}

	/// <summary>
	/// Fills the objective panel for the player who should see it, then opens it.
	/// </summary>
	public void ShowObjective(){
		if(this.game.GameType == GameType.OBJECTIVE_GAME_TYPE){

			Player objectiveOwner = null;
			// Since && binds tighter than ||, this is true online or with a single human offline;
			// the loop keeps the last local player, which in single-human offline play is the only
			// non-CPU player.
			if(this.online || !this.online && this.game.humanPlayersOnGame == 1){
				foreach(Player player in this.game.Players){
					if(this.IsPlayerLocal(player)){
						objectiveOwner = player;
					}
				}
			}else{
				// In hot-seat games the objective shown is that of the player whose turn it is.
				objectiveOwner = this.game.GetActivePlayer();
			}

			this.objectiveDescription.text = ObjectiveManager.getDescription(objectiveOwner.objectiveId);

			CardType cardType = ObjectiveManager.getType(objectiveOwner.objectiveId);
			switch(cardType){
				case CardType.BALOON : this.objectiveIcon.sprite = baloon; break;
				case CardType.CANNON : this.objectiveIcon.sprite = cannon; break;
				case CardType.SHIP : this.objectiveIcon.sprite = ship; break;
			}
		}else{
			this.objectiveDescription.text = Localization.Instance.Localize("GlobalDom");
			this.objectiveIcon.sprite = cannon;
			this.commonObjectiveText.gameObject.SetActive(false);
		}
		
		this.SecretObjectivePanel.SetActive(true);
	}

	/// <summary>
	/// Stores 1 for on and 0 for off; Start reads the value back at the next launch.
	/// </summary>
	public void ChangeDiceAnimation(){
		if(this.showDiceToggle.isOn){
			PlayerPrefs.SetInt ("showDice", 1);
		}else{
			PlayerPrefs.SetInt ("showDice", 0);
		}
	}

	// Executes player action by picking the players tool
	public void doAction(){
		this.playerTool.doAction();
	}

	public void Ok(){
		this.playerTool.Ok();
	}

	/// <summary>
	/// Both troop buttons check their own interactable flag, so calls arriving while a button is
	/// disabled do nothing.
	/// </summary>
	public void SubtractTroop()
	{
		if(this.Minus.interactable)
		{
			this.playerTool.SubtractTroop();
		}
	}

	// Add a troop to the country by picking the corresponding playertool
		public void AddTroop()
		{
			if(this.Plus.interactable)
			{
				this.playerTool.AddTroop();
			}
		}

	/// <summary>
	/// Unhooks every handler so the players and the game hold no delegates pointing at this
	/// destroyed controller.
	/// </summary>
	private void OnDestroy()
	{
		this.receivingMessages = false;
		
		foreach(Player player in this.game.Players)
		{
			player.OnPlayerDidStartTurnEvent -= this.HandlePlayerOnPlayerDidStartTurnEvent;
			player.OnActionDidExecuteEvent -= this.HandlePlayerOnActionDidExecuteEvent;
			player.OnPlayerDidEndTurnEvent -= this.HandlePlayerOnPlayerDidEndTurnEvent;
			player.OnPlayerDidLoseEvent -= this.HandlePlayerOnPlayerDidLoseEvent;
		}
		this.game.OnGameDidFinishEvent -= this.HandleGameOnGameDidFinishEvent;
	}

	// Handles the OnPlayerLost Event
	private void HandlePlayerOnPlayerDidLoseEvent (Player player)
	{
		// A loss that ends the game shows the game-over alert instead of the single-loser popup,
		// after local players' end-of-turn achievements are checked.
		if(this.game.Finished){
			
			foreach(Player p  in this.Game.Players){
				if(this.IsPlayerLocal(p)){
					p.CheckEndTurnAchievements();
				}
			}

			this.DisplayGameOverAlert(this.game.winner);	
			
		}else{
			this.DisplayPlayerLost(player);
			this.playersBanner.setPlayerLost(player);
		}
	}
	
	void DisplayPlayerLost(Player loser)
	{
		if(IsPlayerLocal(loser)){
			DisplayHumanPlayerLostPopup(loser);
		}else{
			DisplayRemotePlayerLostPopup(loser);
		}
	}

	/// <summary>
	/// Creates one explosion and moves it to each child of the nation in turn, so it ends at the
	/// last child's position; with no children it stays where the prefab put it.
	/// </summary>
	public void createExplosionForNation(Nation n){
		GameObject explosionObj = Instantiate(this.explosion);
		foreach(Transform child in n.gameObject.transform){
			explosionObj.transform.position = child.position;
		}
	}

	/// <summary>
	/// A LostReason of 0 gets the same defeat message as a kill; a disconnected local player is
	/// sent out of the match through LeaveMatch when the alert closes.
	/// </summary>
	void DisplayHumanPlayerLostPopup(Player loser)
	{
		
		if(loser.LostReason == LostReason.LOST_REASON_KILLED || loser.LostReason == 0){
			AlertViewController.Instance.Show(string.Format(Localization.Instance.Localize("DefeatedArmies"),ColorManager.getHexColor(loser.colorId),loser.playerName), null, 2);
		}else if(loser.LostReason == LostReason.LOST_REASON_DISCONNECT){
			AlertViewController.Instance.Show(string.Format(Localization.Instance.Localize("ExpelledFailConnection"),ColorManager.getHexColor(loser.colorId),loser.playerName), LeaveMatch, 2);
		}else{
			AlertViewController.Instance.Show(string.Format(Localization.Instance.Localize("DefeatedArmies"),ColorManager.getHexColor(loser.colorId),loser.playerName), null, 2);
		}
	}
	
	/// <summary>
	/// For remote losers a LostReason of 0 is reported as having left, the reverse of the local
	/// popup, and any reason other than disconnect gets the defeated-armies text.
	/// </summary>
	void DisplayRemotePlayerLostPopup(Player loser)
	{
		if(loser.LostReason == LostReason.LOST_REASON_DISCONNECT || loser.LostReason == 0){
			AlertViewController.Instance.Show(string.Format(Localization.Instance.Localize("GeneralLeft"),ColorManager.getHexColor(loser.colorId),loser.playerName), null, 2);
		}else if(loser.LostReason == LostReason.LOST_REASON_KILLED){
			AlertViewController.Instance.Show(string.Format(Localization.Instance.Localize("GeneralArmiesDefeated"),ColorManager.getHexColor(loser.colorId),loser.playerName), null, 2);
		}else{
			AlertViewController.Instance.Show(string.Format(Localization.Instance.Localize("GeneralArmiesDefeated"),ColorManager.getHexColor(loser.colorId),loser.playerName), null, 2);
		}
	}

	// GameOver Stats to be shown with gameOverViewController
	public void ShowGameOverStats()
	{
		// Offline games are paused here and unpaused by HandleGameOverDidClose; online games keep
		// running.
		if(!this.online)
			Time.timeScale = 0;

		if(this.game.Finished && this.game.winner != null){
			
			this.gameOverViewController.Init();
			this.gameOverViewController.Show(this.HandleGameOverDidClose);
		}
	}
	
	/// <summary>
	/// Without a winner only the offline pause is undone and the player stays in the match; with a
	/// winner, online play leaves the room and offline play returns to the menu.
	/// </summary>
	void HandleGameOverDidClose()
	{
		if(this.game.winner == null){
			if(!this.online)
				Time.timeScale = 1;
			return;
		}

		Time.timeScale = 1;

		if(this.online){
			this.LeaveMatch();
		}else{
		    Application.LoadLevel ("Menu");	
		}	
	}
	
	/// <summary>
	/// Picks achievements, sound and message by whether the winner is local, and why the last loser
	/// lost; every alert opens the game-over stats when it closes.
	/// </summary>
	void DisplayGameOverAlert(Player winner)
	{
		if(IsPlayerLocal(winner))
		{
			AchievementManager am = AchievementManager.Instance;
			am.setAchievement(0, winner);
			if(this.online)
				am.setAchievement(1, winner);
			// Achievement 29 needs a six-player match won by owning every nation on the map.
			if(this.game.Players.Count == 6 && winner.NationsOwned.Count == this.game.map.nations.Length)
				am.setAchievement(29, winner);
			
			SoundManager.Instance.Play(4, false);
			
			Player loser = game.lastPlayerThatLost;
			// Requires lastPlayerThatLost to be set before the game-over alert is shown; the
			// GameOver command sets it just before calling here.
			LostReason reason = game.lastPlayerThatLost.LostReason;
			if(reason == LostReason.LOST_REASON_KILLED || reason == 0){
				AlertViewController.Instance.Show(Localization.Instance.Localize("EnemiesDefeated"), this.ShowGameOverStats, 1);
			}else if(loser.LostReason == LostReason.LOST_REASON_DISCONNECT){
				AlertViewController.Instance.Show(string.Format(Localization.Instance.Localize("GeneralLeftYouWon"),ColorManager.getHexColor(loser.colorId),loser.playerName),this.ShowGameOverStats, 1);
			}else{
				AlertViewController.Instance.Show(Localization.Instance.Localize("EnemiesDefeated"), this.ShowGameOverStats, 1);
			}

		}
		else
		{
			
			SoundManager.Instance.Play(5, false);
			
			Player loser = game.lastPlayerThatLost;
			LostReason reason = game.lastPlayerThatLost.LostReason;
			if(reason == LostReason.LOST_REASON_KILLED || reason == 0){
				AlertViewController.Instance.Show(string.Format(Localization.Instance.Localize("YouLostGeneralWon"), ColorManager.getHexColor(loser.colorId), loser.playerName, ColorManager.getHexColor(winner.colorId), winner.playerName), this.ShowGameOverStats, 2);
			}else if(reason == LostReason.LOST_REASON_DISCONNECT){
				AlertViewController.Instance.Show(string.Format(Localization.Instance.Localize("ExpelledForInactivity"),ColorManager.getHexColor(loser.colorId), loser.playerName, ColorManager.getHexColor(winner.colorId), winner.playerName), this.ShowGameOverStats, 2);
			}else{
				AlertViewController.Instance.Show(string.Format(Localization.Instance.Localize("YouLostGeneralWon"), ColorManager.getHexColor(loser.colorId), loser.playerName, ColorManager.getHexColor(winner.colorId), winner.playerName), this.ShowGameOverStats, 2);
			}

		}
	}

	/// <summary>
	/// Ends the match's bookkeeping: deletes the offline save so a finished game cannot be resumed,
	/// logs an analytics end event, and reports results through ZENVOBEXManager.
	/// </summary>
	private void HandleGameOnGameDidFinishEvent (Game game)
	{
		if(!this.online){
			this.EraseSaveFile();
		   
		}

		GoogleAnalytics.Client.CreateHit(GoogleAnalyticsHitType.EVENT);

		if(online){
			GoogleAnalytics.Client.SetEventCategory("Partidas_Online");
		}else{
			GoogleAnalytics.Client.SetEventCategory("Partidas_Offline");
		}

		if(this.game.GameType == GameType.OBJECTIVE_GAME_TYPE)
			GoogleAnalytics.Client.SetEventAction ("Fin_Objetivos_secretos");
		else
			GoogleAnalytics.Client.SetEventAction ("Fin_Dominacion_mundial");
		if(online){
			GoogleAnalytics.Client.SetEventLabel(this.matchId);
		}else{
			GoogleAnalytics.Client.SetEventLabel(this.game.humanPlayersOnGame.ToString() + "_Player" + (this.game.humanPlayersOnGame == 1 ? String.Empty : "s"));
		}
		if(online){
			GoogleAnalytics.Client.SetEventValue(this.game.Players.Count);
		}
		GoogleAnalytics.Client.Send();

		ZENVOBEXManager zenvobex = new ZENVOBEXManager();

		if(online){
			bool firstPlayerCreator = false;
			int numHumanPlayers = 0;
			int numHumanPlayersAlive = 0;
			int numBots = 0;
			string botNames = string.Empty;
			int localPlayerScore = 0;
			string matchTeg = string.Empty;
			bool victory = false;
			string usernameApp = string.Empty;
			
			// The first player in Players being local is reported as this client having created
			// the match.
			if(this.IsPlayerLocal(this.Game.Players[0]))
				firstPlayerCreator = true;
			// Humans and bots are counted separately; alive humans are those not yet marked lost,
			// and the score reported is that of the local human.
			foreach(Player player in this.Game.Players){
				if(player.playerType == PlayerType.HUMAN_PLAYER_TYPE){
					numHumanPlayers++;
					if(!player.Lost)
						numHumanPlayersAlive++;
					if(this.IsPlayerLocal(player))
						localPlayerScore = player.points;
				}else{
					numBots++;
				}
			}
			usernameApp = PlayerPrefs.GetString("PlayerID");
			matchTeg = this.MatchId;
			if(this.IsPlayerLocal(this.Game.winner))
				victory = true;

			usernameApp = "APP_USERNAME";
			zenvobex.SetGameResult(firstPlayerCreator, numHumanPlayers, PlayerPrefs.GetString("PlayerID"), numBots, localPlayerScore, matchTeg, victory, usernameApp, numHumanPlayersAlive, this.SetGameResultCallback);
		}
		
		// Offline, points go to every player whose name matches the stored PlayerName, so two
		// seats with that name would both give points.
		if(PlayerPrefs.HasKey("PlayerName") && !online){
			foreach(Player p in this.game.Players){
				if(p.playerName == PlayerPrefs.GetString("PlayerName")){
					zenvobex.giveUserPoints(p.points);
				}
			}
		}
		
	}

	private void SetGameResultCallback(IList<Storage.JSONDocument> data, string message){
		Debug.Log(message);
	}

	// Handles the OnPlayerDidEndTurnEvent
	private void HandlePlayerOnPlayerDidEndTurnEvent (Player player)
	{
		UpdateUserInterface();
	}

	/// <summary>
	/// Online, only the player whose id equals this client's user id is local; offline, every
	/// non-CPU seat counts as local, which is what allows hot-seat play.
	/// </summary>
	public bool IsPlayerLocal(Player player){
		if(this.online){
			return player.playerId == Online.userId;
		}else if(player.playerType == PlayerType.CPU_PLAYER_TYPE){
			return false;
		}else{
			return true;
		}

	}

	/// <summary>
	/// Parses the JSON message into a Hashtable and passes its Command to the handler for the
	/// current connection state; a message without a Command key throws at the ToString call.
	/// </summary>
	private void OnWebsocketMessageReceived(string message){

		// Ping and Pong traffic is kept out of the log.
		if(!message.Contains("Pong") && !message.Contains("Ping"))
			Debug.Log(">>>>>> "+message);

		System.Collections.Hashtable ht = MiniJsonExtensions.hashtableFromJson(message);
		
		string command = ht["Command"].ToString();

		if(this.connectionState == ConnectionState.CONNECTED){
			this.HandleMessageInConnectedState(command, ht);
		}else if(this.connectionState == ConnectionState.RECONNECTING){
			this.HandleMessageInReconnectingState(command, ht);
		}else if(this.connectionState == ConnectionState.SYNCHING){
			this.HandleMessageInSynchingState(command, ht);
		}
	}

	private void HandleMessageInConnectedState(string command, System.Collections.Hashtable ht){		
	   
		// Server pings are answered at once with a Pong carrying the match id.
		if(command.Equals("Ping")){
			System.Collections.Hashtable pong = new System.Collections.Hashtable();

			pong.Add ("Command","Pong");
			pong.Add ("RoomId",this.matchId);
			
			Online.Send(pong);
		}else if (command.Equals("Pong")){
			this.unansweredPings = 0;
		}else if(command.Equals("GameMessage"))
		{
			this.HandleGameMessage(ht);

		}else if(command.Equals("TimerTick"))
		{
			// Each tick replaces the local countdown with the server's figure, so drift between
			// ticks is corrected.
			this.onlineTurnTimer = float.Parse(ht["Seconds"].ToString());
			this.onlineTimerRunning = true;
		}else if(command.Equals("JoinRoomSuccess")){
			// JoinRoomSuccess matters only after LeaveMatch; the game-over screen's choice decides
			// between the lobby and the menu.
			if(leavingMatch)
			{
				if(this.gameOverViewController.goToLobby)
					Application.LoadLevel("OnlineOptions");
				else
					Application.LoadLevel("Menu");
			}
		}else if(command.Equals("Resynch")){
			System.Collections.Hashtable gameHt = (System.Collections.Hashtable) ht["Game"];
			this.ApplyResynch(gameHt);
		}else if(command.Equals("GameOver")){
			
			// Points from the server overwrite each listed player's points before the alert, so
			// the stats screen shows the server's figures.
			ArrayList pointsList = (ht["GameOverPoints"] as Hashtable)["PlayerPointsArray"] as ArrayList ;
			foreach (Hashtable pointInfo in pointsList) {
				string playerId = pointInfo["playerId"].ToString();
				this.Game.GetPlayerWithId(playerId).points = int.Parse(pointInfo["pointsGained"].ToString());
			}

			this.Game.Finished = true;
			this.Game.winner = this.Game.GetPlayerWithId(ht["Winner"].ToString());
			this.Game.lastPlayerThatLost = this.Game.GetPlayerWithId(ht["Loser"].ToString());
			// The server is the authority for the loser and reason; the reason arrives as an
			// integer and is cast to LostReason.
			this.Game.lastPlayerThatLost.SetPlayerLost((LostReason) (int.Parse (ht["LostReason"].ToString()) ), true);

			this.DisplayGameOverAlert(this.game.winner);

			
			foreach(Player p  in this.Game.Players){
				if(this.IsPlayerLocal(p)){
					p.CheckEndTurnAchievements();
				}
			}
		}else if(command.Equals("PlayerQuit")){
			string playerId = ht["Player"].ToString();
			Player loser = this.game.GetPlayerWithId(playerId);
			loser.SetPlayerLost(LostReason.LOST_REASON_DISCONNECT, true);
			this.DisplayPlayerLost(loser);

		} else if(command.Equals("HandleBot")){
			// Every bot is disabled except the one named by BotId, and that one is enabled only on
			// the client whose id matches ControllerId; that client then confirms with
			// HandleBotOk.
			string controllerId = ht["ControllerId"].ToString();
			string botId = ht["BotId"].ToString();

			foreach(Player player in this.game.Players){
				CPUPlayerController bot = player.GetComponent<CPUPlayerController>();
				if(bot != null){
					if(Online.userId == controllerId && player.playerId == botId){
						bot.enabled = true;
					}else{
						bot.enabled = false;
					}
				}
			}

			if(Online.userId == controllerId){
				Hashtable handleBotOk = new Hashtable();

				handleBotOk.Add ("Command","HandleBotOk");

				Online.Send(handleBotOk);
			}
		}
	}

	/// <summary>
	/// While reconnecting, only the server's Connected acknowledgement and a JoinRoomSuccess after
	/// leaving are acted on; game traffic is dropped.
	/// </summary>
	private void HandleMessageInReconnectingState(string command, System.Collections.Hashtable ht){		
		if(command.Equals("Connected")){ // Server acknowledges that the user that reconnected can be part of current match again
			// A matching room id means the match is still running, so a full state is requested.
			if(ht["RoomId"].ToString().Equals(this.matchId)){
				this.Resynch();
			}else{ // Match has ended! users is not rejoined. he is shown an alert and he is kicked out of game.
				this.reconnectPanel.SetActive(false);
				AlertViewController.Instance.Show(Localization.Instance.Localize("GameAlreadyOver"), this.LeaveMatch, 0);	
			}
		}else if(command.Equals("JoinRoomSuccess")){
			if(leavingMatch){
				Application.LoadLevel("OnlineOptions");
			}
		}
	}

	/// <summary>
	/// Everything but the Resynch reply is dropped until the full state arrives; the state is set
	/// to connected and the ping count cleared before the state is applied.
	/// </summary>
	private void HandleMessageInSynchingState(string command, System.Collections.Hashtable ht){
		if(command.Equals("Resynch")){
			this.connectionState = ConnectionState.CONNECTED;
			unansweredPings = 0;
			this.ApplyResynch((System.Collections.Hashtable) ht["Game"]);
			this.reconnectPanel.SetActive(false);
		}
	}

	// Game message received. Create matching Action and register to Player
	private void HandleGameMessage(System.Collections.Hashtable ht){

		System.Collections.Hashtable actionData = (System.Collections.Hashtable) ht["ActionData"];

		// The incoming ActionId must equal the factory's lastActionId; on any mismatch, e.g. 41
		// locally against 43 received, the message is dropped and a full resynch is requested, so
		// actions are never applied out of order.
		if(ActionFactory.Instance.lastActionId != int.Parse(actionData["ActionId"].ToString())){
			this.Resynch();
			return;
		}

		Player player = this.game.GetPlayerWithId(actionData["FromUserId"].ToString());
		// Enum.Parse throws when the ActionType name is not a PlayerActionType member.
		PlayerActionType actionType = (PlayerActionType) System.Enum.Parse(typeof(PlayerActionType), actionData["ActionType"].ToString());

		PlayerAction action = null;
		if(actionType == PlayerActionType.PLACE_TROOP_ACTION){

			// NationIds and Troops are parallel lists paired by index; a repeated nation id makes
			// Dictionary.Add throw.
			Dictionary<Nation,int> reinforcements = new Dictionary<Nation, int>();
			ArrayList nationIds = actionData["NationIds"] as ArrayList;
			ArrayList troopCount = actionData["Troops"] as ArrayList;
			for (int i=0; i<nationIds.Count; i++) {
				reinforcements.Add(this.game.map.GetNationWithId(int.Parse(nationIds[i].ToString())), int.Parse(troopCount[i].ToString()));
			}

			action = ActionFactory.Instance.CreatePlaceTroopAction(player, reinforcements);
		}else if(actionType == PlayerActionType.SET_PLAYER_PHASE_ACTION){
			action = ActionFactory.Instance.CreateSetPlayerPhaseAction(player, (PlayerPhase) int.Parse(actionData["Phase"].ToString()));
		}else if(actionType == PlayerActionType.END_TURN_ACTION){
			action = ActionFactory.Instance.CreateEndTurnAction(player);
		}else if(actionType == PlayerActionType.ATTACK_ACTION){
			Nation attacker = this.game.map.GetNationWithId(int.Parse(actionData["AttackingNationId"].ToString()));
			Nation defender = this.game.map.GetNationWithId(int.Parse(actionData["DefendingNationId"].ToString()));
			int attackerLosses = int.Parse(actionData["AttackingLosses"].ToString());
			int defenderLosses = int.Parse(actionData["DefendingLosses"].ToString());

			ArrayList attDice = actionData["AttackingDice"] as ArrayList;
			List<int> attackDice = new List<int>();
			for (int i=0;i<attDice.Count;i++){
				attackDice.Add(int.Parse(attDice[i].ToString()));
			}

			ArrayList defDice = actionData["DefendingDice"] as ArrayList;
			List<int> defenseDice = new List<int>();
			for (int i=0;i<defDice.Count;i++){
				defenseDice.Add(int.Parse(defDice[i].ToString()));
			}

			// The dice and losses come from the message, so the attack is replayed with the
			// sender's outcome rather than rolled again here.
			action = ActionFactory.Instance.CreateAttackActionWithOutcome(player,attacker,defender, attackerLosses, defenderLosses, attackDice, defenseDice);
		}else if(actionType == PlayerActionType.MOVE_TROOPS_ACTION){
			Nation from = this.game.map.GetNationWithId(int.Parse(actionData["FromNationId"].ToString()));
			Nation to = this.game.map.GetNationWithId(int.Parse(actionData["ToNationId"].ToString()));
			int troops = int.Parse(actionData["Troops"].ToString());

			action = ActionFactory.Instance.CreateMoveTroopAction(player, from, to, troops);
		}else if(actionType == PlayerActionType.GIVE_CARD_ACTION){
			Card pickedCard = this.game.GetCardForNation(int.Parse(actionData["CardNationId"].ToString()));
			int deckIndex = int.Parse(actionData["DeckIndex"].ToString());

			ArrayList cardNationIds = actionData["CardNationIds"] as ArrayList;
			List<Card> newDeckCards = new List<Card>();
			for (int i=0; i<cardNationIds.Count; i++) {
				newDeckCards.Add(this.game.GetCardForNation(int.Parse(cardNationIds[i].ToString())));
			}

			// The card message carries the deck index and the deck's full order, so the receiving
			// deck matches the sender's.
			action = ActionFactory.Instance.CreateGiveCardAction(player, pickedCard, deckIndex, newDeckCards);
		}else if(actionType == PlayerActionType.REINFORCE_AND_DELETE_CARDS_ACTION){
			ArrayList cardNationIds = actionData["CardNationIds"] as ArrayList;
			List<Card> cards = new List<Card>();
			for (int i=0; i<cardNationIds.Count; i++) {
				cards.Add(this.game.GetCardForNation(int.Parse(cardNationIds[i].ToString())));
			}
			int troops = int.Parse(actionData["Troops"].ToString());

			action = ActionFactory.Instance.CreateReinforceAndDeleteCardsAction(player, troops, cards);
		}else if(actionType == PlayerActionType.SINGLE_NATION_REINFORCEMENT_ACTION){
			Card c = this.game.GetCardForNation(int.Parse(actionData["CardNationId"].ToString()));
			action = ActionFactory.Instance.CreateSingleNationReinforcementAction(player, c);
		}

		// Unhandled action types leave action null and are skipped; the action is queued on the
		// player, not executed here.
		if(action != null)
			player.AddActionToQueue(action);
	}

	/// <summary>
	/// Pings are sent only while connected, while the game is running and while the local player is
	/// still in it.
	/// </summary>
	private void SendPing(){
		if(this.connectionState != ConnectionState.CONNECTED || 
		   this.game.Finished || 
		   this.game.GetPlayerWithId(Online.userId).Lost) {
			return;
		}

		Hashtable ping = new Hashtable();
		ping.Add ("Command","Ping");

		Online.Send(ping);

		// The check comes before the increment, so with no Pong the fifth ping sees 4 > 3 and
		// starts a reconnect, about fifteen seconds of silence at the three-second interval.
		if(this.unansweredPings > 3){
			this.reconnectAttempts = 0;
			this.Reconnect();
		}

		this.unansweredPings ++;
	}

	/// <summary>
	/// The tool is chosen before the UI refresh so the refresh reaches the tool that fits the new
	/// state.
	/// </summary>
	void ApplyResynch(System.Collections.Hashtable gameHt){
		this.game.UpdateState(gameHt);
		
		this.UpdatePlayerTool();
		this.UpdatePlayersTurnLabel();
		this.UpdateUserInterface();
		this.UpdateStatusLabel(this.game.GetActivePlayer());
	}

	/// <summary>
	/// Each call drops and reopens the socket, restarts the 5-second retry window and shows the
	/// attempt count on the reconnect panel.
	/// </summary>
	private void Reconnect(){
		Online.Disconnect();
		Online.Connect();


		this.reconnectAttempts ++;
		this.reconnectAgainDelay = 5;
		
		Debug.Log ("Reconnecting... ("+this.reconnectAttempts+" attempts)");

		this.connectionState = ConnectionState.RECONNECTING;
		
		this.reconnectPanel.SetActive(true);
		this.reconnectLabel.text = Localization.Instance.Localize("Reconnecting") + " ("+this.reconnectAttempts+")";

	}

	/// <summary>
	/// Entering SYNCHING makes every message except the Resynch reply be ignored until the full
	/// state arrives.
	/// </summary>
	private void Resynch(){
		this.connectionState = ConnectionState.SYNCHING;
		
		System.Collections.Hashtable resynchMsg = new System.Collections.Hashtable(); 
		resynchMsg.Add("Command","Resynch");
		resynchMsg.Add("MatchId",this.matchId);
		
		Online.Send(resynchMsg);
	}

	// Handles the OnPlayerDidStartTurnEvent
	private void HandlePlayerOnPlayerDidStartTurnEvent (Player player)
	{
		if(this.online){
			CPUPlayerController controller = player.GetComponent<CPUPlayerController>();

			if(controller != null){
			}
		}

		this.UpdateCardExchangeButton();
		this.UpdatePlayerTool();
		this.UpdatePlayersTurnLabel();
		this.UpdateUserInterface();
	}

	public void ShowExitPanel(){
		this.igmvc.Open ();
		this.igmvc.showPanel(this.igmvc.ExitPanel);
	}

	/// <summary>
	/// The button is hidden first and shown again only for a local human whose hand has a valid
	/// exchange.
	/// </summary>
	void UpdateCardExchangeButton(){
		this.CardExchangeButton.SetActive(false);

		Player player = this.game.GetActivePlayer();

		if(!this.IsPlayerLocal(player) || player.playerType != PlayerType.HUMAN_PLAYER_TYPE)
			return;

		// Three cards are tested as they are; with four, each three-card subset is tried by
		// leaving one card out; five always shows the button; any other count hides it.
		switch (player.Cards.Count){
			case 0:
			case 1:
			case 2: break;
			case 3:
			if(CardsViewController.Instance.checkForExchange(player.Cards,true)){
				this.CardExchangeButton.SetActive(true);
			}
			break;
			case 4:
			
			foreach(Card card in player.Cards){
				List<Card> tmpCards = new List<Card>(player.Cards);
				tmpCards.Remove(card);
				if(CardsViewController.Instance.checkForExchange(tmpCards,true)){
					this.CardExchangeButton.SetActive(true);
					return;
				}
			}

			break;

			case 5:
			this.CardExchangeButton.SetActive(true);
			break;
			default: this.CardExchangeButton.SetActive(false); break;

		}
	}

	// Handles OnActionDidExecuteEvent by updating the user interface if the local player executed a action
	private void HandlePlayerOnActionDidExecuteEvent (PlayerAction action)
	{
		// Actions from remote players or CPUs do not change the local tools.
		if(this.IsPlayerLocal(action.ActionOrigin))
		{
			switch ( action.ActionType )
			{
				case PlayerActionType.ATTACK_ACTION: 
				this.AttackActionExecuted(action as AttackAction);
				break;
				case PlayerActionType.MOVE_TROOPS_ACTION: 
				this.MoveTroopActionExecuted(action as MoveTroopAction);
				break;
				case PlayerActionType.PLACE_TROOP_ACTION:
				this.AddReinforcementsActionExecuted(action as PlaceTroopAction);
				break;
				case PlayerActionType.END_TURN_ACTION:
				                  // pass
				break;
				case PlayerActionType.SET_PLAYER_PHASE_ACTION :
				this.UpdatePlayerTool();
				break;
			}
		}
	}
	
	/// <summary>
	/// After an attack by the local player, moves on to the troop-move tool after a conquest, or
	/// clears the attack selection when the attacking nation can no longer attack; it expects the
	/// current tool to be an AttackNationTool.
	/// </summary>
	private void AttackActionExecuted(AttackAction action)
		{
		int troopCount = 0;

		if(action.ConqueredNation){

			// Troops to move are the attacker's troops minus one, capped at 2 and floored at 0: 5
			// troops give 2, 2 give 1, and 1 gives 0, which skips the move tool.
			troopCount = Mathf.Max(0,Mathf.Min(action.AttackingNation.Troops-1,2));
			if(troopCount > 0){
				MoveTroopTool moveTool = GetPlayerTool(PlayerTools.MOVE_TROOP_TOOL) as MoveTroopTool;
				moveTool.Init(action.AttackingNation, action.DefendingNation, troopCount);
				this.ActivatePlayerTool(moveTool);
			}else{
				AttackNationTool attackTool = this.playerTool as AttackNationTool;
				attackTool.SelectedNation = null;
				attackTool.nationToAttack = null;
				attackTool.UpdateUserInterface();
			}
		}else{
			AttackNationTool attackTool = this.playerTool as AttackNationTool;
			// A nation down to one troop cannot attack again, so its selection is cleared.
			if(action.AttackingNation.Troops <= 1){
				attackTool.SelectedNation = null;
				attackTool.nationToAttack = null;
			}
		}
		}

	private void AddReinforcementsActionExecuted(PlaceTroopAction action)
		{
			
	}
	
	private void MoveTroopActionExecuted(MoveTroopAction action)
		{
			
		}
		
	// Send the EndTurnAction to the model
	public void EndLocalPlayerTurn()
	{	
		// The turn ended belongs to the active player, not necessarily to this client's player.
		Player localPlayer = this.game.GetActivePlayer();

		// Create EndTurnAction
		EndTurnAction action = ActionFactory.Instance.CreateEndTurnAction(localPlayer);

		localPlayer.AddActionToQueue(action);

		if(this.online)
			this.SendAction(action);
	}

	public void onCancel(){
		this.playerTool.onCancel();
	}
		
	/// <summary>
	/// Advances the active local player through the phases on a button press: each transition
	/// queues the action locally first and, online, sends the same action to the server in the same
	/// order.
	/// </summary>
	public void EndPhase(){
		Player activePlayer = this.game.GetActivePlayer();
		if(IsPlayerLocal(activePlayer)){
			
			if(activePlayer.phase == PlayerPhase.REINFORCEMENTS) // Move to Atack Phase
			{
				(this.playerTool as PlaceTroopTool).doAction();

				// In rounds 0 and 1 placing troops ends the turn at once, because there is no
				// attack phase yet.
				if(this.game.RoundNumber < 2){
					EndTurnAction endTurnAction = ActionFactory.Instance.CreateEndTurnAction(activePlayer);
					activePlayer.AddActionToQueue(endTurnAction);
					
					if(this.online)
						this.SendAction(endTurnAction);
					return; // To not execute the below SetPhaseAction
				}else{

					// A player owning no continent goes straight to attack; otherwise continent
					// reinforcements come first.
					if(activePlayer.GetOwnedContinents().Count == 0){
						SetPlayerPhaseAction phaseAction = ActionFactory.Instance.CreateSetPlayerPhaseAction(activePlayer, PlayerPhase.ATTACK);
						activePlayer.AddActionToQueue(phaseAction);
						
						if(this.online)
							this.SendAction(phaseAction);
						
						CardExchangeButton.SetActive(false);
					}else{
						SetPlayerPhaseAction phaseAction = ActionFactory.Instance.CreateSetPlayerPhaseAction(activePlayer, PlayerPhase.CONTINENT_REINFORCEMENTS);
						activePlayer.AddActionToQueue(phaseAction);
						
						if(this.online)
							this.SendAction(phaseAction);
					}
				}
			}
			else if(activePlayer.phase == PlayerPhase.CONTINENT_REINFORCEMENTS)
			{
				(this.playerTool as ContinentReinforcementTool).doAction();

				SetPlayerPhaseAction phaseAction = ActionFactory.Instance.CreateSetPlayerPhaseAction(activePlayer, PlayerPhase.ATTACK);
				activePlayer.AddActionToQueue(phaseAction);
				
				if(this.online)
					this.SendAction(phaseAction);

				CardExchangeButton.SetActive(false);
			}
			else if(activePlayer.phase == PlayerPhase.ATTACK)
			{

				// Pressing end while the post-conquest move tool is active returns to the attack
				// tool instead of leaving the attack phase.
				if(this.playerTool.GetType() == typeof(MoveTroopTool)){ // Move units to conquered nation
					this.ActivatePlayerTool(this.GetPlayerTool(PlayerTools.ATTACK_NATION_TOOL));
				}else{ // Skip Attack action
					SetPlayerPhaseAction phaseAction = ActionFactory.Instance.CreateSetPlayerPhaseAction(activePlayer, PlayerPhase.FORTIFY);
					activePlayer.AddActionToQueue(phaseAction);
					if(this.online)
						this.SendAction(phaseAction);
				}


			}else if(activePlayer.phase == PlayerPhase.FORTIFY)
			{
				// A card is dealt only if the player holds other than 5 cards and the deck has a
				// free card, and either 2 or more nations were conquered this turn or exactly 1
				// with fewer than 3 exchanges made; e.g. one conquest after 3 exchanges gives no
				// card.
				if(activePlayer.Cards.Count != 5 && this.game.cardsList.Exists(c => !c.HeldByPlayer)){
					if(activePlayer.NumberOfConqueredNationsInTurn >= 2 ||
						(activePlayer.NumberOfConqueredNationsInTurn == 1 && activePlayer.exchangesMade < 3)){
						
						Card pickedCard = this.game.PickCard();
						GiveCardAction giveCardAction = ActionFactory.Instance.CreateGiveCardAction(activePlayer, pickedCard, this.game.currentCardIndex, this.game.cardsList);
						
						activePlayer.AddActionToQueue(giveCardAction);
						activePlayer.hasReceivedCardThisTurn = true;
						if(this.online)
							this.SendAction(giveCardAction);
					}
				}
				
				// The move to the cards phase happens whether or not a card was dealt.
				SetPlayerPhaseAction phaseAction = ActionFactory.Instance.CreateSetPlayerPhaseAction(activePlayer, PlayerPhase.CARDS);
				activePlayer.AddActionToQueue(phaseAction);
				if(this.online)
					this.SendAction(phaseAction);

			}else if(activePlayer.phase == PlayerPhase.CARDS){
				EndTurnAction endTurnAction = ActionFactory.Instance.CreateEndTurnAction(activePlayer);
				activePlayer.AddActionToQueue(endTurnAction);
				
				if(this.online)
					this.SendAction(endTurnAction);
			}
		}
	}
		
	// Update Playertool by checking if he has messages that need displaying
	public void UpdatePlayerTool() 
		{
		
		Player player = this.game.GetActivePlayer();
		
		if(this.IsPlayerLocal(player))
		{
			// Pending messages take priority over the phase tool until the list is emptied.
			List<string> messages = this.messages[player.playerId];
			if(messages.Count == 0)
			{
				// Both opening reinforcement rounds, and the reinforcement phase of a normal
				// round, use the placement tool.
				if(this.game.RoundType == RoundType.FIRST_REINFORCEMENTS_ROUND)
				{
					this.ActivatePlayerTool(this.GetPlayerTool(PlayerTools.PLACE_TROOP_TOOL));
				}
				else if(this.game.RoundType == RoundType.SECOND_REINFORCEMENTS_ROUND)
				{
					this.ActivatePlayerTool(this.GetPlayerTool(PlayerTools.PLACE_TROOP_TOOL));
				}
				else if(this.game.RoundType == RoundType.NORMAL_ROUND && player.PlayerPhase == PlayerPhase.REINFORCEMENTS)
				{
					this.ActivatePlayerTool(this.GetPlayerTool(PlayerTools.PLACE_TROOP_TOOL));
				}
				else if(player.PlayerPhase == PlayerPhase.CONTINENT_REINFORCEMENTS)
				{
					this.ActivatePlayerTool(this.GetPlayerTool(PlayerTools.CONTINENT_REINFORCEMENTS_TOOL));
				}
				else if(player.PlayerPhase == PlayerPhase.ATTACK)
				{
					this.ActivatePlayerTool(this.GetPlayerTool(PlayerTools.ATTACK_NATION_TOOL));
				}
				else if(player.PlayerPhase == PlayerPhase.FORTIFY)
				{
					this.ActivatePlayerTool(this.GetPlayerTool(PlayerTools.FORTIFY_TROOP_TOOL));
				}
				else if(player.PlayerPhase == PlayerPhase.CARDS)
				{
					this.ActivatePlayerTool(this.GetPlayerTool(PlayerTools.CARDS_TOOL));
				}
			}
			else
			{
				this.ActivatePlayerTool(this.GetPlayerTool(PlayerTools.MESSAGE_TOOL));
			}
		}
		else
		{
			// No tool is active while a non-local player acts, so local input goes nowhere.
			this.ActivatePlayerTool(null);
		}
	}

	// Updates the Main Menu Status label
	public void UpdateStatusLabel(Player player){
		// Both reinforcement phases share the placing title; any other phase clears the status
		// text.
		switch(player.phase){
		
			case PlayerPhase.REINFORCEMENTS : this.playersBanner.UpdateStatus(Localization.Instance.Localize("PlacingTitle"));break;
			case PlayerPhase.CONTINENT_REINFORCEMENTS : this.playersBanner.UpdateStatus(Localization.Instance.Localize("PlacingTitle"));break;
			case PlayerPhase.ATTACK : this.playersBanner.UpdateStatus(Localization.Instance.Localize("AttackingTitle"));break;
			case PlayerPhase.FORTIFY : this.playersBanner.UpdateStatus(Localization.Instance.Localize("FortifyTitle"));break;
			case PlayerPhase.CARDS : this.playersBanner.UpdateStatus(Localization.Instance.Localize("CardTitle"));break;
			default : this.playersBanner.UpdateStatus(string.Empty);break;
		
		}
	}

	// Updates the Main Menu Player label and image.
	private void UpdatePlayersTurnLabel(){
		Player player = this.game.GetActivePlayer();
		if(player != null)
		{
			if(!this.IsPlayerLocal(player))
			{
				this.StatusButton.gameObject.SetActive(false);
				// When an offline game has other than one human, the objective and cards buttons
				// are locked on non-local turns so the shown data is not tied to the wrong seat.
				if(!this.online && this.game.humanPlayersOnGame != 1){
					this.secretObjectiveButton.interactable = false;
				}
				if(!this.online && this.game.humanPlayersOnGame != 1){
					this.cardsButton.interactable = false;
				}
				this.ataque.SetActive(false);
				this.incorporacion.SetActive(false);
			}else{
				if(!this.online && this.game.humanPlayersOnGame != 1){
					this.secretObjectiveButton.interactable = true;
				}
				if(!this.online){
					this.cardsButton.interactable = true;
				}
			}

			// The active player's colour tints the placement and attacker images, and the defender
			// images are cleared to transparent until a target is chosen.
			Color c = ColorManager.getColor(player.colorId);

			this.playersBanner.NextPlayer(player.playerId);

			this.currentPlayerSelectedNationTroopsToAdd.text = string.Empty;
			this.currentPlayerAddTroopImage.color = c;
			this.FromCountryColorImg.color = c;
			this.ToCountryRing.color = new Color(0,0,0,0);
			this.ToCountryColorImg.color = new Color(0,0,0,0);

			// CPU turns in round 0 skip the turn-change banner.
			if(this.game.roundNumber == 0 && player.playerType == PlayerType.CPU_PLAYER_TYPE)
				return;

			if(this.IsPlayerLocal(player)){
				turnChange.Init(player);
			}else{
				GameObject slideBanner = GameObject.Instantiate(SlideBannerPlayerChangeObj);
				slideBanner.GetComponent<SlideBannerPlayerChange>().Init(player);
				slideBanner.transform.SetParent(this.SlideBannerContainer.transform);
				slideBanner.transform.localScale = new Vector3(1,1,1);
				slideBanner.GetComponent<RectTransform>().anchoredPosition = new Vector2(0,0);
			}
		}
	}
		
	// Updates the UserInterface elements by calling their function UpdateUserInterface
	private void UpdateUserInterface(){
		// The tool refresh runs only on local turns, but the status label follows every player's
		// phase.
		Player player = this.game.GetActivePlayer();
		if(this.IsPlayerLocal(player))
		{
			if(this.playerTool != null){
				this.playerTool.UpdateUserInterface();
			}
		}
		this.UpdateStatusLabel(player);
	}
	
	// This method will transform the enum to the corresponding tool instance
	public LocalPlayerTool GetPlayerTool(PlayerTools toolType)
	{
		// Each call searches the scene for a component of the matching tool type, and an enum
		// value without a case returns null.
		LocalPlayerTool playerTool = null;
		switch(toolType)
		{
			case PlayerTools.ATTACK_NATION_TOOL: playerTool = FindObjectOfType(typeof(AttackNationTool)) as AttackNationTool; break;
			case PlayerTools.MOVE_TROOP_TOOL: playerTool = FindObjectOfType(typeof(MoveTroopTool)) as MoveTroopTool; break;
			case PlayerTools.FORTIFY_TROOP_TOOL: playerTool = FindObjectOfType(typeof(FortifyTroopTool)) as FortifyTroopTool; break;
			case PlayerTools.MESSAGE_TOOL: playerTool = FindObjectOfType(typeof(MessageTool)) as MessageTool; break;
			case PlayerTools.PLACE_TROOP_TOOL: playerTool = FindObjectOfType(typeof(PlaceTroopTool)) as PlaceTroopTool; break;
			case PlayerTools.CARDS_TOOL: playerTool = FindObjectOfType(typeof(CardsTool)) as CardsTool; break;
			case PlayerTools.CONTINENT_REINFORCEMENTS_TOOL: playerTool = FindObjectOfType(typeof(ContinentReinforcementTool)) as ContinentReinforcementTool; break;
		}
		return playerTool;
	}
		
	// Inactivate the current tool and activate the given tool
	public void ActivatePlayerTool(LocalPlayerTool tool)
	{
		// The old tool is disabled before the new one is enabled, so passing the current tool
		// leaves it enabled; passing null disables the current tool and leaves none active.
		if(this.playerTool != null){
			this.playerTool.enabled = false;
		}
		if(tool != null){
			tool.enabled = true;
		}
		
		this.playerTool = tool;
		if(this.playerTool != null)
		{
			this.playerTool.UpdateUserInterface();
		}
	}
		
	/// <summary>
	/// Online, the local player's cards are shown; offline with other than one human, the active
	/// seat's; with one human, the first non-CPU player's.
	/// </summary>
	public void ShowCards(){
		if(this.online){
			foreach(Player player in this.game.Players){
				if(this.IsPlayerLocal(player)){
					this.cardsViewController.ShowCardsForPlayer(player);
				}
			}
		}else if(this.game.humanPlayersOnGame != 1) {
			this.cardsViewController.ShowCardsForPlayer(this.game.GetActivePlayer());
		}else{
			foreach(Player player in this.game.Players){
				if(this.IsPlayerLocal(player)){
					this.cardsViewController.ShowCardsForPlayer(player);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Moves the active local player straight to the fortify phase from whatever phase it is in.
	/// </summary>
	public void Fortify(){
		Player activePlayer = this.game.GetActivePlayer();
		if(IsPlayerLocal(activePlayer)){
			SetPlayerPhaseAction phaseAction = ActionFactory.Instance.CreateSetPlayerPhaseAction(activePlayer, PlayerPhase.FORTIFY);
			activePlayer.AddActionToQueue(phaseAction);
			if(this.online)
				this.SendAction(phaseAction);
		}
	}

	/// <summary>
	/// The quit is logged with the same end-of-match analytics as a finished game.
	/// </summary>
	public void Quit(){
		GoogleAnalytics.Client.CreateHit(GoogleAnalyticsHitType.EVENT);

		if(online){
			GoogleAnalytics.Client.SetEventCategory("Partidas_Online");
		}else{
			GoogleAnalytics.Client.SetEventCategory("Partidas_Offline");
		}
		if(this.game.GameType == GameType.OBJECTIVE_GAME_TYPE)
			GoogleAnalytics.Client.SetEventAction ("Fin_Objetivos_secretos");
		else
			GoogleAnalytics.Client.SetEventAction ("Fin_Dominacion_mundial");
		if(online){
			GoogleAnalytics.Client.SetEventLabel(this.matchId);
		}else{
			GoogleAnalytics.Client.SetEventLabel(this.game.humanPlayersOnGame.ToString() + "_Player" + (this.game.humanPlayersOnGame == 1 ? String.Empty : "s"));
		}
		if(online){
			GoogleAnalytics.Client.SetEventValue(this.game.Players.Count);
		}
		GoogleAnalytics.Client.Send();

		// Offline quitting asks whether to save; online quitting leaves the match at once.
		if(!this.online){
			this.ExitPanel.SetActive(false);
			this.ExitSavePanel.SetActive(true);
		}else{
			this.LeaveMatch();
		}
	}

	public void QuitSaving(){
		this.SaveGame();
		Application.LoadLevel("Menu");
	}

	public void QuitWithoutSaving(){
		this.EraseSaveFile();
		Application.LoadLevel("Menu");
	}


	/// <summary>
	/// Unfinished offline games are saved when the application quits.
	/// </summary>
	private void OnApplicationQuit(){
		if(!this.online && !this.game.Finished)
			this.SaveGame();
	}

	private void OnApplicationPause(bool pause){
		Debug.Log("PAUSE: FILE SAVED");
		// Saves only when the application is going into pause, not when it resumes.
		if(!this.online && pause && !this.game.Finished)
			this.SaveGame();
	}

	/// <summary>
	/// Uses the same path that SaveContents writes; File.Delete does not throw when the file is
	/// absent.
	/// </summary>
	private void EraseSaveFile(){
		System.IO.File.Delete (Application.persistentDataPath + "/tegsavegame.teg");
	}

	/// <summary>
	/// The game writes its own state into the table, which is then stored as JSON.
	/// </summary>
	private void SaveGame(){
		System.Collections.Hashtable gameSavedInfo = new System.Collections.Hashtable();
		this.Game.SaveState(gameSavedInfo);

		SaveContents(gameSavedInfo.toJson());
	}

	private void SaveContents (string text) {
		// The false argument to StreamWriter overwrites any earlier save instead of appending.
		using (TextWriter tw = new StreamWriter(Application.persistentDataPath + "/tegsavegame.teg",false))
		{
			tw.Write(text);
			tw.Flush();
			tw.Close();
			
		}
	}

	// Send a JoinRoom. The server receives this RoomId and interprets this process as a desconnection of that user from the game.
	private void LeaveMatch(){
		// Setting the flag first ensures the JoinRoomSuccess reply is treated as leaving and loads
		// the next scene.
		this.leavingMatch = true;
		System.Collections.Hashtable joinMsgProperties = new System.Collections.Hashtable();
		joinMsgProperties.Add ("Command","JoinRoom");
		joinMsgProperties.Add ("RoomId","nomansland");

		Online.Send(joinMsgProperties);
	}

	// Send Action to Server to be processed and sent back to the game.
	public void SendAction(PlayerAction action){
		// The action's own serialized state travels as ActionData alongside the match and sender
		// ids; callers here have already queued the action locally before calling this.
		System.Collections.Hashtable gameMsgProperties = new System.Collections.Hashtable();
		gameMsgProperties.Add ("Command","GameMessage");
		gameMsgProperties.Add ("MatchId",this.matchId);
		gameMsgProperties.Add ("SenderId",Online.userId);
		gameMsgProperties.Add ("ActionData",action.SaveState());

		Online.Send(gameMsgProperties);
	}
		
	/// <summary>
	/// Gives up on reconnecting: the socket is closed and the menu is loaded without resuming the
	/// match.
	/// </summary>
	public void QuitReconnecting(){
		Online.Disconnect();
		Application.LoadLevel("Menu");
	}
}
