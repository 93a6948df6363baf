/*
 * Start finds the enclosing USDynamicContainer, which USAnimatableCard uses on release, and the
 * Animator of the "DropZonePulser" child.
 */
using UnityEngine;

public class USDropZone : MonoBehaviour {

    public USDynamicContainer dc;

    private Animator anim;
    private GameObject dropZonePulser;

    void Start () {
        dc = gameObject.GetComponentInParent<USDynamicContainer>();
        dropZonePulser = this.transform.Find ("DropZonePulser").gameObject;
        anim = dropZonePulser.GetComponent<Animator>();
    }

    public void StartPulse() {
    }

    public void StopPulse() {
    }
}
