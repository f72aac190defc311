using UnityEngine;

/// <summary>
/// A view that the back key closes while it has focus (see FocusController).
/// </summary>
public interface IFocusable
{
	void Close();
}
