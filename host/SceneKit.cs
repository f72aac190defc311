using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace GameHost
{
	/// <summary>The engine's onClick of the button on this object, kept in fields so that a clone of a prefab calls its own copy of the target.</summary>
	public class OnClick : MonoBehaviour
	{
		public Component target;
		public string method;
		public object arg;
	}

	/// <summary>
	/// Helpers the scenes are built with: objects, labels, buttons wired to a method, and one generic
	/// filler that gives a component's unwired widget and art fields blank placeholders.
	/// </summary>
	public static class SceneKit
	{
		public static GameObject Obj(string name, GameObject parent = null, bool active = true)
		{
			GameObject go = new GameObject(name);
			if (parent != null)
			{
				go.transform.SetParent(parent.transform);
			}
			go.SetActive(active);
			return go;
		}

		public static T Make<T>(string name, GameObject parent = null, bool active = true) where T : Component
		{
			return Obj(name, parent, active).AddComponent<T>();
		}

		public static Text Label(string name, GameObject parent, string text = "")
		{
			Text label = Make<Text>(name, parent);
			label.text = text;
			return label;
		}

		/// <summary>A button whose click calls METHOD on TARGET (with ARG when given), as the engine's UI wiring does.</summary>
		public static Button Button(string name, GameObject parent, Component target, string method, object arg = null)
		{
			Button button = Make<Button>(name, parent);
			OnClick click = button.gameObject.AddComponent<OnClick>();
			click.target = target;
			click.method = method;
			click.arg = arg;
			return button;
		}

		public static bool Click(Button button)
		{
			OnClick click = button == null ? null : button.GetComponent<OnClick>();
			if (click == null)
			{
				return false;
			}
			MethodInfo info = click.target.GetType().GetMethods().First(m => m.Name == click.method && m.GetParameters().Length == (click.arg == null ? 0 : 1));
			info.Invoke(click.target, click.arg == null ? new object[0] : new object[] { click.arg });
			return true;
		}

		/// <summary>
		/// Gives every public field of COMPONENT that is still null a blank placeholder: art (sprites,
		/// clips) a blank object, a GameObject an inactive child named after the field, a widget (Text,
		/// Image, Button, ...) an active child holding one. Arrays and lists of art get COUNT blanks.
		/// </summary>
		public static T Fill<T>(T component, int count = 6) where T : Component
		{
			foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				if (field.GetValue(component) != null || field.IsInitOnly)
				{
					continue;
				}
				Type type = field.FieldType;
				if (IsArt(type))
				{
					field.SetValue(component, Blank(type, field.Name));
				}
				else if (type == typeof(GameObject))
				{
					field.SetValue(component, Obj(field.Name, component.gameObject, false));
				}
				else if (typeof(Component).IsAssignableFrom(type) && IsWidget(type))
				{
					field.SetValue(component, Obj(field.Name, component.gameObject).AddComponent(type));
				}
				else if (type.IsArray && IsArt(type.GetElementType()))
				{
					Array blanks = Array.CreateInstance(type.GetElementType(), count);
					for (int i = 0; i < count; i++)
					{
						blanks.SetValue(Blank(type.GetElementType(), field.Name + i), i);
					}
					field.SetValue(component, blanks);
				}
				else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && IsArt(type.GetGenericArguments()[0]))
				{
					System.Collections.IList blanks = (System.Collections.IList)Activator.CreateInstance(type);
					for (int i = 0; i < count; i++)
					{
						blanks.Add(Blank(type.GetGenericArguments()[0], field.Name + i));
					}
					field.SetValue(component, blanks);
				}
			}
			return component;
		}

		private static bool IsArt(Type type)
		{
			return type == typeof(Sprite) || type == typeof(AudioClip);
		}

		private static bool IsWidget(Type type)
		{
			return type.Namespace == "UnityEngine.UI" || type == typeof(TextMesh) || type == typeof(SpriteRenderer) || type == typeof(AudioSource);
		}

		private static UnityEngine.Object Blank(Type type, string name)
		{
			UnityEngine.Object blank = (UnityEngine.Object)Activator.CreateInstance(type);
			blank.name = name;
			return blank;
		}
	}
}
