// Stand-in for the Unity engine's input: Input, KeyCode, Touch and TouchPhase. The host feeds it:
// a key or touch lasts the one frame after it is given; an axis holds until changed.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Return = 13,
		Escape = 27,
		JoystickButton0 = 330,
		JoystickButton1 = 331,
		JoystickButton2 = 332,
		JoystickButton3 = 333,
		JoystickButton4 = 334,
		JoystickButton5 = 335,
		JoystickButton6 = 336,
		JoystickButton7 = 337,
		JoystickButton8 = 338,
		JoystickButton9 = 339,
		JoystickButton10 = 340,
		JoystickButton11 = 341,
		JoystickButton12 = 342,
		JoystickButton13 = 343,
		JoystickButton14 = 344,
		JoystickButton15 = 345,
		JoystickButton16 = 346,
		JoystickButton17 = 347,
		JoystickButton18 = 348,
		JoystickButton19 = 349
	}

	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	public struct Touch
	{
		/// <summary>Screen pixels, from the bottom-left corner.</summary>
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		static readonly List<KeyCode> queuedKeys = new List<KeyCode>();
		static readonly List<Touch> queuedTouches = new List<Touch>();
		static readonly HashSet<KeyCode> keysThisFrame = new HashSet<KeyCode>();
		static Touch[] touchesThisFrame = new Touch[0];
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

		/// <summary>True in the frame the key went down.</summary>
		public static bool GetKeyDown(KeyCode key)
		{
			return keysThisFrame.Contains(key);
		}

		/// <summary>Keys are held for one frame only.</summary>
		public static bool GetKey(KeyCode key)
		{
			return keysThisFrame.Contains(key);
		}

		/// <summary>The value the host holds for the axis ("Horizontal", "Vertical"); 0 when never set.</summary>
		public static float GetAxis(string axisName)
		{
			return axes.TryGetValue(axisName, out float v) ? v : 0f;
		}

		public static int touchCount { get { return touchesThisFrame.Length; } }

		public static Touch GetTouch(int index)
		{
			return touchesThisFrame[index];
		}

		internal static void QueueKey(KeyCode key)
		{
			queuedKeys.Add(key);
		}

		internal static void QueueTouch(float x, float y)
		{
			queuedTouches.Add(new Touch { position = new Vector2(x, y), phase = TouchPhase.Began });
		}

		internal static void SetAxis(string name, float value)
		{
			axes[name] = value;
		}

		/// <summary>At the start of a frame: what was given since the last frame becomes this frame's input.</summary>
		internal static void Latch()
		{
			keysThisFrame.Clear();
			keysThisFrame.UnionWith(queuedKeys);
			queuedKeys.Clear();
			touchesThisFrame = queuedTouches.ToArray();
			queuedTouches.Clear();
		}

		internal static void Clear()
		{
			keysThisFrame.Clear();
			touchesThisFrame = new Touch[0];
		}

		internal static void Reset()
		{
			Clear();
			queuedKeys.Clear();
			queuedTouches.Clear();
			axes.Clear();
		}
	}
}
