/*
 * Subclasses USCameraAware without adding any behavior; Start is empty.
 */
using UnityEngine;

public class USTable : USCameraAware {

    void Start () {
		
	}
	
	
	
}
