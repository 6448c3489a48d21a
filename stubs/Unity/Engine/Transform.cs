// Stand-in for the Unity engine's Transform: position, rotation and scale of a game object relative
// to its parent, the hierarchy of children, Find by path, Translate and Rotate.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space
	{
		World = 0,
		Self = 1
	}

	/// <summary>
	/// A point in this transform's space maps to its parent's as localPosition + localRotation *
	/// (localScale * point), so parents' scale and rotation apply to their children's positions.
	/// </summary>
	public class Transform : Component, IEnumerable
	{
		internal Transform parentTrans;
		internal readonly List<Transform> children = new List<Transform>();
		Vector3 localPos = Vector3.zero;
		Quaternion localRot = Quaternion.identity;
		Vector3 localScl = Vector3.one;

		internal Transform()
		{
		}

		public Vector3 localPosition
		{
			get { return localPos; }
			set { localPos = value; }
		}

		public Quaternion localRotation
		{
			get { return localRot; }
			set { localRot = value.Normalized(); }
		}

		public Vector3 localScale
		{
			get { return localScl; }
			set { localScl = value; }
		}

		public Vector3 localEulerAngles
		{
			get { return localRot.eulerAngles; }
			set { localRot = Quaternion.Euler(value); }
		}

		public Vector3 position
		{
			get { return parentTrans is null ? localPos : parentTrans.TransformPoint(localPos); }
			set { localPos = parentTrans is null ? value : parentTrans.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentTrans is null ? localRot : (parentTrans.rotation * localRot).Normalized(); }
			set { localRot = (parentTrans is null ? value : Quaternion.Inverse(parentTrans.rotation) * value).Normalized(); }
		}

		/// <summary>The scale in the world (rotations ignored).</summary>
		public Vector3 lossyScale
		{
			get { return parentTrans is null ? localScl : Vector3.Scale(parentTrans.lossyScale, localScl); }
		}

		/// <summary>Setting it keeps the world position, as SetParent(p).</summary>
		public Transform parent
		{
			get { return parentTrans; }
			set { SetParent(value, true); }
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (!(t.parentTrans is null))
					t = t.parentTrans;
				return t;
			}
		}

		public int childCount { get { return children.Count; } }

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public void SetParent(Transform parent)
		{
			SetParent(parent, true);
		}

		/// <summary>With worldPositionStays the object keeps its place, turn and size in the world.</summary>
		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (ReferenceEquals(parent, parentTrans))
				return;
			for (Transform t = parent; !(t is null); t = t.parentTrans)
				if (ReferenceEquals(t, this))
					throw new System.InvalidOperationException("A transform cannot become its own descendant.");
			Vector3 worldPos = position;
			Quaternion worldRot = rotation;
			Vector3 worldScale = lossyScale;
			AttachTo(parent);
			if (worldPositionStays)
			{
				position = worldPos;
				rotation = worldRot;
				Vector3 ps = parent is null ? Vector3.one : parent.lossyScale;
				localScl = new Vector3(Divide(worldScale.x, ps.x), Divide(worldScale.y, ps.y), Divide(worldScale.z, ps.z));
			}
			Runtime.Refresh(gameObject);
		}

		/// <summary>Moves under the parent keeping the local values, with no lifecycle calls.</summary>
		internal void AttachTo(Transform parent)
		{
			if (!(parentTrans is null))
				parentTrans.children.Remove(this);
			parentTrans = parent;
			if (!(parent is null))
				parent.children.Add(this);
		}

		/// <summary>A descendant by path of child names, inactive ones too; empty parts ("Content/") are skipped.</summary>
		public Transform Find(string n)
		{
			Transform cur = this;
			foreach (string part in n.Split('/'))
			{
				if (part.Length == 0)
					continue;
				Transform next = null;
				foreach (Transform child in cur.children)
				{
					if (child.gameObject.objectName == part)
					{
						next = child;
						break;
					}
				}
				if (next is null)
					return null;
				cur = next;
			}
			return cur;
		}

		/// <summary>Iterates over the children as they are when the loop starts.</summary>
		public IEnumerator GetEnumerator()
		{
			return children.ToArray().GetEnumerator();
		}

		public Vector3 TransformPoint(Vector3 point)
		{
			Vector3 p = localPos + localRot * Vector3.Scale(localScl, point);
			return parentTrans is null ? p : parentTrans.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 p = parentTrans is null ? point : parentTrans.InverseTransformPoint(point);
			Vector3 r = Quaternion.Inverse(localRot) * (p - localPos);
			return new Vector3(Divide(r.x, localScl.x), Divide(r.y, localScl.y), Divide(r.z, localScl.z));
		}

		/// <summary>A direction turned from local to world axes (no scale).</summary>
		public Vector3 TransformDirection(Vector3 direction)
		{
			return rotation * direction;
		}

		public void Translate(Vector3 translation)
		{
			Translate(translation, Space.Self);
		}

		/// <summary>Self space moves along the object's own (turned) axes; World space along the world's.</summary>
		public void Translate(Vector3 translation, Space relativeTo)
		{
			if (relativeTo == Space.World)
				position = position + translation;
			else
				position = position + TransformDirection(translation);
		}

		public void Translate(float x, float y, float z)
		{
			Translate(new Vector3(x, y, z), Space.Self);
		}

		public void Translate(float x, float y, float z, Space relativeTo)
		{
			Translate(new Vector3(x, y, z), relativeTo);
		}

		/// <summary>Turns by the Euler angles (degrees) about the object's own axes.</summary>
		public void Rotate(Vector3 eulers)
		{
			localRotation = localRot * Quaternion.Euler(eulers);
		}

		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			Rotate(new Vector3(xAngle, yAngle, zAngle));
		}

		static float Divide(float a, float b)
		{
			return b == 0f ? 0f : a / b;
		}
	}
}
