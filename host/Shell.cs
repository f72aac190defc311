using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameHost
{
	/// <summary>
	/// The user's input: one command a line.
	///   press BUTTON                clicks a button of the scene (when it is on)
	///   tap OBJECT                  mouse down and up on OBJECT (on an input field, focuses it)
	///   key KEYCODE                 presses a key for one frame
	///   type OBJECT TEXT            types TEXT into an input field (or sets a slider's value, a toggle's state)
	///   wait SECONDS                runs frames for that long
	///   screen                      prints the active texts, input fields and buttons
	///   quit                        sends OnApplicationQuit and ends
	/// </summary>
	public class Shell
	{
		public const float Step = 0.05f;

		private readonly TextWriter output;

		public bool Finished { get; private set; }

		/// <summary>
		/// When on, `wait` takes as long as the time it runs, so the network's answers arrive during it; tests of
		/// the offline game turn it off to run their frames at once.
		/// </summary>
		public bool Paced { get; set; } = true;

		private Shell(TextWriter output)
		{
			this.output = output;
		}

		public static Shell Start(string scene, TextWriter output)
		{
			Engine.Reset();
			Engine.SceneBuilder = Scenes.Build;
			Engine.LoadScene(scene);
			Engine.Frame(Step);
			return new Shell(output);
		}

		public void Execute(string line)
		{
			string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || words[0].StartsWith("#"))
			{
				return;
			}
			try
			{
				Run(words[0].ToLowerInvariant(), words.Skip(1).ToArray());
			}
			catch (Exception e)
			{
				output.WriteLine("! " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e));
			}
		}

		private void Run(string command, string[] args)
		{
			// A scene loaded at the end of the last frame has its scripts started before the user's input reaches it.
			Engine.StartPending();
			switch (command)
			{
				case "press":
					if (args.Length != 1)
					{
						throw new ArgumentException("press takes one button's name");
					}
					Press(Find(args[0]));
					Engine.Frame(Step);
					break;
				case "tap":
					GameObject tapped = Find(args[0]);
					tapped.GetComponent<InputField>()?.OnPointerClick(new PointerEventData(EventSystem.current));
					Engine.SendMessageTo(tapped, "OnMouseDown");
					Engine.Frame(Step);
					Engine.SendMessageTo(tapped, "OnMouseUp");
					Engine.Frame(Step);
					break;
				case "key":
					Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), args[0], true));
					Engine.Frame(Step);
					break;
				case "type":
					Type(Find(args[0]), string.Join(" ", args.Skip(1)));
					Engine.Frame(Step);
					break;
				case "wait":
					Wait(float.Parse(args[0], CultureInfo.InvariantCulture));
					break;
				case "screen":
					output.Write(Screen());
					break;
				case "quit":
					foreach (GameObject go in Engine.Objects.ToList())
					{
						Engine.SendMessageTo(go, "OnApplicationQuit");
					}
					Finished = true;
					break;
				default:
					output.WriteLine("? unknown command " + command);
					break;
			}
			if (Engine.QuitRequested)
			{
				Finished = true;
			}
		}

		private void Wait(float seconds)
		{
			for (float waited = 0; waited < seconds && !Engine.QuitRequested; waited += Step)
			{
				Engine.Frame(Step);
				if (Paced)
				{
					System.Threading.Thread.Sleep((int)(Step * 1000));
				}
			}
		}

		public static GameObject Find(string name)
		{
			GameObject found = Engine.Objects.LastOrDefault(go => go.name == name && go.activeInHierarchy);
			if (found == null)
			{
				throw new ArgumentException("no active object " + name);
			}
			return found;
		}

		private void Press(GameObject target)
		{
			Selectable selectable = target.GetComponent<Selectable>();
			if (selectable != null && !selectable.interactable)
			{
				output.WriteLine(target.name + " is off");
				return;
			}
			if (!SceneKit.Click(target.GetComponent<Button>()))
			{
				throw new ArgumentException(target.name + " is not a wired button");
			}
		}

		private static void Type(GameObject target, string text)
		{
			InputField input = target.GetComponent<InputField>();
			Slider slider = target.GetComponent<Slider>();
			Toggle toggle = target.GetComponent<Toggle>();
			if (input != null)
			{
				input.text = text;
			}
			else if (slider != null)
			{
				slider.value = float.Parse(text, CultureInfo.InvariantCulture);
			}
			else if (toggle != null)
			{
				toggle.isOn = bool.Parse(text);
			}
			else
			{
				throw new ArgumentException(target.name + " takes no input");
			}
		}

		/// <summary>
		/// The text of every active Text, TextMesh and InputField, and the active buttons, by object name.
		/// </summary>
		public static string Screen()
		{
			StringWriter screen = new StringWriter();
			screen.WriteLine("--- " + Engine.LoadedScene + " ---");
			foreach (GameObject go in Engine.Objects.Where(o => o.activeInHierarchy).ToList())
			{
				Text text = go.GetComponent<Text>();
				TextMesh mesh = go.GetComponent<TextMesh>();
				InputField input = go.GetComponent<InputField>();
				Button button = go.GetComponent<Button>();
				if (text != null && text.enabled && !string.IsNullOrEmpty(text.text))
				{
					screen.WriteLine(go.name + ": " + text.text);
				}
				if (mesh != null && !string.IsNullOrEmpty(mesh.text))
				{
					screen.WriteLine(go.name + ": " + mesh.text);
				}
				if (input != null)
				{
					screen.WriteLine(go.name + " [" + input.text + "]");
				}
				if (button != null)
				{
					screen.WriteLine("<" + go.name + ">" + (button.interactable ? "" : " (off)"));
				}
			}
			return screen.ToString();
		}
	}
}
