using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MapPanelTests : GameTest
{
	private static List<UIVertex> Quad(byte alpha)
	{
		List<UIVertex> verts = new List<UIVertex>();
		foreach (Vector3 corner in new[] { new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(10, 5, 0), new Vector3(0, 5, 0) })
		{
			verts.Add(new UIVertex { position = corner, color = new Color32(255, 255, 255, alpha) });
		}
		return verts;
	}

	[Fact]
	public void NicerOutlineAddsEightOffsetCopiesInTheEffectColour()
	{
		NicerOutline outline = new GameObject("Label").AddComponent<NicerOutline>();
		outline.gameObject.AddComponent<Text>();
		outline.effectColor = new Color(1f, 0f, 0f, 1f);
		outline.effectDistance = new Vector2(2f, 3f);
		List<UIVertex> verts = Quad(128);
		outline.ModifyVertices(verts);

		Assert.Equal(36, verts.Count);
		Vector2[] offsets = { new Vector2(2, 3), new Vector2(2, -3), new Vector2(-2, 3), new Vector2(-2, -3), new Vector2(2, 0), new Vector2(-2, 0), new Vector2(0, 3), new Vector2(0, -3) };
		List<UIVertex> text = Quad(128);
		for (int copy = 0; copy < 8; copy++)
		{
			for (int corner = 0; corner < 4; corner++)
			{
				UIVertex v = verts[copy * 4 + corner];
				Assert.Equal(text[corner].position.x + offsets[copy].x, v.position.x);
				Assert.Equal(text[corner].position.y + offsets[copy].y, v.position.y);
				Assert.Equal(255, v.color.r);
				Assert.Equal(0, v.color.g);
				Assert.Equal(128, v.color.a);
			}
		}
		Assert.Equal(text.Select(v => v.position), verts.Skip(32).Select(v => v.position));
		Assert.All(verts.Skip(32), v => Assert.Equal(255, v.color.g));
	}

	[Fact]
	public void NicerOutlineScalesItsDistanceForBestFitText()
	{
		NicerOutline outline = new GameObject("Label").AddComponent<NicerOutline>();
		Text text = outline.gameObject.AddComponent<Text>();
		text.resizeTextForBestFit = true;
		text.resizeTextMaxSize = 11;
		outline.effectDistance = new Vector2(1f, -1f);
		List<UIVertex> verts = Quad(255);
		outline.ModifyVertices(verts);
		Assert.Equal(36, verts.Count);
		Assert.Equal(1.1f, verts[0].position.x, 3);
		Assert.Equal(-1.1f, verts[0].position.y, 3);
	}

	[Fact]
	public void NicerOutlineLeavesAHiddenTextAlone()
	{
		GameObject label = new GameObject("Label");
		NicerOutline outline = label.AddComponent<NicerOutline>();
		label.SetActive(false);
		List<UIVertex> verts = Quad(255);
		outline.ModifyVertices(verts);
		Assert.Equal(4, verts.Count);
	}
}
