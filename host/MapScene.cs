/*
 * Builds the Map scene in code and wires its objects to each other by direct field assignment. The
 * Game object owns the board from Board.Build, and an action factory holds three action prefabs. A
 * GameViewController on the canvas then receives its input controller, seven disabled player
 * tools, panels, banners, and the cards, dice, game over and alert controllers, followed by the
 * overlay from MapPanels. AnimationEnd ends one-shot prefabs after a timer, CardButton gives each
 * card in the hand a captioned button once its card is known, and DieSide renames a die's label
 * after the tray it lands in.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using static GameHost.SceneKit;

namespace GameHost
{
	/// <summary>The end of a one-shot animation: after SECONDS it sends MESSAGE to its object (an animation event), or destroys the object.</summary>
	public class AnimationEnd : MonoBehaviour
	{
		/// <summary>
		/// Counted down by frame time. The slide banner keeps the 2-second default, and the
		/// explosion sets 1.
		/// </summary>
		public float seconds = 2f;
		public string message;

		void Update()
		{
			seconds -= Time.deltaTime;
			if (seconds <= 0f)
			{
				// Disabled before acting, so the end fires once even though seconds stays at or
				// below zero afterwards.
				enabled = false;
				// With no message the object destroys itself. With a message, SendMessage calls a
				// method of that name on the object's scripts instead.
				if (message == null)
				{
					Destroy(gameObject);
				}
				else
				{
					gameObject.SendMessage(message);
				}
			}
		}
	}

	/// <summary>A card in the hand: a button named after its nation, captioned with its type and whether it is picked.</summary>
	public class CardButton : MonoBehaviour
	{
		/// <summary>
		/// Made on the first Update rather than when the prefab is built, because the Card prefab
		/// built in Map holds no card yet and the button's name needs the card's nation.
		/// </summary>
		private Text caption;

		void Update()
		{
			UI_Card card = GetComponent<UI_Card>();
			if (caption == null)
			{
				caption = Button("Card" + card.card.Nation.name, gameObject, card, "OnClick").gameObject.AddComponent<Text>();
			}
			// Rewritten every frame from the card's type and selected flag, so picking a card
			// updates its caption without any event. A selected card shows its type followed by
			// the localized CardPicked text in brackets.
			caption.text = card.card.CardType + (card.selected ? " (" + Localization.Instance.Localize("CardPicked") + ")" : "");
		}
	}

	/// <summary>A die's face, named after the side that rolled it once it is in its tray.</summary>
	public class DieSide : MonoBehaviour
	{
		void Start()
		{
			// Runs once, at Start, so the die must already sit under its container by then. A die
			// under the Attacker container gets a label object named AttackerDie, and one under
			// Defender gets DefenderDie.
			GetComponentInChildren<Text>().gameObject.name = transform.parent.name + "Die";
		}
	}

	public static partial class Scenes
	{
		/// <summary>
		/// The game: the board, the action factory, objectives, achievements and sound, the game view with its
		/// input, tools, panels and buttons, the cards, dice, players banner, turn banners, the alert and the
		/// game over screen; then the in-game panels of MapPanels.
		/// </summary>
		static partial void Map()
		{
			GameObject canvas = Obj("Canvas");
			Game game = Make<Game>("Game");
			// Board.Build parents the map under the Game object and returns it, so the game holds
			// the same Map that owns every nation and continent.
			game.map = Board.Build(game.gameObject);

			ActionFactory factory = Make<ActionFactory>("ActionFactory");
			// Each action type gets its own prefab object carrying that action's script, and the
			// factory stores it.
			factory.placeTroopActionPrefab = Engine.CreatePrefab("PlaceTroopAction").AddComponent<PlaceTroopAction>().gameObject;
			factory.attackActionPrefab = Engine.CreatePrefab("AttackAction").AddComponent<AttackAction>().gameObject;
			factory.moveTroopActionPrefab = Engine.CreatePrefab("MoveTroopAction").AddComponent<MoveTroopAction>().gameObject;
			Make<ObjectiveManager>("ObjectiveManager");
			// Built only when no achievement manager instance exists, so an existing one is kept.
			// Sound is built every time.
			if (AchievementManager.Instance == null)
			{
				Achievements();
			}
			Sound();

			GameViewController view = Make<GameViewController>("GameViewController", canvas);
			game.gvc = view;
			GameObject root = view.gameObject;
			root.AddComponent<GameInputViewController>();
			GameObject tools = Obj("Tools", root);
			// Each type is added to the same Tools object and cast to LocalPlayerTool, so every
			// type listed must derive from it or the cast throws. Each tool knows the view and
			// starts disabled.
			foreach (Type type in new[] { typeof(PlaceTroopTool), typeof(ContinentReinforcementTool), typeof(AttackNationTool), typeof(MoveTroopTool), typeof(FortifyTroopTool), typeof(CardsTool), typeof(MessageTool) })
			{
				LocalPlayerTool tool = (LocalPlayerTool)tools.AddComponent(type);
				tool.gameViewController = view;
				tool.enabled = false;
			}

			view.StatusButton = Button("StatusButton", root, view, "EndPhase");
			view.StatusLabel = Label("StatusLabel", view.StatusButton.gameObject);
			view.cardsButton = Button("cardsButton", root, view, "ShowCards");
			// Opens the same ShowCards as the cards button, but starts hidden.
			view.CardExchangeButton = Button("CardExchangeButton", root, view, "ShowCards").gameObject;
			view.CardExchangeButton.SetActive(false);

			GameObject place = view.incorporacion = Obj("incorporacion", root, false);
			view.AddToCountry = Label("AddToCountry", place);
			view.currentPlayerAddTroopImage = Make<Image>("currentPlayerAddTroopImage", place);
			view.currentPlayerSelectedNationTroopsToAdd = Label("currentPlayerSelectedNationTroopsToAdd", place);
			view.AvailableUnits = Label("AvailableUnits", place);
			view.Plus = Button("PlusButton", place, view, "AddTroop");
			view.Minus = Button("MinusButton", place, view, "SubtractTroop");
			view.okButton = Button("OkButton", place, view, "Ok").gameObject;
			view.cancelButton = Button("cancelButton", place, view, "onCancel");

			GameObject attack = view.ataque = Obj("ataque", root, false);
			// The from and to groups are hidden separately from the attack panel that holds them.
			view.FromCountryGO = Obj("FromCountryGO", attack, false);
			view.FromCountry = Label("FromCountry", view.FromCountryGO);
			view.FromCountryTroops = Label("FromCountryTroops", view.FromCountryGO);
			view.FromCountryColorImg = Make<Image>("FromCountryColorImg", view.FromCountryGO);
			view.ToCountryGO = Obj("ToCountryGO", attack, false);
			view.ToCountry = Label("ToCountry", view.ToCountryGO);
			view.ToCountryTroops = Label("ToCountryTroops", view.ToCountryGO);
			view.ToCountryRing = Make<Image>("ToCountryRing", view.ToCountryGO);
			view.ToCountryColorImg = Make<Image>("ToCountryColorImg", view.ToCountryGO);
			view.attackButton = Button("attackButton", attack, view, "doAction");
			view.attackButtonText = Label("attackButtonText", view.attackButton.gameObject);
			Button("FortifyButton", attack, view, "Fortify");
			Button("EndTurnButton", attack, view, "EndLocalPlayerTurn");

			view.timerObj = Obj("timerObj", root, false);
			view.timerText = Label("timerText", view.timerObj);
			view.timerImg = Make<Image>("timerImg", view.timerObj);
			view.reconnectPanel = Obj("reconnectPanel", root, false);
			view.reconnectLabel = Label("reconnectLabel", view.reconnectPanel);
			Button("QuitReconnectingButton", view.reconnectPanel, view, "QuitReconnecting");

			PlayersBanner banner = view.playersBanner = Make<PlayersBanner>("PlayersBanner", root);
			banner.PlayersContainer = Obj("PlayersContainer", banner.gameObject);
			banner.displayButton = Button("PlayersBannerButton", banner.gameObject, banner, "click").gameObject;
			// The row prefab for one player in the banner. Its Dead marker starts hidden.
			GameObject row = banner.playerInBannerPrefab = Engine.CreatePrefab("PlayerInBanner");
			PlayerInBanner inBanner = row.AddComponent<PlayerInBanner>();
			inBanner.playerName = Label("playerName", row);
			inBanner.playerStatus = Label("playerStatus", row);
			inBanner.Dead = Localized("Dead", row, "Defeated").gameObject;
			inBanner.Dead.SetActive(false);
			Fill(inBanner);
			Fill(banner);

			TurnChange turn = view.turnChange = Make<TurnChange>("TurnChange", root);
			turn.panel = Obj("TurnChangePanel", turn.gameObject, false);
			turn.playerName = Label("TurnPlayerName", turn.panel);
			turn.InnerCircle = Make<Image>("InnerCircle", turn.panel);
			Button("TurnChangeCloseButton", turn.panel, turn, "CloseEarly");

			view.SlideBannerContainer = Obj("SlideBannerContainer", root);
			GameObject slide = view.SlideBannerPlayerChangeObj = Engine.CreatePrefab("SlideBanner");
			SlideBannerPlayerChange slideBanner = slide.AddComponent<SlideBannerPlayerChange>();
			slideBanner.name = Label("SlideBannerName", slide);
			slideBanner.circle = Make<Image>("circle", slide);
			// The slide banner sends itself the "Destroy" message after the default 2 seconds. The
			// explosion has no message, so AnimationEnd destroys it after 1 second.
			slide.AddComponent<AnimationEnd>().message = "Destroy";
			view.explosion = Engine.CreatePrefab("Explosion");
			view.explosion.AddComponent<AnimationEnd>().seconds = 1f;

			CardsViewController cards = view.cardsViewController = Make<CardsViewController>("CardsViewController", canvas);
			cards.gvc = view;
			cards.cardsPanel = Obj("cardsPanel", cards.gameObject, false);
			cards.NoCards = Localized("NoCards", cards.cardsPanel, "NoCards").gameObject;
			cards.cardsContainer = Obj("cardsContainer", cards.cardsPanel);
			cards.infoText = Obj("infoText", cards.cardsPanel, false);
			Label("CardsInfo", cards.infoText);
			cards.ExchangeButton = Button("ExchangeButton", cards.cardsPanel, cards, "UseCard");
			cards.back = Button("CloseCardsButton", cards.cardsPanel, cards, "Close");
			cards.firstExchange = 4;
			cards.secondExchange = 7;
			cards.thirdExchange = 10;
			cards.exchangesAfter3 = 5;
			// The card prefab carries UI_Card and CardButton. Its clickable button and caption are
			// made later, one per copy, by CardButton.
			GameObject card = cards.cardPrefab = Engine.CreatePrefab("Card");
			card.AddComponent<Image>();
			UI_Card uiCard = card.AddComponent<UI_Card>();
			uiCard.countryName = Label("countryName", card);
			uiCard.icon = Make<Image>("icon", card);
			uiCard.upperFill = Make<LayoutElement>("upperFill", card);
			Fill(uiCard);
			card.AddComponent<CardButton>();

			SingleCardViewController single = Make<SingleCardViewController>("SingleCardViewController", canvas);
			single.singleCardPanel = Obj("singleCardPanel", single.gameObject, false);
			single.icon = Make<Image>("singleCardIcon", single.singleCardPanel);
			single.NationName = Label("NationName", single.singleCardPanel);
			single.info = Label("info", single.singleCardPanel);
			Button("SingleCardOkButton", single.singleCardPanel, single, "Close");
			Fill(single);

			DiceDeckViewController dice = view.diceDeckViewController = Make<DiceDeckViewController>("DiceDeckViewController", canvas, false);
			dice.attackingDiceContainer = Obj("Attacker", dice.gameObject);
			dice.defendingDiceContainer = Obj("Defender", dice.gameObject);
			dice.attTintImages = new[] { Make<Image>("attackerTint", dice.gameObject) };
			dice.defTintImages = new[] { Make<Image>("defenderTint", dice.gameObject) };
			// Faces 1 to 6 each get a prefab named Dice1 to Dice6 with a label showing the face
			// number. Reflection stores it in the controller field of the same name, so face 3
			// goes to dice3. GetField finds only public instance fields, and SetValue on its null
			// result throws.
			for (int face = 1; face <= 6; face++)
			{
				GameObject die = Engine.CreatePrefab("Dice" + face);
				die.AddComponent<Image>();
				die.AddComponent<DieSide>();
				Label("Die", die, face.ToString());
				typeof(DiceDeckViewController).GetField("dice" + face).SetValue(dice, die);
			}
			Fill(dice);

			GameOverViewController over = view.gameOverViewController = Make<GameOverViewController>("GameOverViewController", canvas);
			over.panel = Obj("gameOverPanel", over.gameObject, false);
			over.winnerName = Label("winnerName", over.panel);
			over.statsContainer = Obj("statsContainer", over.panel);
			GameObject stats = over.statsPrefab = Engine.CreatePrefab("Stats");
			Label("StatsPlayer", stats);
			Fill(stats.AddComponent<ObjectiveAndStats>());
			GameOverAchievementPanel achievements = over.achievementPanel = Make<GameOverAchievementPanel>("achievementPanel", over.panel);
			achievements.container = Obj("achievementContainer", achievements.gameObject);
			// The prefab for one achievement line on the game over panel, with icon, name and
			// description labels.
			GameObject achievement = achievements.AchievementIconDescription = Engine.CreatePrefab("Achievement");
			AchievementDescription description = achievement.AddComponent<AchievementDescription>();
			description.icon = Make<Image>("achievementIcon", achievement);
			description.name = Label("achievementName", achievement);
			description.description = Label("achievementDescription", achievement);
			Button("GameOverCloseButton", over.panel, over, "Close");

			AlertViewController alert = Make<AlertViewController>("AlertViewController", canvas);
			alert.panel = Obj("alertPanel", alert.gameObject, false);
			alert.message = Label("alertMessage", alert.panel);
			alert.icon = Make<Image>("alertIcon", alert.panel);
			Button("AlertOkButton", alert.panel, alert, "Close");
			Fill(alert, 3);

			// MapPanels runs after the rest of the view is set and before Fill(view). It fills in
			// the menu, HUD and objective fields of the same view.
			MapPanels(canvas, view);
			Fill(view);
		}
	}
}
