/*
 * Builds the main menu's labels and extra panels, and provides the helpers the scene builders
 * share. Wiring lets a button run any delegate, and Wired adds one Wiring per button to the
 * button's parent. ValueChanged checks a slider or toggle every frame and calls its delegate when
 * the value changes, and OnChange attaches it and finds the target method by name when the change
 * happens. MenuPanels uses Child to find buttons that Menu built by name, adds localized labels to
 * them, and builds the tutorial pages and the help button.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using static GameHost.SceneKit;

namespace GameHost
{
	/// <summary>A click wired in a scene to what is not one script method (GameObject.SetActive, several listeners), as the engine's UI allows.</summary>
	public class Wiring : MonoBehaviour
	{
		public Action click;

		public void Click()
		{
			click();
		}
	}

	/// <summary>The engine's onValueChanged of the slider or toggle on this object: calls the wired method whenever the value changes.</summary>
	public class ValueChanged : MonoBehaviour
	{
		public Action changed;
		/// <summary>
		/// The boxed value from the last change or from Start: a float for a slider, a bool for a
		/// toggle.
		/// </summary>
		private object last;

		void Start()
		{
			// Recorded at Start, so any value the scene builder set earlier counts as the starting
			// point and does not call changed.
			last = Value();
		}

		void Update()
		{
			object now = Value();
			// Equals compares boxed values by content, so 0.5f against 0.5f counts as unchanged
			// even though they are separate objects.
			if (!Equals(now, last))
			{
				last = now;
				changed();
			}
		}

		private object Value()
		{
			Slider slider = GetComponent<Slider>();
			// A slider takes precedence. Without one the object must carry a Toggle, because isOn
			// is read from it directly.
			return slider != null ? (object)slider.value : GetComponent<Toggle>().isOn;
		}
	}

	public static partial class Scenes
	{
		/// <summary>
		/// The menu's tutorial, help, more-games panel, link, close and settings buttons, and the labels of its
		/// buttons and panels, each localized by a TextLocalizer.
		/// </summary>
		static partial void MenuPanels(GameObject canvas, MainMenuViewController menu)
		{
			GameObject root = menu.gameObject;
			Localized("TitleLabel", root, "MenuTitle");
			// Each name matches a button that Menu made, such as PlayButton or CloseSessionButton
			// inside the logged panel. That button is why Child searches deeper than root's own
			// children.
			foreach (string button in new[] { "Play", "Profile", "MoreGames", "PlayOffline", "PlayOnline", "CloseSession" })
			{
				Localized(button + "Label", Child(root, button + "Button"), "Menu" + button);
			}
			Localized("RestorePurchasesLabel", menu.restorePurchasesButton, "MenuRestorePurchases");
			Localized("FreeEditionLabel", menu.normalLogo, "MenuFreeEdition");
			Localized("VIPInNameLabel", menu.VIPIconInName, "MenuVIP");
			Localized("BackLabel", Button("BackButton", root, menu, "Close").gameObject, "MenuBack");
			Localized("DeleteAllPrefsLabel", Button("DeleteAllPrefsButton", root, menu, "DeleteAllPrefs").gameObject, "MenuDeleteAll");
			Button("DeletePremiumServerButton", root, menu, "DeletePremiumServer");

			LoginMethodViewController login = menu.loginMethodViewController;
			Localized("LoginTitle", login.loginMethodPanel, "LoginTitle");
			Localized("RegisterTitle", login.registerPanel, "RegisterTitle");
			Localized("ResetPasswordTitle", login.resetPasswordPanel, "ResetPasswordTitle");
			Localized("RegisteredText", login.successfullRegisterPanel, "RegisteredText");
			Localized("RejoinMatchText", login.rejoinMatchPanel, "RejoinMatchText");

			GameObject moreGames = menu.subscriptionPanel;
			Localized("MoreGamesTitle", moreGames, "MoreGamesTitle");
			Localized("MoreGamesLinkLabel", Button("MoreGamesLinkButton", moreGames, menu, "OpenLink", "https://games.example/").gameObject, "MoreGamesLink");
			Localized("MoreGamesCloseLabel", Wired("MoreGamesCloseButton", moreGames, () => moreGames.SetActive(false)).gameObject, "Close");

			Tutorial tutorial = Make<Tutorial>("Tutorial", canvas, false);
			GameObject frame = Obj("TutorialFrame", tutorial.gameObject);
			Localized("TutorialCloseLabel", Button("TutorialCloseButton", frame, tutorial, "Close").gameObject, "Close");
			GameObject[] pages = new GameObject[3];
			for (int i = 0; i < pages.Length; i++)
			{
				// Only page 1 gets true. Each Next button hides its page and shows the next one,
				// and the last page's End button ends the tutorial and hides it.
				pages[i] = Obj("TutorialPage" + (i + 1), tutorial.gameObject, i == 0);
				Localized("TutorialText" + (i + 1), pages[i], "Tutorial" + (i + 1));
			}
			// The loop stops one short because the last page gets the End button instead of Next.
			// page and next are copied on each pass, so each lambda keeps its own pair.
			for (int i = 0; i < pages.Length - 1; i++)
			{
				GameObject page = pages[i];
				GameObject next = pages[i + 1];
				Localized("TutorialNextLabel", Wired("TutorialNextButton", page, () =>
				{
					page.SetActive(false);
					next.SetActive(true);
				}).gameObject, "Next");
			}
			Localized("TutorialEndLabel", Wired("TutorialEndButton", pages[pages.Length - 1], () =>
			{
				tutorial.End();
				tutorial.gameObject.SetActive(false);
			}).gameObject, "TutorialEnd");
			Localized("TutorialLabel", Wired("TutorialButton", root, () => tutorial.gameObject.SetActive(true)).gameObject, "MenuTutorial");

			HelpShiftController help = Make<HelpShiftController>("HelpShiftController", canvas);
			Localized("HelpLabel", Button("HelpButton", root, help, "onShowFAQsClick").gameObject, "MenuHelp");
		}

		/// <summary>A label whose TextLocalizer fills it with KEY's text at start.</summary>
		private static Text Localized(string name, GameObject parent, string key)
		{
			Text label = Label(name, parent);
			label.gameObject.AddComponent<TextLocalizer>().localize = key;
			return label;
		}

		private static Button Wired(string name, GameObject parent, Action click)
		{
			// Adds a new Wiring on each call, so several wired buttons on one parent each keep
			// their own click.
			Wiring wiring = parent.AddComponent<Wiring>();
			wiring.click = click;
			return Button(name, parent, wiring, "Click");
		}

		/// <summary>Wires the slider's or toggle's onValueChanged to METHOD of TARGET.</summary>
		private static T OnChange<T>(T widget, Component target, string method) where T : Selectable
		{
			// The method is looked up by name each time the value changes. It must be public and
			// take no arguments, since Invoke passes null for the arguments.
			widget.gameObject.AddComponent<ValueChanged>().changed = () => target.GetType().GetMethod(method).Invoke(target, null);
			return widget;
		}

		private static GameObject Child(GameObject root, string name)
		{
			// Searches depth first in child order and returns the first object with that name at
			// any depth below root. Root itself is not checked, and the result is null when
			// nothing matches.
			foreach (Transform t in root.transform)
			{
				GameObject found = t.gameObject.name == name ? t.gameObject : Child(t.gameObject, name);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}
	}
}
