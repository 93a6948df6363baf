/*
 * Drives one on-screen card: it wraps the USCard child named "Card", animates the card's pose in
 * Update, tints it by game mode, and handles tap, drag and drop. A stack of cards is a chain of
 * nested transforms, so the cards lying above this one are its descendants, and the child counts
 * and stack checks rely on that. Drag state moves through shared fields: OnMouseDown stamps
 * mouseDownTime, the trigger callbacks set dropZone, and OnMouseUp uses it to push the card into
 * the zone's container or to snap it back to endPosLocal. Both lerp modes share lerpStartTime and
 * duration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class USAnimatableCard : MonoBehaviour {

    /// <summary>
    /// Container holding this card; dcIndex is its position there and is compared with the
    /// container's card count in the FreeCell limit.
    /// </summary>
    public USDynamicContainer dc;
    public int dcIndex;
    public USCard card;

    private USDropZone dropZone;
    private float mouseDownTime;
    /// <summary>
    /// Seconds for each lerp; Reset overwrites it with USSettings.LerpSpeed.
    /// </summary>
    public float duration = 0.2f;

    public bool lerpToPosition;
    public bool lerpToTransform = false;

    private float lerpStartTime;
    private Vector3 startPosLocal;
    private Vector3 startRotLocal;
    private Vector3 endPosLocal;
    private Vector3 endRotLocal;

    private Transform lerpToTransformTarget;
    public ParticleSystem particlesHint;

    /// <summary>
    /// Read only in PokerHand mode, where false greys the card out.
    /// </summary>
    public bool cardEnabled = true;
    public int freeCellSoverId;

    public Color highlightColor;
    public Color greyoutColor;
    /// <summary>
    /// Opaque white, used as the untinted colour.
    /// </summary>
    private static Color defaultColor = new Color(1f, 1f, 1f, 1f);
    /// <summary>
    /// Set by ShowHint and cleared by HideHint; while true, Update leaves the tint alone so the
    /// hint colour stays.
    /// </summary>
    public bool highlighted;

    public USValue Rank {
        get { return card.value; }
    }
    public USFace Suit {
        get { return card.face; }
    }

    /// <summary>
    /// Needs a child called "Card" carrying a USCard; without one, Find returns null and the
    /// chained call throws.
    /// </summary>
    void Awake () {
        card = this.transform.Find ("Card").gameObject.GetComponent<USCard> ();
    }
    
    /// <summary>
    /// Puts a reused card back to its resting state: enabled, not animating, untinted, child card
    /// centred.
    /// </summary>
    public void Reset() {
        cardEnabled = true;
        lerpToPosition = false;
        lerpToTransform = false;
        duration = USSettings.instance.LerpSpeed;
        SetToDefaultColor();
        card.transform.localPosition = Vector3.zero;
    }


    public void Highlight() {
        SetTint(highlightColor);
    }

    public void Greyout() {
        SetTint(greyoutColor);
    }

    public void SetToDefaultColor() {
        SetTint(defaultColor);
    }

    /// <summary>
    /// Renderer.material gives this renderer its own material instance, so the tint touches only
    /// this card.
    /// </summary>
    public void SetTint(Color color) {
        Material material = card.GetComponent<Renderer>().material;
        material.color = color;
    }

    void Update () {

        // Once duration has passed, the card snaps to the end pose and stops; before that t =
        // elapsed / duration, so 0.1 s into a 0.2 s lerp gives t = 0.5.
        if (lerpToPosition) {
            if (Time.time - duration > lerpStartTime) {
                lerpToPosition = false;
                transform.localPosition = endPosLocal;
                transform.localEulerAngles = endRotLocal;
            }
            else {
                // distance is the smaller gap to either end, so it peaks mid-flight and falls to 0
                // at both ends; from x=0 to x=2, at x=1 it is 1 and the target z moves by -0.5.
                // Waste cards aim at the exact end.
                float distance = Mathf.Min(Vector3.Distance (transform.localPosition, startPosLocal), Vector3.Distance (transform.localPosition, endPosLocal));
                Vector3 offsetEndPos = endPosLocal;
                offsetEndPos.z -= distance/2; // Prevent overlap, but not enough to flip

                transform.localPosition = Vector3.Lerp (startPosLocal, dc.tag == "Waste" ? (endPosLocal): offsetEndPos, (Time.time - lerpStartTime) / duration);
                transform.localRotation = Quaternion.Lerp (Quaternion.Euler (startRotLocal), Quaternion.Euler (endRotLocal), (Time.time - lerpStartTime) / duration);
            }
        }

        // The flag is never cleared here, so after duration the card is pinned to the target's
        // position every frame until Reset. Before that, each frame lerps from the current
        // position, so motion eases out.
        if (lerpToTransform) {

            if (Time.time - duration > lerpStartTime) {
                this.transform.position = lerpToTransformTarget.transform.position;
            }
            else {
                transform.position = Vector3.Lerp (this.transform.position, lerpToTransformTarget.position, (Time.time - lerpStartTime) / duration);
            }
        }

        // FreeCell and Spider: with highlightMovable on, tableau cards that cannot be dragged are
        // greyed and all others get the default colour.
        if (USSettings.instance.gameMode == USConstants.FREECELL || USSettings.instance.gameMode == USConstants.SPIDER) {
            if (!highlighted) {
                if (!USSettings.instance.highlightMovable || dc == null || dc.tag != "Tableau" || IsDraggingAllowed()) {
                    SetToDefaultColor();
                } else {
                    Greyout();
                }
            }
        }
        if (USSettings.instance.gameMode == USConstants.POKER_HAND) {
            if (!highlighted) {
                if (cardEnabled) {
                    SetToDefaultColor();
                } else {
                    Greyout();
                }
            }
        }

    }

    /// <summary>
    /// Ignores release while animating, face down, or when it is a waste card with cards on it.
    /// Acceptance is checked again here because the zone was stored at trigger entry. With no valid
    /// zone, the card returns to endPosLocal, the target of its last LerpToPosition.
    /// </summary>
    void OnMouseUp() {
        if (lerpToPosition || card.faceDown || dc.tag == "Waste" && HasChild()) {
            return;
        }
        SLStandardGame.draggingCard = null;
        if (dropZone && dropZone.dc != this.dc && dropZone.dc.Accepts(this)) {
            USEventManager.TriggerEvent("CardPlace");
            dropZone.dc.PushCard (this, false, false, false, true);
            if (dropZone.dc.tag == "Foundation") {
                card.DropFoundation();
            }
        }
        else {
            this.transform.localPosition = endPosLocal;
        }
    }

    /// <summary>
    /// Two presses within 0.3 s, or any press in single-tap mode, count as a double tap: stack
    /// cards and draggable cards raise CARD_DOUBLE_TAPPED, and other face-up cards shake.
    /// </summary>
    void OnMouseDown() {
        if (USSettings.instance.singleTap || Time.time - mouseDownTime < 0.3f) {
            if (dc.tag == "Stack" || this.IsDraggingAllowed()) {
                USEventManager.TriggerEvent(SLEvents.CARD_DOUBLE_TAPPED, this);
            } else {
                if (!card.faceDown) {
                    card.Shake();
                }
            }
        }
        // Presses during an animation do not restart the double-tap clock or raise CARD_TAPPED.
        if (lerpToPosition) {
            return;
        }
        mouseDownTime = Time.time;
        dropZone = null;
        USEventManager.TriggerEvent(SLEvents.CARD_TAPPED, this);
    }

    public bool HasChild() {
        return NumChildren() > 0;
    }

    /// <summary>
    /// GetComponentsInChildren includes this card and all descendants, so subtracting 1 gives the
    /// number of cards stacked above it at any depth.
    /// </summary>
    public int NumChildren() {
        return this.GetComponentsInChildren<USAnimatableCard> ().Length - 1;
    }

    /// <summary>
    /// Detaches every descendant to the scene root, not just the direct child.
    /// </summary>
    public void DisownChildren() {
        foreach (USAnimatableCard c in this.GetComponentsInChildren<USAnimatableCard> ()) {
            // GetComponentsInChildren lists this card first; it stays where it is.
            if (c != this) c.gameObject.transform.parent = null;
        }
    }

    /// <summary>
    /// Records the current local pose as the start; Update moves the card from then on.
    /// </summary>
    public void LerpToPosition(Vector3 localPos, Vector3 localEulerAngles) {
        startPosLocal = transform.localPosition;
        startRotLocal = transform.localEulerAngles;
        endPosLocal = localPos;
        endRotLocal = localEulerAngles;
        lerpToPosition = true;
        lerpStartTime = Time.time;
    }

    /// <summary>
    /// Resets lerpStartTime, which LerpToPosition also uses, so starting one restarts the clock of
    /// the other if it is still running.
    /// </summary>
    public void LerpToTransform(Transform targetTransform) {
        lerpToTransformTarget = targetTransform;
        lerpToTransform = true;
        lerpStartTime = Time.time;
    }

    /// <summary>
    /// Checks whether this card, with any cards on top, may be dragged. It is never allowed in
    /// CardMatch, during an animation, when face down, or for a waste card with cards on it.
    /// FreeCell and Spider add rules for foundations and stacks.
    /// </summary>
    bool IsDraggingAllowed() {
        if (USSettings.instance.gameMode == USConstants.CARD_MATCH) {
            return false;
        }
        if (lerpToPosition || card.faceDown || dc.tag == "Waste" && HasChild()) {
            return false;
        }
        if (USManager.instance.game.gameMode == GameMode.FREECELL) {
            if (dc.tag == "Foundation") {
                return false;
            }
            if (!HasChild()) {
                return true;
            } else {
                // if we drag a set of cards more than the number we can, don't allow drag

                SLFreecell game = (SLFreecell) USManager.instance.game;

                int openFreeCells = game.openFreeCells;

                // Limits a FreeCell stack to openFreeCells + 1 cards: with 8 cards and 2 open
                // cells, dcIndex 4 fails (5 < 6) and dcIndex 5 passes, leaving cards 5 to 7.
                if (dcIndex + 1 < dc.NumCards() - openFreeCells) {
                    return false;
                }

                // This card comes first in the list, so the cards above it must fall by one per
                // step in alternating colours; red 9 then black 8 passes, red 9 then red 8 fails.
                int lastValue = -1;
                USColor lastColor = 0;
                foreach (USAnimatableCard c in GetComponentsInChildren<USAnimatableCard>()) {
                    if (lastValue == -1) {
                        lastValue = (int) c.card.value - 1;
                        lastColor = c.card.color;
                        continue;
                    }
                    // var is the same color, or doesn't counting down, not allowed
                    if ((int)c.card.value != lastValue || c.card.color == lastColor) {
                        return false;
                    }
                    lastValue--;
                    lastColor = c.card.color;
                }
            }
        }
        if (USManager.instance.game.gameMode == GameMode.SPIDER) {
            if (dc.tag == "Foundation") {
                return false;
            }
            if (!HasChild()) {
                return true;
            } else {
                // Spider stacks must share this card's suit and fall by one value per card; the
                // comparisons use the enum's integer values.
                int lastValue = -1;
                foreach (USAnimatableCard c in GetComponentsInChildren<USAnimatableCard>()) {
                    if (c.Suit != this.Suit) {
                        return false;
                    }
                    if (lastValue == -1) {
                        lastValue = (int) c.card.value - 1;
                        continue;
                    }
                    if ((int)c.card.value != lastValue) {
                        return false;
                    }
                    lastValue--;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Dragging is off in single-tap mode and waits 0.1 s after the press. The pointer is projected
    /// at the card's own screen depth to get a world position.
    /// </summary>
    void OnMouseDrag() {
        if (USSettings.instance.singleTap) {
            return;
        }
        if (!this.IsDraggingAllowed()) {
            return;
        }
        //delay start of card drag after mouse down to prevent accidental drag in single tap
        if (Time.time - mouseDownTime < 0.1f) {
            return;
        }

        Vector3 screenPosition = Camera.main.WorldToScreenPoint (transform.position);
        Vector3 mousePosition = new Vector3 (Input.mousePosition.x, Input.mousePosition.y, screenPosition.z);
        Vector3 worldPosition = Camera.main.ScreenToWorldPoint (mousePosition);
        Vector3 dragPosition = worldPosition;
        if (Time.time - duration > mouseDownTime) {
            dragPosition.y += SLLayout.instance.cardHeight / 4;
        }
        else {
            // Prevent jolt during 'flip' lerp
            dragPosition.y = Mathf.Lerp(dragPosition.y, dragPosition.y + SLLayout.instance.cardHeight / 4, (Time.time - mouseDownTime) / duration);
        }

        dragPosition.y = 0.1f; // quick fix to make sure cards show on top of others (some problem rendering without this)


        transform.position = dragPosition;

        // Marks this card as the one being dragged; OnMouseUp clears it.
        SLStandardGame.draggingCard = this;
    }

    /// <summary>
    /// Only zones whose container accepts this card are remembered, so a rejecting zone never
    /// becomes the drop target.
    /// </summary>
    void OnTriggerEnter(Collider col) {
        if (col.tag.Equals ("DropZone") && col.GetComponent<USDropZone> ().dc.Accepts (this)) {
            dropZone = col.GetComponent<USDropZone> ();
        }
    }

    /// <summary>
    /// Clears the zone only when leaving the one stored, so leaving some other overlapping zone
    /// keeps the current target.
    /// </summary>
    void OnTriggerExit(Collider col) {
        if (col.tag.Equals ("DropZone") && dropZone == col.GetComponent<USDropZone> ()) {
            dropZone = null;
        }
    }

    /// <summary>
    /// GetComponentsInParent lists this card first, so index 1 is the nearest card below it in the
    /// stack; a bottom card returns null.
    /// </summary>
    public USAnimatableCard GetParent() {
        USAnimatableCard[] parents = this.GetComponentsInParent<USAnimatableCard>();
        if (parents != null && parents.Length > 1) {
            return parents[1];
        }
        return null;
    }

    public bool IsParentFaceDown() {
        USAnimatableCard parent = GetParent();
        if (parent == null) {
            return false;
        }
        return  parent.card.faceDown;
    }

    public void ShowHint() {
        highlighted = true;
        if (!particlesHint.gameObject.activeSelf) {
            particlesHint.gameObject.SetActive(true);
        }
        Highlight();
    }

    public void HideHint() {
        highlighted = false;
        if (particlesHint.gameObject.activeSelf) {
            particlesHint.gameObject.SetActive(false);
        }
        SetToDefaultColor();
    }

    /// <summary>
    /// HideHint resets the colour first; disabled cards are then greyed.
    /// </summary>
    public void SetEnabled(bool cardEnabled) {
        this.cardEnabled = cardEnabled;
        HideHint();
        if (cardEnabled) {
            SetToDefaultColor();
        } else {
            Greyout();
        }
    }

    /// <summary>
    /// Orders by rank with the ace above every other rank, then by suit; Ace against King gives 1,
    /// and two Sevens fall back to the suit comparison.
    /// </summary>
    public int CompareTo(USAnimatableCard other) {
        int result = Rank.CompareTo(other.Rank);
        if (Rank == USValue.Ace && other.Rank != USValue.Ace) {
            result = 1;
        } else if (Rank != USValue.Ace && other.Rank == USValue.Ace) {
            result = -1;
        }
        if (result != 0) {
            return result;
        }
        return Suit.CompareTo(other.Suit);
    }
}
