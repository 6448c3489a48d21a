// Stand-in for the Unity engine's UnityEngine.Object: the base of every engine object, with Unity's
// rule that a destroyed object compares equal to null, and Destroy, Instantiate, DontDestroyOnLoad.

namespace UnityEngine
{
	public class Object
	{
		static int lastInstanceId;

		int instanceId = ++lastInstanceId;
		internal string objectName = "";
		internal bool destroyed;

		/// <summary>A component's name is its game object's name.</summary>
		public string name
		{
			get
			{
				Component c = this as Component;
				return c is null ? objectName : c.gameObject.objectName;
			}
			set
			{
				Component c = this as Component;
				if (c is null)
					objectName = value;
				else
					c.gameObject.objectName = value;
			}
		}

		/// <summary>Removes the object at the end of the current frame.</summary>
		public static void Destroy(Object obj)
		{
			if (!(obj is null))
				Runtime.QueueDestroy(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (!(obj is null))
				Runtime.DestroyNow(obj);
		}

		/// <summary>The object's root survives scene loads.</summary>
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (!(go is null))
				go.transform.root.gameObject.dontDestroy = true;
		}

		/// <summary>
		/// Copies a game object with its children and components (or, for a component, its game object
		/// and returns the copy's component). References that point inside the copied hierarchy point
		/// into the copy; the copy wakes at once when active.
		/// </summary>
		public static Object Instantiate(Object original)
		{
			return Runtime.Clone(original);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Runtime.Clone(original);
		}

		internal Object ShallowCopy()
		{
			Object copy = (Object)MemberwiseClone();
			copy.instanceId = ++lastInstanceId;
			copy.destroyed = false;
			return copy;
		}

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = x is null || x.destroyed;
			bool yNull = y is null || y.destroyed;
			if (xNull || yNull)
				return xNull && yNull;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		/// <summary>False for null and for destroyed objects.</summary>
		public static implicit operator bool(Object exists)
		{
			return !(exists is null) && !exists.destroyed;
		}

		public override bool Equals(object other)
		{
			return ReferenceEquals(this, other) || (other is null && destroyed);
		}

		public override int GetHashCode()
		{
			return instanceId;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}
	}
}
