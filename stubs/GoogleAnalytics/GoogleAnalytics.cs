// Stand-in for the GoogleAnalytics plugin: prints each event hit it is asked to send.
using UnityEngine;

public enum GoogleAnalyticsHitType
{
	EVENT
}

public class GoogleAnalytics
{
	public static GoogleAnalytics Client { get; } = new GoogleAnalytics();

	private string category;
	private string action;
	private string label;
	private int? value;

	public void CreateHit(GoogleAnalyticsHitType hitType)
	{
		category = action = label = null;
		value = null;
	}

	public void SetEventCategory(string category)
	{
		this.category = category;
	}

	public void SetEventAction(string action)
	{
		this.action = action;
	}

	public void SetEventLabel(string label)
	{
		this.label = label;
	}

	public void SetEventValue(int value)
	{
		this.value = value;
	}

	/// <summary>Prints "[Analytics] category / action / label [value]" (label and value when set).</summary>
	public void Send()
	{
		Debug.Log("[Analytics] " + category + " / " + action + (label != null ? " / " + label : "") + (value.HasValue ? " [" + value + "]" : ""));
	}
}
