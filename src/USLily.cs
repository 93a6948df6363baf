/*
 * Empty MonoBehaviour whose Start and Update do nothing.
 */
using UnityEngine;

public class USLily : MonoBehaviour {
	void Start () {
	}

	void Update () {
	}
}
