// Stand-in for the Unity engine's Component, Behaviour and MonoBehaviour: the parts of a game object,
// the enabled switch, and the scripts' coroutine calls.
using System;
using System.Collections;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject owner;

		public GameObject gameObject { get { return owner; } }
		public Transform transform { get { return owner.transform; } }

		public string tag
		{
			get { return owner.tag; }
			set { owner.tag = value; }
		}

		public T GetComponent<T>() { return owner.GetComponent<T>(); }
		public Component GetComponent(Type type) { return owner.GetComponent(type); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return owner.GetComponentsInChildren<T>(includeInactive); }
		public void SendMessage(string methodName) { owner.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { owner.SendMessage(methodName, value); }
	}

	public class Behaviour : Component
	{
		bool enabledFlag = true;

		/// <summary>Switching a script runs its OnEnable/OnDisable; a disabled script gets no Update.</summary>
		public bool enabled
		{
			get { return enabledFlag; }
			set
			{
				if (enabledFlag == value)
					return;
				enabledFlag = value;
				if (this is MonoBehaviour mb)
					Runtime.Sync(mb);
			}
		}

		public bool isActiveAndEnabled { get { return enabledFlag && !(owner is null) && owner.activeInHierarchy; } }
	}

	/// <summary>
	/// A game script. The engine finds its Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate,
	/// OnDisable and OnDestroy by name, whatever their visibility.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;
		/// <summary>OnEnable has run and OnDisable is due: the script is active and enabled.</summary>
		internal bool enableCalled;

		/// <summary>Runs the routine up to its first yield now, then on from frame to frame.</summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Scheduler.Start(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		/// <summary>Starts the named IEnumerator method (any visibility, at most one parameter).</summary>
		public Coroutine StartCoroutine(string methodName, object value)
		{
			IEnumerator routine = Runtime.InvokeNamed(this, methodName, value, value != null) as IEnumerator;
			if (routine == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return Scheduler.Start(this, routine, methodName);
		}

		/// <summary>Stops only the coroutines this script started by that method name.</summary>
		public void StopCoroutine(string methodName)
		{
			Scheduler.Stop(this, c => c.methodName == methodName);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			Scheduler.Stop(this, c => ReferenceEquals(c.routine, routine));
		}

		public void StopCoroutine(Coroutine routine)
		{
			Scheduler.Stop(this, c => ReferenceEquals(c, routine));
		}

		public void StopAllCoroutines()
		{
			Scheduler.Stop(this, c => true);
		}
	}
}
