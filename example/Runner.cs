// The start: runs the scenes frame by frame and feeds them the commands of a session (see
// README): wait, key, stick, tap, press, click, type, call, show, fb.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;

namespace SolbeLix.Example
{
	/// <summary>
	/// Only one component is listened to at a time: listening and listeningTarget together let
	/// StopListening take back exactly the handlers Listen added.
	/// </summary>
	public class Runner
	{
		readonly TextWriter output;
		/// <summary>
		/// Each delegate field paired with the handler combined into it, so that handler alone can
		/// be removed later.
		/// </summary>
		readonly List<KeyValuePair<FieldInfo, Delegate>> listening = new List<KeyValuePair<FieldInfo, Delegate>>();
		object listeningTarget;

		/// <summary>
		/// Scenes are registered with the settings before scene 0 loads, so a scene is running
		/// before the first command.
		/// </summary>
		public Runner(TextWriter output, Settings settings)
		{
			this.output = output;
			Scenes.Register(settings);
			EngineHost.LoadScene(0);
		}

		public void Run(TextReader commands)
		{
			string line;
			// Reading stops at the end of input or once the engine reports a quit request, and any
			// remaining lines are skipped.
			while ((line = commands.ReadLine()) != null && !EngineHost.QuitRequested)
			{
				line = line.Trim();
				// Blank lines and lines starting with # are skipped without being echoed.
				if (line.Length == 0 || line.StartsWith("#"))
					continue;
				output.WriteLine("> " + line);
				Execute(line);
			}
		}

		public void Execute(string line)
		{
			string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			// rest is everything after the first space, so spaces inside an argument survive:
			// "click Menus/Main Menu" gives rest "Menus/Main Menu".
			string rest = words.Length > 1 ? line.Substring(line.IndexOf(' ') + 1).Trim() : string.Empty;
			switch (words[0])
			{
				case "wait":
					EngineHost.Run(Number(words[1]));
					break;
				case "key":
					// The name must match a KeyCode member exactly; the single Step lets one frame
					// see the press.
					EngineHost.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
					EngineHost.Step();
					break;
				case "stick":
					EngineHost.SetAxis("Horizontal", Number(words[1]));
					EngineHost.SetAxis("Vertical", Number(words[2]));
					EngineHost.Step();
					break;
				case "tap":
					EngineHost.Touch(Number(words[1]), Number(words[2]));
					EngineHost.Step();
					break;
				case "press":
					// The button's name is whatever follows the method name: "press OtherGameClick
					// a b" looks for a button named "a b".
					Press(words[1], words.Length > 2 ? rest.Substring(words[1].Length).Trim() : null);
					break;
				case "click":
					Click(rest);
					break;
				case "type":
					Type(words[1], words.Length > 2 ? rest.Substring(words[1].Length).Trim() : string.Empty);
					break;
				case "call":
					// Each call argument is one space-free word, so a JSON object argument must be
					// written without spaces.
					Call(words[1], words.Skip(2).ToArray());
					break;
				case "fb":
					// fb with no word clears HostIdentity to null.
					FB.HostIdentity = words.Length > 1 ? words[1] : null;
					break;
				case "show":
					Show();
					break;
				default:
					output.WriteLine("unknown command: " + words[0]);
					break;
			}
		}

		static float Number(string text)
		{
			// Invariant culture, so "0.5" parses the same on any machine locale.
			return float.Parse(text, CultureInfo.InvariantCulture);
		}

		static GameObject MenuLogicObject()
		{
			return MenuLogic.instance.gameObject;
		}

		/// <summary>
		/// A scene button bound to MenuLogic, active or not: the message it sends to its object, with
		/// itself (the one named ARG where several send it). Nothing else is sent.
		/// </summary>
		void Press(string method, string arg)
		{
			if (MenuLogic.instance == null)
			{
				output.WriteLine("no menu in this scene yet");
				return;
			}
			// Inactive buttons are searched too; the first whose target, method name and, when
			// given, object name match is used.
			tk2dUIItem button = EngineHost.SceneRoots().SelectMany(r => r.GetComponentsInChildren<tk2dUIItem>(true))
				.FirstOrDefault(b => b.sendMessageTarget == MenuLogicObject() && b.SendMessageOnClickMethodName == method && (arg == null || b.name == arg));
			if (button == null)
			{
				output.WriteLine("no button sends " + method + (arg != null ? " as " + arg : string.Empty));
				return;
			}
			// The message goes straight to MenuLogic instead of through a click, which is why an
			// inactive button still works.
			MenuLogicObject().SendMessage(method, button);
			EngineHost.Step();
		}

		void Click(string path)
		{
			GameObject go = GameObject.Find(path);
			tk2dUIItem item = go != null ? go.GetComponent<tk2dUIItem>() : null;
			if (item == null)
			{
				output.WriteLine("no button at " + path);
				return;
			}
			// Unlike Press, this goes through the item's own click handling.
			item.SimulateClick();
			EngineHost.Step();
		}

		void Type(string field, string text)
		{
			// Any public or non-public instance field of MenuLogic by its exact name; no frame is
			// stepped after the text is set.
			FieldInfo info = typeof(MenuLogic).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
			tk2dUITextInput input = info != null ? info.GetValue(MenuLogic.instance) as tk2dUITextInput : null;
			if (input == null)
			{
				output.WriteLine("no text input " + field);
				return;
			}
			input.Text = text;
		}

		/// <summary>
		/// A caller's public call on the scene's component: prints what it returns and, once, the
		/// first callback it raises; the printing handlers are then taken off again.
		/// </summary>
		void Call(string target, string[] args)
		{
			// Split at the last dot: "MenuLogic.RequestOptions" gives type "MenuLogic" and method
			// "RequestOptions".
			int dot = target.LastIndexOf('.');
			string typeName = target.Substring(0, dot);
			string methodName = target.Substring(dot + 1);
			Component component = FindComponent(typeName);
			if (component == null)
			{
				output.WriteLine("no component " + typeName);
				return;
			}
			// The first overload whose parameters all take the words (a number, an enum name, a
			// JSON object for a data class, "me" for the logged user...).
			MethodInfo method = null;
			object[] values = null;
			// Candidates must be non-generic and take exactly as many parameters as there are
			// words, so optional parameters have to be given.
			foreach (MethodInfo m in component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
				.Where(m => m.Name == methodName && !m.IsGenericMethod && m.GetParameters().Length == args.Length))
			{
				ParameterInfo[] parameters = m.GetParameters();
				object[] converted = new object[args.Length];
				bool ok = true;
				for (int i = 0; i < args.Length && ok; i++)
					ok = TryConvert(args[i], parameters[i].ParameterType, out converted[i]);
				if (ok)
				{
					method = m;
					values = converted;
					break;
				}
			}
			if (method == null)
			{
				output.WriteLine("no method " + methodName + " taking " + string.Join(" ", args));
				return;
			}
			// Handlers left from an earlier call come off before this component is listened to.
			StopListening();
			Listen(component);
			// Handlers are attached before the call, so a callback raised during it is printed
			// too; later ones print during later frames.
			object result = method.Invoke(component, values);
			if (method.ReturnType != typeof(void))
			{
				// A call that returns its answer raises no callback: nothing stays subscribed.
				StopListening();
				output.WriteLine("returned " + Format(result));
			}
			EngineHost.Step();
		}

		static bool TryConvert(string text, Type type, out object value)
		{
			value = null;
			if (type == typeof(string))
				value = text == "\"\"" ? string.Empty : text;
			else if (type.IsEnum)
			{
				if (!Enum.TryParse(type, text, out value))
					return false;
			}
			else if (type == typeof(Hashtable))
				value = text.hashtableFromJson();
			else if (type == typeof(byte[]))
				value = Encoding.UTF8.GetBytes(text);
			else if (type == typeof(CBUser) && text == "me")
				value = CBManager.instance.loggedUser;
			else if (type.GetMethod("fromJson", new[] { typeof(string) }) != null && type.GetConstructor(System.Type.EmptyTypes) != null)
			{
				// The CB data classes: read from a JSON object with the server's keys, e.g. {"Id":3}.
				if (!text.StartsWith("{"))
					return false;
				value = Activator.CreateInstance(type);
				type.GetMethod("fromJson", new[] { typeof(string) }).Invoke(value, new object[] { text });
			}
			else if (type.IsPrimitive)
			{
				try
				{
					// "3" for an int gives 3; "x" throws FormatException and rejects this
					// overload.
					value = System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
				}
				catch (Exception e) when (e is FormatException || e is OverflowException)
				{
					return false;
				}
			}
			else
				return false;
			return true;
		}

		static Component FindComponent(string typeName)
		{
			foreach (GameObject root in EngineHost.SceneRoots())
			{
				foreach (Component c in root.GetComponentsInChildren<Component>(true))
				{
					// Matched by short type name, including inactive objects; the first in
					// scene-root order wins.
					if (c.GetType().Name == typeName)
						return c;
				}
			}
			return null;
		}

		void Listen(Component component)
		{
			listeningTarget = component;
			foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				// Only public delegate fields named On... count as callbacks.
				if (!typeof(Delegate).IsAssignableFrom(field.FieldType) || !field.Name.StartsWith("On"))
					continue;
				MethodInfo invoke = field.FieldType.GetMethod("Invoke");
				ParameterExpression[] parameters = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
				Expression body = Expression.Call(Expression.Constant(this), typeof(Runner).GetMethod("Heard", BindingFlags.Instance | BindingFlags.NonPublic),
					Expression.Constant(field.Name),
					Expression.NewArrayInit(typeof(object), parameters.Select(p => Expression.Convert(p, typeof(object)))));
				// A handler of the field's exact delegate type, boxing each argument for Heard:
				// for two parameters a and b it calls Heard("OnX", new object[] { a, b }).
				Delegate handler = Expression.Lambda(field.FieldType, body, parameters).Compile();
				// Combine adds to the existing subscribers; with none there it yields the handler
				// alone.
				field.SetValue(component, Delegate.Combine((Delegate)field.GetValue(component), handler));
				listening.Add(new KeyValuePair<FieldInfo, Delegate>(field, handler));
			}
		}

		void Heard(string name, object[] args)
		{
			output.WriteLine(name + "(" + string.Join(", ", args.Select(Format)) + ")");
			// Every handler comes off after the first callback heard, so each call prints at most
			// one.
			StopListening();
		}

		void StopListening()
		{
			foreach (KeyValuePair<FieldInfo, Delegate> pair in listening)
			{
				// The field is read again, so subscribers added meanwhile stay; Remove takes out
				// only this handler.
				pair.Key.SetValue(listeningTarget, Delegate.Remove((Delegate)pair.Key.GetValue(listeningTarget), pair.Value));
			}
			// Cleared so a later StopListening does nothing.
			listening.Clear();
		}

		static string Format(object value)
		{
			if (value == null)
				return "null";
			if (value is string)
				return "\"" + value + "\"";
			if (value is byte[] bytes)
				return "byte[" + bytes.Length + "]";
			if (value is Hashtable table)
				return table.toJson();
			if (value is Array array)
				return "[" + string.Join(", ", array.Cast<object>().Select(Format)) + "]";
			Type type = value.GetType();
			if (type.IsValueType)
				return value.ToString();
			IEnumerable<string> properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
				.Where(p => p.GetIndexParameters().Length == 0)
				.Select(p => p.Name + "=" + FormatShallow(p.GetValue(value)));
			// Other objects print their public non-indexed properties, e.g. CBNews{id=3}.
			return type.Name + "{" + string.Join(", ", properties) + "}";
		}

		static string FormatShallow(object value)
		{
			// Property values that are a CBUser show only id and username, and engine objects use
			// their ToString, so nested objects are not expanded.
			if (value is CBUser user)
				return "CBUser{id=" + user.id + ", username=" + user.username + "}";
			if (value is UnityEngine.Object engineObject)
				return engineObject.ToString();
			return Format(value);
		}

		/// <summary>
		/// The screen: the texts inside each active camera's view, not behind it, top to bottom,
		/// and in play the gems with their screen positions.
		/// </summary>
		void Show()
		{
			List<GameObject> roots = EngineHost.SceneRoots().ToList();
			foreach (Camera camera in roots.SelectMany(r => r.GetComponentsInChildren<Camera>()).Where(c => c.enabled))
			{
				float halfHeight = camera.orthographicSize;
				// Half extents of the orthographic view: orthographicSize 5 and aspect 1.6 give 5
				// by 8.
				float halfWidth = halfHeight * camera.aspect;
				Vector3 center = camera.transform.position;
				output.WriteLine("[" + camera.name + "]");
				// Only non-empty, visible (alpha above 0.01) texts inside that rectangle and not
				// in front of the camera; y is rounded to 3 places so texts on one row sort left
				// to right.
				var texts = roots.SelectMany(r => r.GetComponentsInChildren<TextMeshPro>())
					.Where(t => !string.IsNullOrEmpty(t.text) && t.color.a > 0.01f)
					.Select(t => new { t, p = t.transform.position })
					.Where(x => Math.Abs(x.p.x - center.x) <= halfWidth && Math.Abs(x.p.y - center.y) <= halfHeight && x.p.z >= center.z)
					.OrderByDescending(x => Math.Round(x.p.y, 3)).ThenBy(x => x.p.x);
				foreach (var x in texts)
				{
					// Marked when the nearest button above the text has the focus.
					Transform owner = x.t.transform.parent;
					// Walks up to the nearest ancestor that is a button.
					while (owner != null && owner.GetComponent<tk2dUIItem>() == null)
						owner = owner.parent;
					// Unfocused texts get two spaces so their paths line up with marked ones.
					string focus = owner != null && owner.GetComponent<tk2dUIItem>().IsSelected ? "* " : "  ";
					// Newlines are escaped to keep each text on one output line.
					output.WriteLine(focus + PathOf(x.t.transform) + ": " + x.t.text.Replace("\n", "\\n"));
				}
				if (camera.name == "GameCamera")
				{
					// Gems are objects named Stone… directly under the object named Prefabs.
					foreach (Transform gem in roots.SelectMany(r => r.GetComponentsInChildren<Transform>()).Where(t => t.name.StartsWith("Stone") && t.parent != null && t.parent.name == "Prefabs"))
					{
						Vector3 screen = camera.WorldToScreenPoint(gem.position);
						// Screen positions are printed rounded to whole numbers.
						output.WriteLine(string.Format(CultureInfo.InvariantCulture, "  gem {0} at {1:0} {2:0}", gem.name, screen.x, screen.y));
					}
				}
			}
		}

		static string PathOf(Transform t)
		{
			string path = t.name;
			// Builds the path from the root down, e.g. "Menus/Options/Title".
			for (Transform p = t.parent; p != null; p = p.parent)
				path = p.name + "/" + path;
			return path;
		}
	}
}
