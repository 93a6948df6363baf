/*
 * Plays card sound effects. Awake subscribes five handlers to named events, and each plays its
 * clip as a one-shot on the object's AudioSource. Flip sounds are throttled so that many
 * simultaneous flips give one sound.
 */
using UnityEngine;
using UnityEngine.Events;

public class USAudioManager : MonoBehaviour {
    public AudioSource audioSource;

    public AudioClip cardPlace;
    public AudioClip wasteToStack;
    public AudioClip cardFlip;
    public AudioClip cardDeal;
    public AudioClip cardsDeal;

    /// <summary>
    /// Milliseconds since the Unix epoch of the last flip sound that played.
    /// </summary>
    private long lastFlipPlayedTime = 0;

    void Awake () {
        audioSource = GetComponent<AudioSource> ();

        // These names must match the TriggerEvent strings, for example "CardPlace" from
        // USAnimatableCard.OnMouseUp and "CardFlip" from USCard.FlipUp.
        USEventManager.StartListening ("CardPlace", new UnityAction(PlayCardPlace));
        USEventManager.StartListening ("RecycleWaste", new UnityAction(PlayWasteToStack));
        USEventManager.StartListening ("CardFlip", new UnityAction(PlayCardFlip));
        USEventManager.StartListening ("DealCard", new UnityAction(PlayCardDeal));
        USEventManager.StartListening ("DealCards", new UnityAction(PlayCardsDeal));
    }

    public void PlayCardPlace() {
        audioSource.PlayOneShot(cardPlace);
    }

    public void PlayWasteToStack() {
        audioSource.PlayOneShot(wasteToStack);
    }

    public void PlayCardFlip() {
        // cards all flip at once sometimes, so only play if there hasn't been a flip sound recently
        if (USConstants.millisSinceEpoch - lastFlipPlayedTime > 20) {
            audioSource.PlayOneShot(cardFlip);
            lastFlipPlayedTime = USConstants.millisSinceEpoch;
        }
    }

    public void PlayCardDeal() {
        audioSource.PlayOneShot(cardDeal);
    }

    public void PlayCardsDeal() {
        audioSource.PlayOneShot(cardsDeal);
    }
}
