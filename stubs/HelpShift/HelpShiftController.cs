// Stand-in for the HelpShift support library: prints that the FAQ was shown.
using UnityEngine;

public class HelpShiftController : MonoBehaviour
{
	public void onShowFAQsClick()
	{
		Debug.Log("[Support] FAQ shown");
	}
}
