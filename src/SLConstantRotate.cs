/*
 * Rotates the object by the rotate Euler angles every frame, so the turn speed follows the frame
 * rate.
 */
using UnityEngine;

public class SLConstantRotate : MonoBehaviour {

	public Vector3 rotate;
	void Update () {
		transform.Rotate(rotate);
	}
}
