using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Profile scene: the signed-in player's points, rank, picture address and achievements. One
/// AchievementIcon per achievement of AchievementManager is placed in grid, dimmed until the server
/// reports it earned; tapping one shows it in the detail panel.
/// </summary>
public class ProfileViewController : MonoBehaviour
{
	public Text userName;
	public Text points;
	public Text rank;
	public Text imageUrl;
	public GameObject grid;
	// An icon prefab carrying Image and AchievementIcon.
	public GameObject achievementIconPrefab;

	public GameObject achievementDetail;
	public Image achievementImage;
	public Text achievementTitle;
	public Text achievementDescription;

	public static ProfileViewController Instance
	{
		get
		{
			return FindObjectOfType(typeof(ProfileViewController)) as ProfileViewController;
		}
	}

	void Start()
	{
		userName.text = PlayerPrefs.GetString("PlayerName");

		AchievementManager achievementManager = AchievementManager.Instance;
		for (int i = 0; i < achievementManager.AchivTags.Count; i++)
		{
			// Ids no achievement uses keep an empty tag.
			if (string.IsNullOrEmpty(achievementManager.AchivTags[i]))
				continue;
			GameObject icon = Instantiate(achievementIconPrefab);
			icon.transform.SetParent(grid.transform);
			icon.transform.localScale = new Vector3(1, 1, 1);
			// Not earned yet; the server's answer turns earned ones fully white.
			icon.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.3f);
			icon.GetComponent<AchievementIcon>().Init(i);
		}

		ZENVOBEXManager manager = new ZENVOBEXManager();
		manager.getUserPoints();
		manager.getUserRank(rank, true);
		manager.getAchievemens();
		manager.getUrlImage(PlayerPrefs.GetString("PlayerEmail"));
	}

	public void getUrlImageCallback(string url)
	{
		imageUrl.text = url;
	}

	public void showAchievement(GameObject icon, string title, string description, Sprite sprite)
	{
		achievementImage.sprite = sprite;
		achievementTitle.text = title;
		achievementDescription.text = description;
		achievementDetail.SetActive(true);
	}

	public void Back()
	{
		Application.LoadLevel("Menu");
	}
}
