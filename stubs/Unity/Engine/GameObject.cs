// Stand-in for the Unity engine's GameObject: a named, tagged object holding components, active or
// not, found by name, path or tag.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfFlag = true;
		internal bool dontDestroy;
		/// <summary>A prefab or loaded asset: kept outside the scene, never active in the hierarchy.</summary>
		internal bool isAsset;
		internal string tagValue = "Untagged";
		readonly Transform trans;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			objectName = name;
			trans = new Transform();
			Attach(trans);
			Runtime.objects.Add(this);
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components)
				AddComponent(t);
		}

		public Transform transform { get { return trans; } }
		public GameObject gameObject { get { return this; } }

		public string tag
		{
			get { return tagValue; }
			set { tagValue = value; }
		}

		public bool activeSelf { get { return activeSelfFlag; } }

		/// <summary>Active itself and all its parents (and part of the scene).</summary>
		public bool activeInHierarchy
		{
			get
			{
				if (destroyed || !activeSelfFlag)
					return false;
				Transform p = trans.parentTrans;
				return p is null ? !isAsset : p.gameObject.activeInHierarchy;
			}
		}

		/// <summary>Runs Awake/OnEnable or OnDisable on the behaviours whose state this changes.</summary>
		public void SetActive(bool value)
		{
			if (activeSelfFlag == value)
				return;
			activeSelfFlag = value;
			Runtime.Refresh(this);
		}

		internal void Attach(Component c)
		{
			c.owner = this;
			components.Add(c);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		/// <summary>Adds the [RequireComponent] types first; the new behaviour wakes at once on an active object.</summary>
		public Component AddComponent(Type componentType)
		{
			if (!typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract || componentType == typeof(Transform))
				throw new ArgumentException("AddComponent cannot add " + componentType.FullName);
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (t != null && t != typeof(Transform) && GetComponent(t) is null)
						AddComponent(t);
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			Attach(c);
			if (c is MonoBehaviour mb)
				Runtime.Sync(mb);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
				if (c is T t)
					return t;
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (type.IsInstanceOfType(c))
					return c;
			return null;
		}

		/// <summary>This object's and its descendants' components, depth first; inactive objects only on request.</summary>
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<T> list = new List<T>();
			if (includeInactive || ActiveChain())
				Collect(list, includeInactive);
			return list.ToArray();
		}

		void Collect<T>(List<T> list, bool includeInactive)
		{
			foreach (Component c in components)
				if (c is T t)
					list.Add(t);
			foreach (Transform child in trans.children)
				if (includeInactive || child.gameObject.activeSelfFlag)
					child.gameObject.Collect(list, includeInactive);
		}

		bool ActiveChain()
		{
			for (Transform t = trans; !(t is null); t = t.parentTrans)
				if (!t.gameObject.activeSelfFlag)
					return false;
			return true;
		}

		/// <summary>
		/// Calls the named method (of any visibility) on every script of this object; a method that
		/// returns IEnumerator starts as a coroutine. Inactive objects get no messages.
		/// </summary>
		public void SendMessage(string methodName)
		{
			Runtime.SendMessage(this, methodName, null, false);
		}

		public void SendMessage(string methodName, object value)
		{
			Runtime.SendMessage(this, methodName, value, true);
		}

		/// <summary>
		/// An active object by name, or by path "A/B/C" (a leading "/" means A is a root). Only
		/// active objects are found.
		/// </summary>
		public static GameObject Find(string name)
		{
			bool fromRoot = name.StartsWith("/");
			string[] parts = name.Split('/', StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0)
				return null;
			foreach (GameObject go in Runtime.objects.ToArray())
			{
				if (go.objectName != parts[0] || !go.activeInHierarchy || (fromRoot && !(go.trans.parentTrans is null)))
					continue;
				Transform cur = go.trans;
				for (int i = 1; i < parts.Length && !(cur is null); i++)
				{
					Transform next = null;
					foreach (Transform child in cur.children)
					{
						if (child.gameObject.objectName == parts[i] && child.gameObject.activeSelfFlag)
						{
							next = child;
							break;
						}
					}
					cur = next;
				}
				if (!(cur is null))
					return cur.gameObject;
			}
			return null;
		}

		/// <summary>The first active object with that tag.</summary>
		public static GameObject FindWithTag(string tag)
		{
			foreach (GameObject go in Runtime.objects.ToArray())
				if (go.tagValue == tag && go.activeInHierarchy)
					return go;
			return null;
		}
	}
}
