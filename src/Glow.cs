using UnityEngine;

/// <summary>
/// A highlight over a nation: a child object "Glow &lt;nation&gt;" with a tinted sprite. A lasting glow
/// stays until its creator destroys it; a passing one (fade true) removes itself after a moment. No
/// nation gets no glow (null).
/// </summary>
public class Glow : MonoBehaviour
{
	public const float PassingGlowSeconds = 1.25f;

	// Seconds left for a passing glow; 0 keeps it.
	public float secondsLeft;

	public static GameObject CreateGlowFor(Nation nation, bool fade = false)
	{
		// Clearing a selection asks for the glow of no nation: there is none.
		if (nation == null)
			return null;
		GameObject glowObject = new GameObject("Glow " + nation.name);
		glowObject.transform.parent = nation.transform;
		glowObject.transform.position = nation.transform.position;
		glowObject.AddComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 0.5f);
		Glow glow = glowObject.AddComponent<Glow>();
		glow.secondsLeft = fade ? PassingGlowSeconds : 0f;
		return glowObject;
	}

	void Update()
	{
		if (secondsLeft > 0f)
		{
			secondsLeft -= Time.deltaTime;
			if (secondsLeft <= 0f)
			{
				Destroy(gameObject);
			}
		}
	}
}
