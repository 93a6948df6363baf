/*
 * Sets orthographic transparency sorting on the main camera and turns this object toward lookAt
 * every frame.
 */
using UnityEngine;

public class USCamera : MonoBehaviour {
    public GameObject lookAt;

	// Use this for initialization
	void Start () {
		Camera.main.transparencySortMode = TransparencySortMode.Orthographic;
	}

    public void Update(){
        this.transform.LookAt(lookAt.transform);
    }
}
