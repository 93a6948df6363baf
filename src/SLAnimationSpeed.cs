/*
 * Applies the inspector-set speed to the sibling Animator once.
 */
using UnityEngine;

public class SLAnimationSpeed : MonoBehaviour
{
	public float speed;

	private Animator anim;

	void Awake () {
		anim = GetComponent<Animator> ();
		anim.speed = speed;
	}
}
