/*
 * Runs a FreeCell game in a Unity scene as a persistent singleton: it builds four foundations,
 * eight tableau piles, four free cells and 52 cards, lays them out for portrait or landscape
 * screens, deals a numbered solver deal, and tracks score, moves and play time. Each user move
 * arrives as a CARD_MOVED event and is mirrored into a FreecellSolver.GameState that is pushed on
 * a stack. SyncToGameState then moves any cards that the solver state already places on
 * foundations, and undo pops the stack. Hints come from a solver that UpdateGame starts on a
 * background thread after an idle period; the first pending hint is highlighted, then dropped or
 * discarded depending on whether the next move follows it. Restart only resets state and clears
 * dealt, so the next UpdateGame starts the Deal coroutine; a win waits for auto-pushing to finish
 * and then hands all cards to the rotator.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Threading;
using System.Xml.Linq;
using System.Linq;
using System;

public class SLFreecell : SLGame{
    //singleton support
    private static SLFreecell instance;

    /// <summary>
    /// Shows the solver state's Description; it is updated after each mirrored user move, on undo,
    /// and once dealing completes.
    /// </summary>
    public Text diagramText;

    //freecell open slots
    public int openFreeCells = 4;

    //layout
    private float z = 0;
    /// <summary>
    /// Subtracted from the camera distance of 10 in both layouts, so a larger value puts the layout
    /// plane closer to the camera.
    /// </summary>
    public float padding = 0; 
    /// <summary>
    /// Set only at the end of Initialize; Update and UpdateGame do nothing until then.
    /// </summary>
    private bool initialized = false;
    /// <summary>
    /// Set by Destroy and never cleared in this class, so after Destroy, Update skips both layout
    /// checks and game updates.
    /// </summary>
    private bool destroying = false;
    public GameObject sceneRoot;
    public USDynamicContainer dynamicContainerPrefab;

    /// <summary>
    /// Grid cell size in world units; Layout and LandscapeLayout derive the card size from it.
    /// </summary>
    private float cellWidth = 0;
    private float cellHeight = 0;

    private float cardWidth = 0;
    private float cardHeight = 0;

    /// <summary>
    /// Portrait Layout recomputes this as the height left under one card row, divided by 13.
    /// </summary>
    public float tableauSpacing = 0;

    List<USDynamicContainer> freeCells = new List<USDynamicContainer>();
    List<USDynamicContainer> tableau = new List<USDynamicContainer>();
    List<USDynamicContainer> foundations = new List<USDynamicContainer>();
    /// <summary>
    /// Holds every container in creation order: four foundations, then eight tableau piles, then
    /// four free cells. OnCardDoubleTapped scans in this order, so an accepting foundation is
    /// always found before any pile or free cell.
    /// </summary>
    List<USDynamicContainer> allContainers = new List<USDynamicContainer>();

    /// <summary>
    /// The foundations list keeps these in Hearts, Spades, Diamonds, Clubs order, and both layouts
    /// place them by these fields.
    /// </summary>
    private USDynamicContainer hearts;
    private USDynamicContainer spades;
    private USDynamicContainer diamonds;
    private USDynamicContainer clubs;

    //rows and cols
    private int rows = 8;
    /// <summary>
    /// Eight tableau piles; in portrait this is also the number of top-row slots (four free cells
    /// plus four foundations).
    /// </summary>
    private int cols =  8;

    /// <summary>
    /// World-space size from the last layout; a non-forced layout call with the same size returns
    /// early.
    /// </summary>
    private float lastWidth = 0f;
    private float lastHeight = 0f;
    /// <summary>
    /// Width left over after cols cards, split evenly to center the portrait rows. Only portrait
    /// Layout assigns it; LandscapeLayout reads whatever value was last assigned.
    /// </summary>
    private float sidePadding = 0f;

    /// <summary>
    /// Last seen screen size and orientation; Update compares them every frame to detect a change
    /// and rerun Layout.
    /// </summary>
    private int screenWidth;
    private int screenHeight;

    private ScreenOrientation orientation;

    //card management
    List<USAnimatableCard> deck = new List<USAnimatableCard>();
    /// <summary>
    /// All 52 cards in creation order: suits in USFace enum order, each suit in USValue order.
    /// </summary>
    List<USAnimatableCard> allCards = new List<USAnimatableCard>();
    /// <summary>
    /// Per-suit card lists in USValue order. CardsToBeSynched expects index i to hold the card that
    /// follows i cards on that suit's foundation, so each list must stay rank ascending.
    /// </summary>
    Dictionary<USFace, List<USAnimatableCard>> cardSuitLookup = new Dictionary<USFace, List<USAnimatableCard>>();
    /// <summary>
    /// Maps each solver card id from CardUtil.ParseCard to its scene card, so solver cascades and
    /// hint actions can be turned into scene cards.
    /// </summary>
    Dictionary<int, USAnimatableCard> solverCards = new Dictionary<int, USAnimatableCard>();
    Dictionary<USFace, USDynamicContainer> foundationLookupBySuit = new Dictionary<USFace, USDynamicContainer>();

    public USAnimatableCard animatableCardPrefab;
    /// <summary>
    /// Assigned outside this class; while it is non-null, UpdateGame pulses every container that
    /// accepts it.
    /// </summary>
    public static USAnimatableCard draggingCard;

    /// <summary>
    /// A false dealt makes the next UpdateGame start Deal. dealing stays true until Deal finishes,
    /// and meanwhile OnCardMoved ignores events and no hints are scheduled.
    /// </summary>
    private bool dealt = false;
    private bool dealing = true;
    private int numDealCards = 1;
    /// <summary>
    /// Time.time when dealing completed; OnGUI measures play time from this moment.
    /// </summary>
    private float dealtTime = 0;
    private float playTime = 0;
    private string playTimeFormatted;
    /// <summary>
    /// Starts at -1, so the Restart run by Initialize brings it to 0. Every Restart adds one, and a
    /// win sets it back to -1.
    /// </summary>
    int losingStreak = -1;

    //Win/Loose variables
    int moves = 0;
    int score = 0;

    int _numCardsOnFoundation = 0;
    /// <summary>
    /// Each change is mirrored into USData under numCardsOnFoundation; assigning the current value
    /// writes nothing. TestWin treats exactly 52 as a win.
    /// </summary>
    int numCardsOnFoundation{
        get{
            return _numCardsOnFoundation;
        }
        set{
            if(_numCardsOnFoundation != value){
                _numCardsOnFoundation = value;
                USData.instance.SetValue("numCardsOnFoundation", value.ToString(), true);
            }
        }
    }

    bool _won = false;
    /// <summary>
    /// Uses the same write-on-change pattern. While it is true, UpdateGame and OnGUI return at
    /// once.
    /// </summary>
    bool won{
        get{
            return _won;
        }
        set{
            if(_won != value){
                _won = value;
                USData.instance.SetValue("won", value.ToString(), true);
            }
        }
    }

    bool _impossible = false;
    /// <summary>
    /// Reset to false by Restart and Destroy, and passed into the win event.
    /// </summary>
    bool impossible{
        get{
            return _impossible;
        }
        set{
            if(_impossible != value){
                _impossible = value;
                USData.instance.SetValue("impossible", value.ToString(), true);
            }
        }
    }


    //freecell auto hint solver
    public int autoHintWaitTime = 3;

    /// <summary>
    /// Current solver state. The bottom of gameStateStack is the state generated in Deal, and after
    /// each mirrored move or undo the top equals gameState.
    /// </summary>
    private FreecellSolver.GameState gameState;
    private Stack<FreecellSolver.GameState> gameStateStack = new Stack<FreecellSolver.GameState>();
    Dictionary<USColor, Shader> shaders = new Dictionary<USColor, Shader>(); // Card shaders
    public SLRotator rotator;

    List<SLEvents.CardMove> movesMade = new List<SLEvents.CardMove>();

    /// <summary>
    /// The hint solver, and the thread that runs its Solve method; StopHintThreadCR aborts that
    /// thread if it is still alive.
    /// </summary>
    FreecellSolver.SolverThread solverHint;

    Thread solverThreadHint;

    /// <summary>
    /// Non-null while SolveCR runs; UpdateGame schedules no hints during that time.
    /// </summary>
    IEnumerator solverCr;

    /// <summary>
    /// Non-null while a hint search is running. UpdateGame starts a new search only when this is
    /// null and no hints are held.
    /// </summary>
    IEnumerator startHintThreadCR;

    /// <summary>
    /// Solver actions still to play, with the current one at index 0. Null means none are computed;
    /// OnCardMoved and UpdateGame turn an empty list into null.
    /// </summary>
    List<FreecellSolver.SolverAction> hints;
    USAnimatableCard lastCardHinted = null;
    /// <summary>
    /// True once the first hint has been highlighted; HideAllHints clears it.
    /// </summary>
    bool highlighting = false;

    /// <summary>
    /// Set when the solver returns no actions, so UpdateGame does not start a new search every
    /// frame; the next card move outside dealing clears it.
    /// </summary>
    bool hintSystemWaitForMove = false;
    /// <summary>
    /// Set by OnRequestHint to skip the idle wait; cleared when a move arrives while hints are
    /// held.
    /// </summary>
    bool showNextHintImmediately = false;

    /// <summary>
    /// Seconds since epoch of the last move or of the end of the deal; the idle wait for automatic
    /// hints counts from here.
    /// </summary>
    private int lastMoveMadeTime = 0;

    IEnumerator syncToGameStateCR;

    /// <summary>
    /// Double-tap cycling state: the card last double-tapped, the targets found for it, and the
    /// index of the next target to try on a repeat double-tap.
    /// </summary>
    USAnimatableCard lastCardDoubleTapped = null;
    List<USDynamicContainer> lastCardPossibleContainers = new List<USDynamicContainer>();
    int lastCardPossibleContainersIndex = 0;

    /// <summary>
    /// Non-null while AutoPushToFoundationsCR runs; WinCR and PushToRotator wait for it to become
    /// null.
    /// </summary>
    IEnumerator autoPushToFoundationsCR;

    //Singleton Support Pre Awake - Awake Being 1st
    protected override void Awake(){
        gameMode = GameMode.FREECELL;
        // The first instance survives scene loads and builds the board; any later instance
        // destroys its own game object. instance is assigned only after Initialize returns, so
        // during Initialize it is still null.
        if (instance == null){
            base.Awake();
            DontDestroyOnLoad(gameObject);
            Initialize();
            instance = this;
        }else{
            Destroy(gameObject);
        }
    }

    void Update(){
        if(destroying){
            return;
        }
        if(!initialized){
            return;
        }

        // On any change in size or orientation, Layout runs; the orientation event fires only when
        // the orientation itself changed. Layout returns early if the world-space size turns out
        // the same.
        if(orientation != Screen.orientation || screenWidth != Screen.width || screenHeight != Screen.height){
            Debug.Log("Res changed, performing layout " + Screen.orientation);
            screenWidth = Screen.width;
            screenHeight = Screen.height;
            if(orientation != Screen.orientation){
                orientation = Screen.orientation;
                USEventManager.TriggerEvent(SLEvents.SCREEN_ORIENTATION_CHANGED);
            }
            Layout();
        }

        UpdateGame();
    }

    /// <summary>
    /// Instantiates a container under sceneRoot and registers it in allContainers, so the call
    /// order in Initialize fixes the scan order used elsewhere. The index field is what hint
    /// matching compares against solver pile and cell indices.
    /// </summary>
    private USDynamicContainer CreateContainer(string name, string tag, int index){
        USDynamicContainer container = Instantiate(dynamicContainerPrefab);
        container.transform.parent = sceneRoot.transform;

        container.name = name;
        container.tag = tag;
        container.index = index;
        allContainers.Add(container);

        return container;
    }

    public void Initialize(){

        screenWidth = Screen.width;
        screenHeight = Screen.height;
        orientation = Screen.orientation;

        //Setup foundations
        hearts = CreateContainer("Hearts", "Foundation", 0);
        hearts.face = USFace.Heart;
        foundations.Add(hearts);
        foundationLookupBySuit.Add(USFace.Heart, hearts);

        spades = CreateContainer("Spades", "Foundation", 1);
        spades.face = USFace.Spade;
        foundations.Add(spades);
        foundationLookupBySuit.Add(USFace.Spade, spades);

        diamonds = CreateContainer("Diamonds", "Foundation", 2); ;
        diamonds.face = USFace.Diamond;
        foundations.Add(diamonds);
        foundationLookupBySuit.Add(USFace.Diamond, diamonds);

        clubs = CreateContainer("Clubs", "Foundation", 3); ;
        clubs.face = USFace.Club;
        foundations.Add(clubs);
        foundationLookupBySuit.Add(USFace.Club, clubs);

        //Setup tableau
        for (int c = 0; c < cols ; c++){
            USDynamicContainer pile = CreateContainer("Pile " + c, "Tableau", c);
            tableau.Add(pile);
        }

        //Setup freecell
        for (int c = 0; c < 4 ; c++){
            USDynamicContainer freeCell = CreateContainer("Freecell " + c, "Freecell", c);
            freeCells.Add(freeCell);
        }

        screenWidth = Screen.width;
        screenHeight = Screen.height;

        AddEventListeners();

        // Creates one card per suit and value, records its solver id, and groups the cards by
        // suit.
        foreach(USFace face in Enum.GetValues(typeof(USFace))){

            List<USAnimatableCard> suitedCards = new List<USAnimatableCard>();

            foreach(USValue value in Enum.GetValues(typeof(USValue))){
                USAnimatableCard animatableCard = Instantiate(animatableCardPrefab);
                animatableCard.name = "Animatable Card";

                animatableCard.GetComponentInChildren<USCard>().SetCardFace(face, value);

                //Setup algorithmic solver card
                char suit = '.';

                // Builds the solver's text form of the card: the suit letter, then the rank. For
                // example, the ten of hearts becomes "hT" and the ace of spades "sA"; ranks
                // without a letter use the enum's integer value as text.
                switch(face){
                    case USFace.Heart:
                        suit = 'h';
                        break;
                    case USFace.Club:
                        suit = 'c';
                        break;
                    case USFace.Spade:
                        suit = 's';
                        break;
                    case USFace.Diamond:
                        suit = 'd';
                        break;
                }

                string rank = ".";

                switch(value){
                    case USValue.Ace:
                        rank = "A";
                        break;
                    case USValue.Jack:
                        rank = "J";
                        break;
                    case USValue.Queen:
                        rank = "Q";
                        break;
                    case USValue.King:
                        rank = "K";
                        break;
                    case USValue.Ten:
                        rank = "T";
                        break;
                    default:
                        rank = ((int)value).ToString();
                        break;
                }

                // The id is kept in both directions: solverCards maps the id to the card, and the
                // card stores its id for building solver locations.
                int id = FreecellSolver.CardUtil.ParseCard(suit + string.Empty + rank);
                solverCards[id] = animatableCard;
                animatableCard.freeCellSoverId = id;

                allCards.Add(animatableCard);
                // Cards start face up here; Deal turns them face down and then face up again.
                animatableCard.card.FlipUp();
                suitedCards.Add(animatableCard);
            }
            cardSuitLookup.Add(face, suitedCards);
        }

        // Restart only resets state and clears dealt; the actual deal starts in the first
        // UpdateGame after initialized is set.
        Restart();
        Layout(true);
        initialized = true;
    }

    /// <summary>
    /// Each registration has a matching StopListening in RemoveEventListeners; a listener added
    /// here without its counterpart stays attached after Destroy.
    /// </summary>
    private void AddEventListeners(){
        USEventManager.StartListening("FreecellToTableau", OnFreecellToTableau);
        USEventManager.StartListening("TableauToTableau", OnTableauToTableau);
        USEventManager.StartListening("FreecellToFoundation", OnFreecellToFoundation);
        USEventManager.StartListening("TableauToFoundation", OnTableauToFoundation);
        USEventManager.StartListening("FoundationToTableau", OnFoundationToTableau);
        USEventManager.StartListening("FoundationToFreecell", OnFoundationToFreecell);
        USEventManager.StartListening(SLEvents.CARD_MOVED, OnCardMoved);
        USEventManager.StartListening(SLEvents.CARD_DOUBLE_TAPPED, OnCardDoubleTapped);
        USEventManager.StartListening(SLEvents.CARD_TAPPED, OnCardTapped);
        USEventManager.StartListening(SLEvents.UNDO, OnUndo);
        USEventManager.StartListening(SLEvents.REQUEST_RESTART, Restart);
        USEventManager.StartListening(SLEvents.REQUEST_HINT, OnRequestHint);
    }

    private void RemoveEventListeners(){
        USEventManager.StopListening("FreecellToTableau", OnFreecellToTableau);
        USEventManager.StopListening("TableauToTableau", OnTableauToTableau);
        USEventManager.StopListening("FreecellToFoundation", OnFreecellToFoundation);
        USEventManager.StopListening("TableauToFoundation", OnTableauToFoundation);
        USEventManager.StopListening("FoundationToTableau", OnFoundationToTableau);
        USEventManager.StopListening("FoundationToFreecell", OnFoundationToFreecell);
        USEventManager.StopListening(SLEvents.CARD_MOVED, OnCardMoved);
        USEventManager.StopListening(SLEvents.CARD_DOUBLE_TAPPED, OnCardDoubleTapped);
        USEventManager.StopListening(SLEvents.CARD_TAPPED, OnCardTapped);
        USEventManager.StopListening(SLEvents.UNDO, OnUndo);
        USEventManager.StopListening(SLEvents.REQUEST_RESTART, Restart);
        USEventManager.StopListening(SLEvents.REQUEST_HINT, OnRequestHint);
    }

    /// <summary>
    /// Resets the persisted flags, unsubscribes from events, stops auto-pushing and the rotator,
    /// and reparents every card to sceneRoot so that no card stays under a container.
    /// </summary>
    public override void Destroy(){
        destroying = true;
        won = false;
        impossible = false;
        numCardsOnFoundation = 0;
        RemoveEventListeners();
        StopAutoPushingToFoundations();
        rotator.StopPushingToRotator();
        foreach(USAnimatableCard card in allCards){
            card.transform.parent = sceneRoot.transform;
        }
    }

    private void OnCardMoved(object cardMoveObj){
        // Deal moves cards as well; those moves are ignored, so they add no moves and change no
        // solver state.
        if(dealing){
            return;
        }

        hintSystemWaitForMove = false;

        StopHintThreadCR();
        HideAllHints();

        SLEvents.CardMove cardMove = (SLEvents.CardMove)cardMoveObj;
        // Counts every normal move and every undo that is not a side effect; in other words, only
        // side-effect undos are not counted.
        bool shouldMoveCount = (cardMove.IsUndo && !cardMove.Undo.isSideEffect) || !cardMove.IsUndo;

        if(shouldMoveCount){
            moves++;
        }

        // openFreeCells is tracked only from tags. A move from one free cell to another takes one
        // and frees one, so the count stays.
        if(cardMove.To.tag == "Freecell"){
            openFreeCells--;
        }
        if(cardMove.From.tag == "Freecell"){
            openFreeCells++;
        }

        // Only forward moves are mirrored into the solver. Undo is handled by OnUndo popping the
        // stack, and auto moves, such as those made by SyncToGameState, are recorded with the undo
        // manager instead.
        if(!cardMove.IsUndo){

            if(!cardMove.IsAuto){
                // Free-cell and foundation locations are keyed by the card's solver id; cascade
                // locations use the pile index plus the card's NumChildren value.
                FreecellSolver.Location to = LocationFromDc(cardMove.To, cardMove.Card);
                to.PopCount = 0;

                FreecellSolver.Location from = LocationFromDc(cardMove.From, cardMove.Card);

                // For a cascade target the count is cardMove.Count, so a multi-card move is
                // mirrored as a single move; every other target moves one card. For all three
                // target areas, the source's PopCount is cleared.
                int count = 1;
                switch(to.Area){
                    case FreecellSolver.Area.Cascade:
                        from.PopCount = 0;
                        count = (cardMove.Count == 1) ? 1 : cardMove.Count;
                    break;
                    case FreecellSolver.Area.SwapCell:
                        from.PopCount = 0;
                    break;
                    case FreecellSolver.Area.Foundation:
                        from.PopCount = 0;
                    break;
                }

                FreecellSolver.Move move = new FreecellSolver.Move(from, to, count);

                // Derives the next solver state, makes it current and pushes it, which keeps the
                // stack top equal to gameState for OnUndo.
                FreecellSolver.GameState newState = gameState.CreateChildState(move);
                gameStateStack.Push(newState);
                gameState = newState;

                diagramText.text = newState.Description;

                // The new state may already place cards on foundations; SyncToGameState moves the
                // matching scene cards there.
                SyncToGameState();
            }else{
                SLUndoManager.instance.Push(new SLUndo(cardMove.From, cardMove.Card), true);
            }
        }

        // Any move, including undo and auto moves, restarts the idle timer for automatic hints.
        lastMoveMadeTime = USConstants.secondsSinceEpoch;

        //Hint move made
        if(hints != null){
            // A hint list that is already used up is dropped here.
            if(hints.Count == 0){
                hints = null;
            }else if(hints.Count > 0){
                
                bool move_made = false;

                showNextHintImmediately = false;

                FreecellSolver.SolverAction sa = hints[0];

                //Did user follow the hint?
                switch(sa.Type){

                    case FreecellSolver.SolverActionType.MOVE_AREAS:
                        if(FollowedHintMoveAreas(sa, cardMove)){
                            move_made = true;
                        }
                        break;
                    case FreecellSolver.SolverActionType.MOVE_CASCADES:
                        if(FollowedHintMoveCascades(sa, cardMove)){
                            move_made = true;
                        }
                        break;
                    case FreecellSolver.SolverActionType.TO_FREECELL:
                        if(FollowedHintMoveToFreecell(sa, cardMove)){
                            move_made = true;
                        }
                        break;
                }

                // If the move followed the first hint, that hint is removed and the next one
                // becomes current. Any other move discards all hints, and UpdateGame later
                // searches again from the new state.
                if(move_made){
                    hints.RemoveAt(0);
                }else{
                    hints = null;
                }
            }
        }
    }

    /// <summary>
    /// True when the source and target containers match the hint's areas and indices. Foundation
    /// indices are not compared, so a move to or from any foundation counts when the hint uses that
    /// area.
    /// </summary>
    private bool FollowedHintMoveAreas(FreecellSolver.SolverAction hint, SLEvents.CardMove cardMove){
        FreecellSolver.SolverActionMoveBetweenAreas move = (FreecellSolver.SolverActionMoveBetweenAreas)hint;
        return  (
                move.SourceArea == FreecellSolver.Area.Foundation 
                ||
                cardMove.From.index == move.From
            ) && 
            TagEqualsArea(cardMove.From, move.SourceArea) && (
                move.TargetArea == FreecellSolver.Area.Foundation 
                ||
                cardMove.To.index == move.To
            ) && 
            TagEqualsArea(cardMove.To, move.TargetArea);
    }

    /// <summary>
    /// Compares only the pile indices and the card count, not the container tags.
    /// </summary>
    private bool FollowedHintMoveCascades(FreecellSolver.SolverAction hint, SLEvents.CardMove cardMove){
        FreecellSolver.SolverActionMoveBetweenCascades move = (FreecellSolver.SolverActionMoveBetweenCascades)hint;
        return cardMove.From.index == move.From && cardMove.To.index == move.To && cardMove.Count == move.NumCards;
    }

    /// <summary>
    /// Only the source pile index is checked, so a move into any free cell counts as following the
    /// hint.
    /// </summary>
    private bool FollowedHintMoveToFreecell(FreecellSolver.SolverAction hint, SLEvents.CardMove cardMove){
        FreecellSolver.SolverActionToFreeCell move = (FreecellSolver.SolverActionToFreeCell)hint;
        return cardMove.From.index == move.CascadeIndex && cardMove.From.tag == "Tableau" && cardMove.To.tag == "Freecell";
    }

    /// <summary>
    /// Maps solver areas to container tags: Cascade to Tableau, SwapCell to Freecell, Foundation to
    /// Foundation. Any other area never matches.
    /// </summary>
    private bool TagEqualsArea(USDynamicContainer dc, FreecellSolver.Area area){
        switch(area){
            case FreecellSolver.Area.Cascade:
                return dc.tag == "Tableau";
            case FreecellSolver.Area.SwapCell:
                return dc.tag == "Freecell";
            case FreecellSolver.Area.Foundation:
                return dc.tag == "Foundation";
            default:
                return false;
        }
    }

    /// <summary>
    /// Any tag other than Freecell or Foundation is treated as a cascade.
    /// </summary>
    private FreecellSolver.Location LocationFromDc(USDynamicContainer dc, USAnimatableCard card){
        switch(dc.tag){
            case "Freecell":
                return new FreecellSolver.Location(FreecellSolver.Area.SwapCell, card.freeCellSoverId);
            case "Foundation":
                return new FreecellSolver.Location(FreecellSolver.Area.Foundation, card.freeCellSoverId);
            default:
                return new FreecellSolver.Location(FreecellSolver.Area.Cascade, dc.index, card.NumChildren());
        }
    }

    private void OnCardDoubleTapped(object cardObj){
        USAnimatableCard card = (USAnimatableCard)cardObj;
        // A repeat double-tap on the same card, with targets stored, cycles through those targets:
        // the card goes to the next stored container, the index wraps to 0 past the end, and the
        // search below is skipped.
        if(card == lastCardDoubleTapped && lastCardPossibleContainers.Count > 0){
            if(lastCardPossibleContainers.Count > 0){

                if(lastCardPossibleContainersIndex > lastCardPossibleContainers.Count - 1){
                    lastCardPossibleContainersIndex = 0;
                }

                lastCardPossibleContainers[lastCardPossibleContainersIndex].PushCard(card, false, false, false, true);
                lastCardPossibleContainersIndex++;
                return;
            }
        }else{
            lastCardDoubleTapped = card;
            lastCardPossibleContainers = new List<USDynamicContainer>();
            lastCardPossibleContainersIndex = 0;
        }

        bool didFoundation = false;
        bool didHint = false;

        List<USDynamicContainer> matches = new List<USDynamicContainer>();

        USAnimatableCard parent = card.GetParent();

        // isTail is true when the card has no parent or continues a run on its parent (parent one
        // rank higher, opposite color). Only then is the card's own pile added as a target, so
        // cycling can bring the card back.
        bool isTail = parent == null || (parent.Rank == card.Rank + 1 && parent.card.color != card.card.color);

        FreecellSolver.SolverAction sa = null;
        if(hints != null && hints.Count > 0){
            sa = hints[0];
        }

        // At most one free cell is offered: the scan skips free cells once one accepting cell is
        // found, and skips them from the start when the card is already in a free cell.
        bool freecellFound = card.dc.tag == "Freecell";

        // Likewise, only the first accepting empty pile is offered, and none at all when the card
        // has no parent.
        bool foundEmptyTableau = parent == null;

        foreach(USDynamicContainer dc in allContainers){

            if(dc.tag == "Freecell" && freecellFound){
                continue;
            }

            if(dc.Accepts(card)){

                // Foundations come first in allContainers, so an accepting foundation takes the
                // card and ends the scan.
                if(dc.tag == "Foundation"){
                    MoveToFoundation(dc, card);
                    didFoundation = true;
                    break;
                }else if(
                    sa != null && hints != null &&
                    TagEqualsArea(card.dc, sa.SourceArea) && 
                    TagEqualsArea(dc, sa.TargetArea)
                ){
                    // When the first pending hint names this card's source and target areas, and
                    // also the pile indices unless the target is a foundation, the card follows
                    // that hint directly.
                    if(
                        sa.TargetArea == FreecellSolver.Area.Foundation
                        ||
                        (card.dc.index == sa.From && dc.index == sa.To)
                    ){
                        dc.PushCard(card, false, false, false, true);
                        didHint = true;
                        matches.Add(dc);
                        break;
                    }
                }
                // An accepting empty tableau pile is added only once; non-empty piles and free
                // cells are added whenever they accept the card.
                if(!dc.HasCards() && !foundEmptyTableau && dc.tag == "Tableau"){
                    matches.Add(dc);
                    foundEmptyTableau = true;
                }else if(dc.HasCards() || dc.tag != "Tableau"){
                    matches.Add(dc);
                }
                if(dc.tag == "Freecell"){
                    freecellFound = true;
                }
            }
        }

        if(isTail && matches.Count > 0){//animates card going back to original spot
            matches.Add(card.dc);
        }

        if(!didFoundation && !didHint && matches.Count == 0){//raise card
            card.card.Shake();
        }else if(!didFoundation && !didHint && matches.Count > 0){//move card

            // Containers holding more cards sort first, so the card goes to the fullest accepting
            // container. For example, matches with 3, 0 and 5 cards end up in the order 5, 3, 0.
            matches.Sort((USDynamicContainer x, USDynamicContainer y) => {
                return -1 * x.NumCards().CompareTo(y.NumCards());
            });

            USDynamicContainer first = matches[0];

            // If the only candidate is the container the card is already in, nothing moves.
            if(matches.Count == 1 && first == card.dc){
                card.card.Shake();
                return;
            }

            // With several candidates, the list is kept for cycling and the index becomes 1 for
            // the next double-tap. If the fullest candidate is the card's own pile, the second
            // candidate is used now and the index becomes 2.
            if(matches.Count > 1){
                lastCardPossibleContainers = matches;
                lastCardPossibleContainersIndex++;

                if(first == card.dc){
                    first = matches[1];
                    lastCardPossibleContainersIndex++;
                }
            }

            first.PushCard(card, false, false, false, true);
        }
    }

    private void OnCardTapped(object cardObj){
        USAnimatableCard card = (USAnimatableCard)cardObj;
    }

    /// <summary>
    /// Fires CardPlace before the push, and passes isAuto as both the second and the third flag to
    /// PushCard.
    /// </summary>
    private void MoveToFoundation(USDynamicContainer foundation, USAnimatableCard card, bool isAuto = false){
        USEventManager.TriggerEvent("CardPlace");
        foundation.PushCard(card, false, isAuto, isAuto, true);
        card.card.DropFoundation();
    }

    public void Layout(bool forceLayout = false){

        // Landscape layout is used when settings force it or the device is in either landscape
        // orientation; any other orientation value uses the portrait layout below.
        if(USData.instance.ForceLandscape || Screen.orientation == UnityEngine.ScreenOrientation.LandscapeLeft || Screen.orientation == UnityEngine.ScreenOrientation.LandscapeRight){
            LandscapeLayout(forceLayout);
            return;
        }

        float dist = 10 - padding;

        // Layout works on the world x/z plane at a distance of 10 - padding from the camera; z
        // plays the role of screen height.
        bottomLeft = cam.ScreenToWorldPoint(new Vector3(0, 0, dist));//make sure there are no negative values here
        topRight = cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth, cam.pixelHeight, dist));//nor here
        // Moving the top edge down by 0.3 units shortens the usable height.
        topRight = new Vector3(topRight.x, topRight.y, topRight.z - 0.3f);//tilt table

        float width = topRight.x - bottomLeft.x;
        float height = topRight.z - bottomLeft.z;

        // A non-forced call returns early when the world size is unchanged, so a resolution change
        // that maps to the same size does no work.
        if(!forceLayout && lastWidth == width && lastHeight == height){
            return;
        }

        lastWidth = width;
        lastHeight = height;

        cellWidth = width / cols;
        cellHeight = height / rows;

        // The card fills the smaller side of the cell while keeping CARD_ASPECT_RATIO (height over
        // width). Example: width 8 and height 12 give 1 x 1.5 cells; width is the smaller side, so
        // cards are 1 wide and CARD_ASPECT_RATIO tall.
        if(cellWidth > cellHeight){
            cardHeight = cellHeight;
            cardWidth = cardHeight / USConstants.CARD_ASPECT_RATIO;
        }else{
            cardWidth = cellWidth;
            cardHeight = cardWidth * USConstants.CARD_ASPECT_RATIO;
        }

        SLLayout.instance.cardWidth = cardWidth;
        SLLayout.instance.cardHeight = cardHeight;

        // Width left after eight cards, half of it on each side; in the example above it is 0.
        sidePadding = width - (cardWidth * cols);

        //place foundations
        for(int c = 0; c < cols; c++){

            // Center of column c: half a card from the left edge, plus c card widths, plus half
            // the side padding.
            float posX = ((cardWidth / 2) + bottomLeft.x) + (c * cardWidth) + (sidePadding / 2);
            float posY = topRight.z - (cardHeight / 2);

            USDynamicContainer slot = null;

            // Top row: columns 0 to 3 hold the free cells and columns 4 to 7 the foundations, all
            // centered half a card below the top edge.
            if(c < 4){
                slot = freeCells[c];
            }

            switch(c){
                case 4:
                    slot = hearts;
                break;
                case 5:
                    slot = spades;
                break;
                case 6:
                    slot = diamonds;
                break;
                case 7:
                    slot = clubs;
                break;
            }

            if(slot != null){
                // Using CARD_THICKNESS as y places the slots just above the table plane.
                slot.transform.position = new Vector3(posX, USConstants.CARD_THICKNESS, posY);
            }
        }

        //place tableau
        float trimmedHeight = height - cardHeight;

        // Splits the height below one card row into 13 equal steps.
        tableauSpacing = trimmedHeight / 13;

        for(int c = 0; c < cols; c++){

            float posX = ((cardWidth / 2) + bottomLeft.x) + (c * cardWidth) + (sidePadding / 2);
            // Piles sit one card height below the centers of the top-row slots.
            float boxTopY = topRight.z - (1.5f * cardHeight);

            USDynamicContainer pile = tableau[c];
            pile.transform.position = new Vector3(posX, USConstants.CARD_THICKNESS, boxTopY);
        }

        // LayoutChanged fires only after every slot has its new position.
        USEventManager.TriggerEvent("LayoutChanged");
    }

    private void LandscapeLayout(bool forceLayout = false){

        Debug.Log("Performing landscape layout");

        float dist = 10 - padding;

        bottomLeft = cam.ScreenToWorldPoint(new Vector3(0, 0, dist));//make sure there are no negative values here
        topRight = cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth, cam.pixelHeight, dist));//nor here
        // In landscape the top edge moves down a full unit, compared with 0.3 in portrait.
        topRight = new Vector3(topRight.x, topRight.y, topRight.z - 1);//tilt table

        Debug.Log("BottomLeft " + bottomLeft + " ,TopRight=" + topRight);

        float width = topRight.x - bottomLeft.x;
        float height = topRight.z - bottomLeft.z;

        if(!forceLayout && lastWidth == width && lastHeight == height){
            return;
        }

        lastWidth = width;
        lastHeight = height;

        // cellWidth is a twelfth of the width: pile c goes c + 2 card widths from the left edge,
        // free cells go in column 0, and foundations in column 10. Card width equals cellWidth,
        // and height follows the aspect ratio.
        cellWidth = width / (cols + 4);
        cellHeight = height / rows;

        cardWidth = cellWidth;
        cardHeight = cardWidth * USConstants.CARD_ASPECT_RATIO;

        SLLayout.instance.cardWidth = cardWidth;
        SLLayout.instance.cardHeight = cardHeight;

        //tableau
        for(int c = 0; c < cols; c++){

            // Each pile's top sits at the top edge.
            float posX = bottomLeft.x + ((c + 2) * cardWidth);
            float boxTopY = topRight.z;

            USDynamicContainer pile = tableau[c];
            pile.transform.position = new Vector3(posX, USConstants.CARD_THICKNESS, boxTopY);
        }

        //freecell & foundations
        for(int c = 0; c < cols; c++){

            // Free cells stack down the leftmost column, one card height apart, starting at the
            // top edge.
            float posX = (cardWidth / 2) + bottomLeft.x + (sidePadding / 2);
            float posY = topRight.z - (c * cardHeight);

            USDynamicContainer slot = null;

            if(c < 4){
                slot = freeCells[c];
            }else{
                // For the foundations, (c - 1) card heights down plus 3 back up gives c - 4
                // heights, so they line up row by row with the free cells; for example, c = 5
                // lands one card height below the top. The cases below also shift x right by 2 + 8
                // card widths.
                posY = topRight.z - ((c - 1) * cardHeight);
            }

            switch(c){
                case 4:
                    slot = hearts;
                    posX += (cardWidth * 2) + (cols * cardWidth);
                    posY += (cardHeight * 3);
                break;
                case 5:
                    slot = spades;
                    posX += (cardWidth * 2) + (cols * cardWidth);
                    posY += (cardHeight * 3);
                break;
                case 6:
                    slot = diamonds;
                    posX += (cardWidth * 2) + (cols * cardWidth);
                    posY += (cardHeight * 3);
                break;
                case 7:
                    slot = clubs;
                    posX += (cardWidth * 2) + (cols * cardWidth);
                    posY += (cardHeight * 3);
                break;
            }
            // Every c from 0 to 7 assigns a slot, so slot is never null here.
            slot.transform.position = new Vector3(posX, USConstants.CARD_THICKNESS, posY);
        }

        USEventManager.TriggerEvent("LayoutChanged");
    }

    /// <summary>
    /// Joins face:value integer pairs with commas, in allCards order. For example, two cards with
    /// face 0 and values 1 and 2 give "0:1,0:2".
    /// </summary>
    public string ShuffleToString(){

        string url = string.Empty;
        bool first = true;
        foreach(USAnimatableCard card in allCards){
            if(!first)
                url += ",";
            url += ((int)card.card.face) + ":" + ((int)card.card.value);
            first = false;
        }

        return url;
    }

    /// <summary>
    /// Each card contributes its value as two digits (zero-padded below 10), followed by its face
    /// integer; for example, value 7 and face 2 give "072".
    /// </summary>
    public string ShuffleToKlondikeSolverString(){

        string shuffleString = string.Empty;

        for(int c = 0; c < allCards.Count; c++){
            USAnimatableCard card = allCards[c];
            shuffleString += ((int)card.card.value < 10 ? "0" : string.Empty) + ((int)card.card.value) + ((int)card.card.face);
        }

        return shuffleString;
    }

    public void Restart(){

        USEventManager.TriggerEvent(SLEvents.TOGGLE_UI_VISIBILITY_OFF);

        openFreeCells = 4;

        // Sets how many idle seconds pass before an automatic hint; an unrecognized difficulty
        // keeps the previous value.
        switch(USSettings.instance.difficulty){
            case "easy":
                autoHintWaitTime = 2;
            break;
            case "intermediate":
                autoHintWaitTime = 30;
            break;
            case "hard":
                autoHintWaitTime = 240;
            break;
        }

        // The stack is emptied here; Deal pushes the newly generated state as its base.
        gameStateStack = new Stack<FreecellSolver.GameState>();
        impossible = false;
        hintSystemWaitForMove = false;
        StopHintThreadCR();
        StopSyncToGameState();

        hints = null;
        movesMade = new List<SLEvents.CardMove>();
        StopSolver();

        StopAutoPushingToFoundations();
        // Deal is started by name in UpdateGame, so it has to be stopped by name as well.
        StopCoroutine("Deal");

        rotator.StopPushingToRotator();

        SLUndoManager.instance.Reset();

        USEventManager.TriggerEvent(SLEvents.REQUEST_AD);

        // Checked before moves and won are reset: an unfinished game with at least one move is
        // reported as lost.
        if(!won && moves > 0){
            USEventManager.TriggerEvent(SLEvents.GAME_LOST);
        }

        won = false;

        playTime = 0;
        playTimeFormatted = null;

        foreach(USDynamicContainer dc in allContainers){
            dc.Show(true);
        }

        HideAllHints();
        rotator.gameObject.SetActive(false);

        USEventManager.TriggerEvent("DealingStarted");

        numCardsOnFoundation = 0;
        // Incremented on every Restart, including the one run from Initialize.
        losingStreak++;
        score = 0;
        moves = 0;

        // Leaving dealt false makes the next UpdateGame start a new Deal.
        dealt = false;
        dealing = true;
    }

    private void UpdateGame(){

        if(!initialized){
            return;
        }

        if(won){
            return;
        }

        // Runs once per Restart: dealt becomes true here, so Deal is started only once.
        if(!dealt){
            dealing = true;
            dealt = true;

            USEventManager.TriggerEvent("DealCards");
            StartCoroutine("Deal");
        }

        // While a card is being dragged, every container that accepts it pulses; otherwise all
        // pulses are stopped every frame.
        if(draggingCard != null){
            foreach(USDynamicContainer dc in allContainers){
                if(dc.Accepts(draggingCard)){
                    dc.PulseMatch();
                }
            }
        }else{
            foreach(USDynamicContainer dc in allContainers){
                dc.PulseStop();
            }
        }

        //Hints and auto solve
        if((USSettings.instance.hints) && !dealing && dealt && !hintSystemWaitForMove && solverCr == null){

            // Hints are scheduled only when enabled in settings, after dealing, while no full
            // solve runs, and not after a search that found nothing. The idle check uses whole
            // seconds since epoch: it passes after autoHintWaitTime seconds without a move, or at
            // once after a hint request.
            if(showNextHintImmediately || USConstants.secondsSinceEpoch - lastMoveMadeTime > autoHintWaitTime){

                if(hints != null && hints.Count == 0){
                    hints = null;
                }

                // With no hints held, a background search starts. With hints held, the first one
                // is highlighted unless difficulty equals USConstants.HARD, so on hard this path
                // never highlights anything.
                if(startHintThreadCR == null && hints == null){
                    startHintThreadCR = StartHintThreadCR();
                    StartCoroutine(startHintThreadCR);
                }else if(USSettings.instance.difficulty != USConstants.HARD){
                    if(showNextHintImmediately || USConstants.secondsSinceEpoch - lastMoveMadeTime > autoHintWaitTime){
                        if(!highlighting){
                            HighlightNextHint();
                        }
                    }
                }
            }
        }
    }

    void OnGUI(){

        if(won){
            return;
        }

        // playTime counts from dealtTime; while dealing, or before any deal, the display shows
        // 00:00.
        playTime = Time.time - dealtTime;

        // Example: 125.4 seconds gives minutes "02" and seconds "05".
        var minutes = Mathf.Floor(playTime/60).ToString("00");
        var seconds = Mathf.Floor(playTime%60).ToString("00");

        if(dealing || !dealt){
            minutes = "00";
            seconds = "00";
        }

        // The time written here is the one formatted on the previous call, because
        // playTimeFormatted is updated only after these writes.
        USData.instance.SetValue("playTimeFormatted", playTimeFormatted, true);
        USData.instance.SetValue("score", string.Empty + score, true);
        USData.instance.SetValue("moves", string.Empty + moves, true);

        playTimeFormatted = minutes+":"+seconds;
    }

    /// <summary>
    /// A move from a free cell to the tableau still checks for a win.
    /// </summary>
    private void OnFreecellToTableau(){
        TestWin();
    }

    private void OnTableauToTableau(){
        
    }

    /// <summary>
    /// Each card that reaches a foundation scores 10 and raises the count; TestWin runs after each.
    /// </summary>
    private void OnFreecellToFoundation(){
        score += 10;
        numCardsOnFoundation++;
        TestWin();
    }

    private void OnTableauToFoundation(){
        score += 10;
        numCardsOnFoundation++;
        TestWin();
    }

    /// <summary>
    /// A card leaving a foundation lowers the count but does not change the score.
    /// </summary>
    private void OnFoundationToTableau(){
        numCardsOnFoundation--;
    }

    private void OnFoundationToFreecell(){
        numCardsOnFoundation--;
    }

    /// <summary>
    /// Each hint request costs 5 points, floored at 0, and skips the idle wait.
    /// </summary>
    private void OnRequestHint(){
        score -= 5;
        if(score < 0)
            score = 0;

        showNextHintImmediately = true;
    }

    /// <summary>
    /// Each undo costs 20 points, floored at 0. The state dealt at the start is never popped, so
    /// undoing past the deal leaves the solver at that state.
    /// </summary>
    private void OnUndo(object undoObj){
        score -= 20;
        if(score < 0)
            score = 0;


        if(gameStateStack.Count > 1){
            gameStateStack.Pop();
            gameState = gameStateStack.Peek();
            diagramText.text = gameState.Description;
        }

        // Runs even when nothing was popped; it only moves cards that the current state puts on
        // foundations and that are not there yet.
        SyncToGameState();
    }

    /// <summary>
    /// Only an exact count of 52 wins; the count changes through the event handlers and
    /// SyncToGameStateCR.
    /// </summary>
    private void TestWin(){
        if(numCardsOnFoundation == 52){
            Win();
        }
    }

    /// <summary>
    /// Sets fixed statistics and calls Win directly, without the 52-card check.
    /// </summary>
    public void DevWin(){
        moves = 80;
        score = 100;
        playTime = 59;
        Win();
    }

    /// <summary>
    /// UI visibility is switched on at once; the rest of the win happens in WinCR.
    /// </summary>
    public void Win(){
        USEventManager.TriggerEvent(SLEvents.TOGGLE_UI_VISIBILITY_ON);
        StartCoroutine(WinCR());
    }

    IEnumerator WinCR(){

        // Waits until the auto-push coroutine has cleared its handle.
        while(autoPushToFoundationsCR != null){
            yield return null;
        }

        losingStreak = -1;

        won = true;

        foreach(USDynamicContainer dc in allContainers){
            dc.Show(false);
        }

        // The final score that WinEvent computes is stored in USData before the won event fires.
        SLEvents.WinEvent winEvt = new SLEvents.WinEvent(this.moves, (int)this.playTime, this.score, this.impossible);

        USData.instance.SetValue("lastWonFinalScore", winEvt.finalScore.ToString(), true);

        USEventManager.TriggerEvent(SLEvents.GAME_WON, winEvt);

        StartCoroutine(PushToRotator());
    }

    /// <summary>
    /// Keeps the handle so that WinCR and PushToRotator can wait on it.
    /// </summary>
    private void AutoPushToFoundations(){
        autoPushToFoundationsCR = AutoPushToFoundationsCR();
        StartCoroutine(autoPushToFoundationsCR);
    }

    private void StopAutoPushingToFoundations(){
        if(autoPushToFoundationsCR != null){
            StopCoroutine(autoPushToFoundationsCR);
        }
    }

    /// <summary>
    /// Each pass takes the top card of every non-empty pile, moves it to the first foundation that
    /// accepts it, and pauses after each move. The pause shrinks as foundations fill: 0.4 x (1 -
    /// n/52) seconds, e.g. 0.2 s at 26 cards. Passes repeat while any tableau pile still has cards.
    /// </summary>
    private IEnumerator AutoPushToFoundationsCR(){
        Debug.Log("Auto pushing to foundations");

        bool hasCardsLeft = false;

        do{
            hasCardsLeft = false;
            foreach(USDynamicContainer dc in tableau){
                if(dc.HasCards()){
                    USAnimatableCard item = dc.PeekCard();
                    if(item != null){
                        foreach(USDynamicContainer testDc in foundations){
                            if(testDc.Accepts(item)){
                                USEventManager.TriggerEvent("CardPlace");
                                testDc.PushCard(item, false, false, false, true);
                                item.card.DropFoundation();
                                yield return new WaitForSeconds((0.4f) * (1 - (float) numCardsOnFoundation / 52));
                                break;
                            }
                        }
                    }

                    hasCardsLeft = true;
                }
            }

        }while(hasCardsLeft == true);

        // Clearing the handle releases WinCR and PushToRotator.
        autoPushToFoundationsCR = null;
    }

    // Initial deal cards to tableau
    IEnumerator Deal(){

        // A forced layout gives the containers positions before cards are placed on them.
        Layout(true);

        // Colliders stay disabled for the whole deal and are enabled again at the end.
        USEventManager.TriggerEvent(SLEvents.REQUEST_DISABLE_COLLIDERS);

        // Every card is reset, detached from its container, turned face down and stacked at
        // sceneRoot's origin, each one card thickness further along -z.
        int z = 0;
        //cleanup from last deal
        foreach(USAnimatableCard card in allCards){
            card.Reset();
            card.dc = null;
            card.card.FlipDown();
            card.duration = 1.0f;
            card.transform.SetParent(sceneRoot.transform, true);
            card.transform.localPosition = new Vector3(0, 0, -(z * USConstants.CARD_THICKNESS));
            z++;
        }
        foreach(USDynamicContainer dc in allContainers){
            dc.RemoveAllCards();
        }

        // The integer Random.Range excludes its maximum, so the deal number runs from 1 to 31999;
        // the generator turns it into the starting solver state.
        int gameNumber = UnityEngine.Random.Range(1, 32000);

        gameState = FreecellSolver.GameStateGenerator.GenerateGameState(gameNumber);
        // This state is the base of the stack, and OnUndo never pops below it.
        gameStateStack.Push(gameState);

        //deal
        for(int c = 0; c < cols; c++){

            USDynamicContainer container = tableau[c];

            FreecellSolver.Cascade cascade = gameState.Cascades[c];

            // Cards are dealt from the cascade's last index down to index 0.
            for(int i = cascade.Cards.Count - 1; i >= 0; i--){

                USAnimatableCard card = solverCards[cascade.Cards[i]];
                card.transform.position = container.transform.position;

                container.DealCard(card);
            }
        }

        // Foundations are emptied again after dealing, before SyncToGameState fills them from the
        // state.
        hearts.RemoveAllCards();
        spades.RemoveAllCards();
        diamonds.RemoveAllCards();
        clubs.RemoveAllCards();

        foreach(USAnimatableCard card in allCards){            
            card.card.FlipUp();
        }

        // SyncToGameState places any foundation cards in the generated state; after the cleanup
        // those cards have no container, so they are put on their foundations directly.
        SyncToGameState();

        yield return new WaitForSeconds(USSettings.instance.DealSpeed);

        // After the deal pause, each pile relays out its cards, and every card gets the configured
        // lerp duration.
        foreach (USDynamicContainer dc in tableau){
            dc.UpdateCards(true);
        }

        foreach(USAnimatableCard card in allCards){
            card.duration = USSettings.instance.LerpSpeed;
        }

        dealtTime = Time.time;
        // Clearing dealing here lets OnCardMoved and the hint scheduler act.
        dealing = false;

        USEventManager.TriggerEvent(SLEvents.DEALING_COMPLETED);

        // One frame later the diagram, the idle timer and the colliders are set, so the hint wait
        // counts from the end of the deal.
        yield return null;

        diagramText.text = gameState.Description;

        lastMoveMadeTime = USConstants.secondsSinceEpoch;

        USEventManager.TriggerEvent(SLEvents.REQUEST_ENABLE_COLLIDERS);
    }

    /// <summary>
    /// Starts a new sync and keeps only the newest handle for StopSyncToGameState.
    /// </summary>
    void SyncToGameState(){
        syncToGameStateCR = SyncToGameStateCR();
        StartCoroutine(syncToGameStateCR);
    }

    private void StopSyncToGameState() {
        if(syncToGameStateCR != null){
            StopCoroutine(syncToGameStateCR);
            syncToGameStateCR = null;
        }
    }

    /// <summary>
    /// Lists the scene cards that the solver state has on foundations but the scene foundations do
    /// not yet hold. Solver foundation c is paired with foundations[c], so the Hearts, Spades,
    /// Diamonds, Clubs order must match the solver's order.
    /// </summary>
    private List<USAnimatableCard> CardsToBeSynched() {
        List<USAnimatableCard> cardsToSync = new List<USAnimatableCard>();

        for(int c = 0; c < gameState.Foundations.Count; c++){
            USDynamicContainer foundation = foundations[c];
            // A top id of 0 means this solver foundation is empty.
            int topCardId = gameState.Foundations[c];

            //no cards on foundation
            if(topCardId == 0){
                continue;
            }

            FreecellSolver.Card card = FreecellSolver.CardUtil.GetCard(topCardId);
            int rank = card.rank;

            List<USAnimatableCard> suitedCards = cardSuitLookup[foundation.face];

            // Adds the cards between what is shown and the solver's top rank. Example: a scene
            // foundation holding 2 cards, with solver top rank 5, adds suitedCards[2], [3] and
            // [4], the third to fifth cards of that suit.
            for(int i = foundation.NumCards(); i < rank; i++){
                cardsToSync.Add(suitedCards[i]);
            }
        }

        // Sorting by rank makes lower cards of every suit go first, since a foundation only
        // accepts the next rank.
        cardsToSync.Sort((USAnimatableCard x, USAnimatableCard y) => {
            return x.Rank.CompareTo(y.Rank);
        });

        return cardsToSync;
    }

    IEnumerator SyncToGameStateCR(){

        // Every BoxCollider in the scene is disabled while cards move and enabled again at the
        // end.
        foreach(BoxCollider bc in FindObjectsOfType<BoxCollider>()){ 
            bc.enabled = false;
        }

        List<USAnimatableCard> cardsToSync = CardsToBeSynched();

        // Passes repeat until every listed card is placed. A card is placed only when its
        // foundation accepts it, so one pass may place a suit's lower cards and a later pass the
        // higher ones.
        while(cardsToSync.Count > 0){

            List<USAnimatableCard> synchedCards = new List<USAnimatableCard>();

            foreach(USAnimatableCard card in cardsToSync){

                USDynamicContainer foundation = foundationLookupBySuit[card.Suit];

                // Cards with no container, as left by Deal's cleanup, go onto the foundation
                // instantly and are counted here. Cards in a pile or free cell move animated as
                // auto moves, each after a DrawSpeed pause.
                if(card.dc == null){
                    if(foundation.Accepts(card)){

                        card.transform.position = foundation.transform.position;

                        foundation.DealCard(card);
                        numCardsOnFoundation++;
                        card.card.DropFoundation();
                        foundation.UpdateCards(true);
                        synchedCards.Add(card);
                    }
                }else if(card.dc.tag != "Foundation" && foundation.Accepts(card)){
                    yield return new WaitForSeconds(USSettings.instance.DrawSpeed);
                    MoveToFoundation(foundation, card, true);
                    synchedCards.Add(card);
                }
            }

            // Placed cards are removed after the pass rather than during it, because the list is
            // being enumerated.
            foreach(USAnimatableCard card in synchedCards){
                cardsToSync.Remove(card);
            }
        }

        foreach(BoxCollider bc in FindObjectsOfType<BoxCollider>()){ 
            bc.enabled = true;
        }
    }

    public void RemoveAllCardsFromAllContainers(){
        foreach(USDynamicContainer dc in allContainers){
            dc.RemoveAllCards();
        }
    }

    /// <summary>
    /// Waits for auto-pushing to finish, then a fixed delay, then empties every container and hands
    /// all cards to the rotator.
    /// </summary>
    public IEnumerator PushToRotator(){

        while(autoPushToFoundationsCR != null){
            yield return null;
        }

        yield return new WaitForSeconds(USConstants.NORMAL_TO_ROTATOR_SPEED);

        Debug.Log("Pushing to rotator");

        rotator.gameObject.SetActive(true);
        RemoveAllCardsFromAllContainers();
        rotator.PushToRotator(allCards);
    }

    /// <summary>
    /// Runs the solver, given the current gameState and 1000, on a lowest-priority background
    /// thread and polls its Solved flag once per frame, so the game keeps running during the
    /// search.
    /// </summary>
    private IEnumerator StartHintThreadCR(){
        solverHint = new FreecellSolver.SolverThread(gameState, 1000);
        solverThreadHint = new Thread(solverHint.Solve);
        solverThreadHint.Priority = System.Threading.ThreadPriority.Lowest;
        solverThreadHint.Start();

        while(!solverHint.Solved){
            yield return null;
        }

        Debug.Log("Hint solver completed");

        // A null or empty result sets hintSystemWaitForMove, so no new search starts before the
        // next move.
        hints = solverHint.SolverActions;

        if(hints == null || hints.Count == 0){
            Debug.Log("No useful hints found");
            hintSystemWaitForMove = true;
        }

        // hasHints is "true" for any non-null list, including an empty one.
        USData.instance.SetValue("hasHints", hints != null ? "true" : "false", true);

        // Clearing both handles lets UpdateGame start the next search once these hints are used
        // up.
        startHintThreadCR = null;
        solverThreadHint = null;
    }

    /// <summary>
    /// Stops polling and aborts the solver thread if it is still alive, so a search for a stale
    /// state stops after a move or restart.
    /// </summary>
    private void StopHintThreadCR(){

        if(startHintThreadCR != null){
            StopCoroutine(startHintThreadCR);
            startHintThreadCR = null;
        }

        if(solverThreadHint != null && solverThreadHint.IsAlive){
            solverThreadHint.Abort();
            solverThreadHint = null;
        }
    }

    /// <summary>
    /// Removes hint marks from the last hinted card and from every container, and clears
    /// highlighting so UpdateGame can highlight again.
    /// </summary>
    private void HideAllHints(){
        highlighting = false;
        if(lastCardHinted != null){
            lastCardHinted.HideHint();
        }
        foreach(USDynamicContainer dc in allContainers){
            dc.HideHint();
        }
    }

    /// <summary>
    /// Highlights only the first pending hint; the highlighting flag stops UpdateGame from
    /// repeating this every frame.
    /// </summary>
    private void HighlightNextHint(){
        if(hints != null && hints.Count > 0){
            FreecellSolver.SolverAction sa = hints[0];

            switch(sa.Type){
                case FreecellSolver.SolverActionType.MOVE_CASCADES:
                    HighlightSolverHintMoveBetweenCascades(sa);
                break;
                case FreecellSolver.SolverActionType.MOVE_AREAS:
                    HighlightSolverHintMoveBetweenAreas(sa);
                break;
                case FreecellSolver.SolverActionType.TO_FREECELL:
                    HighlightSolverHintMoveToFreeCell(sa);
                break;
            }

            highlighting = true;
        }
    }

    /// <summary>
    /// Marks the card that GetCardFromTop returns for the hint's card count in the source pile, and
    /// the target pile.
    /// </summary>
    private void HighlightSolverHintMoveBetweenCascades(FreecellSolver.SolverAction hint){
        FreecellSolver.SolverActionMoveBetweenCascades hintCast = (FreecellSolver.SolverActionMoveBetweenCascades)hint;

        USDynamicContainer from = tableau[hintCast.From];
        USDynamicContainer to = tableau[hintCast.To];

        USAnimatableCard card = from.GetCardFromTop(hintCast.NumCards);
        lastCardHinted = card;
        card.ShowHint();

        to.ShowHint();
    }

    /// <summary>
    /// The solver names the card by id; From is looked up, but only the card and the target are
    /// highlighted.
    /// </summary>
    private void HighlightSolverHintMoveBetweenAreas(FreecellSolver.SolverAction hint){
        FreecellSolver.SolverActionMoveBetweenAreas hintCast = (FreecellSolver.SolverActionMoveBetweenAreas)hint;

        USAnimatableCard card = solverCards[hintCast.Card];

        USDynamicContainer from = LookupContainer(hintCast.From, hintCast.SourceArea, card);
        USDynamicContainer to = LookupContainer(hintCast.To, hintCast.TargetArea, card);

        lastCardHinted = card;
        card.ShowHint();
        to.ShowHint();
    }

    private USDynamicContainer GetTargetFoundation(USAnimatableCard card){
        foreach(USDynamicContainer dc in foundations){
            if(dc.Accepts(card)){
                return dc;
            }
        }
        return null;
    }

    /// <summary>
    /// Indices 0 to 3 pick a free cell or foundation directly; a larger index picks the first empty
    /// free cell or the foundation that accepts the card, and either lookup returns null when
    /// nothing fits.
    /// </summary>
    private USDynamicContainer LookupContainer(int index, FreecellSolver.Area area, USAnimatableCard card){
        switch(area){
            case FreecellSolver.Area.SwapCell:
                if(index > 3){
                    return GetOpenFreeCell();
                }else{
                    return freeCells[index];
                }
            case FreecellSolver.Area.Foundation:
                if(index > 3){
                    return GetTargetFoundation(card);
                }else{
                    return foundations[index];
                }
            case FreecellSolver.Area.Cascade:
            default:
                return tableau[index];
        }
    }

    /// <summary>
    /// Highlights the top card of the hinted pile and the first empty free cell.
    /// </summary>
    private void HighlightSolverHintMoveToFreeCell(FreecellSolver.SolverAction hint){
        FreecellSolver.SolverActionToFreeCell hintCast = (FreecellSolver.SolverActionToFreeCell)hint;

        USDynamicContainer dc = tableau[hintCast.CascadeIndex];
        USAnimatableCard card = dc.GetTopCard();

        lastCardHinted = card;
        card.ShowHint();

        USDynamicContainer to = GetOpenFreeCell();
        to.ShowHint();
    }

    /// <summary>
    /// Returns the first empty free cell in order 0 to 3, or null when all four hold cards.
    /// </summary>
    private USDynamicContainer GetOpenFreeCell(){
        foreach(USDynamicContainer dc in freeCells){
            if(!dc.HasCards()){
                return dc;
            }
        }
        return null;
    }

    /// <summary>
    /// Runs a full solve in the background; while solverCr is set, UpdateGame schedules no hints.
    /// </summary>
    public void Solve(){
        solverCr = SolveCR();
        StartCoroutine(solverCr);
    }

    public void StopSolver(){
        if(solverCr != null){
            StopCoroutine(solverCr);
            solverCr = null;
        }
    }

    bool takeStep = false;
    public void SolveStep(){
        takeStep = true;
    }

    /// <summary>
    /// Same solver setup as the hint search but on a thread with default priority; it only waits
    /// for completion and logs it.
    /// </summary>
    public IEnumerator SolveCR(){

        FreecellSolver.SolverThread solver = new FreecellSolver.SolverThread(gameState, 1000);

        Thread solverThread = new Thread(solver.Solve);
        solverThread.Start();

        while(!solver.Solved){
            yield return null;
        }

        Debug.Log("Solver completed");

        solverCr = null;
    }
}
