using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Keeps the views that take the back key, most recent on top. The back key (Escape) closes the
/// top one. It lives on its own object that survives scene loads; views of an unloaded scene are
/// dropped.
/// </summary>
public class FocusController : MonoBehaviour
{
	private List<IFocusable> stack = new List<IFocusable>();

	private static FocusController instance;

	public static FocusController Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject focusObject = new GameObject("FocusController");
				DontDestroyOnLoad(focusObject);
				instance = focusObject.AddComponent<FocusController>();
			}
			return instance;
		}
	}

	/// <summary>
	/// Gives focus to the view; a view already in the stack moves to the top.
	/// </summary>
	public void Push(IFocusable focusable)
	{
		stack.Remove(focusable);
		stack.Add(focusable);
	}

	public void Remove(IFocusable focusable)
	{
		stack.Remove(focusable);
	}

	/// <summary>
	/// The view with focus, or null.
	/// </summary>
	public IFocusable Top
	{
		get
		{
			// Views are components: one destroyed with its scene compares equal to null.
			stack.RemoveAll(f => (f as Object) == null);
			return stack.Count > 0 ? stack[stack.Count - 1] : null;
		}
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			IFocusable top = Top;
			if (top != null)
				top.Close();
		}
	}
}
