using UnityEngine;

public class SLPlayParticlesRandom : MonoBehaviour {

    public GameObject particleSystemObject;
    private ParticleSystem ps;

    // Looks up the particle system on the assigned object.
    void Awake() {
        // Throws in FixedUpdate if the assigned object carries no ParticleSystem.
        ps = particleSystemObject.GetComponent<ParticleSystem>();
    }

    // Pick a random number every fixed update between 0 and 99.
    // If the number is 1 (1% chance), then play the particle system.
    void FixedUpdate() {
        // The upper bound is exclusive, giving 0 to 99; the effect fires about once per hundred
        // physics steps.
        if (Random.Range(0, 100) == 1) {
            ps.Play();
        }
    }
}
