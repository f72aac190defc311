using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using com.shephertz.app42.paas.sdk.csharp;
using com.shephertz.app42.paas.sdk.csharp.user;
using GameHost;
using SimpleJSON;
using UnityEngine;
using Xunit;

/// <summary>The upselling panels, the store that answers unpaid, purchases a test completes, restore, the store's start, ads.</summary>
public class StoreTests : GameTest
{
	public StoreTests()
	{
		// xUnit builds a new instance for every test, so this reset runs before each one.
		Unibiller.ResetForTest();
	}

	public override void Dispose()
	{
		// Tests that log in leave an Online connection open, and it is closed here before the base
		// class's own disposal runs.
		Online.Disconnect();
		base.Dispose();
	}

	private static string Receipt(DateTime purchase, string token)
	{
		// purchaseTime is in Unix milliseconds: 2030-01-15 10:00 UTC is 21929 days plus 10 hours
		// after the epoch, which is 1,894,701,600,000. The inner table is serialised to a string
		// and stored as the "json" field, so the receipt is JSON that holds JSON text.
		Hashtable json = new Hashtable { { "purchaseTime", (long)(purchase - DateTime.UnixEpoch).TotalMilliseconds }, { "purchaseToken", token } };
		return new Hashtable { { "json", json.toJson() } }.toJson();
	}

	/// <summary>An account of the App42 stand-in with its user document, signed in as the login stores it.</summary>
	internal static void SignedIn(string id = "mail_1", string name = "ana")
	{
		ServiceAPI api = new ServiceAPI("k", "s");
		// The user gets role "R" only, so it has no subscription role until a purchase adds one.
		// The callbacks ignore their results.
		api.BuildUserService().CreateUser(id, "secret", name + "@mail.example", new[] { "R" }, new UnityCallBackUser((u, e) => { }));
		User user = new User { userName = id };
		new User.Profile(user).SetFirstName(name);
		api.BuildUserService().CreateOrUpdateProfile(user, new UnityCallBackUser((u, e) => { }));
		JSONClass row = new JSONClass();
		row.Add("userid", id);
		// The account's storage row holds just the user id, in the database and collection that
		// AccountName gives.
		api.BuildStorageService().InsertJSONDocument(AccountName("dbName"), AccountName("collectionName"), row, new UnityCallBackStorage((d, e) => { }));
		// Setting PlayerID without a login form is how these tests count as signed in.
		PlayerPrefs.SetString("PlayerID", id);
	}

	public static JsonNode App42(string folder)
	{
		return JsonNode.Parse(File.ReadAllText(Path.Combine(folder, "app42.json")));
	}

	private static string Text(string key)
	{
		return Localization.Instance.Localize(key);
	}

	[Theory]
	[InlineData("Menu", "PremiumButton", "upselling", "Premium")]
	[InlineData("GameOptions", "LockedSeat4Button", "upselling", "Premium")]
	[InlineData("OnlineOptions", "PremiumButton", "upselling", "Premium")]
	[InlineData("OnlineOptions", "VIPButton", "subscriptionUpselling", "Subscripciones")]
	public void OffersOpenWithTheirImpressionEvent(string scene, string press, string panel, string label)
	{
		Start(scene);
		Do("press " + press);
		Assert.True(Shell.Find(panel).activeSelf);
		// The label is matched at the end of the impression log line, after any text.
		Assert.Matches("\\[Analytics\\] Shopping / Impresiones / .*" + label, log.ToString());
	}

	[Theory]
	[InlineData("Menu", "PremiumButton", "BuyPremiumButton")]
	[InlineData("GameOptions", "LockedSeat5Button", "BuyPremiumButton")]
	[InlineData("OnlineOptions", "VIPButton", "BuyAnnualButton")]
	public void PurchaseAnsweredUnpaidShowsTheErrorAndUnlocksNothing(string scene, string open, string buy)
	{
		Start(scene);
		// No completion hook is called, so the store leaves the purchase unpaid.
		string screen = Do("press " + open, "press " + buy);
		Assert.Contains(" not paid", log.ToString());
		Assert.Contains(": " + Text("PurchaseError"), screen);
		// A button appears in the screen text as its name in angle brackets. Its absence means the
		// buy button is no longer offered.
		Assert.DoesNotContain("<" + buy + ">", screen);
		Assert.False(Premium.HasPremium());
	}

	[Theory]
	[InlineData("Menu")]
	[InlineData("GameOptions")]
	public void PurchaseOfAnOwnedItemHasItsOwnText(string scene)
	{
		Start(scene);
		Do("press PremiumButton", "press BuyPremiumButton");
		// The failure is injected only after the buy press, and the empty Do() that follows just
		// reads the screen.
		Unibiller.FailPurchaseForTest(StoreController.PREMIUM_ID, Unibill.PurchaseFailureReason.ItemAlreadyOwned);
		Assert.Contains(": " + Text("PurchaseErrorAlreadyOwned"), Do());
		Assert.False(Premium.HasPremium());
	}

	/// <summary>Opens the premium offer with OPEN, asks the store, and completes the purchase it answered unpaid.</summary>
	private string BuyPremium(string open)
	{
		Do("press " + open, "press BuyPremiumButton");
		// The completion only works once a purchase request is pending, so it must follow the buy
		// press. The short wait lets the result reach the UI.
		Unibiller.CompletePurchaseForTest(StoreController.PREMIUM_ID, Receipt(DateTime.UtcNow, "t1"));
		return Do("wait 0.1");
	}

	[Fact]
	public void CompletedPremiumGivesTheMenuItsPremiumLook()
	{
		Start();
		string screen = BuyPremium("PremiumButton");
		Assert.Contains("PremiumLogoLabel: Premium", screen);
		Assert.Contains("errorText: " + Text("PurchaseSuccess"), screen);
		Assert.DoesNotContain("<PremiumButton>", screen);
		Assert.DoesNotContain("<restorePurchasesButton>", screen);
		Assert.True(Premium.HasPremium());
	}

	[Fact]
	public void CompletedPremiumUnlocksTheOfflineSeats()
	{
		Start("GameOptions");
		string screen = BuyPremium("LockedSeat4Button");
		Assert.Contains("alertContent: " + Text("PurchaseSuccess"), screen);
		Assert.DoesNotContain("<LockedSeat4Button>", screen);
		Assert.Contains("Seat4Type: computer", Do("press CloseAlertButton", "press Seat4Button"));
	}

	[Fact]
	public void CompletedSubscriptionStoresItsExpiryAndIsRegisteredOnTheAccount()
	{
		Start();
		SignedIn();
		DateTime bought = new DateTime(2030, 1, 15, 10, 0, 0, DateTimeKind.Utc);
		((MainMenuUpsellingController)UnityEngine.Object.FindObjectOfType(typeof(MainMenuUpsellingController))).ShowSubscriptionUpselling();
		Do("press BuyMonthlyButton");
		Unibiller.CompletePurchaseForTest(StoreController.SUBSCRIPTION_MENSUAL_ID, Receipt(bought, "tok-9"));
		string screen = Do("wait 0.3");

		// Bought 2030-01-15 plus one month gives 2030-02-15, which is stored as a Unix timestamp
		// string.
		Assert.Equal(DateHelper.DateTimeToUnixTimestamp(bought.AddMonths(1)).ToString(), PlayerPrefs.GetString(Premium.EXPIRATION_DATE));
		Assert.True(Premium.HasSubscription());
		Assert.Contains("VIPRibbonLabel: " + Text("MenuVIP"), screen);
		JsonNode store = App42(dataFolder);
		// The purchase adds role "S" to the account. The account document records the same date as
		// yyyyMMdd (20300215), and a payment document keeps the receipt token.
		Assert.Contains("S", store["users"][0]["roles"].AsArray().Select(r => (string)r));
		Assert.Contains(store["documents"].AsArray(), d => (string)d["json"]["expiration_date"] == "20300215");
		Assert.Contains(store["documents"].AsArray(), d => (string)d["collection"] == "WG_PaymentGooglePlay" && (string)d["json"]["token"] == "tok-9");
	}

	[Fact]
	public void RestoringPurchasesRestoresNothingAndRefreshesTheMenu()
	{
		Start();
		string screen = Do("press restorePurchasesButton", "wait 0.1");
		// With nothing owned, the restore reports success yet the premium and restore buttons
		// stay.
		Assert.Contains("BILLY RESTORED TRANSACTIONS True", log.ToString());
		Assert.Contains("<PremiumButton>", screen);
		Assert.Contains("<restorePurchasesButton>", screen);
		Assert.False(Premium.HasPremium());
	}

	[Fact]
	public void StoreIsInitialisedOnceOnTheFirstFrameAndItsInitialiserSurvivesSceneLoads()
	{
		Start();
		// Lines matches whole trimmed log lines, so each assertion counts exact entries. Reloading
		// Menu must not add a second initializer or initialise again.
		Assert.Single(Lines("BILLY INITIALIZING BILLER"));
		Do("wait 0.1");
		Assert.Single(Lines("BILLY READY"));
		Application.LoadLevel("Menu");
		Do("wait 0.2");
		Assert.Single(Engine.Objects, go => go.GetComponent<UnibillInitializer>() != null);
		Assert.Single(Lines("BILLY INITIALIZING BILLER"));
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void VideoAdBeforeAnOfflineGameOnlyWithoutPremium(bool premium)
	{
		Start("GameOptions");
		if (premium)
		{
			BuyPremium("LockedSeat4Button");
		}
		// "--- Map ---" in the screen shows the offline game actually started, whether or not an
		// ad played first.
		Assert.Contains("--- Map ---", Do("press Seat1Button", "press Seat1Button", "press Seat2Button", "press StartButton", "wait 0.1"));
		Assert.Equal(!premium, log.ToString().Contains("[Ads] video shown"));
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void VideoAdOnJoiningAnOnlineRoomOnlyWithoutPremium(bool premium)
	{
		Start();
		SignedIn("mail_6", "dora");
		// The PlayerID is removed so the player has to log in through the form with the account
		// SignedIn created.
		PlayerPrefs.DeleteKey("PlayerID");
		if (premium)
		{
			BuyPremium("PremiumButton");
			Do("key Escape");
		}
		Do("press PlayButton", "press PlayOnlineButton", "type mailInput dora@mail.example", "type passInput secret", "press LoginButton", "wait 2");
		Do("press QuickMatchButton", "wait 0.5");
		Assert.Contains("QuickMatch", log.ToString());
		Assert.Equal(!premium, log.ToString().Contains("[Ads] video shown"));
	}

	[Fact]
	public void CarrierBillingGivesTimeAndLineButRefusesEveryRequest()
	{
		// The calls return "OK" yet set success to 0. The line number is a quoted string of "54"
		// followed by ten digits.
		CarrierBillingPersonal billing = new CarrierBillingPersonal();
		int success;
		Assert.Equal("OK", billing.initialize("mail_1"));
		Assert.Matches("^\"54[0-9]{10}\"$", billing.getAni());
		Assert.Equal("OK", billing.suscribePersonal("mail_1", out success));
		Assert.Equal(0, success);
		billing.checkPinPersonal("mail_1", "1234", out success);
		Assert.Equal(0, success);
		billing.discardPinPersonal("mail_1", "1234", out success);
		Assert.Equal(0, success);
	}

	private string[] Lines(string text)
	{
		// Trimming each line also drops a trailing '\r' left by splitting on '\n'.
		return log.ToString().Split('\n').Where(l => l.Trim() == text).ToArray();
	}
}

/// <summary>The premium and expiry rules the store, the menu and the options rest on.</summary>
public class PremiumTests : GameTest
{
	public PremiumTests()
	{
		// Runs before each test, so PlayerPrefs keys set by one case do not leak into the next.
		Engine.Reset();
	}

	private static string Unix(DateTime date)
	{
		return DateHelper.DateTimeToUnixTimestamp(date).ToString();
	}

	/// <summary>"past" and "future" are a day away from now; any other text is stored as it is.</summary>
	private static string Expiry(string when)
	{
		// For example, "past" becomes the Unix time of yesterday, while "soon" is stored as it is
		// and is not a timestamp.
		return when == "past" ? Unix(DateTime.UtcNow.AddDays(-1)) : when == "future" ? Unix(DateTime.UtcNow.AddDays(1)) : when;
	}

	private static User Account(params string[] roles)
	{
		User user = new User { userName = "mail_1" };
		foreach (string role in roles)
		{
			user.roleList.Add(role);
		}
		return user;
	}

	[Theory]
	[InlineData(false, 1, true)]
	[InlineData(false, 0, false)]
	[InlineData(true, 1, true)]
	public void PremiumFlagCountsOnlyWhenOne(bool old, int value, bool premium)
	{
		// A flag counts only when its value is 1, and the old flag counts like the current one.
		// Neither flag makes a subscription.
		PlayerPrefs.SetInt(old ? Premium.OLD_PREMIUM_FLAG : Premium.PREMIUM_FLAG, value);
		Assert.Equal(premium, Premium.HasPremium());
		Assert.False(Premium.HasSubscription());
	}

	[Theory]
	[InlineData("future", true)]
	[InlineData("past", false)]
	[InlineData("soon", false)]
	public void StoreSubscriptionLastsUntilItsExpiry(string expiry, bool subscribed)
	{
		// A future store expiry gives both subscription and premium. A past one, or text that is
		// not a timestamp, gives neither.
		PlayerPrefs.SetString(Premium.EXPIRATION_DATE, Expiry(expiry));
		Assert.Equal(subscribed, Premium.HasSubscription());
		Assert.Equal(subscribed, Premium.HasPremium());
	}

	[Theory]
	[InlineData(null, true)]
	[InlineData("never", true)]
	[InlineData("past", false)]
	[InlineData("future", true)]
	public void AccountSubscriptionLastsUntilItsOwnExpiry(string expiry, bool subscribed)
	{
		PlayerPrefs.SetInt(Premium.S_FLAG, 1);
		// The store expiry is 30 days ahead, yet a past account expiry still ends the
		// subscription. A missing one or "never" does not.
		PlayerPrefs.SetString(Premium.EXPIRATION_DATE, Unix(DateTime.UtcNow.AddDays(30)));
		if (expiry != null)
		{
			PlayerPrefs.SetString(Premium.S_EXPIRATION_DATE, Expiry(expiry));
		}
		Assert.Equal(subscribed, Premium.HasSubscription());
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void AccountRoleGivesTheSubscriptionWithTheServersExpiryWhenThereIsOne(bool serverExpiry)
	{
		DateTime expiry = serverExpiry ? DateTime.UtcNow.Date.AddDays(10) : DateTime.MinValue;
		// DateTime.MinValue stands for no server expiry and is saved as an empty
		// S_EXPIRATION_DATE. A real date is saved as its Unix timestamp.
		Premium.UpdatePremium(Account("R", Premium.S_FLAG), expiry, "Success", new ZENVOBEXManager());
		Assert.Equal(1, PlayerPrefs.GetInt(Premium.S_FLAG));
		Assert.Equal(serverExpiry ? Unix(expiry) : "", PlayerPrefs.GetString(Premium.S_EXPIRATION_DATE));
		Assert.True(Premium.HasSubscription());
	}

	[Fact]
	public void AccountWithoutTheRoleLosesTheAccountSubscriptionOnly()
	{
		PlayerPrefs.SetInt(Premium.S_FLAG, 1);
		PlayerPrefs.SetString(Premium.S_EXPIRATION_DATE, Unix(DateTime.UtcNow.AddDays(5)));
		PlayerPrefs.SetInt(Premium.PREMIUM_FLAG, 1);
		// Without the S_FLAG role both account keys are deleted, while the bought PREMIUM_FLAG
		// still gives premium.
		Premium.UpdatePremium(Account("R"), DateTime.MinValue, "Success", new ZENVOBEXManager());
		Assert.False(PlayerPrefs.HasKey(Premium.S_FLAG));
		Assert.False(PlayerPrefs.HasKey(Premium.S_EXPIRATION_DATE));
		Assert.False(Premium.HasSubscription());
		Assert.True(Premium.HasPremium());
	}

	[Fact]
	public void OldPremiumRoleGivesPremium()
	{
		Premium.UpdatePremium(Account(Premium.OLD_PREMIUM_FLAG), DateTime.MinValue, "Success", new ZENVOBEXManager());
		Assert.True(Premium.HasPremium());
		Assert.False(Premium.HasSubscription());
	}

	[Fact]
	public void StoreExpiryLaterThanTheServersIsSentToTheAccount()
	{
		StoreTests.SignedIn();
		DateTime bought = new DateTime(2030, 1, 15, 0, 0, 0, DateTimeKind.Utc);
		PlayerPrefs.SetString(Premium.EXPIRATION_DATE, Unix(bought.AddMonths(1)));
		PlayerPrefs.SetString("PurchaseDate", Unix(bought));
		PlayerPrefs.SetString("SubscriptionId", StoreController.SUBSCRIPTION_MENSUAL_ID);
		PlayerPrefs.SetString("Token", "tok-2");

		// The server expiry is now, which is earlier than the stored 2030-02-15, so the store's
		// purchase is sent to the account. The App42 file is read only after Engine.Run.
		Premium.UpdatePremium(Account("R"), DateTime.UtcNow, "Success", new ZENVOBEXManager());
		Engine.Run(0.3f, 0.05f);

		JsonNode store = StoreTests.App42(dataFolder);
		Assert.Contains("S", store["users"][0]["roles"].AsArray().Select(r => (string)r));
		Assert.Contains(store["documents"].AsArray(), d => (string)d["json"]["expiration_date"] == "20300215");
	}

	[Fact]
	public void SigningOutDropsTheAccountsPremiumButKeepsTheBoughtOne()
	{
		PlayerPrefs.SetInt(Premium.PREMIUM_FLAG, 1);
		PlayerPrefs.SetInt(Premium.OLD_PREMIUM_FLAG, 1);
		PlayerPrefs.SetInt(Premium.S_FLAG, 1);
		// The account-given S_FLAG and old premium flag are removed, while PREMIUM_FLAG, set by a
		// purchase, keeps premium.
		Premium.CleanSubscriptionAndPremiumFlags();
		Assert.False(Premium.HasSubscription());
		Assert.False(PlayerPrefs.HasKey(Premium.OLD_PREMIUM_FLAG));
		Assert.True(Premium.HasPremium());
	}
}
