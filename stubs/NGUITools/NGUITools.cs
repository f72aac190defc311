// Stand-in for the NGUITools toolkit: playing a sound prints the clip's name.
using UnityEngine;

public static class NGUITools
{
	/// <summary>A missing clip plays nothing.</summary>
	public static void PlaySound(AudioClip clip)
	{
		if (clip != null)
		{
			Debug.Log("[Sound] " + clip.name);
		}
	}
}
