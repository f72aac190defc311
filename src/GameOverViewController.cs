using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// The end of game screen: one row of stats per player and the achievements the local player won.
/// </summary>
public class GameOverViewController : MonoBehaviour
{
	public GameObject panel;
	public Text winnerName;
	public GameObject statsContainer;
	// A row prefab carrying ObjectiveAndStats.
	public GameObject statsPrefab;
	public GameOverAchievementPanel achievementPanel;

	// After an online game, leaving goes back to the lobby instead of the menu.
	public bool goToLobby;

	private Action closeCallback;

	/// <summary>
	/// Rebuilds the stats rows from the current players.
	/// </summary>
	public void Init()
	{
		Game game = Game.Instance;
		goToLobby = GameViewController.Instance.OnlineGame;

		foreach (Transform child in statsContainer.transform)
		{
			Destroy(child.gameObject);
		}

		foreach (Player player in game.Players)
		{
			// The row's first text names its player.
			GameObject row = Instantiate(statsPrefab);
			row.GetComponentInChildren<Text>().text = player.playerName;
			row.transform.SetParent(statsContainer.transform);
			row.transform.localScale = new Vector3(1, 1, 1);
			row.GetComponent<ObjectiveAndStats>().Init(player);
		}

		winnerName.text = game.winner != null ? game.winner.playerName : string.Empty;
		achievementPanel.Init();
	}

	public void Show(Action onClose)
	{
		closeCallback = onClose;
		panel.SetActive(true);
	}

	/// <summary>
	/// For the close button: hides the screen and calls the callback given to Show.
	/// </summary>
	public void Close()
	{
		panel.SetActive(false);
		Action callback = closeCallback;
		closeCallback = null;
		if (callback != null)
			callback();
	}
}
