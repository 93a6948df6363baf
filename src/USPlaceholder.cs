/*
 * Finds its parent container at start. A mouse click on the collider of a Stack's placeholder
 * raises REQUEST_RECYCLE.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class USPlaceholder : MonoBehaviour {

    public USDynamicContainer dc;

	// Use this for initialization
	void Start () {
        dc = gameObject.GetComponentInParent<USDynamicContainer>();
	}

    void OnMouseDown()
    {
        if (dc.tag == "Stack") {
            USEventManager.TriggerEvent(SLEvents.REQUEST_RECYCLE);
        }
    }
}
