/*
 * Manages one pile of cards, with the pile's kind (Tableau, Foundation, Waste, Stack, Freecell and
 * so on) taken from the GameObject's tag, and keeps its cards in an ordered list from bottom to
 * top. PushCard moves a card and every card nested under it. It records an undo entry where the
 * mode uses one, cuts the run out of the old pile through RemoveCard, adds each card with
 * DealCard, and then calls UpdateCards. UpdateCards chains each card under the previous card's
 * transform, so each card's small local offset adds to the ones below it, and it places the drop
 * zone on the top card. Accepts applies each tag's placement rules for the current game mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class USDynamicContainer : MonoBehaviour
{
    private GameObject cardHolder;
    public GameObject placeHolder;
    private USDropZone dropZone;
    public ParticleSystem particlesStars;
    public ParticleSystem particlesFaces;
    public ParticleSystem particlesHint;
    public Material hearts;
    public Material spades;
    public Material diamonds;
    public Material clubs;
    public Material emptyStack;
    public Material aceContainer;
    public GameObject suitImage;
    /// <summary>
    /// Euler rotation given to every dealt card. It is also the starting value of dropZonePos in
    /// UpdateCards, which the loop always replaces when the pile has cards.
    /// </summary>
    private static Vector3 UP = new Vector3(90, 0, 0);
    /// <summary>
    /// Ordered bottom to top. Each card's dcIndex is its position here, set by DealCard and used by
    /// RemoveCard to cut off a run.
    /// </summary>
    private List<USAnimatableCard> cards = new List<USAnimatableCard>();
    /// <summary>
    /// Filled once in Start. Maps a suit to the particle material used when a card lands on a
    /// foundation.
    /// </summary>
    private Dictionary<USFace, Material> materialLookup = new Dictionary<USFace, Material>();

    private USFace _face = 0;

    /// <summary>
    /// Setting the face also retextures the suit image, through SetFaceMatCR.
    /// </summary>
    public USFace face {
        get {
            return _face;
        }
        set {
            _face = value;
            SetFaceMat();
        }
    }

    public int klondikeSolverId;
    public int index;

    /// <summary>
    /// The Find calls need children with exactly these names. The orientation listener re-lays the
    /// pile without flipping any card.
    /// </summary>
    private void Awake () {
        USEventManager.StartListening("ScreenOrientationChanged", OnScreenOrientationChanged);

        cardHolder = transform.Find("Card Holder").gameObject;
        placeHolder = transform.Find("Place Holder").gameObject;
        dropZone = transform.Find("Drop Zone").gameObject.GetComponent<USDropZone>();
    }

    private void OnDestroy () {
        USEventManager.StopListening("ScreenOrientationChanged", OnScreenOrientationChanged);
    }

    private void OnScreenOrientationChanged()
    {
        UpdateCards(false);
    }

    /// <summary>
    /// Runs every frame. The suit image shows only on an empty Foundation whose placeholder is
    /// active.
    /// </summary>
    private void Update()
    {
        if (tag != "Foundation" || cards.Count > 0) {
            suitImage.SetActive(false);
        } else if (tag == "Foundation" && cards.Count == 0) {
            suitImage.SetActive(true);
        }

        if (!placeHolder.activeSelf) {
            suitImage.SetActive(false);
        }
    }

    private void SetFaceMat()
    {
        StartCoroutine(SetFaceMatCR());
    }

    /// <summary>
    /// Waits one frame at a time until the theme exists. If the theme has no texture for this face,
    /// the material is left unchanged.
    /// </summary>
    private IEnumerator SetFaceMatCR()
    {
        while (USTheme.instance == null) {
            yield return null;
        }

        Texture faceTexSymbol;
        USTheme.instance.texturesFaces.TryGetValue(face, out faceTexSymbol);
        if (faceTexSymbol != null) {
            Material faceSmallMat = suitImage.GetComponent<Renderer>().material;
            faceSmallMat.SetTexture("_MainTex", faceTexSymbol);
            faceSmallMat.SetTexture("_EmissionMap", faceTexSymbol);
        }
    }

    /// <summary>
    /// The tag decides which visuals stay on. Face and star particles stay only for Foundation,
    /// CardMatch and PokerHand, and the Waste hides its placeholder.
    /// </summary>
    private void Start () {
        if (tag != "Foundation") {
            suitImage.SetActive(false);
        }

        if (tag != "Foundation" &&
            tag != "CardMatch" &&
            tag != "PokerHand"
        ) {
            particlesFaces.gameObject.SetActive(false);
            particlesStars.gameObject.SetActive(false);
        }

        if (tag == "Waste") {
            transform.Find("Place Holder").gameObject.SetActive(false);
        }

        if (tag == "Stack") {
            placeHolder.GetComponent<Renderer>().material = emptyStack;
        }

        if (tag == "Foundation") {
            placeHolder.GetComponent<Renderer>().material = aceContainer;
        }

        materialLookup.Add(USFace.Heart, hearts);
        materialLookup.Add(USFace.Spade, spades);
        materialLookup.Add(USFace.Diamond, diamonds);
        materialLookup.Add(USFace.Club, clubs);
    }

    /// <summary>
    /// Forced landscape or a real landscape orientation uses the smaller landscape gaps. Traced
    /// through UpdateCards in portrait: a card over a face-down card moves 0.1 down, and a card
    /// over a face-up card moves 0.1 + 0.21 = 0.31. In landscape these are 0.05 and 0.26.
    /// </summary>
    private float tableauOffset(bool faceDown)
    {
        if (USData.instance.ForceLandscape ||
            Screen.orientation == ScreenOrientation.LandscapeLeft ||
            Screen.orientation == ScreenOrientation.LandscapeRight) {
            return TableauOffsetLandscape(faceDown);
        }

        return faceDown ? 0.21f : 0.1f;
    }

    private float TableauOffsetLandscape(bool faceDown)
    {
        return faceDown ? 0.21f : 0.05f;
    }

    /// <summary>
    /// Each card is positioned relative to its parent card, so pos holds only that card's own step.
    /// yOffset adds up the steps and is used only for the drop zone. Example: a portrait tableau of
    /// down, down, up gives steps 0, -0.1 and -0.1, so the drop zone ends up at y -0.2.
    /// </summary>
    public void UpdateCards(bool flip)
    {
        if (HasCards()) {
            USAnimatableCard[] cardsArr = cards.ToArray();
            float yOffset = 0;
            Vector3 dropZonePos = UP;

            for (int i = 0; i < cards.Count; i++)
            {
                USAnimatableCard ac = cardsArr[i];

                if (i > 0) {
                    ac.transform.parent = cardsArr[i - 1].transform;
                } else {
                    ac.transform.parent = cardHolder.transform;
                }

                // The bottom card always sits at zero, and only Tableau piles fan out vertically.
                float yOff = (tag == "Tableau") ? -tableauOffset(false) : 0;

                if (i == 0) {
                    yOff = 0;
                }

                if (i > 0 && tag == "Tableau" && !cardsArr[i-1].card.faceDown) {
                    yOff -= tableauOffset(true);
                }

                // The Waste shifts below are applied after this sum, so they move the card but not
                // the drop zone.
                yOffset += yOff;

                float xOffset = 0;

                // offset for waste
                if (tag == "Waste") {
                    // Shifts only the top two cards of the Waste, never the bottom one. With 5
                    // cards, i = 3 and 4 qualify. With 2 cards, only i = 1 does. Because cards are
                    // chained, the second shift adds to the first.
                    if (i != 0 && i > cards.Count - 3) {
                        if (USData.instance.ForceLandscape ||
                            Screen.orientation == ScreenOrientation.LandscapeLeft ||
                            Screen.orientation == ScreenOrientation.LandscapeRight) {
                            yOff -= 0.3f;
                        } else {
                            xOffset = 0.4f;
                        }
                    }

                    // Every card laid in the Waste is turned face up.
                    if (ac.card.faceDown) {
                        ac.card.FlipUp();
                    }
                }

                // Each card sits one card thickness off its parent along the negative local z
                // axis.
                Vector3 pos = new Vector3(xOffset, yOff, -USConstants.CARD_THICKNESS);
                Vector3 newPos = new Vector3(0, yOffset, 0);

                if (i == cards.Count-1) {
                    dropZonePos = newPos;
                }

                ac.LerpToPosition(pos, Vector3.zero);

                // Only the top card is flipped, and never on the Stack. The turn-over sound event
                // fires only when a face-down Tableau card was actually turned.
                if (flip && i == cards.Count-1 && tag != "Stack") {
                    USCard card = ac.GetComponentInChildren<USCard>();

                    bool playTurnOverSound = card.faceDown && tag == "Tableau";

                    card.FlipUp();

                    if (playTurnOverSound) {
                        USEventManager.TriggerEvent(SLEvents.TABLEAU_TURN_OVER);
                    }
                }
            }

            dropZone.transform.localPosition = dropZonePos;
        } else {
            // An empty pile puts the drop zone at the container's origin.
            dropZone.transform.localPosition = Vector3.zero;
        }
    }

    public void Show(bool show)
    {
        placeHolder.gameObject.SetActive(show);
    }

    public bool HasCards()
    {
        return cards.Count > 0;
    }

    public int NumCards()
    {
        return cards.Count;
    }

    /// <summary>
    /// dcIndex is taken before the Add, so it equals the card's list position. The card keeps its
    /// world position when it is reparented; scale and rotation are then reset.
    /// </summary>
    public void DealCard(USAnimatableCard card)
    {
        card.dc = this;
        card.dcIndex = cards.Count;
        cards.Add(card);
        card.transform.SetParent(cardHolder.transform, true);
        card.transform.localScale = new Vector3(1, 1, 1);
        card.transform.eulerAngles = UP;
    }

    /// <summary>
    /// Removes the card and everything above it, starting at its dcIndex. Re-laying out with flip
    /// turns the newly exposed top card face up.
    /// </summary>
    public int RemoveCard(USAnimatableCard card)
    {
        // Read before the removal and re-layout, because the re-layout can flip the card beneath.
        bool parentHasBeenTurned = card.IsParentFaceDown();

        // clear forward from card.dcIndex
        cards.RemoveRange(card.dcIndex, cards.Count - card.dcIndex);

        UpdateCards(true);

        int turnedOverCards = 0;

        // Returns 1 only when the parent was face down and this pile is not the Stack; otherwise
        // it returns 0.
        if (parentHasBeenTurned && tag != "Stack") {
            turnedOverCards = 1;
        }

        return turnedOverCards;
    }

    /// <summary>
    /// numChildren counts the moved card plus its nested cards. The undo entry is returned even
    /// when it is not pushed, and it is null in card match and poker hand.
    /// </summary>
    public SLUndo PushCard(USAnimatableCard card,
        bool isUndo = false,
        bool isAuto = false,
        bool ignoreUndo = false,
        bool flip = true)
    {
        USDynamicContainer oldDc = card.dc;
        int numChildren = card.NumChildren() + 1;
        SLUndo undo = null;

        if (USSettings.instance.gameMode != USConstants.CARD_MATCH &&
            USSettings.instance.gameMode != USConstants.POKER_HAND
        ) {
            undo = new SLUndo(card.dc, card);
            // Undo replays and callers passing ignoreUndo skip the undo stack.
            if (!ignoreUndo && !isUndo) {
                SLUndoManager.instance.Push(undo, isAuto);
            }
        }

        int turnedOverCards = 0;

        if (oldDc != null) {
            turnedOverCards = oldDc.RemoveCard(card);
        }

        DealCard(card);

        // Builds the event name from the two tags; for example, Tableau to Foundation raises
        // "TableauToFoundation". Moves from the Stack or into the Waste raise no such event.
        if (oldDc != null && oldDc.tag != "Stack" && tag != "Waste") {
            USEventManager.TriggerEvent(oldDc.tag + "To" + tag);
        }

        // find child
        Transform acChild = card.transform.Find("Animatable Card");

        while (acChild)
        {
            DealCard(acChild.GetComponent<USAnimatableCard>());
            acChild = acChild.transform.Find("Animatable Card");
        }

        UpdateCards(flip);

        if (tag == "Foundation") {
            Material mat;
            materialLookup.TryGetValue(card.card.face, out mat);
            particlesFaces.GetComponent<Renderer>().material = mat;
            StartCoroutine("FoundationParticles");

            string storedCount = USData.instance.GetValue("numCardsOnFoundation");
            int numCardsOnFoundation = 0;
            if (storedCount != null) {
                numCardsOnFoundation = Convert.ToInt32(storedCount);
            }

            // A missing stored count counts as 0. The pitch rises with the count: 13 gives 1.0 and
            // 26 gives 1.5.
            GetComponent<AudioSource>().pitch = 0.5f + numCardsOnFoundation / 26f;
            GetComponent<AudioSource>().Play();

            USEventManager.TriggerEvent("CardPushedToFoundation_transform", transform);
        }

        USEventManager.TriggerEvent(SLEvents.CARD_MOVED,
            new SLEvents.CardMove
            (
                oldDc,
                this,
                card,
                undo,
                numChildren,
                turnedOverCards,
                isUndo,
                isAuto
            )
        );

        return undo;
    }

    public void PlayStars() {
        // A fresh random seed makes each burst look different.
        particlesStars.randomSeed = (uint)UnityEngine.Random.Range(0, 9999999);
        particlesStars.Play();
    }

    /// <summary>
    /// Plays the face and star bursts 0.2 seconds after the card lands.
    /// </summary>
    private IEnumerator FoundationParticles()
    {
        yield return new WaitForSeconds(0.2f);

        particlesFaces.randomSeed = (uint)UnityEngine.Random.Range(0, 9999999);
        particlesFaces.Play();

        particlesStars.randomSeed = (uint)UnityEngine.Random.Range(0, 9999999);
        particlesStars.Play();
    }

    // -- various checks

    public void RemoveAllCards()
    {
        // Only replaces the list. The card objects and their dc and dcIndex are left untouched.
        cards = new List<USAnimatableCard>();
    }

    public bool IsTopCardFaceUp()
    {
        if (HasCards()) {
            return !PeekCard().GetComponentInChildren<USCard>().faceDown;
        }

        return false;
    }

    public bool IsBottomCardFaceUp()
    {
        // An empty pile counts as face up.
        if (!HasCards()) {
            return true;
        }

        return !cards[0].GetComponentInChildren<USCard>().faceDown;
    }

    public USAnimatableCard PeekCard()
    {
        // Throws on an empty pile; callers check HasCards first.
        return cards[cards.Count - 1];
    }

    /// <summary>
    /// idx 1 is the top card. With 5 cards, idx 2 returns cards[3]. It returns null when idx is
    /// larger than the count.
    /// </summary>
    public USAnimatableCard GetCardFromTop(int idx)
    {
        if (cards.Count < idx) {
            return null;
        }

        return cards[cards.Count - idx];
    }

    public USAnimatableCard GetTopCard()
    {
        if (HasCards()) {
            return PeekCard().GetComponent<USAnimatableCard>();
        }

        return null;
    }

    public bool IsTopCardHighlighted()
    {
        return HasCards() && GetTopCard().highlighted;
    }

    /// <summary>
    /// Freecell takes a single card only, only when the cell is empty, and never from another
    /// Freecell. On an empty Klondike tableau, a non-King falls through to IsTopCardFaceUp, which
    /// is false when empty. Otherwise the pile's top card must be face up and exactly one value
    /// higher, and the colors must differ except in Spider; for example, a 7 of a different color
    /// goes on an 8. A Foundation takes single cards only. When empty, it takes only an Ace
    /// matching its face; otherwise it takes the next value of the top card's suit.
    /// </summary>
    public bool Accepts(USAnimatableCard ac)
    {
        USAnimatableCard topCard = GetTopCard();

        switch (tag) {
            case "Freecell":
                return !HasCards() && !ac.HasChild() && ac.dc.tag != "Freecell";

            case "Tableau":
                if (USSettings.instance.gameMode == USConstants.KLONDIKE) {
                    if (!HasCards() && ac.card.value == USValue.King) {
                        return true;
                    }
                } else if (USSettings.instance.gameMode == USConstants.FREECELL ||
                    USSettings.instance.gameMode == USConstants.SPIDER) {
                    if (!HasCards()) {
                        return true;
                    }
                }

                if (!IsTopCardFaceUp()) {
                    return false;
                }

                if (USSettings.instance.gameMode == USConstants.SPIDER) {
                    return (int)topCard.card.value == (int)ac.card.value + 1;
                }

                return topCard.card.color != ac.card.color &&
                (int)topCard.card.value == (int)ac.card.value + 1;

            case "Foundation":
                if (USSettings.instance.gameMode == USConstants.SPIDER) {
                    return false;
                }

                if (topCard == null && ac.card.value == USValue.Ace && !ac.HasChild() && ac.card.face == face) {
                    return true;
                }

                if (topCard == null || ac.HasChild()) {
                    return false;
                }

                return (int)topCard.card.value == (int)ac.card.value - 1 && topCard.card.face == ac.card.face;
        }

        return false;
    }

    public void PulseMatch()
    {
        dropZone.StartPulse();
    }

    public void PulseStop()
    {
        dropZone.StopPulse();
    }

    public void ShowHint()
    {
        // Both hint methods change state only when needed, so repeated calls are harmless.
        if (particlesHint.gameObject.activeSelf == false) {
            particlesHint.gameObject.SetActive(true);
        }
    }

    public void HideHint()
    {
        if (particlesHint.gameObject.activeSelf == true) {
            particlesHint.gameObject.SetActive(false);
        }
    }
}
