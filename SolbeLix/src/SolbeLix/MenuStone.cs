/*
 * Moves the given transform to a random position and picks a random drift direction and rotation
 * axis for it, kept in public fields.
 */
using System;
using UnityEngine;

namespace SolbeLix
{
	public class MenuStone
	{
		public Transform trans;
		public Vector2 direction;
		public Vector3 rotation;

		public MenuStone(Transform _trans)
		{
			Vector3 newPosition = new Vector3(UnityEngine.Random.Range (498.24f, 501.76f),UnityEngine.Random.Range (-1.3f, 1.3f),2f);
			
			float x =UnityEngine.Random.Range (-1f, 1f);
			float y = UnityEngine.Random.Range (-1f, 1f);
			// Components below 0.1 in size become ±0.1, so neither axis drifts near zero;
			// Mathf.Sign gives 1 for 0.
			if(Mathf.Abs (x) <.1)
			{
				x =.1f*Mathf.Sign (x);
			}
			if(Mathf.Abs (y) <.1)
			{
				y =.1f*Mathf.Sign (y);
			}
			direction = new Vector2 (x, y);
			direction.Normalize();
			// Scales the unit vector to length 0.35, e.g. (0.6, 0.8) becomes (0.21, 0.28).
			direction = new Vector2(direction.x* .35f,direction.y* .35f);

			rotation = new Vector3 (UnityEngine.Random.Range (-1f, 1f),UnityEngine.Random.Range (-1f, 1f),UnityEngine.Random.Range (-1f, 1f));
			rotation.Normalize ();

			
			trans = _trans;
			trans.position = newPosition;
			
		}
		
	}
}
