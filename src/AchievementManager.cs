/*
 * Serves achievement tags, sprites and localized text by integer id, and passes grants to
 * ZENVOBEXManager only when a "PlayerID" preference exists.
 */
using UnityEngine;
using System.Collections.Generic;

public class AchievementManager : MonoBehaviour {
	public  List<string> AchivTags;
	public  List<Sprite> AchivSprites;
	/// <summary>
	/// Searches the scene on every access and yields null when no instance exists.
	/// </summary>
	public static AchievementManager Instance {
		get {
			return FindObjectOfType(typeof(AchievementManager)) as AchievementManager;
		}
	}

	void Awake()
	{
		DontDestroyOnLoad (gameObject);
	}

    public void setAchievement(int id, Player player)
    {
        // Without a stored "PlayerID" key the grant is silently skipped.
        if (PlayerPrefs.HasKey("PlayerID"))
        {
            Debug.Log("GIVE ACHIEVEMENT id=" + id + " name=" + getAchievementName(id));
            new ZENVOBEXManager().GiveAchievement(id, player);
        }
    }

    public string getAchievementTag(int id)
    {
        // The id indexes the list directly, so an id outside its range throws.
        return AchivTags[id];
    }
    public Sprite getAchievementSprite(int id)
    {
        return AchivSprites[id];
    }
    public string getAchievementName(int id)
    {
        // The key is built by appending the id, so id 3 looks up "AchivName3".
        return Localization.Instance.Localize("AchivName" + id);
    }
    public string getAchievementDescription(int id)
    {
        return Localization.Instance.Localize("AchivDesc" + id);
    }
}
