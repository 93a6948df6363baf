/*
 * Moves the object sideways every frame by 1/n world units, with n a random integer from 50 to
 * 499, in a randomly chosen direction.
 */
using UnityEngine;

public class SLCloud : MonoBehaviour
{
	float delta = 0.05f;
    void Start()
    {
        delta = 1.0f / Random.Range(50, 500);

		if (Random.Range(0f, 1f) > 0.5) {
			delta *= -1f;
		}
    }

    // Update is called once per frame
    void Update()
    {
        var pos = transform.position;
        pos.x += delta;
        transform.position = pos;
    }
}
