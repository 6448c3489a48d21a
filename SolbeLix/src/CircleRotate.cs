/*
 * Spins the object about its local z axis at speed degrees per second.
 */
using UnityEngine;

public class CircleRotate : MonoBehaviour {
	
	private Transform trans;
	public float speed = 300;
	
	private void Start () {
		trans = transform;
	}
	
	private void FixedUpdate () {
		trans.Rotate (0, 0, Time.fixedDeltaTime * speed);
	}
}
