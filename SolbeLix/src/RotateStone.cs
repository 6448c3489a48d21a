/*
 * Turns the object -27 degrees per second about each local axis, every frame.
 */
using UnityEngine;

public class RotateStone : MonoBehaviour {
	
	private Transform trans;
	private Vector3 rotation = new Vector3(-27.0f, -27.0f, -27.0f);
	
	private void Start () {
		trans = gameObject.transform;
	}

	private void Update () {
		trans.Rotate(rotation * Time.deltaTime);
	}
}
