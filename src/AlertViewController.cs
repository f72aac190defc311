using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

/// <summary>
/// A modal message with one close button. Only one alert shows at a time: alerts asked for while
/// one is open wait in order, and an alert equal to one already showing or waiting is not repeated.
/// The kind picks the icon: 0 information or error, 1 victory, 2 defeat.
/// </summary>
public class AlertViewController : MonoBehaviour
{
	public GameObject panel;
	public Text message;
	public Image icon;
	public Sprite[] icons;

	private class Alert
	{
		public string text;
		public Action closeCallback;
		public int kind;
	}

	private Alert current;
	private List<Alert> waiting = new List<Alert>();

	public static AlertViewController Instance
	{
		get
		{
			return FindObjectOfType(typeof(AlertViewController)) as AlertViewController;
		}
	}

	public void Show(string message, Action closeCallback = null, int kind = 0)
	{
		if (IsSame(current, message, kind))
			return;
		foreach (Alert alert in waiting)
		{
			if (IsSame(alert, message, kind))
				return;
		}

		Alert newAlert = new Alert { text = message, closeCallback = closeCallback, kind = kind };
		if (current == null)
			Display(newAlert);
		else
			waiting.Add(newAlert);
	}

	/// <summary>
	/// For the close button: hides the alert, calls its callback, then shows the next waiting one.
	/// </summary>
	public void Close()
	{
		if (current == null)
			return;

		Alert closed = current;
		current = null;
		panel.SetActive(false);
		message.text = string.Empty;

		if (closed.closeCallback != null)
			closed.closeCallback();

		if (current == null && waiting.Count > 0)
		{
			Alert next = waiting[0];
			waiting.RemoveAt(0);
			Display(next);
		}
	}

	private static bool IsSame(Alert alert, string text, int kind)
	{
		return alert != null && alert.text == text && alert.kind == kind;
	}

	private void Display(Alert alert)
	{
		current = alert;
		message.text = alert.text;
		if (icons != null && alert.kind >= 0 && alert.kind < icons.Length)
			icon.sprite = icons[alert.kind];
		panel.SetActive(true);
	}
}
