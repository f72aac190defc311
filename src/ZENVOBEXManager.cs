/*
 * Wraps the App42 cloud SDK for a Unity game: login and registration by email or a social id,
 * password reset, scoreboard points and ranks, achievements, premium subscription records and
 * match results. Public methods build a service from the shared ServiceAPI, start an asynchronous
 * call and return at once. Results arrive later in the nested callback classes, or in lambdas
 * wrapped in UnityCallBackUser or UnityCallBackStorage, which update UI controllers or invoke an
 * Action the caller supplied. Most methods reassign the userService and storageService fields, and
 * callbacks holding this manager read them later, so a callback uses whichever service was built
 * last. Per-user data lives in one storage collection keyed by "userid"; its dates are written as
 * yyyyMMdd strings and read back through FixJsonString and ToDateTime.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.IO.Compression;
using com.shephertz.app42.paas.sdk.csharp;
using com.shephertz.app42.paas.sdk.csharp.game;
using com.shephertz.app42.paas.sdk.csharp.user;
using com.shephertz.app42.paas.sdk.csharp.storage;
using System.Net;
using SimpleJSON;
using com.shephertz.app42.paas.sdk.csharp.achievement;
using BestHTTP;
using UnityEngine.UI;

/// <summary>
/// Implements IJDSManager. One instance owns the ServiceAPI (sp) that builds every service used
/// here, except in SetGameResult, which builds its storage service from App42API.
/// </summary>
public class ZENVOBEXManager : IJDSManager
{

	#region CONSTANTS
	private const string API_KEY = "YOUR_APP42_API_KEY";
	private const string SECRET_KEY = "YOUR_APP42_SECRET_KEY";
	private const string siteUrl = "http://games.example";
	private const string dbName = "BRADAVIO";
	/// <summary>
	/// Holds one JSON document per user, matched on "userid" (or on "email" in getUrlImage). Each
	/// document carries profile image URLs, the unlock code and the subscription fields that
	/// Suscribe, DeletePremium and the expiration-date readers rewrite.
	/// </summary>
	private const string collectionName = "WG_UserInfo";
	/// <summary>
	/// Payment rows for the "GooglePlay" platform. Suscribe searches them by "token" so that one
	/// purchase token can't be linked twice.
	/// </summary>
	private const string paymentGooglePlayCollection = "WG_PaymentGooglePlay";
	/// <summary>
	/// Payment rows for "ItunesApple". SaveOrUpdateDocumentByKeyValue keeps one row per user, and
	/// Suscribe searches the rows by "transactionid".
	/// </summary>
	private const string paymentItunesAppleCollection = "WG_PaymentItunesApple";
	private const string sendGridMailAddress = "noreply@games.example";
	private const string sendGridUser = "YOUR_SENDGRID_USER";
	private const string sendGridPassword = "YOUR_SENDGRID_PASSWORD";
	#endregion

	#region CLASS_FIELDS
	private ServiceAPI sp;
	/// <summary>
	/// Scoreboard game name used by the rank and points methods. GiveAchievement passes the same
	/// text as a literal instead.
	/// </summary>
	private string gameName = "TEG";
	/// <summary>
	/// Public, and reassigned by most user methods. RegisterEmailCallback and LoginFBCallback call
	/// through mg.userService when they run, so it must still hold a user service at that point.
	/// </summary>
	public UserService userService;
	/// <summary>
	/// RegisterEmailCallback inserts through this field, which is why RegisterMail builds it before
	/// calling CreateUser.
	/// </summary>
	public StorageService storageService;
	#endregion

	public ZENVOBEXManager()
	{
		// The base URL is set once here, before any method builds a service from sp.
		sp = new com.shephertz.app42.paas.sdk.csharp.ServiceAPI(API_KEY, SECRET_KEY);
        sp.SetBaseURL("http://ns.api.shephertz.com/cloud/");
	}

	/// <summary>
	/// Asks for the rank of the player whose id is stored under the PlayerPrefs key "PlayerID".
	/// RankCallBack writes the rank into the given label, with a "#" prefix when marker is true.
	/// </summary>
	public void getUserRank(Text rank, bool marker)
	{
		ScoreBoardService scoreService = null;
		scoreService = sp.BuildScoreBoardService();
		scoreService.GetUserRanking(gameName, PlayerPrefs.GetString("PlayerID"),
			new RankCallBack(rank, marker));
	}

	/// <summary>
	/// Records an achievement for the current PlayerPrefs player, looking up its tag and
	/// description by id. On success, AchievementResponse appends the id to
	/// player.achievementsThisGame.
	/// </summary>
	public void GiveAchievement(int achievementId, Player player)
	{
		AchievementService achievementService = null;
		achievementService = sp.BuildAchievementService();
		achievementService.EarnAchievement(PlayerPrefs.GetString("PlayerID"),
			AchievementManager.Instance.getAchievementTag(achievementId), "TEG",
			AchievementManager.Instance.getAchievementDescription(achievementId), new AchievementResponse(achievementId, player));
	}

	#region USER_MANAGE_METHODS
	/// <summary>
	/// Starts a two-step reset: find the user by email, then tryToResetPassword resets by user
	/// name. The spinner turned on here is turned off by ResetPasswordCallback, by
	/// GetUserCallback.OnException, or by the catch below.
	/// </summary>
	public void resetPassword(string email)
	{
		MainMenuViewController.Instance.spinner.SetActive(true);
		userService = sp.BuildUserService();
		try
		{
			userService.GetUserByEmailId(email, new GetUserCallback(tryToResetPassword));
		}
		catch (App42Exception e)
		{
			Debug.Log(e);
			MainMenuViewController.Instance.spinner.SetActive(false);
			LoginMethodViewController logCtrl = LoginMethodViewController.Instance;
			logCtrl.resetPasswordPanel.SetActive(false);
			logCtrl.registerPanel.SetActive(false);
			logCtrl.errorPanel.SetActive(true);
			logCtrl.errorText.text = Localization.Instance.Localize("EmailNotValid");
		}
	}

	/// <summary>
	/// Called by GetUserCallback with the user found by email. ResetUserPassword needs the user
	/// name, which that lookup supplies.
	/// </summary>
	public void tryToResetPassword(User user)
	{
		userService = sp.BuildUserService();
		Dictionary<string, string> otherMetaHeaders = new Dictionary<string, string>();
		otherMetaHeaders.Add("emailVerification", "true");
		userService.SetOtherMetaHeaders(otherMetaHeaders);
		userService.ResetUserPassword(user.userName, new ResetPasswordCallback());
	}

	/// <summary>
	/// UserPointsCallback adds up every score the player has under gameName and shows the total in
	/// the profile.
	/// </summary>
	public void getUserPoints()
	{
		ScoreBoardService scoreService = null;
		scoreService = sp.BuildScoreBoardService();
		scoreService.GetScoresByUser(gameName, PlayerPrefs.GetString("PlayerID"), new UserPointsCallback());
	}

	/// <summary>
	/// Adds points in two round trips: fetch the player's highest score, then HighestScoreCallback
	/// either edits the returned scores or saves a new one.
	/// </summary>
	public void giveUserPoints(int points)
	{
		ScoreBoardService scoreService = null;
		scoreService = sp.BuildScoreBoardService();
		scoreService.GetHighestScoreByUser(gameName, PlayerPrefs.GetString("PlayerID"), new HighestScoreCallback(points, this));
	}

	/// <summary>
	/// AchievementsCallback lights up the profile icons whose tag matches the name of an earned
	/// achievement.
	/// </summary>
	public void getAchievemens()
	{
		AchievementService achievementService = null;
		achievementService = sp.BuildAchievementService();
		achievementService.GetAllAchievementsForUser(PlayerPrefs.GetString("PlayerID"), new AchievementsCallback());
	}

	/// <summary>
	/// Authenticates with the email passed as the user name. LoginCallback hands the returned user
	/// to LoginMethodViewController or shows a localized error.
	/// </summary>
	public void Login(string email, string password)
	{
		userService = sp.BuildUserService();
		Dictionary<string, string> otherMetaHeaders = new Dictionary<string, string>();
		otherMetaHeaders.Add("emailAuth", "true");
		otherMetaHeaders.Add("userProfile", "true");
		userService.SetOtherMetaHeaders(otherMetaHeaders);
		userService.Authenticate(email, password, new LoginCallback());
	}

	/// <summary>
	/// Fetches a user by user name and passes the User to callback. Whatever the caller, a failure
	/// makes GetUserCallback show the login error panel.
	/// </summary>
	public void GetUser(string username, System.Action<User> callback)
	{
		userService = sp.BuildUserService();
		userService.GetUser(username, new GetUserCallback(callback));
	}

	/// <summary>
	/// Creates an account named "mail_" plus the current UTC tick count, so the account name is not
	/// the email. The rest of registration (profile, user document, lock, confirmation email) runs
	/// in RegisterEmailCallback, which reuses the name, default image URL and unlock code passed in
	/// here.
	/// </summary>
	public void RegisterMail(string email, string password)
	{
		try
		{
			IList<string> roleList = new List<string>();
			roleList.Add("R");

			string name = "mail_" + DateTime.UtcNow.Ticks;
			// GetRandomFileName returns an 8.3 name, so removing the dot leaves an 11-character
			// random code. That code goes into the user document and the confirmation email.
			string unlockCode = Path.GetRandomFileName().Replace(".", String.Empty);
			string url = "http://games.example/images/usr-default.png";
			userService = sp.BuildUserService();
			// Built before CreateUser because RegisterEmailCallback inserts the user document
			// through this field.
			storageService = sp.BuildStorageService();
			userService.CreateUser(name, password, email, roleList, new RegisterEmailCallback(email, name, url, unlockCode, this));
		}
		catch (App42Exception)
		{
			LoginMethodViewController logCtrl = LoginMethodViewController.Instance;
			logCtrl.registerPanel.SetActive(false);
			logCtrl.errorPanel.SetActive(true);
			logCtrl.errorText.text = Localization.Instance.Localize("EmailNotValid");
			MainMenuViewController.Instance.spinner.SetActive(false);
		}
	}

	/// <summary>
	/// Looks the account up by email, not by id. LoginFBCallback passes the found user, or null on
	/// failure, to LoginMethodViewController together with the name and id.
	/// </summary>
	public void LoginFacebook(string name, string email, string id)
	{
		userService = sp.BuildUserService();
		Dictionary<string, string> otherMetaHeaders = new Dictionary<string, string>();
		otherMetaHeaders.Add("emailAuth", "true");
		otherMetaHeaders.Add("userProfile", "true");
		userService.SetOtherMetaHeaders(otherMetaHeaders);
		userService.GetUserByEmailId(email, new LoginFBCallback(name, email, id, this));
	}

	/// <summary>
	/// The account name is "FB_" plus the social id, which matches the "userid" that
	/// RegisterFBCallback writes. The password is a random 11-character string.
	/// </summary>
	public void RegisterFacebook(string userId, string userName, string email)
	{
		userService = sp.BuildUserService();
		IList<string> roleList = new List<string>();
		roleList.Add("R");
		userService.CreateUser("FB_"+userId, 
			Path.GetRandomFileName().Replace(".", String.Empty), email, roleList,
			new RegisterFBCallback(userName, userId, email, this));
	}
	#endregion

	#region SUBSCRIPTION_METHODS
	/*
	 * IS SUBCRIBED
	 */
	public void IsSubscribed(User user)
	{
		// IsSubscribedCallback reports whether the returned role list contains Premium.S_FLAG. It
		// always passes back the user given here.
		userService = (UserService)sp.BuildUserService();
		userService.GetRolesByUser(user.GetUserName(), new IsSubscribedCallback(user));
	}

	/*
	 * GET EXPIRATION DATE
	 */
	public void GetRolesAndExpirationDate(string userId, System.Action<User, DateTime, string> message)
	{
		// Chains two calls: first the roles by user, then the user document. The User passed to
		// message is the one returned with the roles, and the date comes from expiration_date in
		// the first matching document.
		userService = (UserService)sp.BuildUserService();

		System.Action<User, App42Exception> callBackGetRoles = (user, exceptionGetRoles) => {
			if (exceptionGetRoles == null)
			{
				storageService = (StorageService)sp.BuildStorageService();

				System.Action<IList<Storage.JSONDocument>, App42Exception> callBackGetJson = (dataFinded, exceptionGetJson) => {
					if (exceptionGetJson == null)
					{
						// Only the first document found is read. An expiration_date that is empty
						// or not in yyyyMMdd form becomes DateTime.MinValue through ToDateTime.
						JObject jsonData = JSON.Parse(dataFinded[0].GetJsonDoc());
						DateTime exDate = ToDateTime(FixJsonString(jsonData["expiration_date"].ToString()));
						message(user, exDate, "Success");
					}
					else
					{
						// A failed document lookup still reports "Success", so callers can tell it
						// apart only by the MinValue date alongside a non-null user.
						message(user, DateTime.MinValue, "Success");
					}
				};
				UnityCallBackStorage storageCallBackGetJson = new UnityCallBackStorage(callBackGetJson);
				storageService.FindDocumentByKeyValue(dbName, collectionName, "userid", userId, storageCallBackGetJson);
			}
			else
			{
				// Only a failure to get the roles yields a null user and an error text.
				message(null, DateTime.MinValue, "Error get roles: " + exceptionGetRoles.ToString());
			}
		};
		UnityCallBackUser userCallBackGetRoles = new UnityCallBackUser(callBackGetRoles);
		userService.GetRolesByUser(userId, userCallBackGetRoles);
	}

	/// <summary>
	/// Applies a subscription as a chain in which each step starts from the previous step's
	/// success: assign the Premium.S_FLAG role, find the user document, rewrite its subscription
	/// fields, then record the payment for the platform. Any failure stops the chain and reports a
	/// message prefixed with the failing step. Steps already done are not undone, so a failed
	/// update leaves the role assigned.
	/// </summary>
	private void suscribeWithoutCheck(string suscriptionPlatform, DateTime suscriptionDate, bool isRecurrent,
		DateTime expirationDate, string userId, string packageName, string suscriptionId, string token,
		System.Action<string> message)
	{
		UnityEngine.Debug.Log("Sending Subscription to server");
		userService = (UserService)sp.BuildUserService();
		storageService = (StorageService)sp.BuildStorageService();

		IList<string> newRoleList = new List<string>();
		newRoleList.Add(Premium.S_FLAG);

		System.Action<User, App42Exception> callBackAssignRole = (userSetted, exceptionUserSetted) => {
			if (exceptionUserSetted == null)
			{
				//FIND JSON TO UPDATE
				System.Action<IList<Storage.JSONDocument>, App42Exception> callBackfindJson = (dataFinded, exceptionDataFinded) => {
					if (exceptionDataFinded == null)
					{
						// Overwrites four subscription fields on the first matching document and
						// writes the whole document back.
						JObject jsonData = JSON.Parse(dataFinded[0].GetJsonDoc());
						jsonData["suscription_platform"] = suscriptionPlatform;
						if (isRecurrent)
						{
							// Stored as the strings "True" and "False", the same form that
							// RegisterEmailCallback and DeletePremium write.
							jsonData["is_suscription_recurrent"] = "True";
						}
						else
						{
							jsonData["is_suscription_recurrent"] = "False";
						}
						// yyyyMMdd is the only layout that ToDateTime can read back.
						jsonData["expiration_date"] = expirationDate.ToString("yyyyMMdd");
						jsonData["suscription_date"] = suscriptionDate.ToString("yyyyMMdd");
						//UNITY CALLBACK UPDATE
						System.Action<IList<Storage.JSONDocument>, App42Exception> callBackupdateJSON = (dataUpdated, exception) => {
							if (exception == null)
							{
								// The payment row is written only after the user document is
								// saved. An unrecognized platform finishes here with "Success".
								if (suscriptionPlatform == "GooglePlay")
								{
									JSONClass newPaymentRow = new JSONClass();
									newPaymentRow.Add("userid", userId);
									newPaymentRow.Add("package_name", packageName);
									newPaymentRow.Add("subscriptionid", suscriptionId);
									newPaymentRow.Add("token", token);

									System.Action<IList<Storage.JSONDocument>, App42Exception> callBackPaymentSaved = (dataSaved, exceptionSave) => {
										if (exceptionSave == null)
										{
											message("Success");
										}
										else
										{
											message("Error insert GooglePlayCollection: " + exceptionSave.ToString());
										}
									};
									UnityCallBackStorage storageCallBackPaymentSaved = new UnityCallBackStorage(callBackPaymentSaved);
									// Inserts a new row every time; Suscribe has already checked
									// that this token is not in the collection.
									storageService.InsertJSONDocument(dbName, paymentGooglePlayCollection, newPaymentRow, storageCallBackPaymentSaved);
								}
								else if (suscriptionPlatform == "ItunesApple")
								{
									Dictionary<string, object> newPaymentRow = new Dictionary<string, object>();
									newPaymentRow.Add("userid", userId);
									newPaymentRow.Add("transactionid", token);

									System.Action<IList<Storage.JSONDocument>, App42Exception> callBackPaymentSaved = (dataSaved, exceptionSave) => {
										if (exceptionSave == null)
										{
											message("Success");
										}
										else
										{
											message("Error insert ItunesAppleCollection: " + exceptionSave.ToString());
										}
									};
									UnityCallBackStorage storageCallBackPaymentSaved = new UnityCallBackStorage(callBackPaymentSaved);
									// Saves or updates keyed by userid, so each user keeps one row
									// and a new transaction id replaces the stored one.
									storageService.SaveOrUpdateDocumentByKeyValue(dbName, paymentItunesAppleCollection,
										"userid", userId, newPaymentRow, storageCallBackPaymentSaved);
								}
								else
								{
									message("Success");
								}
							}
							else
							{
								message("Error updateJson: " + exception.ToString());
							}
						};
						UnityCallBackStorage storageCallBackupdateJSON = new UnityCallBackStorage(callBackupdateJSON);
						storageService.UpdateDocumentByKeyValue(dbName, collectionName, "userid", userId, jsonData.ToString(), storageCallBackupdateJSON);
					}
					else
					{
						message("Error findJson: " + exceptionDataFinded.ToString());
					}
				};
				UnityCallBackStorage storageCallBackfindJson = new UnityCallBackStorage(callBackfindJson);
				storageService.FindDocumentByKeyValue(dbName, collectionName, "userid", userId, storageCallBackfindJson);
			}
			else
			{
				message("Error addRole: " + exceptionUserSetted.ToString());
			}
		};
		UnityCallBackUser userCallBackAssignRole = new UnityCallBackUser(callBackAssignRole);
		userService.AssignRoles(userId, newRoleList, userCallBackAssignRole);
	}

	/// <summary>
	/// Guards against reusing a purchase before calling suscribeWithoutCheck. For GooglePlay, any
	/// existing row with the token rejects the request. For ItunesApple, an existing row with the
	/// transaction id is accepted only if it belongs to the same user. Other platforms skip the
	/// check.
	/// </summary>
	public void Suscribe(string suscriptionPlatform, DateTime suscriptionDate, bool isRecurrent, DateTime expirationDate, string userId, string packageName, string suscriptionId, string token,
		System.Action<string> message)
	{
		storageService = (StorageService)sp.BuildStorageService();
		if (suscriptionPlatform == "GooglePlay")
		{
			System.Action<IList<Storage.JSONDocument>, App42Exception> callBackFindGoogleData = (dataGoogleFinded, exceptionGoogleDataFinded) => {
				if (exceptionGoogleDataFinded == null)
				{
					// A found token is rejected whichever user owns it, and the string passed to
					// message is user-facing text.
					message("El token ingresado para GooglePlay ya se encuentra asociado");
				}
				else
				{
					// Only app error code 2601 from the lookup lets the subscription go ahead; any
					// other error is passed back as text.
					if (exceptionGoogleDataFinded.GetAppErrorCode() == 2601)
					{
						suscribeWithoutCheck(suscriptionPlatform, suscriptionDate, isRecurrent, expirationDate, userId, packageName, suscriptionId, token, message);
					}
					else
					{
						message("Error findGoogleJson: " + exceptionGoogleDataFinded.ToString());
					}
				}
			};
			UnityCallBackStorage storageCallBackFindGoogleData = new UnityCallBackStorage(callBackFindGoogleData);
			storageService.FindDocumentByKeyValue(dbName, paymentGooglePlayCollection, "token", token, storageCallBackFindGoogleData);
		}
		else if (suscriptionPlatform == "ItunesApple")
		{
			System.Action<IList<Storage.JSONDocument>, App42Exception> callBackFindItunesData = (dataItunesFinded, exceptionItunesDataFinded) => {
				if (exceptionItunesDataFinded == null)
				{
					JObject jsonItunesData = JSON.Parse(dataItunesFinded[0].GetJsonDoc());
					// FixJsonString strips the quotes from the JSON node's text, so the stored id
					// can be compared with userId.
					if (FixJsonString(jsonItunesData["userid"].ToString()) == userId)
					{
						suscribeWithoutCheck(suscriptionPlatform, suscriptionDate, isRecurrent, expirationDate, userId, packageName, suscriptionId, token, message);
					}
					else
					{
						message("El transactionid ingresado para ItunesApple ya se encuentra asociado a otro usuario");
					}
				}
				else
				{
					if (exceptionItunesDataFinded.GetAppErrorCode() == 2601)
					{
						suscribeWithoutCheck(suscriptionPlatform, suscriptionDate, isRecurrent, expirationDate, userId, packageName, suscriptionId, token, message);
					}
					else
					{
						message("Error findGItunesJson: " + exceptionItunesDataFinded.ToString());
					}
				}
			};
			UnityCallBackStorage storageCallBackFindItunesData = new UnityCallBackStorage(callBackFindItunesData);
			storageService.FindDocumentByKeyValue(dbName, paymentItunesAppleCollection, "transactionid", token, storageCallBackFindItunesData);
		}
		else
		{
			// Platforms other than GooglePlay and ItunesApple go straight to the subscription
			// chain with no payment lookup.
			suscribeWithoutCheck(suscriptionPlatform, suscriptionDate, isRecurrent, expirationDate, userId, packageName, suscriptionId, token, message);
		}
	}

	/// <summary>
	/// Stores one match-result row in "WG_Scoring". Booleans become lowercase "true" or "false" and
	/// numbers their decimal text, so every field is a string.
	/// </summary>
	public void SetGameResult(bool isHost, int initialHumanPlayers, string userId, int iaPlayers, int score, string roomId, bool wonMatch, string gameId, int humanPlayers,
		System.Action<IList<Storage.JSONDocument>, string> message)
	{
		string scoringCollectionName = "WG_Scoring";
		// This local hides the storageService field and is built from App42API rather than sp, so
		// this method leaves the shared fields untouched.
		StorageService storageService = App42API.BuildStorageService();

		JSONClass insert = new JSONClass();
		insert.Add("isHost", isHost.ToString().ToLower());
		insert.Add("initialHumanPlayers", initialHumanPlayers.ToString());
		insert.Add("username", userId);
		insert.Add("iaplayers", iaPlayers.ToString());
		insert.Add("score", score.ToString());
		insert.Add("roomId", roomId);
		insert.Add("wonMatch", wonMatch.ToString().ToLower());
		insert.Add("gameid", gameId);
		insert.Add("humanplayers", humanPlayers.ToString());

		System.Action<IList<Storage.JSONDocument>, App42Exception> callBackScoringInsert = (dataSaved, exceptionSave) => {
			if (exceptionSave == null)
			{
				// message receives the saved documents on success, or null with the error text on
				// failure.
				message(dataSaved, "Success");
			}
			else
			{
				message(null, "Error insert: " + exceptionSave.ToString());
			}
		};
		UnityCallBackStorage storageCallBackScoringInsert = new UnityCallBackStorage(callBackScoringInsert);

		storageService.InsertJSONDocument(dbName, scoringCollectionName, insert, storageCallBackScoringInsert);
	}

	/// <summary>
	/// Starts three independent requests at once: revoke role "P", revoke role "S", and reset the
	/// user document's subscription fields. message is called once per request as each one
	/// finishes, in no set order, so a caller can receive up to three strings.
	/// </summary>
	public void DeletePremium(string userId, System.Action<string> message)
	{
		userService = (UserService)sp.BuildUserService();
		//DELETE ROLES
		System.Action<User, App42Exception> callBackAssignRole = (userSetted, exceptionUserSetted) => {
			if (exceptionUserSetted == null)
			{
				message("DeletePremium Role Success");
			}
			else
			{
				message("DeletePremium Error addRole: " + exceptionUserSetted.ToString());
			}
		};
		UnityCallBackUser userCallBackAssignRole = new UnityCallBackUser(callBackAssignRole);
		userService.RevokeRole(userId, "P", userCallBackAssignRole);
		// A separate wrapper around the same lambda, so each revoke reports on its own.
		userService.RevokeRole(userId, "S", new UnityCallBackUser(callBackAssignRole));

		//UPDATE USER COLLECTION
		storageService = (StorageService)sp.BuildStorageService();
		//FIND JSON TO UPDATE
		System.Action<IList<Storage.JSONDocument>, App42Exception> callBackfindJson = (dataFinded, exceptionDataFinded) => {
			if (exceptionDataFinded == null)
			{
				JObject jsonData = JSON.Parse(dataFinded[0].GetJsonDoc());
				jsonData["suscription_platform"] = "NOT_DEFINED";
				jsonData["is_suscription_recurrent"] = "False";
				// Dates are cleared to empty strings, which ToDateTime reads back as
				// DateTime.MinValue.
				jsonData["expiration_date"] = string.Empty;
				jsonData["suscription_date"] = string.Empty;
				//UNITY CALLBACK UPDATE
				System.Action<IList<Storage.JSONDocument>, App42Exception> callBackupdateJSON = (dataUpdated, exception) => {
					if (exception == null)
					{
						message("DeletePremium Subscription Success");
					}
					else
					{
						message("DeletePremium Error updateJson: " + exception.ToString());
					}
				};
				UnityCallBackStorage storageCallBackupdateJSON = new UnityCallBackStorage(callBackupdateJSON);
				storageService.UpdateDocumentByKeyValue(dbName, collectionName, "userid", userId, jsonData.ToString(), storageCallBackupdateJSON);
			}
			else
			{
				message("DeletePremium Error findJson: " + exceptionDataFinded.ToString());
			}
		};
		UnityCallBackStorage storageCallBackfindJson = new UnityCallBackStorage(callBackfindJson);
		storageService.FindDocumentByKeyValue(dbName, collectionName, "userid", userId, storageCallBackfindJson);
	}
	#endregion

	#region GET_DATA
	/// <summary>
	/// Finds the user document by email. StorageCallback passes its profileimageurl to
	/// ProfileViewController.
	/// </summary>
	public void getUrlImage(string email)
	{
		storageService = sp.BuildStorageService();
		storageService.FindDocumentByKeyValue(dbName, collectionName, "email", email, new StorageCallback());
	}
	#endregion

	#region CLASS_METHODS
	private void SendConfirmationEmail(string unlockCode, string email)
	{
        // Posts the email and unlock code as form fields to the verification path resolved by
        // Online.GetURL. The request is sent with no response handler.
        HTTPRequest request = new HTTPRequest(new Uri(Online.GetURL("auth/sendVerificationEmail")), HTTPMethods.Post);
        request.AddField("email", email);
        request.AddField("unlockCode", unlockCode);
        request.Send();
	}
	/// <summary>
	/// Synchronous HTTP helper. It writes data as a form-encoded body only when method is "POST",
	/// then blocks for the response, puts the status description into statusResponse and returns
	/// the body parsed as JSON. An error status or a network failure comes out as an exception from
	/// GetResponse.
	/// </summary>
	private JObject post(string method, string url, string data, out string statusResponse)
	{
		// Create a request for the URL. 		
		WebRequest request = WebRequest.Create(url);
		// Set the Method property of the request to POST.
		request.Method = method;
		// Create POST data and convert it to a byte array.

		byte[] byteArray = Encoding.UTF8.GetBytes(data);
		// Set the ContentType property of the WebRequest.
		request.ContentType = "application/x-www-form-urlencoded";
		// Set the ContentLength property of the WebRequest.
		request.ContentLength = byteArray.Length;
		// Get the request stream.
		Stream dataStream = null;

		// For any other method, ContentLength is still set from the data, but the body is not
		// written.
		if (method == "POST")
		{
			dataStream = request.GetRequestStream();
			// Write the data to the request stream.
			dataStream.Write(byteArray, 0, byteArray.Length);
			// Close the Stream object.
			dataStream.Close();
		}

		// Get the response.
		WebResponse response = request.GetResponse();
		// Display the status.

		statusResponse = ((HttpWebResponse)response).StatusDescription;

		// Get the stream containing content returned by the server.
		dataStream = response.GetResponseStream();
		// Open the stream using a StreamReader for easy access.
		StreamReader reader = new StreamReader(dataStream);
		// Read the content.
		string responseFromServer = reader.ReadToEnd();
		// Clean up the streams.
		reader.Close();
		dataStream.Close();
		response.Close();

		return JSON.Parse(responseFromServer);
	}

	/// <summary>
	/// Trims whitespace, then removes one leading and one trailing double quote if present. The
	/// text "\"abc\"" becomes abc; quotes inside the string stay.
	/// </summary>
	private static string FixJsonString(string str)
	{
		string newString=str.Trim();
		if (newString.StartsWith("\""))
		{
			newString = newString.Remove(0,1);
		}
		if (newString.EndsWith("\""))
		{
			newString = newString.Remove(newString.Length-1,1);
		}
		return newString;
	}

	/// <summary>
	/// Returns expiration_date from the first user document matching userId. A lookup error yields
	/// DateTime.MinValue with an error text; an empty or malformed date yields MinValue with
	/// "Success".
	/// </summary>
	public void getExpirationDate(string userId, System.Action<DateTime, string> message)
	{
		storageService = (StorageService)sp.BuildStorageService();
		System.Action<IList<Storage.JSONDocument>, App42Exception> callBackfindJson = (dataFinded, exception) => {
			if (exception == null)
			{
				JObject jsonData = JSON.Parse(dataFinded[0].GetJsonDoc());
				message(ToDateTime(FixJsonString(jsonData["expiration_date"].ToString())), "Success");
			}
			else
			{
				message(DateTime.MinValue, "Error getExpiratioDate: " + exception.ToString());
			}
		};
		UnityCallBackStorage storageCallBackfindJson = new UnityCallBackStorage(callBackfindJson);
		storageService.FindDocumentByKeyValue(dbName, collectionName, "userid", userId, storageCallBackfindJson);
	}
	/// <summary>
	/// Parses yyyyMMdd: characters 0–3 are the year, 4–5 the month and 6–7 the day, and anything
	/// after that is ignored. A string shorter than eight characters, non-digit text, or an
	/// impossible value such as month 13 throws inside the try and becomes DateTime.MinValue.
	/// </summary>
	private DateTime ToDateTime(string stringParam)
	{
		try
		{
			int year = Convert.ToInt32(stringParam.Substring(0,4));
			int month = Convert.ToInt32(stringParam.Substring(4,2));
			int day = Convert.ToInt32(stringParam.Substring(6,2));
			DateTime dt = new DateTime(year, month, day);
			return dt;
		}
		catch
		{
			return DateTime.MinValue;
		}
	}
	#endregion

	#region CALLBACKS
	/// <summary>
	/// Writes the rank from the scoreboard response into the label. With several entries, each one
	/// overwrites the label, so the last one stays; an empty list leaves the label unchanged.
	/// </summary>
	public class RankCallBack : App42CallBack
	{
		public Text rank;
		public bool marker;

		public RankCallBack(Text rank, bool marker)
		{
			this.rank = rank;
			this.marker = marker;
		}
		public void OnSuccess(object response)
		{
			com.shephertz.app42.paas.sdk.csharp.game.Game game = (com.shephertz.app42.paas.sdk.csharp.game.Game)response;
			for (int i = 0; i < game.GetScoreList().Count; i++)
			{
				rank.text = (marker ? "#" : string.Empty) + (game.GetScoreList()[i].GetRank()).ToString();
			}
		}
		/// <summary>
		/// On any failure the label shows a dash, provided it is not null.
		/// </summary>
		public void OnException(Exception e)
		{
			if (rank != null)
			{
				rank.text = " - ";
			}
		}
	}

	/// <summary>
	/// Adds the id to the player's list for this game only when the response is an Achievement.
	/// Failures are only logged.
	/// </summary>
	public class AchievementResponse : App42CallBack
	{
		public Player player;
		public int achievementId;

		public AchievementResponse(int achievementId, Player player)
		{
			this.achievementId = achievementId;
			this.player = player;
		}

		public void OnSuccess(object response)
		{
			if (response is Achievement)
			{
				player.achievementsThisGame.Add(achievementId);
				Debug.Log("------> " + player.name + " HA OBTENIDO " + AchievementManager.Instance.getAchievementName(achievementId));
			}
		}

		public void OnException(Exception e)
		{
			Debug.Log("Exception : " + e);
		}

		public string getResult(){
			return string.Empty;
		}
	}

	/// <summary>
	/// Both outcomes turn off the spinner, close the reset and login panels and reuse the error
	/// panel, changing only the title and message keys.
	/// </summary>
	public class ResetPasswordCallback : App42CallBack
	{

		public ResetPasswordCallback()
		{
		}

		public void OnSuccess(System.Object response)
		{
			MainMenuViewController.Instance.spinner.SetActive(false);
			LoginMethodViewController logCtrl = LoginMethodViewController.Instance;
			logCtrl.resetPasswordPanel.SetActive(false);
			logCtrl.loginMethodPanel.SetActive(false);
			logCtrl.errorPanel.SetActive(true);
			logCtrl.errorPanelTitle.text = Localization.Instance.Localize("Congrats");
			logCtrl.errorText.text = Localization.Instance.Localize("NewPassSent");
		}

		public void OnException(Exception e)
		{
			MainMenuViewController.Instance.spinner.SetActive(false);
			LoginMethodViewController logCtrl = LoginMethodViewController.Instance;
			logCtrl.resetPasswordPanel.SetActive(false);
			logCtrl.loginMethodPanel.SetActive(false);
			logCtrl.errorPanel.SetActive(true);
			logCtrl.errorPanelTitle.text = Localization.Instance.Localize("Error");
			logCtrl.errorText.text = Localization.Instance.Localize("ErrorTryAgainLater");
		}
	}

	/// <summary>
	/// Adds up every score value, truncating each to int first: scores of 10.0 and 25.9 give 35. On
	/// failure the label shows 0.
	/// </summary>
	public class UserPointsCallback : App42CallBack
	{
		public UserPointsCallback()
		{
		}
		public void OnSuccess(object response)
		{
			int finalScore = 0;
			com.shephertz.app42.paas.sdk.csharp.game.Game game = (com.shephertz.app42.paas.sdk.csharp.game.Game)response;
			for (int i = 0; i < game.GetScoreList().Count; i++)
			{
				finalScore += (int)game.GetScoreList()[i].GetValue();
			}
			ProfileViewController.Instance.points.text = finalScore.ToString();
		}

		public void OnException(Exception e)
		{
			ProfileViewController.Instance.points.text = " 0 ";
		}
	}

	/// <summary>
	/// Completes giveUserPoints. Each returned score is edited to its value plus points, so 120
	/// with points 30 becomes 150. If no score came back, or the lookup failed, a new score equal
	/// to points is saved.
	/// </summary>
	public class HighestScoreCallback : App42CallBack
	{
		private int points;
		private ZENVOBEXManager jm;

		public HighestScoreCallback(int points, ZENVOBEXManager jm)
		{
			this.points = points;
			this.jm = jm;
		}
		public void OnSuccess(object response)
		{
			com.shephertz.app42.paas.sdk.csharp.game.Game game = (com.shephertz.app42.paas.sdk.csharp.game.Game)response;
			for (int i = 0; i < game.GetScoreList().Count; i++)
			{
				ScoreBoardService scoreService = null;
				scoreService = jm.sp.BuildScoreBoardService();
				scoreService.EditScoreValueById(game.GetScoreList()[i].GetScoreId(), game.GetScoreList()[i].GetValue() + points, new EmptyCallback());
			}
			if (game.GetScoreList().Count == 0)
			{
				ScoreBoardService scoreService = null;
				scoreService = jm.sp.BuildScoreBoardService();
				scoreService.SaveUserScore(jm.gameName, PlayerPrefs.GetString("PlayerID"), points, new EmptyCallback());
			}
		}

		public void OnException(Exception e)
		{
			ScoreBoardService scoreService = null;
			scoreService = jm.sp.BuildScoreBoardService();
			scoreService.SaveUserScore(jm.gameName, PlayerPrefs.GetString("PlayerID"), points, new EmptyCallback());
			Debug.Log("Exception : " + e);
		}
	}

	/// <summary>
	/// For each earned achievement, searches the icons under the profile grid and sets the first
	/// one whose achievementTag equals the achievement name to opaque white. Icons with no match
	/// keep their color.
	/// </summary>
	public class AchievementsCallback : App42CallBack
	{
		public AchievementsCallback()
		{
		}
		public void OnSuccess(object response)
		{
			IList<Achievement> list = (IList<Achievement>)response;
			for (int i = 0; i < list.Count; i++)
			{
				AchievementIcon[] icons = ProfileViewController.Instance.grid.GetComponentsInChildren<AchievementIcon>();
				foreach (AchievementIcon item in icons)
				{
					if (item.achievementTag == list[i].GetName())
					{
						item.gameObject.GetComponent<Image>().color = new Color(1, 1, 1, 1);
						break;
					}
				}
			}
		}

		public void OnException(Exception e)
		{
			Debug.Log("Exception : " + e);
		}
	}

	/*
	 * LOGIN USER
	 */
	public class LoginCallback : App42CallBack
	{
		public LoginCallback()
		{
		}
		/// <summary>
		/// A non-User response is only logged; no controller method is called.
		/// </summary>
		public void OnSuccess(System.Object user)
		{
			if (user is User)
			{
				LoginMethodViewController.Instance.LoginCallback((User)user);
			}
			else
			{
				Debug.Log("error");
			}
		}

		public void OnException(Exception e)
		{
			MainMenuViewController.Instance.spinner.SetActive(false);
			LoginMethodViewController.Instance.loginMethodPanel.SetActive(false);
			LoginMethodViewController.Instance.errorPanel.SetActive(true);
			LoginMethodViewController.CleanUserDataFromPlayerPrefs();
			// Stored user data in PlayerPrefs has already been cleared on every failure. The cast
			// expects an App42Exception; codes 2002 and 2000 pick specific localization keys, and
			// any other code gets a generic retry message.
			switch (((App42Exception)e).GetAppErrorCode())
			{
			case 2002:
				LoginMethodViewController.Instance.errorText.text = Localization.Instance.Localize("UserPassInvalid");
				break;
			case 2000:
				LoginMethodViewController.Instance.errorText.text = Localization.Instance.Localize("UserDoesntExist");
				break;
			default:
				LoginMethodViewController.Instance.errorText.text = Localization.Instance.Localize("ErrorTryAgainLater");
				break;
			}
		}
	}

	/*
	 * GET USER
	 */
	public class GetUserCallback : App42CallBack
	{
		private Action<User> callback;
		private string result = string.Empty;
		public GetUserCallback(Action<User> callback)
		{
			this.callback = callback;
		}
		/// <summary>
		/// Serves both resetPassword (through tryToResetPassword) and GetUser. An App42Exception
		/// thrown by the callback itself is caught and kept in result rather than passed on.
		/// </summary>
		public void OnSuccess(System.Object user)
		{
			try
			{
				if (user is User)
				{
					callback((User)user);
				}
				else
				{
					Debug.Log("error");
				}
			}
			catch (App42Exception e)
			{
				result = e.ToString();
				Debug.Log("App42Exception : " + e);
			}
		}

		/// <summary>
		/// Whatever the caller, a failure shows the login error panel and clears stored user data.
		/// The cast expects an App42Exception, and codes 2002 and 2004 get their own message keys.
		/// </summary>
		public void OnException(Exception e)
		{
			result = e.ToString();
			Debug.Log("Exception : " + e);
			MainMenuViewController.Instance.spinner.SetActive(false);
			LoginMethodViewController.Instance.loginMethodPanel.SetActive(false);
			LoginMethodViewController.Instance.resetPasswordPanel.SetActive(false);
			LoginMethodViewController.Instance.errorPanel.SetActive(true);
			LoginMethodViewController.CleanUserDataFromPlayerPrefs();
			switch (((App42Exception)e).GetAppErrorCode())
			{
			case 2002:
				LoginMethodViewController.Instance.errorText.text = Localization.Instance.Localize("UserPassInvalid");
				break;
			case 2004:
				LoginMethodViewController.Instance.errorText.text = Localization.Instance.Localize("UserWithEmailDoesntExist");
				break;
			default:
				LoginMethodViewController.Instance.errorText.text = Localization.Instance.Localize("ErrorTryAgainLater");
				break;
			}
		}
		public string getResult()
		{
			return result;
		}
	}

	/// <summary>
	/// Finishes RegisterMail once the account exists: set the profile's first name, insert the user
	/// document, lock the account, send the confirmation email, then hand the user to
	/// LoginMethodViewController. The profile, insert and lock requests use EmptyCallback, so their
	/// failures are only logged and don't stop the later steps.
	/// </summary>
	public class RegisterEmailCallback : App42CallBack
	{
		private ZENVOBEXManager mg;

		private string email = string.Empty;
		private string userId = string.Empty;
		private string urlImage = string.Empty;
		private string unlockCode = string.Empty;

		public RegisterEmailCallback(string email, string userId, string urlImage, string unlockCode, ZENVOBEXManager mg)
		{
			this.email = email;
			this.userId = userId;
			this.urlImage = urlImage;
			this.unlockCode = unlockCode;
			this.mg = mg;
		}

		public void OnSuccess(System.Object user)
		{
			if (user is User)
			{
				User regUser = (User)user;
				User.Profile userProfile = new User.Profile(regUser);
				// The first name is the email text before the first '@'. An email with no '@'
				// makes IndexOf return -1, and Substring then throws.
				userProfile.SetFirstName(email.Substring(0, email.IndexOf('@')));
				mg.userService.CreateOrUpdateProfile(regUser, new EmptyCallback());

				JSONClass newUserRow = new JSONClass();
				// userid is the generated "mail_" account name, not the email, so later lookups by
				// userid use that name.
				newUserRow.Add("userid", userId);
				newUserRow.Add("email", email);
				newUserRow.Add("description", string.Empty);
				newUserRow.Add("profileimageurl", urlImage);
				newUserRow.Add("headerimageurl", urlImage);
				newUserRow.Add("unlockcode", unlockCode);
				newUserRow.Add("suscription_date", string.Empty);
				newUserRow.Add("expiration_date", string.Empty);
				newUserRow.Add("suscription_platform", "NOT_DEFINED");
				newUserRow.Add("is_suscription_recurrent", "False");
				newUserRow.Add("mailing_date", string.Empty);
				newUserRow.Add("showed_unsuscribed", string.Empty);
				mg.storageService.InsertJSONDocument(dbName, collectionName, newUserRow, new EmptyCallback());

				// The same unlock code is stored in the document above and sent in the
				// confirmation email below.
				mg.userService.LockUser(userId, new EmptyCallback());
				mg.SendConfirmationEmail(unlockCode, email);
				LoginMethodViewController.Instance.RegisterEmailCallback(regUser);
			}
		}

		public void OnException(Exception e)
		{
			MainMenuViewController.Instance.spinner.SetActive(false);
			LoginMethodViewController logCtrl = LoginMethodViewController.Instance;
			logCtrl.registerPanel.SetActive(false);
			logCtrl.errorPanel.SetActive(true);
			// The cast expects an App42Exception. Code 2005 gets its own message key; other codes
			// get the generic one.
			int errorCode = ((App42Exception)e).GetAppErrorCode();
			switch (errorCode)
			{
			case 2005:
				logCtrl.errorText.text = Localization.Instance.Localize("EmailAlreadyUsed");
				break;
			default:
				logCtrl.errorText.text = Localization.Instance.Localize("ErrorTryAgainLater");
				break;
			}
			Debug.Log("Exception : " + e);
		}
	}

	/// <summary>
	/// Used for fire-and-forget requests. Success is ignored; a failure is logged and kept as text
	/// that getResult returns.
	/// </summary>
	public class EmptyCallback : App42CallBack
	{
		private string result = string.Empty;
		public EmptyCallback()
		{
		}

		public void OnSuccess(System.Object obj)
		{
		}

		public void OnException(Exception e)
		{
			result = e.ToString();
			Debug.Log("Exception is : " + e);
		}

		public string getResult()
		{
			return result;
		}
	}

	public class LoginFBCallback : App42CallBack
	{
		private ZENVOBEXManager mg;
		private string name = string.Empty;
		private string email = string.Empty;
		private string id = string.Empty;
		public LoginFBCallback(string name, string email, string id, ZENVOBEXManager mg)
		{
			this.name = name;
			this.email = email;
			this.id = id;
			this.mg = mg;
		}
		/// <summary>
		/// On success, the profile's first name is set from the social name and the found user goes
		/// to LoginMethodViewController. On failure, the controller gets a null user with the same
		/// id, name and email.
		/// </summary>
		public void OnSuccess(System.Object user)
		{
			if (user is User)
			{
				User lcUser = (User)user;
				User.Profile userProfile = new User.Profile(lcUser);
				userProfile.SetFirstName(name);
				mg.userService.CreateOrUpdateProfile(lcUser, new EmptyCallback());
				LoginMethodViewController.Instance.LoginFBCallback(lcUser, id, name, email);
			}
			else
			{
				Debug.Log("error");
			}
		}

		public void OnException(Exception e)
		{
			Debug.Log("Exception : " + e);
			LoginMethodViewController.Instance.LoginFBCallback(null, id, name, email);
		}
	}

	/// <summary>
	/// Completes RegisterFacebook by setting the profile name and inserting a user document. The
	/// document has the "FB_" userid, picture URLs built from the social id, an empty unlock code,
	/// and a subscription window in UTC from now to 30 days later. A non-User response or a failure
	/// hands the controller null instead of a user.
	/// </summary>
	public class RegisterFBCallback : App42CallBack
	{
		private ZENVOBEXManager mg;

		private string username = string.Empty;
		private string userId = string.Empty;
		private string email = string.Empty;

		public RegisterFBCallback(string username, string userId, string email, ZENVOBEXManager mg)
		{
			this.username = username;
			this.userId = userId;
			this.email = email;
			this.mg = mg;
		}

		public void OnSuccess(System.Object user)
		{
			if (user is User)
			{
				User regUser = (User)user;
				User.Profile userProfile = new User.Profile(regUser);
				userProfile.SetFirstName(username);
				mg.userService.CreateOrUpdateProfile(regUser, new EmptyCallback());

				JSONClass newUserRow = new JSONClass();
				newUserRow.Add("userid", "FB_" + userId);
				newUserRow.Add("email", email);
				newUserRow.Add("description", string.Empty);
				newUserRow.Add("profileimageurl", "https://graph.facebook.com/" + userId + "/picture?width=179&height=222");
				newUserRow.Add("headerimageurl", "https://graph.facebook.com/" + userId + "/picture?width=80&height=80");
				newUserRow.Add("unlockcode", string.Empty);
				newUserRow.Add("suscription_date", DateTime.UtcNow.ToString("yyyyMMdd"));
				// Expiration is UtcNow plus 30 days, written as yyyyMMdd so ToDateTime can read
				// it; the platform stays NOT_DEFINED.
				newUserRow.Add("expiration_date", DateTime.UtcNow.Add(new TimeSpan(30, 0, 0, 0)).ToString("yyyyMMdd"));
				newUserRow.Add("suscription_platform", "NOT_DEFINED");
				newUserRow.Add("is_suscription_recurrent", "False");
				newUserRow.Add("mailing_date", string.Empty);
				newUserRow.Add("showed_unsuscribed", string.Empty);
				// Rebuilt here because RegisterFacebook builds no storage service, so the field
				// could hold an earlier service or none at all.
				mg.storageService = (StorageService)mg.sp.BuildStorageService();
				mg.storageService.InsertJSONDocument(dbName, collectionName, newUserRow, new EmptyCallback());

				LoginMethodViewController.Instance.RegisterFBCallback(regUser);
			}
			else
			{
				LoginMethodViewController.Instance.RegisterFBCallback(null);
			}
		}

		public void OnException(Exception e)
		{
			Debug.Log("Exception : " + e);
			LoginMethodViewController.Instance.RegisterFBCallback(null);
		}
	}

	public class IsSubscribedCallback : App42CallBack
	{
		/// <summary>
		/// The user passed to IsSubscribed; this user, not the one in the role response, is what
		/// the controller receives.
		/// </summary>
		private User OriginalUser;

		public IsSubscribedCallback(User user)
		{
			OriginalUser = user;
		}

		/// <summary>
		/// Reports true at the first role equal to Premium.S_FLAG. A User with no such role gives
		/// false, and a non-User response calls nothing.
		/// </summary>
		public void OnSuccess(System.Object user)
		{
			try
			{
				if (user is User)
				{
					User lcUser = (User)user;
					for (int i = 0; i < lcUser.GetRoleList().Count; i++)
					{
						if (lcUser.GetRoleList()[i] == Premium.S_FLAG)
						{
							LoginMethodViewController.Instance.IsSubscribedCallback(OriginalUser, true);
							return;
						}
					}
					LoginMethodViewController.Instance.IsSubscribedCallback(OriginalUser, false);
				}
			}
			catch (App42Exception e)
			{
				LoginMethodViewController.Instance.IsSubscribedCallback(OriginalUser, false);
				Debug.Log("App42Exception : " + e);
			}
		}

		public void OnException(Exception e)
		{
			LoginMethodViewController.Instance.IsSubscribedCallback(OriginalUser, false);
			Debug.Log("Exception : " + e);
		}
	}

	public class PurchaseCallback : App42CallBack
	{
		private Action<string> message;

		/// <summary>
		/// Maps success to "Success" and failure to an empty string, so callers test for that exact
		/// text.
		/// </summary>
		public PurchaseCallback(Action<string> message)
		{
			this.message = message;
		}

		public void OnSuccess(System.Object obj)
		{
			message("Success");
		}

		public void OnException(Exception e)
		{
			message(string.Empty);
		}
	}

	public class StorageCallback : App42CallBack
	{
		private string result = string.Empty;

		public StorageCallback()
		{
		}
		/// <summary>
		/// Used by getUrlImage. It takes the first document of the result and passes its
		/// profileimageurl, with the quotes removed by FixJsonString, to ProfileViewController;
		/// result keeps the raw response text.
		/// </summary>
		public void OnSuccess(System.Object obj)
		{
			result = obj.ToString();
			if (obj is Storage)
			{
				Storage storage = (Storage)obj;
				JObject jsonData = JSON.Parse(storage.GetJsonDocList()[0].GetJsonDoc());
				ProfileViewController.Instance.getUrlImageCallback(FixJsonString(jsonData["profileimageurl"].ToString()));
			}
		}

		public void OnException(Exception e)
		{
			result = e.ToString();
			Debug.Log("Exception is : " + e);
		}
		public string getResult()
		{
			return result;
		}
	}
	#endregion
}
