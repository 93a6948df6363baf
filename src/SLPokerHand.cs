/*
 * Runs a four-seat draw poker hand in Unity, either against three computer seats or in a realtime
 * match with one remote human and two computer seats. Initialize builds a stack, a waste pile,
 * four tableaus of six containers and one card per face and value, and Layout places the tableaus
 * along the bottom, left, top and right edges. Restart marks the hand undealt so UpdateGame starts
 * the Deal coroutine. Play then moves through MyTurn, OnCardTapped, BetCR and PlayerAcceptCR or
 * PlayerDoneCR for the local seat, and through NextPlayersTurn for the other seats. The shared
 * nextPlayerIdx, matched against each seat's absolute player index, decides whose turn it is, and
 * realtime messages replay a peer's draws and discards on the same containers.
 */
using UnityEngine.UI;
using GooglePlayGames.BasicApi.Multiplayer;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;

public class SLPokerHand : SLMultiPlayerGame
{
    /// <summary>
    /// Holds the first instance created; Awake destroys any later copy, so only one game object
    /// runs the table across scene loads.
    /// </summary>
    private static SLPokerHand instance;

    /// <summary>
    /// Wire format for realtime moves, serialized with JsonUtility, which writes only public fields
    /// of a Serializable class, so all three fields must stay public.
    /// </summary>
    [Serializable]
    class PokerHandMessage
    {
        /// <summary>
        /// Numeric value of a PVP_CMDS member; peers compare these integers, so reordering that
        /// enum changes what every command means on the other side.
        /// </summary>
        public int Cmd;
        /// <summary>
        /// Absolute index of the seat the message concerns: the seat that drew or discarded for
        /// move commands, or the seat whose turn comes next for NEXT_PLAYER and SHUFFLE_READY.
        /// </summary>
        public int NextPlayerIdx;
        /// <summary>
        /// Column index as decimal text for draw and play commands, the string from
        /// USConstants.ShuffleToString for SHUFFLE_READY, or null for NEXT_PLAYER.
        /// </summary>
        public string Payload;

        public PokerHandMessage(int cmd, int nextPlayerIdx, string payload)
        {
            this.Cmd = cmd;
            this.NextPlayerIdx = nextPlayerIdx;
            this.Payload = payload;
        }
    }

    /// <summary>
    /// Command codes sent as integers in PokerHandMessage.Cmd; the implicit values run from 0 to 4
    /// in declaration order.
    /// </summary>
    enum PVP_CMDS
    {
        SHUFFLE_READY,
        PLAY_CARD,
        DRAW_CARD,
        NEXT_PLAYER,
        DRAW_WASTE_CARD,
    }

    /// <summary>
    /// Binds one Player to one tableau of containers, one column per card, and remembers which
    /// column takes that seat's next drawn card.
    /// </summary>
    class Seat
    {
        public Player Player;
        public List<USDynamicContainer> Tableau;
        /// <summary>
        /// Column that receives the next drawn card; seats start at cols - 1, the column Deal
        /// leaves unfilled, and each discard moves it to the column just emptied.
        /// </summary>
        public int DiscardedDcIndex;
        public bool Stays;

        public Seat(Player player, List<USDynamicContainer> tableau, int discardedDcIndex)
        {
            this.Player = player;
            this.Tableau = tableau;
            this.DiscardedDcIndex = discardedDcIndex;
        }

        public bool IsComputer
        {
            get
            {
                return Player.PlayerType == PlayerType.COMPUTER;
            }
        }

        public USDynamicContainer DiscardedDc
        {
            get
            {
                return Tableau[DiscardedDcIndex];
            }
        }


        /// <summary>
        /// Builds a new list from the top card of each non-empty column, sorted by ascending Rank;
        /// empty columns are skipped, so the list can hold fewer than six cards.
        /// </summary>
        public List<USAnimatableCard> Cards
        {
            get
            {
                List<USAnimatableCard> cards = new List<USAnimatableCard>();
                foreach (USDynamicContainer dc in Tableau)
                {
                    if (dc.HasCards())
                    {
                        cards.Add(dc.GetTopCard());
                    }
                }
                SortCards(cards, false);
                return cards;
            }
        }

        /// <summary>
        /// Multiplies the Rank comparison by -1 when desc is set, which reverses the order;
        /// List.Sort is not stable, so cards of equal rank may come out in either order.
        /// </summary>
        void SortCards(List<USAnimatableCard> cards, bool desc = false) {

            int sort = desc ? -1 : 1;

            cards.Sort(
    delegate (USAnimatableCard x, USAnimatableCard y)
    {
        return sort * x.Rank.CompareTo(y.Rank);
    });
        }

        public void RemoveAllCards()
        {
            foreach (USDynamicContainer dc in Tableau)
            {
                dc.RemoveAllCards();
            }
        }

        public void Stay()
        {
            Stays = true;
        }
    }

    /// <summary>
    /// Identity and avatar of a seat; ParticipantId is null for computer seats and for the local
    /// player in computer games.
    /// </summary>
    class Player
    {
        public string ParticipantId;
        public string DisplayName;
        public int PlayerIdx;
        public PlayerType PlayerType;
        public SLPokerHandAvatar Avatar;

        public Player(string participantId, string displayName, int playerIdx, PlayerType playerType, SLPokerHandAvatar avatar)
        {
            this.ParticipantId = participantId;
            this.DisplayName = displayName;
            this.PlayerIdx = playerIdx;
            this.PlayerType = playerType;
            this.Avatar = avatar;
            // Writes the name and the one-based seat number straight to the avatar, so PlayerIdx 0
            // shows as 1.
            avatar.nameText.text = displayName;
            avatar.indexText.text = (PlayerIdx+1).ToString();
        }
    }

    enum PlayerType
    {
        COMPUTER,
        PERSON,
    }

    /// <summary>
    /// Set by OnRoomConnected and cleared by PickOpponentComputer; when true, local moves are
    /// broadcast to the room.
    /// </summary>
    public bool pvp;
    bool pickedOpponent;
    bool pvpReady;
    public Text debugText;
    public SLPokerHandAvatar[] avatars;

    public Sprite computerSprite;
    public Sprite anonOpponent;
    public Text uiMatchLoadingProgressText;
    public Text uiMatchLoadingLabelText;
    public Canvas canvas;


    /// <summary>
    /// Every card created in Initialize; Shuffle reorders this list, and Deal stacks the cards on
    /// the stack in that order.
    /// </summary>
    List<USAnimatableCard> allCards = new List<USAnimatableCard>();
    /// <summary>
    /// Four tableaus of cols containers each; tableau 0 always belongs to the local seat and is
    /// laid out along the bottom.
    /// </summary>
    List<List<USDynamicContainer>> tableaus = new List<List<USDynamicContainer>>();
    /// <summary>
    /// Every container made by CreateContainer, stack and waste included, so Deal can empty all of
    /// them at once.
    /// </summary>
    List<USDynamicContainer> allContainers = new List<USDynamicContainer>();

    List<Seat> seats = new List<Seat>();

    float z;
    enum SeatLocation
    {
        BOTTOM,
        LEFT,
        TOP,
        RIGHT,
    }

    enum NumPlayers {
        TWO = 2,
        FOUR = 4,
    }

    public float padding;
    /// <summary>
    /// Five dealt cards plus one empty column for the card drawn each turn.
    /// </summary>
    int cols = 6;
    /// <summary>
    /// Divides the layout height into cells when card size is computed.
    /// </summary>
    int rows = 3;

    /// <summary>
    /// Seat count; IncrementNextPlayerIdx wraps at this value, and incoming messages with a player
    /// index outside 0 to 3 are dropped.
    /// </summary>
    NumPlayers numPlayers = NumPlayers.FOUR;

    bool initialized;
    bool destroying;
    bool dealing = true;
    bool debugShowOpponentsCards;

    public GameObject sceneRoot;
    public USDynamicContainer dynamicContainerPrefab;

    float cellWidth;
    float cellHeight;
    float cardWidth;
    float cardHeight;
    public float tableauSpacing;

    /// <summary>
    /// Face-down draw pile that Deal fills and that every turn draws from unless the waste is
    /// chosen.
    /// </summary>
    USDynamicContainer stack;
    /// <summary>
    /// Discard pile; discards land here, and the local player may draw its top card instead of the
    /// stack's.
    /// </summary>
    USDynamicContainer waste;

    float lastWidth;
    float lastHeight;
    float sidePadding;

    int screenWidth;
    int screenHeight;


    /// <summary>
    /// Starts at -1 because each Restart increments it, so the first deal leaves it at 0.
    /// </summary>
    int losingStreak = -1;

    /// <summary>
    /// Absolute player index whose turn it is; NextPlayerSeat maps it to a seat through
    /// Player.PlayerIdx.
    /// </summary>
    int nextPlayerIdx;
    /// <summary>
    /// Absolute index of the local player, which need not be 0, so the local seat does not always
    /// act first.
    /// </summary>
    int myPlayerIdx;

    Dictionary<USColor, Shader> shaders = new Dictionary<USColor, Shader>();

    public SLPokerHand() : base(1, 1, 0, SLMultiPlayerGame.Type.REALTIME)
    {
    }

    /// <summary>
    /// Instantiates a container under sceneRoot and records it in allContainers; index is the
    /// column position that seats store as DiscardedDcIndex and that messages carry as payload.
    /// </summary>
    private USDynamicContainer CreateContainer(string name, string tag, int index)
    {
        USDynamicContainer c = GameObject.Instantiate(dynamicContainerPrefab);
        c.transform.parent = sceneRoot.transform;
        c.name = name;
        c.tag = tag;
        c.index = index;
        allContainers.Add(c);
        return c;
    }

    ScreenOrientation orientation;

    public USAnimatableCard animatableCardPrefab;

    bool dealt;
    float dealtTime;
    int moves;
    int score;

    int _numCardsOnFoundation;
    /// <summary>
    /// Writes through to USData only when the value changes, so assigning the same count again
    /// publishes nothing.
    /// </summary>
    int numCardsOnFoundation
    {
        get
        {
            return _numCardsOnFoundation;
        }
        set
        {
            if (_numCardsOnFoundation != value)
            {
                _numCardsOnFoundation = value;
                USData.instance.SetValue("numCardsOnFoundation", value.ToString());
            }
        }
    }

    bool _won;
    /// <summary>
    /// Uses the same change-only publishing under the key won; UpdateGame stops doing anything
    /// while it is true.
    /// </summary>
    bool won
    {
        get
        {
            return _won;
        }
        set
        {
            if (_won != value)
            {
                _won = value;
                USData.instance.SetValue("won", value.ToString());
            }
        }
    }


    private enum State {
        RESTART,
        DEAL,
        BETS,
        PICK_CARDS,
        RAISES,
        PICK_OPPONENTS,
        WAIT_FOR_OPPONENT,
    };

    /// <summary>
    /// Gates OnCardTapped: taps only act in PICK_CARDS and RAISES.
    /// </summary>
    private State currentState;

    public GameObject uiButtonStay;
    public GameObject uiButtonAcceptPick;

    public Text instructionsText;
    public Text uiYourHand;
    public Text uiOpponentHand;
    public GameObject uiResultsPanel;
    public GameObject uiWaitingForMatch;

    public GameObject uiOpponentStrip;

    public RectTransform leftAvatar;
    public RectTransform rightAvatar;

    /// <summary>
    /// Set from USConstants.secondsSinceEpoch each time a realtime message is accepted.
    /// </summary>
    int playerMoveStartTime = -1;
    float maxMoveTime = 20;

    /// <summary>
    /// Absolute player indexes of the four seats in seat order; entry i belongs to the seat built
    /// on tableaus[i].
    /// </summary>
    List<int> playerIdxs = new List<int>();

    PokerHandRank dealerHand;
    PokerHandRank yourHand;

    /// <summary>
    /// Sets the game mode before base Awake runs; only the first instance initializes and is kept
    /// with DontDestroyOnLoad, and instance is assigned only after Initialize returns, while later
    /// copies destroy their own game object.
    /// </summary>
    protected override void Awake()
    {
        gameMode = GameMode.POKER_HAND;

        if (instance == null)
        {
            base.Awake();
            DontDestroyOnLoad(gameObject);
            Initialize();

                instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Does nothing until Initialize completes or after Destroy; otherwise it relayouts on any
    /// orientation or pixel-size change and then advances the game.
    /// </summary>
    void Update()
    {
        if (destroying)
        {
            return;
        }

        if (!initialized)
        {
            return;
        }

        if (orientation != Screen.orientation || screenWidth != Screen.width || screenHeight != Screen.height)
        {
            Debug.Log("Res changed, performing layout " + Screen.orientation);
            screenWidth = Screen.width;
            screenHeight = Screen.height;
            // Only a real orientation change raises the event; a plain resize just relayouts.
            if (orientation != Screen.orientation)
            {
                orientation = Screen.orientation;
                USEventManager.TriggerEvent(SLEvents.SCREEN_ORIENTATION_CHANGED);
            }
            // Not forced, so Layout still returns early if the visible world area kept its size.
            Layout(false);
        }

        UpdateGame();
        UpdateRealtimePvp();
    }

    /// <summary>
    /// Builds the table once, then starts a computer game through PickOpponentComputer; initialized
    /// is set last so Update ignores the object until containers, cards and layout exist.
    /// </summary>
    public void Initialize()
    {
        USEventManager.TriggerEvent(SLEvents.TOGGLE_UI_VISIBILITY_OFF);
        currentState = State.PICK_OPPONENTS;

        USData.instance.SetValue("playTimeFormatted", string.Empty);
        USData.instance.SetValue("hasHints", "false");

        screenWidth = Screen.width;
        screenHeight = Screen.height;
        orientation = Screen.orientation;

        stack = CreateContainer("Stack", "Stack", 0);
        waste = CreateContainer("Waste", "Waste", 1);


        // All tableau containers are tagged PokerHand, the tag OnCardTapped requires when a
        // discard is picked.
        for (int tableauIdx = 0; tableauIdx < 4; ++tableauIdx)
        {
            List<USDynamicContainer> tableau = new List<USDynamicContainer>();
            for (int colIdx = 0; colIdx < cols; ++colIdx)
            {
                USDynamicContainer c = CreateContainer("Pile " + tableauIdx + ":" + colIdx, "PokerHand", colIdx);
                tableau.Add(c);
            }
            tableaus.Add(tableau);
        }

        screenWidth = Screen.width;
        screenHeight = Screen.height;

        AddEventListeners();

        // Creates one card for every combination of USFace and USValue, so the deck size is the
        // product of the two enum sizes.
        foreach (USFace face in (USFace[])Enum.GetValues(typeof(USFace)))
        {
                foreach (USValue value in (USValue[])Enum.GetValues(typeof(USValue)))
                {
                        USAnimatableCard card = GameObject.Instantiate(animatableCardPrefab);
                        card.name = "Animatable Card";
                        card.GetComponentInChildren<USCard>().SetCardFace(face, value);
                        card.transform.parent = sceneRoot.transform;
                        card.transform.SetParent(sceneRoot.transform, true);
                        card.transform.localPosition = new Vector3(0, 0, 0);
                        allCards.Add(card);
                }
        }

        // Forced so sizes and positions are computed on this first call regardless of the stored
        // lastWidth and lastHeight.
        Layout(true);
        PickOpponentComputer();

        initialized = true;
    }

    void AddEventListeners()
    {
        USEventManager.StartListening(SLEvents.REQUEST_RESTART, new UnityEngine.Events.UnityAction(RestartRandom));
        USEventManager.StartListening(SLEvents.CARD_TAPPED, new UnityEngine.Events.UnityAction<System.Object>(OnCardTapped));
    }

    void RemoveEventListeners()
    {
        USEventManager.StopListening(SLEvents.REQUEST_RESTART, new UnityEngine.Events.UnityAction(RestartRandom));
        USEventManager.StopListening(SLEvents.CARD_TAPPED, new UnityEngine.Events.UnityAction<System.Object>(OnCardTapped));
    }

    /// <summary>
    /// Card currently marked with a hint as the pending discard; PlayerAcceptCR discards it.
    /// </summary>
    USAnimatableCard lastCardHighlighted;
    /// <summary>
    /// Whether the last local draw came from the waste, which makes BetCR send DRAW_WASTE_CARD
    /// instead of DRAW_CARD.
    /// </summary>
    bool drewFromWaste;

    /// <summary>
    /// Handles taps in two phases. In PICK_CARDS a face-up card in a PokerHand column toggles the
    /// discard highlight, and tapping another card moves it. In RAISES a tap on the stack or waste
    /// draws that pile's top card, whichever card was tapped, into the acting seat's empty column
    /// and moves on to Bet.
    /// </summary>
    void OnCardTapped (System.Object cardObj)
    {
        USAnimatableCard card = (USAnimatableCard)cardObj;
        if (currentState == State.PICK_CARDS)
        {
            if (card.dc.tag != "PokerHand" || card.card.faceDown)
            {
                return;
            }
      
            if (lastCardHighlighted == card)
            {
                card.HideHint();
                lastCardHighlighted = null;
            } else
            {
                if (lastCardHighlighted != null)
                {
                    lastCardHighlighted.HideHint();
                }
                card.ShowHint();
                lastCardHighlighted = card;
            }

            // Accept is offered only while a card is highlighted; PlayerAccept checks for null as
            // well.
            uiButtonAcceptPick.SetActive(lastCardHighlighted != null);
        } else if (currentState == State.RAISES)
        {
            if (card.dc.tag == "Stack" || card.dc.tag == "Waste")
            {
                drewFromWaste = card.dc == waste;
                // MyTurn sets RAISES only when nextPlayerIdx equals myPlayerIdx, so the drawn card
                // goes into the local seat's DiscardedDc column.
                NextPlayerSeat.DiscardedDc.PushCard(card.dc.GetTopCard(), false, false, false, true);
                stack.HideHint();
                waste.HideHint();
                Bet();
            }
        }


    }

    /// <summary>
    /// Stops Update, resets the published won and numCardsOnFoundation values and unsubscribes the
    /// event handlers; the game object itself stays.
    /// </summary>
    public override void Destroy()
    {
        destroying = true;
        won = false;
        numCardsOnFoundation = 0;
        RemoveEventListeners();
    }

    /// <summary>
    /// Linear search of seats for the one whose absolute PlayerIdx equals nextPlayerIdx; returns
    /// null when no seat has it.
    /// </summary>
    Seat NextPlayerSeat
    {
        get
        {
            foreach (Seat seat in seats)
            {
                if (seat.Player.PlayerIdx == nextPlayerIdx)
                {
                    return seat;
                }

            }
            return null;
        }
    }

    Seat MySeat;
    bool initialCardsFlipped;

    /// <summary>
    /// Starts a game with the local player and three computer seats. myPlayerIdx is drawn from 0 to
    /// 2, since the int overload of Random.Range excludes its upper bound, and the other seats take
    /// the following indexes modulo 4. Example: myPlayerIdx 2 gives playerIdxs 2, 3, 0, 1, so the
    /// computer seat on tableaus[2] holds index 0 and acts first, because nextPlayerIdx is reset to
    /// 0.
    /// </summary>
    public void PickOpponentComputer()
    {
        seats.Clear();
        playerIdxs.Clear();
        myPlayerIdx = UnityEngine.Random.Range(0, 3);

        playerIdxs.Add(myPlayerIdx);
        playerIdxs.Add((myPlayerIdx + 1) % 4);
        playerIdxs.Add((myPlayerIdx + 2) % 4);
        playerIdxs.Add((myPlayerIdx + 3) % 4);
            MySeat = new Seat(new Player(null, "You", playerIdxs[0], PlayerType.PERSON, avatars[0]), tableaus[0], cols - 1);
            seats.Add(MySeat);
            seats.Add(new Seat(new Player(null, "Computer", playerIdxs[1], PlayerType.COMPUTER, avatars[1]), tableaus[1], cols - 1));
            seats.Add(new Seat(new Player(null, "Computer", playerIdxs[2], PlayerType.COMPUTER, avatars[2]), tableaus[2], cols - 1));
            seats.Add(new Seat(new Player(null, "Computer", playerIdxs[3], PlayerType.COMPUTER, avatars[3]), tableaus[3], cols - 1));


        nextPlayerIdx = 0;
        pickedOpponent = true;
        pvp = false;
        uiOpponentStrip.SetActive(false);
        // Restart shuffles and hands out the first turn; the deal itself begins on the next
        // Update.
        Restart();
    }

    void RestartRandom()
    {
        PickOpponentComputer();
    }

    /// <summary>
    /// Converts a screen point to the world X-Z plane at the layout depth; with scaleCanvas the
    /// input is first multiplied by canvas.scaleFactor, so callers can pass canvas units such as
    /// 180. The returned y is world z.
    /// </summary>
    Vector2 ScreenToWorld(float x, float y, bool scaleCanvas = true)
    {
        float z = 10 - padding;
        float scale = 1;
        if (scaleCanvas)
        {
            scale = canvas.scaleFactor;
        }
        Vector3 wPoint = cam.ScreenToWorldPoint(new Vector3(x * scale, y * scale, z));
        return new Vector2(wPoint.x, wPoint.z);
    }

    /// <summary>
    /// Sizes cards to a cols by rows grid over part of the visible world area, then places the four
    /// tableaus along the bottom, left, top and right edges, followed by the stack and waste.
    /// Unless forced, it returns early when width and height match the last run.
    /// </summary>
    public void Layout(bool forceLayout = false)
    {
        float z = 10 - padding;

        bottomLeft = cam.ScreenToWorldPoint(new Vector3(0, 0, z));
        topRight = cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth, cam.pixelHeight, z));

        // Pulls the top edge in by 0.3 world units before measuring.
        topRight = new Vector3(topRight.x, topRight.y, topRight.z - 0.3f);

        float width = topRight.x - bottomLeft.x;
        // Only 40 percent of the visible depth is used for the grid: a depth of 10 gives a height
        // of 4, and with 3 rows each cell is 4/3 deep.
        float height = (topRight.z - bottomLeft.z) / 2.5f;




        if (!forceLayout && lastWidth == width && lastHeight == height)
        {
            return;
        }

        lastWidth = width;
        lastHeight = height;

        cellWidth = width / cols;
        cellHeight = height / rows;


        // Fits the card to the tighter dimension of the cell. Example: cells 1.0 wide and 0.8 deep
        // take the first branch, so cardHeight is 0.8 and cardWidth is 0.8 / CARD_ASPECT_RATIO;
        // both are then shrunk by 1.2 to leave gaps.
        if (cellWidth > cellHeight)
        {
            cardHeight = cellHeight;
            cardWidth = cardHeight / USConstants.CARD_ASPECT_RATIO;
        }
        else
        {
            cardWidth = cellWidth;
            cardHeight = cardWidth * USConstants.CARD_ASPECT_RATIO;
        }

        cardWidth /= 1.2f;
        cardHeight /= 1.2f;



        // Published so other components size cards the same way.
        SLLayout.instance.cardWidth = cardWidth;
        SLLayout.instance.cardHeight = cardHeight;

        // World width left after a row of cols cards; half of it becomes the left margin, so the
        // bottom and top rows are centred.
        sidePadding = width - (cardWidth * (cols));

        float finalHeight = height - (cardHeight);

        // Derived from the grid height not taken by one card, split into 13 steps.
        tableauSpacing = finalHeight / 13;

        int idx = 0;

        // Canvas units, scaled through ScreenToWorld, that lift the bottom row above the screen's
        // lower edge; the row's centre sits half a card above that line.
        float topOffset = 180;

        float topAvatarLoc = (cardHeight / 2) + ScreenToWorld(0, topOffset + 0).y;

        // Bottom row
        {
            for (int col = 0; col < cols; ++col)
            {
                // Column centres step one card width from the left margin: col 0 sits at
                // bottomLeft.x + sidePadding / 2 + cardWidth / 2.
                float x = (cardWidth / 2) + (bottomLeft.x) + (col * cardWidth) + (sidePadding / 2);
           
                USDynamicContainer c = tableaus[idx][col];
                c.transform.position = new Vector3(x, USConstants.CARD_THICKNESS, topAvatarLoc);
            }
        }

        // Half the world-z distance from screen y 0 to screen y height + topOffset; the side rows
        // and the stack are centred on it.
        float centerOffset = (ScreenToWorld(0, height + topOffset, false).y - ScreenToWorld(0, 0).y) / 2 ;
        float offscreenToScreen = (ScreenToWorld(width, 0, false).x - ScreenToWorld(0, 0).x) / 2 ;

        // Left row
        {
            idx++;
            for (int col = 0; col < cols; ++col)
            {
                USDynamicContainer c = tableaus[idx][col];

                float posX = ScreenToWorld(0, 0).x + (cardHeight / 2);
                // Columns run along z from 2.5 card widths before the centre line to 2.5 after it:
                // col 0 at -2.5 widths, col 5 at +2.5.
                float posZ = centerOffset + (col * cardWidth) - (cardWidth * 2.5f);

                c.transform.position = new Vector3(posX, USConstants.CARD_THICKNESS, posZ);
                // The right row uses -90 around y instead of 90, mirroring this row.
                c.transform.localEulerAngles = new Vector3(90, 90, 0);
            }
        }

        // Top row
        {
            idx++;
            // The top row sits 80 canvas units below the screen's top edge, converted to pixels
            // with the canvas scale, and half a card lower still.
            float y = cam.pixelHeight - (80  * canvas.scaleFactor);
            float zTop = ScreenToWorld(0, y, false).y - (cardHeight / 2);
            for (int col = 0; col < cols; ++col)
            {
                float x = (cardWidth / 2) + (bottomLeft.x) + (col * cardWidth) + (sidePadding / 2);

                USDynamicContainer c = tableaus[idx][col];

                c.transform.position = new Vector3(x, USConstants.CARD_THICKNESS, zTop);
            }
        }

        // Right row
        {
            idx++;
            for (int col = 0; col < cols; ++col)
            {

                USDynamicContainer c = tableaus[idx][col];

                float x = ScreenToWorld(cam.pixelWidth, 0, false).x - (cardHeight / 2);

                float posZ = centerOffset + (col * cardWidth) - (cardWidth * 2.5f);



                c.transform.position = new Vector3(x, USConstants.CARD_THICKNESS, posZ);
                c.transform.localEulerAngles = new Vector3(90, -90, 0);
            }
        }

        // Stack
        float xStack = offscreenToScreen - (cardWidth/2);
        float zStack = centerOffset;

        
        // The stack is tilted and raised above the table, and the waste sits one card width to its
        // right at a lower height.
        stack.transform.position = new Vector3(xStack, 4, zStack);
        stack.transform.eulerAngles = new Vector3(135, 20, 0);
        float xWaste = xStack + cardWidth;
        waste.transform.position = new Vector3(xWaste, 1.5f, zStack);
        waste.transform.eulerAngles = new Vector3(135, 20, 0);

        // Lets listeners react to the new card sizes and positions.
        USEventManager.TriggerEvent("LayoutChanged");
    }

    void LandscapeLayout(bool forceLayout = false)
    {
    }

    /// <summary>
    /// Serializes the message to JSON, sends it to the room as UTF-8 bytes and appends it to the
    /// on-screen debug log.
    /// </summary>
    void SendRealtimePokerHandMsg(PokerHandMessage msg)
    {
        string json = JsonUtility.ToJson(msg);
        Debug.Log("Sending realtime message: " + json);
        BroadcastMessageRealtime(Encoding.UTF8.GetBytes(json), true);
        debugText.text += "Sent: " + json + "\n";
    }

    /// <summary>
    /// Only the first participant in the room list shuffles. It sends the order with next player 0,
    /// then restarts without reshuffling so both peers deal from the same order; other participants
    /// wait for SHUFFLE_READY.
    /// </summary>
    void NegotiateShuffle () {
        List<Participant> roomParticipants = GetParticipantsRealtime();
        Participant dealer = roomParticipants[0];
        if (dealer.ParticipantId == GetMyself().ParticipantId)
        {
            uiOpponentStrip.SetActive(false);

            nextPlayerIdx = 0;
            Shuffle(allCards);
            string shuffleText = USConstants.ShuffleToString(allCards);
            Debug.Log("I shuffled: " + shuffleText);
            SendRealtimePokerHandMsg(new PokerHandMessage((int)PVP_CMDS.SHUFFLE_READY, 0, shuffleText));

            nextPlayerIdx = myPlayerIdx;
            Restart(false);
        }
    }

    List<Participant> participants;

    /// <summary>
    /// On success, finds the local position in the participant list and seats the two humans
    /// opposite each other: position 0 plays index 0, while position 1 becomes index 2 with
    /// playerIdxs 2, 3, 0, 1. Computer seats fill the left and right tableaus, the remote human
    /// takes the top tableau, and the shuffle is then negotiated.
    /// </summary>
    public override void OnRoomConnected(bool success)
    {
        debugText.text += "Room Connected";
        if (success)
        {
            this.pvp = true;
            uiMatchLoadingProgressText.text = "Ready";
            uiWaitingForMatch.GetComponent<Image>().color = Color.white;
            pvpReady = true;
            participants = GetParticipantsRealtime();
            pickedOpponent = true;



            int idx = 0;
            foreach (Participant participant in GetParticipantsRealtime())
            {
                if (participant.ParticipantId == GetMyself().ParticipantId)
                {
                    myPlayerIdx = idx;
                    break;
                }
                idx++;
            }
  
            playerIdxs.Clear();
            if (myPlayerIdx == 0)
            {
                playerIdxs.Add(0);
                playerIdxs.Add(1);
                playerIdxs.Add(2);
                playerIdxs.Add(3);
            } else if (myPlayerIdx == 1)
            {
                myPlayerIdx = 2;
                playerIdxs.Add(2);
                playerIdxs.Add(3);
                playerIdxs.Add(0);
                playerIdxs.Add(1);
            }


           
            seats.Clear();
            MySeat = new Seat(new Player(GetMyself().ParticipantId, GetMyself().DisplayName, playerIdxs[0], PlayerType.PERSON, avatars[0]), tableaus[0], cols - 1);
            seats.Add(MySeat);
            seats.Add(new Seat(new Player(null, "Computer", playerIdxs[1], PlayerType.COMPUTER, avatars[1]), tableaus[1], cols - 1));
            seats.Add(new Seat(new Player(Get2pOpponent().ParticipantId, Get2pOpponent().DisplayName, playerIdxs[2], PlayerType.PERSON, avatars[2]), tableaus[2], cols - 1));
            seats.Add(new Seat(new Player(null, "Computer", playerIdxs[3], PlayerType.COMPUTER, avatars[3]), tableaus[3], cols - 1));
            NegotiateShuffle();
        }
        else
        {
            uiMatchLoadingProgressText.text = "Failed";
        }
    }

    /// <summary>
    /// Leaving the room only sets pvpReady.
    /// </summary>
    public override void OnLeftRoom()
    {
        pvpReady = true;
    }

    public override void OnParticipantLeft(Participant participant)
    {
        pvpReady = true;
    }

    public override void OnPeersDisconnected(string[] participantIds)
    {
    }

    /// <summary>
    /// Validates and replays a peer's move. Messages with a player index outside 0 to 3, or a move
    /// command whose payload is not a column from 0 to cols - 1, are logged and dropped before any
    /// state changes. Otherwise nextPlayerIdx takes the message's index, so NextPlayerSeat below is
    /// the seat named by the sender, and MyTurn runs if that index is the local one.
    /// </summary>
    public override void OnRealTimeMessageReceived(bool isReliable, string senderId, byte[] data)
    {
        string json = Encoding.UTF8.GetString(data);
        Debug.Log("Recieved realtime message: " + json);
        debugText.text += "Received senderId=" + senderId + ": " + json + "\n";

        PokerHandMessage msg = JsonUtility.FromJson<PokerHandMessage>(json);
        if (msg == null)
        {
            // A null parse result aborts with an exception instead of being dropped.
            throw new Exception("Failed to parse realtime message to JSON: " + json);
        }

        if (msg.NextPlayerIdx < 0 || msg.NextPlayerIdx >= (int)numPlayers)
        {
            Debug.LogWarning("Ignoring realtime message with player index " + msg.NextPlayerIdx);
            return;
        }

        // Stays -1 for commands that carry no column.
        int dcIndex = -1;
        if ((msg.Cmd == (int)PVP_CMDS.DRAW_CARD || msg.Cmd == (int)PVP_CMDS.DRAW_WASTE_CARD || msg.Cmd == (int)PVP_CMDS.PLAY_CARD)
            && !(int.TryParse(msg.Payload, out dcIndex) && dcIndex >= 0 && dcIndex < cols))
        {
            Debug.LogWarning("Ignoring realtime message with container index " + msg.Payload);
            return;
        }

        nextPlayerIdx = msg.NextPlayerIdx;
        if (nextPlayerIdx != myPlayerIdx)
        {
            instructionsText.text = "Waiting for " + NextPlayerSeat.Player.DisplayName;
        } else
        {
            MyTurn();
        }

        playerMoveStartTime = USConstants.secondsSinceEpoch;

        switch ((PVP_CMDS)msg.Cmd)
        {
            case PVP_CMDS.SHUFFLE_READY:
                uiOpponentStrip.SetActive(false);
                Debug.Log("Got shuffle from dealer: " + msg.Payload);

                // Reorders allCards to the dealer's shuffle, then restarts without a random
                // shuffle so both peers deal identical hands.
                USConstants.SortByShuffle(allCards, msg.Payload);
                Restart(false);
                break;
            case PVP_CMDS.DRAW_CARD:
            case PVP_CMDS.DRAW_WASTE_CARD:
                debugText.text += NextPlayerSeat.Player.PlayerIdx + " drew card " + msg.Payload + "\n";
                NextPlayerSeat.DiscardedDcIndex = dcIndex;
                // Replays the draw: sets the sender's empty column and moves the top card of the
                // waste or stack into it, matching the source the sender reported.
                NextPlayerSeat.DiscardedDc.PushCard((msg.Cmd == (int)PVP_CMDS.DRAW_WASTE_CARD ? waste : stack).GetTopCard(), false, false, false, true);
                break;
            case PVP_CMDS.PLAY_CARD:
                debugText.text += NextPlayerSeat.Player.PlayerIdx + " played card " + msg.Payload + " \n";
                NextPlayerSeat.DiscardedDcIndex = dcIndex;
                // Replays the discard: the sender's card in that column goes to the waste, and the
                // column becomes its DiscardedDcIndex for the next draw.
                waste.PushCard(NextPlayerSeat.DiscardedDc.GetTopCard(), false, false, false, true);
                break;
            case PVP_CMDS.NEXT_PLAYER:
                // No board change; the turn change already happened when nextPlayerIdx was set
                // above.
                debugText.text += "GOT NEXY PPAJSHD\n";
                break;
        }
    }



    void UpdateRealtimePvp()
    {
        if (!pvp && !pvpReady)
        {
            return;
        }
    }

    /// <summary>
    /// Publishes score and moves to USData on every OnGUI call, which Unity can make several times
    /// per frame.
    /// </summary>
    void OnGUI()
    {
        USData.instance.SetValue("score", "" + score);
        USData.instance.SetValue("moves", "" + moves);
    }

    void Win()
    {
        StartCoroutine(WinCR());
    }

    IEnumerator WinCR ()
    {
        yield return null;
    }

    /// <summary>
    /// Resets the UI and hand state for a new hand. With randomShuffle false the current allCards
    /// order is kept, which is how peers reuse the dealer's order. It clears dealt so the next
    /// UpdateGame starts Deal, and in the same call it hands the first turn to MyTurn or
    /// NextPlayersTurn.
    /// </summary>
    public void Restart(bool randomShuffle = true)
    {
        initialCardsFlipped = false;
        USEventManager.TriggerEvent(SLEvents.TOGGLE_UI_VISIBILITY_OFF);
        foreach (USAnimatableCard card in allCards)
        {
            card.HideHint();
        }
        uiResultsPanel.SetActive(false);
        USEventManager.TriggerEvent(SLEvents.REQUEST_HIDE_WIN_WINDOW);
        USData.instance.SetValue("lastWonAmount", "0");

        uiOpponentHand.text = String.Empty;
        uiYourHand.text = String.Empty;
        uiButtonStay.SetActive(false);
        uiButtonAcceptPick.SetActive(false);

        SetInstruction(String.Empty);
        currentState = State.RESTART;
        USEventManager.TriggerEvent("DealingStarted");
        losingStreak++;
        if (randomShuffle)
        {
            Shuffle(allCards);
        }
       

        // Each hand starts at 1000; every draw costs 100 in BetCR.
        score = 1000;
        moves = 0;
        dealt = false;
        dealing = true;
        Layout(true);

        Debug.Log("Next player turn after deal = " + nextPlayerIdx);

        if (nextPlayerIdx == myPlayerIdx)
        {
            MyTurn();
        } else
        {
            instructionsText.text = String.Empty;
            uiButtonStay.SetActive(false);
            StartCoroutine(NextPlayersTurn());
        }
    }

    /// <summary>
    /// Starts the deal once per hand: Restart clears dealt, and it is set here before Deal starts,
    /// so later frames start no second deal. Nothing runs until an opponent is picked, or after a
    /// win.
    /// </summary>
    void UpdateGame()
    {
        if (!initialized)
        {
            return;
        }

        if (!pickedOpponent)
        {
            return;
        }



        sceneRoot.SetActive(true);

        if (won)
        {
            return;
        }

        if (!dealt)
        {
            dealing = true;
            dealt = true;
            USEventManager.TriggerEvent("DealCards");
            StartCoroutine(Deal());
        }
    }

    /// <summary>
    /// Empties all containers, stacks every card face down on the stack in allCards order, then
    /// deals cols - 1 rounds of one card per tableau with 0.1 s between cards. Colliders are
    /// disabled for the deal and re-enabled afterwards, and the local player's cards are turned up
    /// one by one.
    /// </summary>
    IEnumerator Deal()
    {
        Layout(true);

        USEventManager.TriggerEvent(SLEvents.REQUEST_DISABLE_COLLIDERS);

        foreach (USDynamicContainer container in allContainers)
        {
            container.RemoveAllCards();
        }

        int z = 0;
        foreach (USAnimatableCard card in allCards)      
        {
            card.Reset();
            card.dc = null;
            card.card.FlipDown();
            card.duration = 1;
            card.transform.SetParent(stack.transform, true);
            // Each card is placed one unit further along negative local z: the first at -3, the
            // next at -4.
            card.transform.localPosition = new Vector3(0, 0, -3 - z);
            card.transform.localRotation = Quaternion.Euler(Vector3.zero);


            stack.DealCard(card);

            z++;
        }

        stack.UpdateCards(false);

        // Rounds run over columns 0 to cols - 2 and, within each round, over tableaus in
        // playerIdxs order; since playerIdxs holds each of 0 to 3 once, every tableau gets five
        // cards and its last column stays empty for the first draw.
        for (int col = 0; col < cols - 1; ++col)
        {
            for (int p = 0; p < (int)numPlayers; ++p)
            {
                int mapping = playerIdxs[p];
                USAnimatableCard card = stack.GetTopCard();
                tableaus[mapping][col].PushCard(card, false, true, true, debugShowOpponentsCards);
                yield return new WaitForSeconds(0.1f);
            }
        }

        yield return new WaitForSeconds(1f);
        // Cards move with duration 1 during the deal and switch back to the normal lerp speed once
        // all are dealt.
        foreach (USAnimatableCard card in allCards)
        {
            card.duration = USConstants.NORMAL_LERP_SPEED;
        }


        dealtTime = Time.time;
       

        dealing = false;
        USEventManager.TriggerEvent(SLEvents.DEALING_COMPLETED);

        // Re-enables every BoxCollider found in the scene, not only those on cards.
        foreach (BoxCollider bc in FindObjectsOfType<BoxCollider>())
        {
            bc.enabled = true;
        }

        if (!initialCardsFlipped)
        {
            // Flips columns 0 to cols - 2 of the local tableau with waits from
            // USConstants.Sigmoid, whose first argument falls from 5 to 1 as col rises from 0 to
            // 4.
            for (int col = 0; col < cols - 1; ++col)
            {
                MySeat.Tableau[col].PlayStars();
                MySeat.Tableau[col].GetTopCard().card.FlipUp();
                yield return new WaitForSeconds(USConstants.Sigmoid(cols - col - 1, 0, cols));
            }

            initialCardsFlipped = true;
        }

        USEventManager.TriggerEvent(SLEvents.REQUEST_ENABLE_COLLIDERS);
    }
    
    /// <summary>
    /// Fisher-Yates shuffle driven by RNGCryptoServiceProvider. Each step draws one random byte and
    /// rejects values at or above n * (255 / n), so every k from 0 to n - 1 is equally likely: with
    /// n = 52, 255 / 52 is 4, bytes 0 to 207 are kept and k is the byte modulo 52. The bound is 0
    /// when n exceeds 255, so the list must hold at most 255 items.
    /// </summary>
    public void Shuffle(System.Collections.IList list)
    {
        RNGCryptoServiceProvider provider = new RNGCryptoServiceProvider();
        int n = list.Count;
        while (n > 1)
        {
            byte[] box = new byte[1];
            do provider.GetBytes(box);
            while (!(box[0] < n * (Byte.MaxValue / n)));
            int k = (box[0] % n);
            // The chosen item is swapped into position n - 1, which is then fixed, and the range
            // shrinks by one.
            n--;
            var value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
        provider.Dispose();
    }

    /// <summary>
    /// Empties the four tableaus only; stack and waste keep their cards.
    /// </summary>
    public void RemoveAllCardsFromAllContainers()
    {
        foreach (List<USDynamicContainer> tableau in tableaus)
        {
            foreach (USDynamicContainer dc in tableau)
            {
                dc.RemoveAllCards();
            }
        }
    }


    void SetInstruction(string text)
    {
        instructionsText.text = text;
    }

    /// <summary>
    /// Clears the highlight and instructions, hides Stay and finishes the draw in BetCR.
    /// </summary>
    public void Bet()
    {
        lastCardHighlighted = null;
        SetInstruction(String.Empty);
        uiButtonStay.SetActive(false);
        StartCoroutine(BetCR());
    }

    /// <summary>
    /// Ends a hand: shows the opponent strip and parks the state in PICK_OPPONENTS, where card taps
    /// do nothing.
    /// </summary>
    void PickOpponent()
    {
        instructionsText.text = "Pick opponent";
        uiOpponentStrip.SetActive(true);
        currentState = State.PICK_OPPONENTS;
    }

    /// <summary>
    /// Runs after a local draw: waits a frame, broadcasts the draw in realtime games, charges 100,
    /// shows the description of the first entry in SLPokerRanking.rankTests that matches the local
    /// cards, and moves to PICK_CARDS so a discard can be chosen.
    /// </summary>
    IEnumerator BetCR()
    {
        yield return null;

        if (pvp)
        {
            // The payload is the column the drawn card went into, which the receiver uses as the
            // sender's DiscardedDcIndex.
            SendRealtimePokerHandMsg(new PokerHandMessage((int)(drewFromWaste ? PVP_CMDS.DRAW_WASTE_CARD : PVP_CMDS.DRAW_CARD), myPlayerIdx, MySeat.DiscardedDc.index.ToString()));
        }

        // Example: from 1000, three draws leave score at 700.
        int coins = 100;
        score -= coins;
        moves += coins;

        foreach (PokerHandRank matcher in SLPokerRanking.rankTests)
        {
            if (matcher.Matches(MySeat.Cards))
            {
                uiYourHand.text = matcher.GetDescription();
                break;
            }
        }

        currentState = State.PICK_CARDS;

        SetInstruction("Pick a card to discard");
    }

    /// <summary>
    /// Ignored unless a card is highlighted; hides Accept and finishes the discard in
    /// PlayerAcceptCR.
    /// </summary>
    public void PlayerAccept()
    {
        if (lastCardHighlighted == null)
        {
            return;
        }

        uiButtonAcceptPick.SetActive(false);
        SetInstruction(String.Empty);
        StartCoroutine(PlayerAcceptCR());
    }

    /// <summary>
    /// Lists the empty containers of tableau 0, which always belongs to the local seat.
    /// </summary>
    List<USDynamicContainer> GetPlayerOpenContainers()
    {
        List<USDynamicContainer> openContainers = new List<USDynamicContainer>();
        foreach (USDynamicContainer dc in tableaus[0])
        {
            if (!dc.HasCards())
            {
                openContainers.Add(dc);
            }
        }

        return openContainers;
    }

    /// <summary>
    /// Moves the highlighted card to the waste and records its column as the local seat's
    /// DiscardedDcIndex, so the next draw refills that column. After half a second it broadcasts
    /// PLAY_CARD in realtime games, passes the turn and lets NextPlayersTurn drive the following
    /// seats.
    /// </summary>
    IEnumerator PlayerAcceptCR()
    {
        USDynamicContainer discardedDc = lastCardHighlighted.dc;
        lastCardHighlighted.HideHint();

        discardedDc.PlayStars();
        waste.PushCard(discardedDc.GetTopCard(), false, false, false, true);

        MySeat.DiscardedDcIndex = discardedDc.index;

        yield return new WaitForSeconds(0.5f);

        if (pvp)
        {
            SendRealtimePokerHandMsg(new PokerHandMessage((int)PVP_CMDS.PLAY_CARD, myPlayerIdx, discardedDc.index.ToString()));
        }

        IncrementNextPlayerIdx();
        currentState = State.WAIT_FOR_OPPONENT;
        StartCoroutine(NextPlayersTurn());
    }



    /// <summary>
    /// Staying settles the hand in PlayerDoneCR; otherwise the choice goes through Bet like a draw.
    /// </summary>
    public void PlayerDone(bool stay = true)
    {
        uiButtonStay.SetActive(false);
        SetInstruction(String.Empty);
        if (stay)
        {
            StartCoroutine(PlayerDoneCR());
        } else
        {
            Bet();
        }
    }

    void SortCards(List<USAnimatableCard> cards, bool desc = false)
    {

        int sort = desc ? -1 : 1;

        cards.Sort(
delegate (USAnimatableCard x, USAnimatableCard y)
{
    return sort * x.Rank.CompareTo(y.Rank);
});
    }
    


    /// <summary>
    /// Top cards of one tableau in ascending rank, like Seat.Cards but looked up by tableau index.
    /// </summary>
    List<USAnimatableCard> GetPlayerCards(int tableauIdx)
    {
        List<USAnimatableCard> cards = new List<USAnimatableCard>();
        foreach (USDynamicContainer dc in tableaus[tableauIdx])
        {
            if (dc.HasCards())
            {
                cards.Add(dc.GetTopCard());
            }
        }

        SortCards(cards);

        return cards;
    }

    /// <summary>
    /// Settles the local hand when the player stays. The first matching entry of
    /// SLPokerRanking.rankTests becomes yourHand; cards outside its match go to the waste one by
    /// one, then the matched cards are placed back from column 0 in match order. If nothing
    /// matches, every card is discarded. The turn then passes and NextPlayersTurn runs with
    /// playerStays set, so computer seats reveal their hands.
    /// </summary>
    IEnumerator PlayerDoneCR()
    {
        bool foundMatch = false;
        List<USAnimatableCard> playerCards = MySeat.Cards;

        foreach (PokerHandRank matcher in SLPokerRanking.rankTests)
        {
            if (matcher.Matches(playerCards))
            {
                yourHand = matcher;
                MySeat.Player.Avatar.handText.text = matcher.GetDescription();
                uiYourHand.text = matcher.GetDescription();
                List<USAnimatableCard> matchedCards = matcher.match;
                foreach (USAnimatableCard card in playerCards)
                {
                    if (!matchedCards.Contains(card))
                    {
                        card.dc.PlayStars();
                        waste.PushCard(card, false, false, false, true);
                        yield return new WaitForSeconds(0.3f);
                    }
                    // Set for every card once a test has matched, which keeps the fallback below
                    // from discarding again.
                    foundMatch = true;
                }

                // Columns are emptied first, then matched cards are pushed from column 0: a pair
                // found in columns 2 and 4 ends up in columns 0 and 1.
                MySeat.RemoveAllCards();
                
                int nextContainer = 0;
                foreach (USAnimatableCard card in matchedCards)
                {
                    card.dc = null;
                    MySeat.Tableau[nextContainer].PushCard(card, false, true, true, true);
                    nextContainer++;
                    yield return new WaitForSeconds(0.3f);
                }
                break;
            }
        }

        if (!foundMatch)
        {
            foreach (USAnimatableCard card in playerCards)
            {
                card.dc.PlayStars();
                waste.PushCard(card, false, false, false, true);
                yield return new WaitForSeconds(0.3f);
            }
        }

        IncrementNextPlayerIdx();
        yield return NextPlayersTurn(true);
    }

    /// <summary>
    /// Plays the seats other than the local one, starting at nextPlayerIdx. A computer seat draws
    /// the stack top into its empty column and ranks its cards; without playerStays it discards its
    /// least useful card and the chain continues to the next computer, to MyTurn, or to a
    /// NEXT_PLAYER message for a remote human. With playerStays it reveals and lays down its hand
    /// instead.
    /// </summary>
    IEnumerator NextPlayersTurn(bool playerStays = false)
    {
        stack.HideHint();
        waste.HideHint();
        Debug.Log("Next player: " + nextPlayerIdx);

        // Adds 100 to moves for each turn taken while no one has stayed.
        if (!playerStays)
        {
            moves += 100;
        }

        instructionsText.text = "Wait for " + NextPlayerSeat.Player.DisplayName;

        if (NextPlayerSeat.IsComputer)
        {
            // Dealer goes
            yield return new WaitForSeconds(1f);

            USDynamicContainer dcOut = NextPlayerSeat.DiscardedDc;
            // The draw is broadcast with this seat's index and column before it happens locally,
            // so the peer can replay it.
            if (pvp)
            {
                SendRealtimePokerHandMsg(new PokerHandMessage((int)PVP_CMDS.DRAW_CARD, nextPlayerIdx, dcOut.index.ToString()));
            }
            dcOut.PushCard(stack.GetTopCard(), false, true, true, debugShowOpponentsCards);


            yield return new WaitForSeconds(1f);

            // Includes the card just drawn, so the seat is expected to hold one card per column.
            List<USAnimatableCard> dealerCards = NextPlayerSeat.Cards;


            List<USAnimatableCard> matchedCards = new List<USAnimatableCard>();
            List<USAnimatableCard> winningCards = new List<USAnimatableCard>();
            List<USAnimatableCard> nonImportantCards = new List<USAnimatableCard>();
            List<USAnimatableCard> nonMatchingCards = new List<USAnimatableCard>();

            // Groups this seat's cards by the first matching rank test: matchedCards form the
            // hand, nonMatchingCards are outside it, and nonImportantCards are outside both the
            // match and winningCards. When a test gives no winningCards, nonImportantCards becomes
            // the same list as nonMatchingCards.
            foreach (PokerHandRank matcher in SLPokerRanking.rankTests)
            {
                if (matcher.Matches(dealerCards))
                {
                    dealerHand = matcher;
                    uiOpponentHand.text = matcher.GetDescription();
                    matchedCards = matcher.match;
                    winningCards = matcher.winningCards;
                    foreach (USAnimatableCard card in dealerCards)
                    {
                        if (!matchedCards.Contains(card))
                        {
                            nonMatchingCards.Add(card);
                            
                        } 

                        if (winningCards != null)
                        {
                            if (!matchedCards.Contains(card) && !winningCards.Contains(card))
                            {
                                nonImportantCards.Add(card);
                            }
                        }
                        else
                        {
                            nonImportantCards = nonMatchingCards;
                        }
                    }
                    break;
                }
            }

            if (playerStays)
            {
            // Flips all cols cards with sigmoid waits, indexing dealerCards directly, which
            // expects the seat to hold exactly cols cards.
            for (int i = 0; i < cols; ++i)
            {
                USAnimatableCard card = dealerCards[i];
                card.card.FlipUp();
                card.dc.PlayStars();
                yield return new WaitForSeconds(USConstants.Sigmoid(cols - i - 1, 0, cols));
            }

                foreach (USAnimatableCard card in nonImportantCards)
                {
                    waste.PushCard(card, false, false, false, true);
                    yield return new WaitForSeconds(0.5f);
                }

                foreach (USDynamicContainer dc in NextPlayerSeat.Tableau)
                {
                    dc.RemoveAllCards();
                }

                int nextContainer = 0;
                // Matched cards are pushed from column 0 in match order, as in PlayerDoneCR.
                foreach (USAnimatableCard card in matchedCards)
                {
                    card.dc = null;
                    NextPlayerSeat.Tableau[nextContainer].PushCard(card, false, true, true, true);
                    nextContainer++;
                    yield return new WaitForSeconds(0.3f);
                }

                NextPlayerSeat.Player.Avatar.handText.text = dealerHand.GetDescription();

                // The reveal recurses seat by seat until it comes back to the local player; each
                // nested call also ends with PickOpponent.
                IncrementNextPlayerIdx();
                if (nextPlayerIdx != myPlayerIdx)
                {
                    yield return NextPlayersTurn(playerStays);
                }

                PickOpponent();
            } else
            {
                // Find least useful card
                nonMatchingCards.Sort(
            delegate (USAnimatableCard x, USAnimatableCard y)
            {
                return x.CompareTo(y);
            });
              
                // The lowest non-matching card by the card's own CompareTo is discarded, and its
                // column becomes the seat's DiscardedDcIndex for the next draw.
                USAnimatableCard leastUsefulCard = nonMatchingCards[0];
                if (pvp)
                {
                    // Broadcast before the local move, carrying the column the card leaves.
                    SendRealtimePokerHandMsg(new PokerHandMessage((int)PVP_CMDS.PLAY_CARD, nextPlayerIdx, leastUsefulCard.dc.index.ToString()));
                }
                NextPlayerSeat.DiscardedDcIndex = leastUsefulCard.dc.index;
                dealerCards.Remove(leastUsefulCard);
                waste.PushCard(leastUsefulCard, false, false, false, true);

                IncrementNextPlayerIdx();
                if (NextPlayerSeat.IsComputer)
                {
                    yield return NextPlayersTurn();
                } else if (nextPlayerIdx == myPlayerIdx)
                {
                    MyTurn();
                } else if (pvp)
                {
                    // For a remote human seat only the text changes locally, and the peer is told
                    // its turn has come.
                    instructionsText.text = "Wait for " + NextPlayerSeat.Player.DisplayName; SendRealtimePokerHandMsg(new PokerHandMessage((int)PVP_CMDS.NEXT_PLAYER, nextPlayerIdx, null));
                }
            }
        } else
        {
            // For a human seat only NEXT_PLAYER is sent; nothing is played locally.
            SendRealtimePokerHandMsg(new PokerHandMessage((int)PVP_CMDS.NEXT_PLAYER, nextPlayerIdx, null));
        }
    }

    /// <summary>
    /// Starts the local turn in RAISES, shows Stay and hints the stack and waste only when they
    /// hold cards, so only piles that can be drawn from are marked.
    /// </summary>
    void MyTurn ()
    {
        currentState = State.RAISES;
        uiButtonStay.SetActive(true);

        SetInstruction("Draw a card or stay");

        if (stack.HasCards())
        {
            stack.ShowHint();
        }

        if (waste.HasCards())
        {
            waste.ShowHint();
        }
    }

    void FinalizeResults()
    {

    }

    /// <summary>
    /// Advances the turn in fixed order and wraps: from 3 it goes back to 0.
    /// </summary>
    void IncrementNextPlayerIdx()
    {
        nextPlayerIdx++;
        if (nextPlayerIdx >= (int)numPlayers)
        {
            nextPlayerIdx = 0;
        }
    }

    /// <summary>
    /// Shows the waiting panel with a whole-number percent when the value is above zero, so 42.7
    /// shows as 42%; zero or the default -1 clears the text.
    /// </summary>
    protected override void ShowWaitScreen(float percent = -1)
    {
        uiWaitingForMatch.SetActive(true);
        if (percent > 0)
        {
            uiMatchLoadingProgressText.text = (int)percent + "%";
        } else
        {
            uiMatchLoadingProgressText.text = String.Empty;
        }
    }

    protected override void OnMatchStarted()
    {
        uiWaitingForMatch.SetActive(false);
    }

    protected override void OnMatchStartFailed()
    {
        uiWaitingForMatch.SetActive(false);
        Debug.LogError("Failed to start match");
    }
}
