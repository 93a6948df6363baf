/*
 * Each physics step shows the target Image only when a 1–999 roll is 1 or 2.
 */
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
public class SLRandomOnOff : MonoBehaviour
{
    public float odds;
    public GameObject target;

	private void FixedUpdate () {
	    target.GetComponent<Image>().enabled = 2 >= Random.Range(1, 1000);
	}
}
