/*
 * Plays the bat particle system each time the DealingStarted event fires. It subscribes in Awake
 * and unsubscribes in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class SLSpawnParticlesOnScreen : MonoBehaviour
{
    public GameObject batParticleSystemObject;

    ParticleSystem bats;

    void Awake()
    {
        USEventManager.StartListening("DealingStarted", OnDealingStarted);
        bats = this.batParticleSystemObject.GetComponent<ParticleSystem>();
    }

    void OnDestroy()
    {
        USEventManager.StopListening("DealingStarted", OnDealingStarted);
    }

    void OnDealingStarted()
    {
        bats.Play();
    }
}
