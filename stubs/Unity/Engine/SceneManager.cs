// Stand-in for the Unity engine's scene loading: AsyncOperation and
// UnityEngine.SceneManagement.SceneManager. A scene is built by the code the host registers for its
// index (Unity reads it from the scene file).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// A background operation; yielding it waits until it is done. A scene load stops at progress
	/// 0.9 until allowSceneActivation is true, then the scene replaces the current one at the end of
	/// that frame.
	/// </summary>
	public class AsyncOperation : YieldInstruction
	{
		internal int sceneIndex = -1;

		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
		public bool allowSceneActivation { get; set; } = true;
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		/// <summary>Host setting: the code that builds each scene, by build index.</summary>
		public static readonly Dictionary<int, Action> SceneBuilders = new Dictionary<int, Action>();

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
		{
			if (!SceneBuilders.ContainsKey(sceneBuildIndex))
			{
				Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded: no builder registered.");
				return null;
			}
			AsyncOperation op = new AsyncOperation { sceneIndex = sceneBuildIndex, progress = 0.9f };
			Runtime.pendingScenes.Add(op);
			return op;
		}
	}
}
