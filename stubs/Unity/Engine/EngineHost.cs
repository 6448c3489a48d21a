// Stand-in for the Unity engine's host side (the player that loads scenes and runs frames): the
// small API the example and the tests use to build scenes, run frames and feed input.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineHost
	{
		/// <summary>Seconds per frame (Time.deltaTime); 1/60 by default. FixedUpdate keeps Time.fixedDeltaTime (0.02).</summary>
		public static float FrameTime { get; set; } = 1f / 60f;

		/// <summary>Application.Quit was called.</summary>
		public static bool QuitRequested { get { return Runtime.quitRequested; } }

		/// <summary>Errors logged since the last Reset (Debug.LogError, exceptions thrown by scripts).</summary>
		public static IReadOnlyList<string> Errors { get { return Runtime.errors; } }

		/// <summary>
		/// A fresh start within the process: every object is gone (and compares equal to null), the
		/// clock, input, coroutines, requests in flight, the random sequence and the prefs read so far
		/// are cleared. Settings stay: FrameTime, screen size, Application.version, WWW.HostMap,
		/// PlayerPrefs.FilePath, SceneManager.SceneBuilders. Plug-ins' own static state is theirs to reset.
		/// </summary>
		public static void Reset()
		{
			Runtime.Reset();
			Input.Reset();
			WWW.Reset();
			Random.Reset();
			PlayerPrefs.Forget();
			RenderTexture.active = null;
			Time.fixedDeltaTime = 0.02f;
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
		}

		/// <summary>Replaces the current scene with the one SceneManager.SceneBuilders[index] builds, now.</summary>
		public static void LoadScene(int index)
		{
			Runtime.LoadScene(index);
		}

		/// <summary>
		/// One frame: requests in flight finish, input given since the last frame is latched, Start
		/// for new scripts, FixedUpdate as fixed steps fall due, Update, coroutines, LateUpdate, the
		/// frame's Destroy calls, a scene activation that was allowed, then the one-frame input is cleared.
		/// </summary>
		public static void Step()
		{
			Runtime.Step(FrameTime);
		}

		/// <summary>Runs frames for the given seconds of game time.</summary>
		public static void Run(float seconds)
		{
			int frames = (int)Math.Round(seconds / FrameTime);
			for (int i = 0; i < frames; i++)
				Step();
		}

		/// <summary>The key is down (GetKeyDown/GetKey) during the next frame only.</summary>
		public static void PressKey(KeyCode key)
		{
			Input.QueueKey(key);
		}

		/// <summary>Input.GetAxis(name) gives the value until it is changed.</summary>
		public static void SetAxis(string name, float value)
		{
			Input.SetAxis(name, value);
		}

		/// <summary>A touch begins at screen pixel x, y (from the bottom left) during the next frame.</summary>
		public static void Touch(float x, float y)
		{
			Input.QueueTouch(x, y);
		}

		public static void SetScreen(int width, int height)
		{
			Screen.width = width;
			Screen.height = height;
		}

		/// <summary>The scene's objects without a parent, in creation order (assets are not part of it).</summary>
		public static GameObject[] SceneRoots()
		{
			List<GameObject> roots = new List<GameObject>();
			foreach (GameObject go in Runtime.objects)
				if (go.transform.parent is null && !go.isAsset)
					roots.Add(go);
			return roots.ToArray();
		}

		/// <summary>
		/// A prefab: a game object kept outside the scene. It never wakes and survives scene loads;
		/// Instantiate makes live copies of it (and of the children given to it).
		/// </summary>
		public static GameObject CreatePrefab(string name)
		{
			return Runtime.CreateAsset(name);
		}

		/// <summary>Ends a run as the player does on quit: PlayerPrefs are saved to their file.</summary>
		public static void Shutdown()
		{
			PlayerPrefs.Save();
		}
	}
}
