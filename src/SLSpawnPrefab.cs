/*
 * Listens for the event named in eventName. Each time it fires, this spawns an active copy of
 * prefab under the Transform passed as payload and plays its particles.
 */
using UnityEngine;

public class SLSpawnPrefab : MonoBehaviour
{

    public GameObject prefab;

    public string eventName;

    void Awake()
    {
        USEventManager.StartListening(this.eventName, OnEvent);
    }

    void OnDestroy()
    {
        USEventManager.StopListening(this.eventName, OnEvent);
    }

	void OnEvent(object parent)
	{
		var spawned = Instantiate(this.prefab);
		spawned.gameObject.SetActive(true);
		// The payload must be a Transform, or this cast throws.
		spawned.transform.parent = (Transform)parent;
		spawned.transform.localPosition = Vector3.zero;
		spawned.GetComponent<ParticleSystem>().Play();
	}
}
