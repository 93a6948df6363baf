/*
 * Randomly restarts the attached Animator's FlareUp animation, about once per thousand physics
 * steps.
 */
using UnityEngine;

public class USFlare : MonoBehaviour {
    private Animator anim;

    // Use this for initialization
    void Awake () {
        anim = GetComponent<Animator> ();
    }
    void FixedUpdate () {
        // The integer Range excludes 1000, so each step has a 1-in-1000 chance.
        if (Random.Range (0,1000) == 1){
            anim.Play ("FlareUp",-1,0f);
        }
    }
}
