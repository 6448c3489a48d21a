// Stand-in for the Unity engine's player loop: the scene's objects, the scripts' lifecycle calls
// (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy), deferred Destroy,
// Instantiate's deep copy, SendMessage, and scene loading. EngineHost drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	internal static class Runtime
	{
		/// <summary>Every live game object, in creation order (scene objects and assets).</summary>
		internal static readonly List<GameObject> objects = new List<GameObject>();
		/// <summary>Woken scripts, in the order they woke: the order of the per-frame calls.</summary>
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
		static readonly List<Object> destroyQueue = new List<Object>();
		internal static readonly List<AsyncOperation> pendingScenes = new List<AsyncOperation>();
		internal static readonly List<string> errors = new List<string>();

		/// <summary>While a scene is being built, new scripts wait to wake until the build is done.</summary>
		static bool loading;
		internal static bool inFixedUpdate;
		internal static bool quitRequested;
		internal static int frameCount;
		internal static float frameDelta;
		internal static double time;
		internal static double fixedTime;
		internal static double levelLoadTime;
		static double fixedAccumulator;

		const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<(Type, string), MethodInfo> magicMethods = new Dictionary<(Type, string), MethodInfo>();

		// ---- lifecycle ----

		/// <summary>Brings one script's state in line with its object: Awake once, then OnEnable/OnDisable.</summary>
		internal static void Sync(MonoBehaviour mb)
		{
			if (mb.destroyed || mb.owner is null)
				return;
			bool active = mb.owner.activeInHierarchy;
			if (active && !mb.awoken)
			{
				if (loading)
					return;
				mb.awoken = true;
				behaviours.Add(mb);
				startQueue.Add(mb);
				CallMagic(mb, "Awake");
				if (mb.destroyed)
					return;
				active = mb.owner.activeInHierarchy;
			}
			bool shouldEnable = active && mb.awoken && mb.enabled;
			if (shouldEnable && !mb.enableCalled)
			{
				mb.enableCalled = true;
				CallMagic(mb, "OnEnable");
			}
			else if (!shouldEnable && mb.enableCalled)
			{
				mb.enableCalled = false;
				CallMagic(mb, "OnDisable");
			}
			if (!mb.owner.activeInHierarchy)
				Scheduler.Stop(mb, c => true);
		}

		/// <summary>Syncs every script of the object and its descendants (after SetActive or a new parent).</summary>
		internal static void Refresh(GameObject go)
		{
			if (go.destroyed)
				return;
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour mb)
					Sync(mb);
			foreach (Transform child in go.transform.children.ToArray())
				Refresh(child.gameObject);
		}

		static MethodInfo MagicMethod(Type type, string name)
		{
			if (magicMethods.TryGetValue((type, name), out MethodInfo found))
				return found;
			MethodInfo m = null;
			for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo candidate in t.GetMethods(AnyInstance))
				{
					if (candidate.Name == name && candidate.GetParameters().Length == 0 && !candidate.IsGenericMethodDefinition)
					{
						m = candidate;
						break;
					}
				}
			}
			magicMethods[(type, name)] = m;
			return m;
		}

		/// <summary>Calls a lifecycle method if the script has one; an IEnumerator one (IEnumerator Start) runs as a coroutine.</summary>
		static void CallMagic(MonoBehaviour mb, string name)
		{
			MethodInfo m = MagicMethod(mb.GetType(), name);
			if (m == null)
				return;
			if (Invoke(mb, m, null) is IEnumerator routine && !mb.destroyed)
				Scheduler.Start(mb, routine, null);
		}

		/// <summary>Exceptions are logged and the frame goes on, as in Unity.</summary>
		static object Invoke(object target, MethodInfo m, object[] args)
		{
			try
			{
				return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				return null;
			}
		}

		/// <summary>A method by name up the script's classes: one taking the value if one is given, else none.</summary>
		static MethodInfo FindNamed(Type type, string name, bool withValue, out bool takesValue)
		{
			MethodInfo none = null, one = null;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(AnyInstance))
				{
					if (m.Name != name || m.IsGenericMethodDefinition)
						continue;
					int n = m.GetParameters().Length;
					if (n == 0 && none == null)
						none = m;
					else if (n == 1 && one == null)
						one = m;
				}
			}
			MethodInfo chosen = withValue ? (one ?? none) : (none ?? one);
			takesValue = chosen != null && chosen == one;
			return chosen;
		}

		/// <summary>Calls the named method (for StartCoroutine(string)); null when it is missing.</summary>
		internal static object InvokeNamed(MonoBehaviour mb, string name, object value, bool withValue)
		{
			MethodInfo m = FindNamed(mb.GetType(), name, withValue, out bool takesValue);
			if (m == null)
				return null;
			return Invoke(mb, m, takesValue ? new[] { DefaultFor(m, value) } : null);
		}

		static object DefaultFor(MethodInfo m, object value)
		{
			Type p = m.GetParameters()[0].ParameterType;
			return value == null && p.IsValueType ? Activator.CreateInstance(p) : value;
		}

		internal static void SendMessage(GameObject go, string methodName, object value, bool withValue)
		{
			if (!go.activeInHierarchy)
				return;
			bool received = false;
			foreach (Component c in go.components.ToArray())
			{
				if (!(c is MonoBehaviour mb) || mb.destroyed)
					continue;
				MethodInfo m = FindNamed(mb.GetType(), methodName, withValue, out bool takesValue);
				if (m == null)
					continue;
				received = true;
				object result = Invoke(mb, m, takesValue ? new[] { DefaultFor(m, value) } : null);
				if (result is IEnumerator routine)
					Scheduler.Start(mb, routine, null);
			}
			if (!received)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		// ---- destruction ----

		internal static void QueueDestroy(Object obj)
		{
			if (!obj.destroyed && !destroyQueue.Contains(obj))
				destroyQueue.Add(obj);
		}

		internal static void ProcessDestroyQueue()
		{
			while (destroyQueue.Count > 0)
			{
				Object[] batch = destroyQueue.ToArray();
				destroyQueue.Clear();
				foreach (Object o in batch)
					DestroyNow(o);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj is null || obj.destroyed)
				return;
			if (obj is GameObject go)
				DestroyTree(go);
			else if (obj is Transform)
				Debug.LogError("Destroying the transform component is not permitted; destroy the game object instead.");
			else if (obj is Component c)
				DestroyComponent(c);
			else
				obj.destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				Scheduler.Stop(mb, x => true);
				if (mb.enableCalled)
				{
					mb.enableCalled = false;
					CallMagic(mb, "OnDisable");
				}
				if (mb.awoken)
					CallMagic(mb, "OnDestroy");
				behaviours.Remove(mb);
				startQueue.Remove(mb);
			}
			c.owner.components.Remove(c);
			c.destroyed = true;
		}

		/// <summary>OnDisable for the whole tree, then OnDestroy, then the objects are gone.</summary>
		static void DestroyTree(GameObject root)
		{
			List<GameObject> tree = new List<GameObject>();
			CollectTree(root, tree);
			foreach (GameObject go in tree)
			{
				foreach (Component c in go.components.ToArray())
				{
					if (c is MonoBehaviour mb)
					{
						Scheduler.Stop(mb, x => true);
						if (mb.enableCalled)
						{
							mb.enableCalled = false;
							CallMagic(mb, "OnDisable");
						}
					}
				}
			}
			foreach (GameObject go in tree)
				foreach (Component c in go.components.ToArray())
					if (c is MonoBehaviour mb && mb.awoken)
						CallMagic(mb, "OnDestroy");
			root.transform.AttachTo(null);
			foreach (GameObject go in tree)
			{
				foreach (Component c in go.components)
				{
					c.destroyed = true;
					if (c is MonoBehaviour mb)
					{
						behaviours.Remove(mb);
						startQueue.Remove(mb);
					}
				}
				go.destroyed = true;
				objects.Remove(go);
			}
		}

		static void CollectTree(GameObject go, List<GameObject> into)
		{
			into.Add(go);
			foreach (Transform child in go.transform.children.ToArray())
				CollectTree(child.gameObject, into);
		}

		// ---- Instantiate ----

		internal static Object Clone(Object original)
		{
			if (original is null || original.destroyed)
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source is null)
			{
				Object copy = original.ShallowCopy();
				copy.objectName = original.objectName + "(Clone)";
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<(Component, Component)> pairs = new List<(Component, Component)>();
			GameObject root = CopyTree(source, map, pairs);
			root.objectName = source.objectName + "(Clone)";
			foreach ((Component from, Component to) in pairs)
				CopyFields(from, to, map);
			Refresh(root);
			return (Object)map[original];
		}

		static GameObject CopyTree(GameObject source, Dictionary<object, object> map, List<(Component, Component)> pairs)
		{
			GameObject go = new GameObject(source.objectName);
			go.tagValue = source.tagValue;
			go.activeSelfFlag = source.activeSelfFlag;
			go.transform.localPosition = source.transform.localPosition;
			go.transform.localRotation = source.transform.localRotation;
			go.transform.localScale = source.transform.localScale;
			map[source] = go;
			map[source.transform] = go.transform;
			foreach (Component c in source.components)
			{
				if (c is Transform)
					continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				go.Attach(copy);
				map[c] = copy;
				pairs.Add((c, copy));
			}
			foreach (Transform child in source.transform.children)
				CopyTree(child.gameObject, map, pairs).transform.AttachTo(go.transform);
			return go;
		}

		/// <summary>
		/// Copies the script's fields (not [NonSerialized] ones, C# events or the engine's own
		/// bookkeeping: those keep the new instance's initial values); arrays and lists are copied,
		/// and references into the copied hierarchy are turned into the copy's.
		/// </summary>
		static void CopyFields(Component from, Component to, Dictionary<object, object> map)
		{
			for (Type t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
			{
				if (t == typeof(Component) || t == typeof(MonoBehaviour))
					continue;
				foreach (FieldInfo f in t.GetFields(AnyInstance))
				{
					// Unlike Unity, which copies only serialized fields (public ones or those
					// marked [SerializeField]), this stub also copies private fields that are not
					// marked [NonSerialized]. Reference values other than Objects, one-dimensional
					// arrays and List<T> are shared with the original rather than copied.
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType))
						continue;
					f.SetValue(to, Remap(f.GetValue(from), map));
				}
			}
		}

		static object Remap(object value, Dictionary<object, object> map)
		{
			if (value is null)
				return null;
			if (value is Object o)
				return map.TryGetValue(o, out object mapped) ? mapped : o;
			if (value is Array array && array.Rank == 1)
			{
				Array copy = (Array)array.Clone();
				if (!array.GetType().GetElementType().IsValueType)
					for (int i = 0; i < copy.Length; i++)
						copy.SetValue(Remap(array.GetValue(i), map), i);
				return copy;
			}
			Type type = value.GetType();
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value)
					copy.Add(Remap(item, map));
				return copy;
			}
			return value;
		}

		// ---- scenes and frames ----

		/// <summary>
		/// Destroys the scene's objects (DontDestroyOnLoad roots and assets stay), runs the scene's
		/// builder, then wakes the new objects: Awake and OnEnable once everything is built, as a
		/// scene file loads.
		/// </summary>
		internal static void LoadScene(int index)
		{
			if (!SceneManager.SceneBuilders.TryGetValue(index, out Action build))
				throw new ArgumentException("No builder registered for scene " + index);
			foreach (GameObject go in objects.ToArray())
				if (!go.destroyed && go.transform.parentTrans is null && !go.isAsset && !go.dontDestroy)
					DestroyTree(go);
			destroyQueue.RemoveAll(o => o.destroyed);
			levelLoadTime = time;
			loading = true;
			try
			{
				build();
			}
			finally
			{
				loading = false;
			}
			foreach (GameObject go in objects.ToArray())
				if (go.transform.parentTrans is null)
					Refresh(go);
			ProcessDestroyQueue();
		}

		internal static void Step(float dt)
		{
			WWW.FinishPending();
			Input.Latch();
			frameCount++;
			frameDelta = dt;
			time += dt;
			RunStarts();
			fixedAccumulator += dt;
			float fixedStep = Time.fixedDeltaTime;
			// Unlike Unity, which caps how far fixed steps catch up (Time.maximumDeltaTime), a
			// long frame here runs every fixed step that fits. For example, dt 0.1 with
			// fixedDeltaTime 0.02 gives five FixedUpdates. The 1e-7 slack still counts a step that
			// float rounding leaves just short.
			while (fixedAccumulator >= fixedStep - 1e-7)
			{
				fixedAccumulator -= fixedStep;
				fixedTime += fixedStep;
				inFixedUpdate = true;
				try
				{
					CallEach("FixedUpdate");
					Scheduler.ResumeFixed();
				}
				finally
				{
					inFixedUpdate = false;
				}
			}
			CallEach("Update");
			Scheduler.ResumeFrame();
			CallEach("LateUpdate");
			ProcessDestroyQueue();
			ActivatePendingScene();
			Input.Clear();
		}

		static void RunStarts()
		{
			foreach (MonoBehaviour mb in startQueue.ToArray())
			{
				if (mb.destroyed)
				{
					startQueue.Remove(mb);
				}
				else if (mb.enableCalled && !mb.started)
				{
					startQueue.Remove(mb);
					mb.started = true;
					CallMagic(mb, "Start");
				}
			}
		}

		static void CallEach(string name)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (!mb.destroyed && mb.started && mb.enableCalled)
					CallMagic(mb, name);
		}

		static void ActivatePendingScene()
		{
			AsyncOperation op = pendingScenes.Find(o => o.allowSceneActivation);
			if (op == null)
				return;
			pendingScenes.Remove(op);
			LoadScene(op.sceneIndex);
			op.progress = 1f;
			op.isDone = true;
		}

		internal static GameObject CreateAsset(string name)
		{
			GameObject go = new GameObject(name);
			go.isAsset = true;
			return go;
		}

		/// <summary>Forgets every object (they all compare equal to null afterwards) and the clock.</summary>
		internal static void Reset()
		{
			foreach (GameObject go in objects)
			{
				foreach (Component c in go.components)
					c.destroyed = true;
				go.destroyed = true;
			}
			objects.Clear();
			behaviours.Clear();
			startQueue.Clear();
			destroyQueue.Clear();
			pendingScenes.Clear();
			errors.Clear();
			Scheduler.Clear();
			loading = false;
			inFixedUpdate = false;
			quitRequested = false;
			frameCount = 0;
			frameDelta = 0f;
			time = 0;
			fixedTime = 0;
			levelLoadTime = 0;
			fixedAccumulator = 0;
		}
	}
}
