using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static GameHost.SceneKit;

namespace GameHost
{
	/// <summary>
	/// How an achievement icon is drawn on the screen: a button named after its tag that selects it,
	/// captioned with its name, "[lit]" when its image is at full colour (earned), "[dim]" otherwise.
	/// </summary>
	public class AchievementIconLook : MonoBehaviour
	{
		private Text caption;

		void Update()
		{
			AchievementIcon icon = GetComponent<AchievementIcon>();
			if (caption == null)
			{
				if (string.IsNullOrEmpty(icon.achievementTag))
				{
					return;
				}
				caption = Button("Achievement_" + icon.achievementTag, gameObject, icon, "ChangeCurrentAchievement").gameObject.AddComponent<Text>();
			}
			caption.text = (GetComponent<Image>().color.a < 1f ? "[dim] " : "[lit] ") + icon.achievementName;
		}
	}

	public static partial class Scenes
	{
		/// <summary>The achievement ids the scripts grant (AchievementManager.setAchievement) and the tags they are recorded by.</summary>
		private static readonly Dictionary<int, string> achievementTags = new Dictionary<int, string>
		{
			{ 0, "FirstVictory" }, { 1, "OnlineVictor" }, { 2, "CleanStrike" }, { 3, "IronWall" }, { 4, "AcrossTheBorder" },
			{ 6, "Peacekeeper" }, { 7, "BarrackBusters" }, { 8, "CloseUpArtillery" }, { 9, "LuckyBalloons" }, { 10, "NewTrio" },
			{ 11, "WildCard" }, { 12, "ThirdTrade" }, { 13, "HomeSupplies" }, { 16, "Stronghold" }, { 17, "Blitz" }, { 29, "WorldRuler" }
		};

		/// <summary>
		/// The scene's AchievementManager, its lists indexed by achievement id: a tag and an icon for each id
		/// granted, an empty tag and no icon for the ids between.
		/// </summary>
		public static AchievementManager Achievements()
		{
			AchievementManager manager = Make<AchievementManager>("AchievementManager");
			manager.gameObject.tag = "AchievementManager";
			manager.AchivTags = new List<string>();
			manager.AchivSprites = new List<Sprite>();
			for (int id = 0; id <= 29; id++)
			{
				string tag;
				bool granted = achievementTags.TryGetValue(id, out tag);
				manager.AchivTags.Add(granted ? tag : string.Empty);
				manager.AchivSprites.Add(granted ? new Sprite { name = tag } : null);
			}
			return manager;
		}

		static partial void Profile()
		{
			GameObject canvas = Obj("Canvas");
			Achievements();

			ProfileViewController profile = Make<ProfileViewController>("ProfileViewController", canvas);
			GameObject root = profile.gameObject;
			profile.userName = Label("userName", root);
			profile.points = Label("points", root);
			profile.rank = Label("rank", root);
			profile.imageUrl = Label("imageUrl", root);
			profile.grid = Obj("grid", root);

			GameObject icon = Engine.CreatePrefab("AchievementIcon");
			icon.AddComponent<Image>();
			icon.AddComponent<AchievementIcon>();
			icon.AddComponent<AchievementIconLook>();
			profile.achievementIconPrefab = icon;

			profile.achievementDetail = Obj("achievementDetail", root, false);
			profile.achievementImage = Make<Image>("achievementImage", profile.achievementDetail);
			profile.achievementTitle = Label("achievementTitle", profile.achievementDetail);
			profile.achievementDescription = Label("achievementDescription", profile.achievementDetail);
			Localized("BackLabel", Button("BackButton", root, profile, "Back").gameObject, "MenuBack");

			Fill(Make<AlertViewController>("AlertViewController", canvas));
		}
	}
}
