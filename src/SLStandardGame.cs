/*
 * Runs a Klondike solitaire game: it builds the stock, waste, four foundation and seven tableau
 * containers plus the cards, lays them out for portrait or landscape screens, deals, scores moves
 * and detects the win. Card moves arrive as events, and each one is mirrored into a
 * KlondikeSolver.Solitaire instance and appended to movesMade, so the solver position and the move
 * list must change together, including on undo and on the automatic waste draws of the deal.
 * Background solver threads, polled by coroutines each frame, compute hint paths from the shuffle
 * plus movesMade. A separate thread tests the next shuffle so Restart can deal one not proven
 * impossible. Initialize must run before Update does anything, and Restart only prepares state:
 * the deal itself starts from UpdateGame afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Threading;

public class SLStandardGame : SLGame {

	/// <summary>
	/// The single live game; Awake destroys any later copy.
	/// </summary>
	private static SLStandardGame instance;


	/// <summary>
	/// tableau holds the seven piles in column order and foundations the four suit piles.
	/// allContainers holds every container in creation order (stock, waste, hearts, spades,
	/// diamonds, clubs, then piles 0 to 6), which is also the order double-tap tests them in.
	/// </summary>
	List<USDynamicContainer> tableau = new List<USDynamicContainer>();
	List<USDynamicContainer> foundations = new List<USDynamicContainer>();
	List<USDynamicContainer> allContainers = new List<USDynamicContainer>();

	/// <summary>
	/// Portrait grid of seven card columns and eight rows; Layout sizes cards to fit one cell.
	/// </summary>
	int rows = 8;
	int cols = 7;

	private float z;
	public float padding;

	private bool initialized = false;
	private bool destroying = false;

	public GameObject sceneRoot;

	public USDynamicContainer dynamicContainerPrefab;

	private float cellWidth;
	private float cellHeight;
	private float cardWidth;
	private float cardHeight;


	public float tableauSpacing;

	private USDynamicContainer stack;
	private USDynamicContainer waste;
	private USDynamicContainer hearts;
	private USDynamicContainer spades;
	private USDynamicContainer diamonds;
	private USDynamicContainer clubs;

	/// <summary>
	/// Queue refilled from allCards by Restart and emptied by Deal through DequeueDeck.
	/// </summary>
	List<USAnimatableCard> deck = new List<USAnimatableCard>();
    List<USAnimatableCard> allCards = new List<USAnimatableCard>();

	private float lastWidth;
	private float lastHeight;

	private float sidePadding;

	private int screenWidth;
	private int screenHeight;
	private ScreenOrientation orientation;

	public USAnimatableCard animatableCardPrefab;

    /// <summary>
    /// Stays true from Restart until Deal finishes; while it is set, OnCardMoved and turn-over
    /// scoring are skipped.
    /// </summary>
    bool dealing = true;
    /// <summary>
    /// Set by Restart to 3 or 1; only read to decide whether a recycle is penalised.
    /// </summary>
    int numDealCards = 1;

	/// <summary>
	/// Static card being dragged; UpdateGame pulses every container that accepts it.
	/// </summary>
	public static USAnimatableCard draggingCard;

	/// <summary>
	/// False means UpdateGame will start Deal on its next run; dealtTime is the Time.time the clock
	/// counts from.
	/// </summary>
	bool dealt = false;
	float dealtTime;
	float playTime;
	string playTimeFormatted;

	int moves = 0;
	int score = 0;
	/// <summary>
	/// Starts at -1 because Initialize calls Restart once, which increments it to 0; WinCR sets it
	/// back to -1.
	/// </summary>
	int losingStreak=-1;

	int _numCardsOnFoundation = 0;
	/// <summary>
	/// This property and the two below publish to USData only when the value actually changes, so
	/// repeated sets with the same value do nothing.
	/// </summary>
	int numCardsOnFoundation {
		get {
			return this._numCardsOnFoundation;
		}
		set {
			if(this._numCardsOnFoundation != value) {
				this._numCardsOnFoundation = value;
				USData.instance.SetValue("numCardsOnFoundation", value.ToString(), true);
			}
		}
	}


	bool _won = false;
	bool won {
		get {
			return this._won;
		}
		set {
			if(this._won != value) {
				this._won = value;
				USData.instance.SetValue("won", value.ToString(), true);
			}
		}
	}


	bool _impossible = false;
	bool impossible {
		get {
			return this._impossible;
		}
		set {
			if(this._impossible != value) {
				this._impossible = value;
				USData.instance.SetValue("impossible", value.ToString(), true);
			}
		}
	}

	Dictionary<USColor, Shader> shaders = new Dictionary<USColor, Shader>();

	public SLRotator rotator;

	/// <summary>
	/// Every move since the deal, including the deal's waste draws; the hint and solve threads
	/// replay it on top of the shuffle to rebuild the current position.
	/// </summary>
	List<SLEvents.CardMove> movesMade;
    /// <summary>
    /// Mirrors the visible game; every recorded move goes through MakeMove or UndoMove.
    /// </summary>
    KlondikeSolver.Solitaire solver;

    KlondikeSolver.SolverThread solverHint;
    KlondikeSolver.SolveResult solverHintResult;
    Thread solverThreadHint;
    IEnumerator startHintThreadCR;
    /// <summary>
    /// Remaining steps of the current hint path, null when a new search is needed; index 0 is the
    /// next step to suggest.
    /// </summary>
    List<KlondikeSolver.SolverAction> hints;
    USAnimatableCard lastCardHinted;
    bool highlighting = false;


    /// <summary>
    /// While true, no new hint search starts; set when a search returns no steps or proves the
    /// position impossible, and cleared by OnCardMoved.
    /// </summary>
    bool hintSystemWaitForMove = false;
    /// <summary>
    /// Set when a DRAW or RECYCLE step was just followed, so the next step is highlighted without
    /// waiting autoHintWaitTime.
    /// </summary>
    bool showNextHintImmediately = false;

    /// <summary>
    /// Seconds since the last move before a hint is highlighted on its own; Restart overwrites it
    /// per difficulty.
    /// </summary>
    public int autoHintWaitTime = 3;
    public Text diagramText;

    /// <summary>
    /// Maps solver pile ids to containers, filled by CreateContainer; used to turn solver actions
    /// back into containers.
    /// </summary>
    public Dictionary<int, USDynamicContainer> pileLookup = new Dictionary<int, USDynamicContainer>();

	/// <summary>
	/// Whole seconds from USConstants.secondsSinceEpoch, compared against autoHintWaitTime.
	/// </summary>
	int lastMoveMadeTime;

    /// <summary>
    /// Search limit passed to the hint solver; the shuffle generator uses twice this value.
    /// </summary>
    public int solverThreadHintMaxClosed = 250;

    /// <summary>
    /// Latches true once any hint search reports the deal solved, and resets only in Restart.
    /// </summary>
    bool solvable = false;

    /// <summary>
    /// drawingCards covers the whole timed draw coroutine and recycling covers the recycle, so no
    /// hint search starts mid-move.
    /// </summary>
    bool drawingCards = false;
    bool recycling = false;


    /// <summary>
    /// Keeps one instance across scene loads: the first runs base setup and Initialize, and
    /// instance is assigned only afterwards, so code reached from Initialize still sees instance as
    /// null. Any later copy destroys its own GameObject and returns.
    /// </summary>
    protected override void Awake () 
	{
		gameMode = GameMode.KLONDIKE;

		if (instance == null)
		{
			base.Awake ();

			// If this is the first instance make it a singleton.
			DontDestroyOnLoad (gameObject);
			Initialize ();

			instance = this;

		}
		else
		{
			// If another instance already exist then destroy and exit this one.
			Destroy (gameObject);
			return;
		}
	}


    IEnumerator autoPushToFoundationsCR;
    IEnumerator solverCr;
    private bool takeStep;

    /// <summary>
    /// Each frame, once initialized and not being destroyed, re-runs Layout if orientation or pixel
    /// size changed, then runs the game logic.
    /// </summary>
    void Update ()
	{
		if (destroying) {
			return;
		}

		if (!this.initialized) {
			return;
		}
			
		if (orientation != Screen.orientation || screenWidth != Screen.width || screenHeight != Screen.height) {

            Debug.Log("Res changed, performing layout " + Screen.orientation);

			screenWidth = Screen.width;
			screenHeight = Screen.height;

			// The orientation event is raised only when orientation itself changed, not on a size
			// change alone.
			if(orientation != Screen.orientation) {
				orientation = Screen.orientation;
				USEventManager.TriggerEvent(SLEvents.SCREEN_ORIENTATION_CHANGED);
			}

			Layout ();
		}


        
		// The stock placeholder is shown while any card is in stock or waste, so a recycle is
		// still possible on an empty stock.
		if (stack.HasCards () || waste.HasCards ()) {
			stack.placeHolder.gameObject.SetActive (true);
		} else {
			stack.placeHolder.gameObject.SetActive (false);
		}


		UpdateGame ();
    }



	/// <summary>
	/// Instantiates a container under sceneRoot and registers it in allContainers and, by solver
	/// pile id, in pileLookup; a repeated id replaces the earlier lookup entry.
	/// </summary>
	private USDynamicContainer CreateContainer(string name, string tag, int lookup) {
		// Create Container
		USDynamicContainer container = Instantiate (this.dynamicContainerPrefab);
		container.transform.parent = this.sceneRoot.transform;
		container.name = name;
		container.tag = tag;
		container.klondikeSolverId = lookup;
		this.allContainers.Add (container);
		this.pileLookup[lookup] = container;
		return container;
	}
	/// <summary>
	/// One-time setup: containers, listeners and cards, then the first shuffle and Restart, and
	/// only then initialized, which unblocks Update and so the first deal.
	/// </summary>
	public void Initialize () {
		screenWidth = Screen.width;
		screenHeight = Screen.height;
		orientation = Screen.orientation;


		this.stack = CreateContainer ("Stack", "Stack", KlondikeSolver.Piles.STOCK);
		this.waste = CreateContainer ("Waste", "Waste", KlondikeSolver.Piles.WASTE);

		this.hearts = CreateContainer ("Hearts", "Foundation", KlondikeSolver.Piles.FOUNDATION4H);
		hearts.face = USFace.Heart;

        foundations.Add(hearts);

        this.spades = CreateContainer ("Spades", "Foundation", KlondikeSolver.Piles.FOUNDATION3S);
		spades.face = USFace.Spade;
        foundations.Add(spades);


        this.diamonds = CreateContainer ("Diamonds", "Foundation", KlondikeSolver.Piles.FOUNDATION2D);
		diamonds.face = USFace.Diamond;
        foundations.Add(diamonds);

        this.clubs = CreateContainer ("Clubs", "Foundation", KlondikeSolver.Piles.FOUNDATION1C);
		clubs.face = USFace.Club;
        foundations.Add(clubs);
        
		for (int col = 0; col < this.cols; col++) {

			// Tableau solver ids are col + 1, so pile 0 is id 1 and pile 6 is id 7.
			USDynamicContainer container = CreateContainer ("Pile " + col, "Tableau", col + 1);
			this.tableau.Add (container);
		}


		screenWidth = Screen.width;
		screenHeight = Screen.height;


        AddEventListeners();

 
        // Create cards
        Array suits = Enum.GetValues(typeof(USFace));
        foreach (USFace suit in suits) {
            Array values = Enum.GetValues(typeof(USValue));
            foreach(USValue value in values) {
                USAnimatableCard card = Instantiate(this.animatableCardPrefab);
                card.name = "Animatable Card";
                card.GetComponentInChildren<USCard>().SetCardFace(suit, value);
				this.allCards.Add (card);

            }
        }

        // The generator runs its search on a thread, so unless that search has already finished,
        // the Restart that follows finds no winnable shuffle and falls back to Shuffle.
        StartGeneratingWinnableShuffle();
        Restart();
        this.initialized = true;
        Layout(true);


    }    
	/// <summary>
	/// Every listener added here has a matching StopListening in RemoveEventListeners; both must be
	/// edited together.
	/// </summary>
	private void AddEventListeners() {
        USEventManager.StartListening("WasteToTableau", OnWasteToTableau);
		USEventManager.StartListening ("TableauToTableau", OnTableauToTableau);
        USEventManager.StartListening("WasteToFoundation", OnWasteToFoundation);
		USEventManager.StartListening ("TableauToFoundation", OnTableauToFoundation);
		USEventManager.StartListening ("FoundationToTableau", OnFoundationToTableau);
		USEventManager.StartListening (SLEvents.TABLEAU_TURN_OVER, OnTableauTurnOver);

        USEventManager.StartListening("StackToWaste", OnStackToWaste);
        USEventManager.StartListening("RecycleWaste", OnRecycleWaste);
        
		USEventManager.StartListening (SLEvents.CARD_MOVED, OnCardMoved);

		USEventManager.StartListening (SLEvents.CARD_DOUBLE_TAPPED, OnCardDoubleTapped);
        USEventManager.StartListening(SLEvents.CARD_TAPPED, OnCardTapped);

        USEventManager.StartListening (SLEvents.UNDO, OnUndo);

		USEventManager.StartListening (SLEvents.REQUEST_DRAW, OnRequestDraw);
		USEventManager.StartListening (SLEvents.REQUEST_RECYCLE, OnRequestRecycle);
		USEventManager.StartListening (SLEvents.REQUEST_RESTART, Restart);

        USEventManager.StartListening ("ThreeCardSettingChanged", Restart);

        USEventManager.StartListening(SLEvents.REQUEST_HINT, OnRequestHint);
    }

	private void RemoveEventListeners() {
		USEventManager.StopListening ("WasteToTableau", OnWasteToTableau);
		USEventManager.StopListening ("TableauToTableau", OnTableauToTableau);
		USEventManager.StopListening ("WasteToFoundation", OnWasteToFoundation);
		USEventManager.StopListening ("TableauToFoundation", OnTableauToFoundation);
		USEventManager.StopListening ("FoundationToTableau", OnFoundationToTableau);
		USEventManager.StopListening (SLEvents.TABLEAU_TURN_OVER, OnTableauTurnOver);

		USEventManager.StopListening ("StackToWaste", OnStackToWaste);
		USEventManager.StopListening ("RecycleWaste", OnRecycleWaste);

		USEventManager.StopListening (SLEvents.CARD_MOVED, OnCardMoved);
		USEventManager.StopListening (SLEvents.CARD_DOUBLE_TAPPED, OnCardDoubleTapped);
        USEventManager.StopListening(SLEvents.CARD_TAPPED, OnCardTapped);

        USEventManager.StopListening(SLEvents.UNDO, OnUndo);

		USEventManager.StopListening (SLEvents.REQUEST_DRAW, OnRequestDraw);
		USEventManager.StopListening (SLEvents.REQUEST_RECYCLE, OnRequestRecycle);
		USEventManager.StopListening (SLEvents.REQUEST_RESTART, Restart);

        USEventManager.StopListening("ThreeCardSettingChanged", Restart);
        USEventManager.StopListening(SLEvents.REQUEST_HINT, OnRequestHint);

    }

	/// <summary>
	/// Clears the published flags and stops the shuffle generator, listeners, auto-push and
	/// rotator. It then reparents all cards to sceneRoot so they are no longer children of the
	/// containers.
	/// </summary>
	public override void Destroy() {

		destroying = true;

		won = false;
		impossible = false;
		numCardsOnFoundation = 0;

        StopGeneratingWinnableShuffle();

        RemoveEventListeners ();
		StopAutoPushingToFoundations();
		rotator.StopPushingToRotator ();


		foreach (USAnimatableCard card in allCards) {
			card.transform.parent = sceneRoot.transform;
		}
	}

	/// <summary>
	/// Mirrors a finished move into the solver and movesMade and advances or drops the hint path.
	/// Moves made during the deal are skipped because DealToWaste records them itself.
	/// </summary>
	private void OnCardMoved(System.Object cardMoveObj) {

		if (dealing) {
			return;
		}

		// Any running hint search was based on the old position, so it is stopped and shown hints
		// are cleared.
		StopHintThreadCR ();
		HideAllHints ();

		SLEvents.CardMove cardMove = (SLEvents.CardMove)cardMoveObj;
		

		// Moves into stock or waste are not counted here; a draw is counted once by OnRequestDraw.
		if (cardMove.To.tag != "Stack" && cardMove.To.tag != "Waste") {
			moves++;
		}


		// An undo pops the last solver move and the last movesMade entry, keeping both in step.
		if (cardMove.IsUndo) {
			solver.UndoMove ();
            movesMade.RemoveAt (movesMade.Count - 1);
		} else {
            KlondikeSolver.Move solverMove = new KlondikeSolver.Move();
            solverMove.From = (byte)cardMove.From.klondikeSolverId;
            solverMove.To = (byte)cardMove.To.klondikeSolverId;
            solverMove.Extra= (byte)cardMove.Extra;
            solverMove.Count = (byte)cardMove.Count;

            solver.MakeMove(solverMove);
 

            movesMade.Add (cardMove);


        }
        lastMoveMadeTime = USConstants.secondsSinceEpoch;


        // Every move clears the flag, so a hint search starts for the new position; while the
        // position is impossible there is no hint path to follow.
        if (impossible) {
            hintSystemWaitForMove = false;
            return;
        } else {
            hintSystemWaitForMove = false;
        }


        if(Debug.isDebugBuild) {
            diagramText.text = solver.GameDiagram();
        }

        // Hints are a precomputed solution path. If the move just made is the next expected step,
        // that step is dropped and the path is kept. Any other move discards the path so that a
        // new search starts from the current position. The second and third cards of a three-card
        // draw (IsAuto) belong to the tap whose first card took the DRAW step.
        if (hints != null && !(cardMove.IsAuto && cardMove.From.klondikeSolverId == KlondikeSolver.Piles.STOCK)) {

            if (hints.Count == 0) {
                hints = null;

            }
            else if (hints.Count > 0) {

                bool removeHint = false;
                showNextHintImmediately = false;

                KlondikeSolver.SolverAction action = hints[0];
                switch(action.Type) {
                    case KlondikeSolver.SolverActionType.RECYCLE:
                        if (cardMove.From.klondikeSolverId == KlondikeSolver.Piles.WASTE) {
                            removeHint = true;
                            showNextHintImmediately = true;
                        }
                        break;
                    case KlondikeSolver.SolverActionType.DRAW:
                        if (cardMove.From.klondikeSolverId == KlondikeSolver.Piles.STOCK) {
                            removeHint = true;
                            showNextHintImmediately = true;
                        }
                        break;
                    case KlondikeSolver.SolverActionType.MOVE:
                        KlondikeSolver.SolverActionMove actionMove = (KlondikeSolver.SolverActionMove)action;

                        if (cardMove.From.klondikeSolverId == actionMove.From && cardMove.To.klondikeSolverId == actionMove.To) {
                            removeHint = true;
                        }
                        break;
                }

                if (removeHint) {

                    hints.RemoveAt(0);
                }
                else {
                    hints = null;
                }

            }
        }
       

	}

	/// <summary>
	/// Tries to auto-place a double-tapped card in the first accepting container in allContainers
	/// order, so foundations are tried before tableau piles. Stock cards are ignored, as are waste
	/// cards for which HasChild is true. A face-up card that found no place shakes.
	/// </summary>
	private void OnCardDoubleTapped(System.Object cardObj) {
		USAnimatableCard card = (USAnimatableCard)cardObj;
		bool placed = false;
		USDynamicContainer containerFrom = card.dc;
		if (containerFrom.tag != "Stack") {
			if (!(containerFrom.tag == "Waste" && card.HasChild ())) {
				foreach (USDynamicContainer container in this.allContainers) {

					if (container.Accepts (card)) {
						this.MoveToFoundation(container, card);
						placed = true;
						break;
					}
				}
			}

            if(!placed && !card.card.faceDown) {
                card.card.Shake();
            }
            
            
		}
	}

    
    /// <summary>
    /// A tap on a face-down stock card acts as a draw request.
    /// </summary>
    private void OnCardTapped(System.Object cardObj) {
        USAnimatableCard card = (USAnimatableCard)cardObj;
        if (card.card.faceDown && card.dc.tag == "Stack") {
            this.OnRequestDraw();
        }
    }

    /// <summary>
    /// Also used by double-tap for tableau targets: it raises CardPlace, pushes the card, then
    /// calls DropFoundation on it.
    /// </summary>
    private void MoveToFoundation(USDynamicContainer foundation, USAnimatableCard card) {
		USEventManager.TriggerEvent("CardPlace");
		foundation.PushCard (card, false, false, false, true);
		card.card.DropFoundation ();
	}

	/// <summary>
	/// Collects up to three cards (one in one-card mode) starting at the top of the stock, stopping
	/// early when the stock runs out, then animates them to the waste. Colliders stay disabled
	/// until PushToWaste ends.
	/// </summary>
	private void OnRequestDraw() {
        drawingCards = true;

		moves++;
		USEventManager.TriggerEvent (SLEvents.REQUEST_DISABLE_COLLIDERS);
		List<USAnimatableCard> toPush = new List<USAnimatableCard> ();
		// GetCardFromTop is called with 1, 2 and 3, so with 2 cards left in three-card mode toPush
		// gets 2 cards and the loop breaks on the third.
		for (int i = 0; i < (USSettings.instance.threeCard ? 3 : 1); i++) {
			USAnimatableCard card = stack.GetCardFromTop (i + 1);
			if (card != null) {
				toPush.Add (card);
			} else {
				break;
			}
		}

		USEventManager.TriggerEvent("StackToWaste");
		StartCoroutine (PushToWaste (toPush));
    }
    /// <summary>
    /// Pushes the first card normally and attaches every later push as a side effect of its SLUndo,
    /// so one undo reverses the whole draw. Each card waits DrawSpeed, so three cards take three
    /// waits. An empty list only re-enables colliders and clears drawingCards.
    /// </summary>
    private IEnumerator PushToWaste(List<USAnimatableCard> cardsToPush) {
		if (cardsToPush.Count > 0) {
			SLUndo undo = waste.PushCard (cardsToPush [0], false, false, false, true);
			cardsToPush.RemoveAt (0);
			yield return new WaitForSeconds (USSettings.instance.DrawSpeed);
			if (cardsToPush.Count > 0) {
				foreach (USAnimatableCard cardToPush in cardsToPush) {

					undo.PushSideEffect (waste.PushCard (cardToPush, false, true, true, true));
					yield return new WaitForSeconds (USSettings.instance.DrawSpeed);
				}
			}
		}
		USEventManager.TriggerEvent (SLEvents.REQUEST_ENABLE_COLLIDERS);
        drawingCards = false;
    }

    /// <summary>
    /// Moves waste cards back to the stock one at a time from the top, flipping each face down, so
    /// the waste order is reversed in the stock. The first push owns the undo and the rest are its
    /// side effects. Runs in one frame, unlike a draw.
    /// </summary>
    private void OnRequestRecycle() {
        recycling = true;
		USEventManager.TriggerEvent (SLEvents.REQUEST_DISABLE_COLLIDERS);
		USEventManager.TriggerEvent("RecycleWaste");
		USAnimatableCard card = waste.GetTopCard ();
		SLUndo undo = null;
		if (card != null) {
			
			card.card.FlipDown();
            undo = stack.PushCard(card, false, false, false, true);
			
		}
		while ((card = waste.GetTopCard ()) != null) {
            card.card.FlipDown();
            undo.PushSideEffect (stack.PushCard (card, false, false, true, true));

        }
		USEventManager.TriggerEvent (SLEvents.REQUEST_ENABLE_COLLIDERS);
        recycling = false;
    }
		

    

	/// <summary>
	/// Positions the stock, waste and foundations in a top row and the seven tableau piles below
	/// it, sizing cards to one cell; landscape screens or ForceLandscape go to LandscapeLayout.
	/// Skips the work when the world-space size is unchanged unless forceLayout is set.
	/// </summary>
	public void Layout(bool forceLayout = false) {

        if (USData.instance.ForceLandscape || Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight) {
            LandscapeLayout(forceLayout);
            return;
        }

        // Corners are taken at a fixed depth from the camera. The play area is measured on the x
        // and z axes, and its top is pulled in by 0.3 units.
        float zEstimate = 10f - this.padding;
		this.bottomLeft = this.cam.ScreenToWorldPoint (new Vector3 (0, 0, zEstimate));
		this.topRight = this.cam.ScreenToWorldPoint (new Vector3 (this.cam.pixelWidth, this.cam.pixelHeight, zEstimate));

        this.topRight = new Vector3 (this.topRight.x, this.topRight.y, this.topRight.z - 0.3f);

		float width = this.topRight.x - this.bottomLeft.x;
		float height = this.topRight.z - this.bottomLeft.z;

		if (!forceLayout && this.lastWidth == width && this.lastHeight == height) {
			return;
		}
		this.lastWidth = width;
		this.lastHeight = height;

		this.cellWidth = width / this.cols;
		this.cellHeight = height / this.rows;

		// Cards fit the tighter cell dimension. For example, width 14 and height 8 give cells 2 by
		// 1, so the card is 1 high and 1 / CARD_ASPECT_RATIO wide.
		if (this.cellWidth > this.cellHeight) {
			this.cardHeight = this.cellHeight;
			this.cardWidth = this.cardHeight / USConstants.CARD_ASPECT_RATIO;
		} else {
			this.cardWidth = this.cellWidth;
			this.cardHeight = this.cardWidth * USConstants.CARD_ASPECT_RATIO;
		}

        SLLayout.instance.cardWidth = this.cardWidth;
        SLLayout.instance.cardHeight = this.cardHeight;


        // Width left over after seven cards; half of it on each side centers the row when cards
        // are height-limited.
        this.sidePadding = width - this.cardWidth * this.cols;

		for (int col = 0; col < this.cols; col++) {

			// Column 2 stays empty, leaving a gap between the waste and the foundations.
			if (col == 2) {
				continue;
			}
			float xPos = this.cardWidth / 2 + this.bottomLeft.x + (col * this.cardWidth) + this.sidePadding / 2;
			float zPos = this.topRight.z - this.cardHeight / 2;

			USDynamicContainer dc = null;
			switch (col) {
			case 0:
				dc = this.stack;
				break;
			case 1:
				dc = this.waste;
				break;
			case 3:
				dc = this.hearts;
				break;
			case 4:
				dc = this.spades;
				break;
			case 5:
				dc = this.diamonds;
				break;
			case 6:
				dc = this.clubs;
				break;
			}
			dc.transform.position = new Vector3 (xPos, USConstants.CARD_THICKNESS, zPos);
		}

		float tableauHeight = height - this.cardHeight;


		// The space below the top row is divided into 13 steps, one per fanned card, and kept
		// public for the containers.
		this.tableauSpacing = tableauHeight / 13;

		for (int col = 0; col < this.cols; col++) {
			
			float xPos = this.cardWidth / 2 + this.bottomLeft.x + (col * this.cardWidth) + this.sidePadding / 2;
			// Tableau piles start one card height below the top row.
			float zPos = this.topRight.z - (this.cardHeight * 3 / 2);

			USDynamicContainer dc = this.tableau [col];
			dc.transform.position = new Vector3 (xPos, USConstants.CARD_THICKNESS, zPos);
		}

        USEventManager.TriggerEvent("LayoutChanged");
    }

    /// <summary>
    /// Puts the seven tableau piles in the middle of an 11-card-wide grid, with stock and waste
    /// stacked on the left and the foundations stacked on the right.
    /// </summary>
    private void LandscapeLayout(bool forceLayout = false) {
        Debug.Log("Performing landscape layout");
        float zEstimate = 10f - this.padding;
        this.bottomLeft = this.cam.ScreenToWorldPoint(new Vector3(0, 0, zEstimate));
        this.topRight = this.cam.ScreenToWorldPoint(new Vector3(this.cam.pixelWidth, this.cam.pixelHeight, zEstimate));

        this.topRight = new Vector3(this.topRight.x, this.topRight.y, this.topRight.z - 1f);
        Debug.Log("BottomLeft " + bottomLeft + " ,TopRight=" + topRight);

        float width = this.topRight.x - this.bottomLeft.x;
        float height = this.topRight.z - this.bottomLeft.z;

        if (!forceLayout && this.lastWidth == width && this.lastHeight == height) {
            return;
        }
        this.lastWidth = width;
        this.lastHeight = height;

        // Two extra card widths on each side of the seven tableau columns give 11 cells.
        this.cellWidth = width / (this.cols + 4);
        this.cellHeight = height / this.rows;

        this.cardWidth = cellWidth;
        this.cardHeight = cardWidth * USConstants.CARD_ASPECT_RATIO;
  
        SLLayout.instance.cardWidth = this.cardWidth;
        SLLayout.instance.cardHeight = this.cardHeight;


        
        for (int col = 0; col < this.cols; col++) {

            // Piles sit at card columns 2 to 8.
            float xPos = this.bottomLeft.x + ((col+2) * this.cardWidth);
            float zPos = this.topRight.z;

            USDynamicContainer dc = this.tableau[col];
            dc.transform.position = new Vector3(xPos, USConstants.CARD_THICKNESS, zPos);
        }


       // Loop index 2 is skipped, as in the portrait gap; stock and waste take rows 0 and 1 of the
       // left column.
       for (int row = 0; row < this.cols; row++) {

            if (row == 2) {
                continue;
            }

            float xPos = this.cardWidth / 2 + this.bottomLeft.x + this.sidePadding / 2;
            float zPos = this.topRight.z - (row * this.cardHeight);
      


            USDynamicContainer dc = null;
            switch (row) {
                case 0:
                    dc = this.stack;
                    break;
                case 1:
                    dc = this.waste;
                    break;
                case 3:
                    dc = this.hearts;
                    // Foundations move right by 2 + cols card widths, to column 9, and up by three
                    // card heights, so loop indexes 3 to 6 become rows 0 to 3.
                    xPos += cardWidth * 2 + (cols * cardWidth);
                    zPos += cardHeight * 3f;
                    break;
                case 4:
                    dc = this.spades;
                    xPos += cardWidth * 2 + (cols * cardWidth);
                    zPos += cardHeight * 3;
                    break;
                case 5:
                    dc = this.diamonds;
                    xPos += cardWidth * 2 + (cols * cardWidth);
                    zPos += cardHeight * 3;
                    break;
                case 6:
                    dc = this.clubs;
                    xPos += cardWidth * 2 + (cols * cardWidth);
                    zPos += cardHeight * 3;
                    break;
            }
            dc.transform.position = new Vector3(xPos, USConstants.CARD_THICKNESS, zPos);
        }



        USEventManager.TriggerEvent("LayoutChanged");
    }


    /// <summary>
    /// Debug form of allCards as comma-separated face:value enum integers.
    /// </summary>
    public string ShuffleToString() {
		string shuffle = string.Empty;
		bool isFirst = true;
		foreach (USAnimatableCard card in this.allCards) {
			if (!isFirst) {
				shuffle += ",";
			}

			shuffle += "" + ((int)(card.card.face)) + ":" + ((int)(card.card.value));
			isFirst = false;
		}
		return shuffle;
	}


    /// <summary>
    /// Encodes each card as its value integer padded to two digits, followed by its face integer:
    /// value 7 with face 2 gives "072", and value 12 with face 2 gives "122". The list order is the
    /// deal order the solver reads.
    /// </summary>
    public string ShuffleToKlondikeSolverString(List<USAnimatableCard> cards) {
        string shuffle = string.Empty;
        for (int i = 0; i < cards.Count; i++) {
            USAnimatableCard card = cards[i];
            shuffle += "" + ((((int)(card.card.value)) >= 10) ? string.Empty : "0") + ((int)(card.card.value)) + ((int)(card.card.face));
        }
        return shuffle;
    }



    
	/// <summary>
	/// Resets all per-game state, picks the next shuffle, loads it into a fresh solver and refills
	/// deck. Dealing itself starts in UpdateGame because dealt is set false.
	/// </summary>
	public void Restart () {

		USEventManager.TriggerEvent (SLEvents.TOGGLE_UI_VISIBILITY_OFF);
        this.solvable = false;
        impossible = false;
        solverHintResult = KlondikeSolver.SolveResult.CouldNotComplete;
        hintSystemWaitForMove = false;

        StopHintThreadCR();

        hints = null;

        movesMade = new List<SLEvents.CardMove>();

        StopSolver();

        StopAutoPushingToFoundations();
		StopCoroutine ("Deal");
		rotator.StopPushingToRotator ();
		SLUndoManager.instance.Reset ();
		USEventManager.TriggerEvent(SLEvents.REQUEST_AD);

		// Leaving a game that had moves and was not won counts as a loss; this must run before won
		// and moves are reset.
		if (!won && moves > 0) {
			USEventManager.TriggerEvent(SLEvents.GAME_LOST);
		}

		won = false;

		playTime = 0;
		playTimeFormatted = null;

		foreach(USDynamicContainer container in allContainers) {
			container.Show(true);
		}

        HideAllHints();


		rotator.gameObject.SetActive (false);

        USEventManager.TriggerEvent("DealingStarted");

        

		numCardsOnFoundation = 0;
		losingStreak++;


        // Unrecognised difficulty strings keep the previous wait.
        switch(USSettings.instance.difficulty) {
            case "easy":
                this.autoHintWaitTime = 2;
                break;
            case "intermediate":
                this.autoHintWaitTime = 30;
                break;
            case "hard":
                this.autoHintWaitTime = 240;
                break;
        }


        
        // A pre-tested shuffle replaces allCards, and the generator is restarted so the next game
        // gets its own. With none ready, the current order is reshuffled in place.
        if(winnableShuffle != null) {
            this.allCards = winnableShuffle;

            StopGeneratingWinnableShuffle();
            StartGeneratingWinnableShuffle();

        } else {
            Shuffle(allCards);
        }


        Debug.Log (ShuffleToString ());

        solver = new KlondikeSolver.Solitaire();
        numDealCards = USSettings.instance.threeCard ? 3 : 1;
        solver.SetDrawCount(USSettings.instance.threeCard ? 3 : 1);

        // The solver is loaded from allCards, the same order Deal uses, so its layout matches the
        // dealt cards.
        solver.LoadSolitaire(ShuffleToKlondikeSolverString(allCards));

        solver.ResetGame();

        Debug.Log(solver.GameDiagram());

        Debug.Log ("Minimum moves left: " + solver.MinimumMovesLeft ());

		foreach (USAnimatableCard card in allCards) {
			deck.Add (card);
		}



		score = 0;
		moves = 0;

		dealt = false;
		dealing = true;

    }

	public void DevGameDiagram() {
		Debug.Log (solver.GameDiagram());
	}




	/// <summary>
	/// Per-frame logic: starts Deal once per Restart, pulses containers that accept the dragged
	/// card, and runs the hint system.
	/// </summary>
	private void UpdateGame () {
		
		if (!this.initialized) {
			return;
		}
		if (won) {
			return;
		}

		if (!dealt) {
			dealing = true;
			dealt = true;
			USEventManager.TriggerEvent ("DealCards");
			StartCoroutine("Deal");


		}
        


		if (draggingCard != null) {
            foreach (USDynamicContainer container in this.allContainers) {
                if (container.Accepts(draggingCard)) {
                    container.PulseMatch();
                }
            }
            
        } else {
            foreach (USDynamicContainer container in this.allContainers) {

                container.PulseStop();
            }
        }
     


        if(USSettings.instance.hints) {

            // A hint search starts only when no draw, recycle, deal or solve coroutine is running,
            // a deal exists, and no move is being waited for.
            if (!drawingCards && !recycling && !dealing && dealt && !hintSystemWaitForMove && solverCr == null) {


                if (hints != null && hints.Count == 0) {
                    hints = null;
                }


                // Without a path and without a running search, a new search starts. Otherwise the
                // current path is highlighted once, outside HARD, after the idle wait or right
                // after a draw or recycle step was followed.
                if (startHintThreadCR == null && hints == null) {
                    startHintThreadCR = StartHintThreadCR();
                    StartCoroutine(startHintThreadCR);

                } else {

                    if (USSettings.instance.difficulty != USConstants.HARD) {

                        if (showNextHintImmediately || USConstants.secondsSinceEpoch - lastMoveMadeTime > autoHintWaitTime) {
                            if (!highlighting) {
                                HighlightNextHint();
                            }
                        }
                    }

                }
            }

        }

    }

    /// <summary>
    /// Runs a hint search on a lowest-priority thread, polling its Solved flag each frame, then
    /// stores the path, the impossible flag and whether hints exist. The position is rebuilt from
    /// the shuffle plus movesMade, and solverThreadHintMaxClosed limits the search.
    /// </summary>
    IEnumerator StartHintThreadCR() {

        solverHint = new KlondikeSolver.SolverThread(ShuffleToKlondikeSolverString(allCards), movesMade, solverThreadHintMaxClosed);

        solverThreadHint = new Thread(new ThreadStart(solverHint.Solve));
        solverThreadHint.Priority = System.Threading.ThreadPriority.Lowest;

        solverThreadHint.Start();

        while (!solverHint.Solved) {
            yield return null;
        }

        Debug.Log("Hint solver completed");

        solverHintResult = solverHint.SolveResult;

        Debug.Log("Hint solve result:" + (solverHint.SolveResult));

        // An impossible position or an empty path blocks further searches until the next move.
        impossible = solverHintResult == KlondikeSolver.SolveResult.Impossible;
        if (!impossible) {
            hints = solverHint.SolverActions;
            if(hints.Count == 0) {
                hintSystemWaitForMove = true;
            }
           
        } else {
            hintSystemWaitForMove = true;
            hints = null;
        }

        if (!solvable) {
            if (solverHintResult == KlondikeSolver.SolveResult.SolvedMayNotBeMinimal || solverHintResult == KlondikeSolver.SolveResult.SolvedMinimal) {
                solvable = true;
            }
        }
        USData.instance.SetValue("hasHints", (hints != null ? "true" : "false"), true);

        // Clearing these lets UpdateGame start the next search when needed.
        startHintThreadCR = null;
        solverThreadHint = null;

    }

    /// <summary>
    /// Stops the polling coroutine and aborts the thread if it is still alive; does nothing when
    /// neither is running.
    /// </summary>
    private void StopHintThreadCR() {

        if (startHintThreadCR != null) {
            StopCoroutine(startHintThreadCR);
            startHintThreadCR = null;
        }
        if (solverThreadHint != null && solverThreadHint.IsAlive) {
            solverThreadHint.Abort();
            solverThreadHint = null;
        }
    }

    #region Hints

    private void HideAllHints() {
        highlighting = false;
        if(lastCardHinted != null) {
            lastCardHinted.HideHint();
        }

        foreach(USDynamicContainer container in allContainers) {
            container.HideHint();
        }

    }


    /// <summary>
    /// Highlights the first step of the path: draws and recycles light the stock, and a move lights
    /// the moving card and the target pile. Outside the waste, GetCardFromTop(NumCards) picks the
    /// lowest card of the moved run, so NumCards 3 lights the third card from the top.
    /// </summary>
    private void HighlightNextHint() {
        if (hints != null && hints.Count > 0) {
            KlondikeSolver.SolverAction action = hints[0];
      
            switch(action.Type) {
                case KlondikeSolver.SolverActionType.RECYCLE:
                    stack.ShowHint();
                    break;
                case KlondikeSolver.SolverActionType.DRAW:
                    stack.ShowHint();
                    break;
                case KlondikeSolver.SolverActionType.MOVE:
                    KlondikeSolver.SolverActionMove actionMove = (KlondikeSolver.SolverActionMove)action;
                    USDynamicContainer fromContainer = pileLookup[actionMove.From];
                    USDynamicContainer toContainer = pileLookup[actionMove.To];

                    USAnimatableCard cardHinted;

                    if (fromContainer.tag == "Waste") {
                        cardHinted = fromContainer.GetTopCard();
                    }else {
                        cardHinted = fromContainer.GetCardFromTop(actionMove.NumCards);
                    }
                    lastCardHinted = cardHinted;
                    
                    cardHinted.ShowHint();
                    toContainer.ShowHint();
                    break;

            }
            highlighting = true;
        }

    }
    #endregion

    /// <summary>
    /// Publishes score, moves and the clock to USData; the clock shows 00:00 until the deal ends.
    /// For 125 seconds, minutes is Floor(125/60) = 2 and seconds is 125 % 60 = 5, giving "02:05".
    /// </summary>
    private void OnGUI() {
        if (won) {
            return;
        }

		playTime = Time.time - dealtTime;

		string minutes = Mathf.Floor(playTime / 60).ToString("00");
		string seconds = Mathf.Floor(playTime % 60).ToString("00");

		if (dealing || !dealt) {
			minutes = "00";
			seconds = "00";
		}

		USData.instance.SetValue ("playTimeFormatted", playTimeFormatted, true);
		USData.instance.SetValue ("score", string.Empty + score, true);
		USData.instance.SetValue ("moves", string.Empty + moves, true);

		playTimeFormatted = minutes + ":" + seconds;
	}
		
	/// <summary>
	/// Score changes per event: waste to tableau +5, any move to a foundation +10, tableau
	/// turn-over +5 outside the deal, foundation to tableau -15, hint -5, undo -20. Every deduction
	/// is floored at 0.
	/// </summary>
	private void OnWasteToTableau() {
		score += 5;
        TestAllFaceUp();
    }
	private void OnTableauToTableau() {

	}

    private void OnStackToWaste() {
		
		if (dealing) {
			return;
		}
	}

	/// <summary>
	/// After a waste move, TestAllFaceUp may start the automatic finish.
	/// </summary>
	private void OnWasteToFoundation() {
		score += 10;
		numCardsOnFoundation++;
        TestWin ();
        TestAllFaceUp();
    }


    private void OnTableauToFoundation() {
		score += 10;
		numCardsOnFoundation++;
        TestWin();
	}

	private void OnTableauTurnOver() {
		if (dealing) {
			return;
		}

		score += 5;
	}

	private void OnFoundationToTableau() {
		score -= 15;
		if (score < 0) {
			score = 0;
		}
		numCardsOnFoundation--;
	}

	private void OnRecycleWaste() {
		// Only a recycle in one-card draw costs 100 points.
		if (numDealCards == 1) {
			score -= 100;
			if (score < 0) {
				score = 0;
			}
		}
	}


    private void OnRequestHint() {

        score -= 5;
        if (score < 0) {
            score = 0;
        }

        HighlightNextHint();
    }

    private void OnUndo(System.Object undoObj) {
        score -= 20;
        if (score < 0) {
            score = 0;
        }
    }

    /// <summary>
    /// A win is declared when the published foundation count reaches 52.
    /// </summary>
    private void TestWin() {
        if (numCardsOnFoundation == 52) {
            this.Win();
        }
    }

	/// <summary>
	/// Wins at once with fixed statistics, bypassing the foundation count.
	/// </summary>
	public void DevWin () {
		this.moves = 80;
		this.score = 100;
		this.playTime = 59;
		this.Win ();
	}

	public void Win () {
		USEventManager.TriggerEvent (SLEvents.TOGGLE_UI_VISIBILITY_ON);
		StartCoroutine (WinCR ());
	}

	/// <summary>
	/// Waits for any automatic finish to end before hiding containers, so the last cards land
	/// first. The win event also reports whether the hint solver's last result was Impossible.
	/// </summary>
	private IEnumerator WinCR() {
        while (autoPushToFoundationsCR != null) {
            yield return null;
        }
     

		losingStreak = -1;
		won = true;
		foreach (USDynamicContainer container in allContainers) {
			container.Show (false);
		}


		SLEvents.WinEvent winEvt = new SLEvents.WinEvent (moves, (int)playTime, score, solverHintResult == KlondikeSolver.SolveResult.Impossible);
		USData.instance.SetValue ("lastWonFinalScore", winEvt.finalScore.ToString(), true);
        USEventManager.TriggerEvent (SLEvents.GAME_WON, winEvt);
		StartCoroutine (PushToRotator ());
	}

    /// <summary>
    /// Starts the automatic finish only when every tableau pile's bottom card is face up and stock
    /// and waste are empty. It stops the hint search and any solve coroutine before the cards start
    /// moving.
    /// </summary>
    private void TestAllFaceUp() {
        foreach(USDynamicContainer container in tableau) {
            if(!container.IsBottomCardFaceUp()) {
                return;
            }
        }
        if(stack.HasCards() || waste.HasCards()) {
            return;
        }

        StopHintThreadCR();
        StopSolver();

        AutoPushToFoundations();
    }

	/// <summary>
	/// Keeps the enumerator so WinCR, PushToRotator and StopAutoPushingToFoundations can check or
	/// stop it.
	/// </summary>
	private void AutoPushToFoundations() {
		autoPushToFoundationsCR = AutoPushToFoundationsCR ();
		StartCoroutine (autoPushToFoundationsCR);
	}

	private void StopAutoPushingToFoundations() 
	{
		if(autoPushToFoundationsCR != null) {
			StopCoroutine (autoPushToFoundationsCR);
			autoPushToFoundationsCR = null;
		}
	}

	private IEnumerator AutoPushToFoundationsCR () {

		Debug.Log ("Auto pushing to foundations");
		// Started from inside the waste card's PushCard: the first push waits until that move is done.
		yield return null;
		bool hasCardsLeft = false;

		// Each pass offers every non-empty pile's top card to the foundations, moving at most one
		// card per pile; passes repeat until a pass finds all piles empty.
		do {
			hasCardsLeft = false;
			foreach (USDynamicContainer container in tableau) {
				if (container.HasCards ()) {
                    USAnimatableCard card = container.PeekCard ();
					if (card != null) {
						foreach (USDynamicContainer foundation in foundations) {
							if (foundation.Accepts (card)) {
								USEventManager.TriggerEvent ("CardPlace");
								foundation.PushCard (card, false, false, false, true);
								card.card.DropFoundation ();
								// The delay shrinks as the foundations fill: 0.4 × (1 − 26/52) =
								// 0.2 seconds at 26 cards, and 0 at 52.
								yield return new WaitForSeconds (0.4f * (1f - (numCardsOnFoundation / 52f)));
								break;
							}
						}
					}

                    hasCardsLeft = true;
				}
			}
		} while(hasCardsLeft);
        autoPushToFoundationsCR = null;
		
	}

	/// <summary>
	/// Stacks all cards under the stock, deals the tableau triangle, puts the rest in the stock,
	/// and animates each pile in turn. It then draws the opening waste cards and re-enables input.
	/// </summary>
	private IEnumerator Deal () {
       

        Layout(true);

        
		USEventManager.TriggerEvent (SLEvents.REQUEST_DISABLE_COLLIDERS);
		

		int z = 0;
		foreach (USAnimatableCard card in allCards) {
			card.Reset ();
			card.dc = null;
            card.card.FlipDown();
            card.duration = 1;


			
			
			// Each card is parented to the stock and offset one CARD_THICKNESS further than the
			// last, so the pile has depth before dealing.
			card.transform.SetParent (stack.transform, true);
			card.transform.localPosition = new Vector3 (0, 0, -z * USConstants.CARD_THICKNESS);


			z++;
		}


		foreach (USDynamicContainer container in tableau) {
			container.RemoveAllCards ();
		}
		// Pass i gives one card to every pile from i to 6, so pile j receives j + 1 cards, 28 in
		// all, with its last card dealt on pass j.
		for (int i = 0; i < this.cols; i++) {
			for (int j = i; j < this.cols; j++) {
				USDynamicContainer container = this.tableau [j];
				USAnimatableCard card = this.DequeueDeck ();
				// Move card back to transform of container then deal card
				Vector3 pos = container.transform.position;

				if (card == null) {
					Debug.LogError ("WYFFF");
				}
				card.transform.position = pos;
				container.DealCard (card);
			}

		}

		foreach (USDynamicContainer container in tableau) {
			container.UpdateCards (false);
		}
		
		// Remove all cards from these
		hearts.RemoveAllCards ();
		spades.RemoveAllCards ();
		diamonds.RemoveAllCards ();
		clubs.RemoveAllCards ();
		stack.RemoveAllCards ();
		waste.RemoveAllCards ();

		// Deal the rest of the cards to the stack
		this.deck.Reverse ();
		while (deck.Count > 0) {
			USAnimatableCard card = this.DequeueDeck ();
			stack.DealCard (card);
		}

		// Piles animate one at a time, with DealSpeed between them.
		foreach (USDynamicContainer container in tableau) {
			container.UpdateCards (true);
			yield return new WaitForSeconds (USSettings.instance.DealSpeed);
		}
		stack.UpdateCards (false);
		yield return new WaitForSeconds (USSettings.instance.DealSpeed);


		// Opening draws: one card, or three in three-card mode.
		DealToWaste ();
		if (USSettings.instance.threeCard) {
			DealToWaste ();
			DealToWaste ();
		}
		// Cards move at LerpSpeed for the rest of the game; during the deal their duration was 1.
		foreach (USAnimatableCard card in allCards) {
			card.duration = USSettings.instance.LerpSpeed;
		}

		dealtTime = Time.time;
		dealing = false;

        USEventManager.TriggerEvent(SLEvents.DEALING_COMPLETED);

        if (Debug.isDebugBuild) {
            diagramText.text = solver.GameDiagram();
        }

        lastMoveMadeTime = USConstants.secondsSinceEpoch;

        USEventManager.TriggerEvent(SLEvents.REQUEST_ENABLE_COLLIDERS);
	}

	/// <summary>
	/// Moves the stock's top card to the waste and records it directly in movesMade and the solver,
	/// because OnCardMoved ignores moves while dealing is true.
	/// </summary>
	private void DealToWaste() {
        

		this.waste.PushCard (stack.GetTopCard (), false, false, true, true);
		this.waste.UpdateCards (true);


		SLEvents.CardMove cardMove = new SLEvents.CardMove (pileLookup[KlondikeSolver.Piles.STOCK], pileLookup[KlondikeSolver.Piles.WASTE], null, null, 1, 0, false, false);

		movesMade.Add (cardMove);

        KlondikeSolver.Move solverMove = new KlondikeSolver.Move();
        solverMove.From = (byte)cardMove.From.klondikeSolverId;
        solverMove.To = (byte)cardMove.To.klondikeSolverId;
        solverMove.Extra = (byte)cardMove.Extra;
        solverMove.Count = (byte)cardMove.Count;

        solver.MakeMove(solverMove);
        
    }

	public void RemoveAllCardsFromAllContainers() {
		foreach (USDynamicContainer container in allContainers) {
			container.RemoveAllCards ();
		}
	}
		
    
	/// <summary>
	/// Takes cards from the front of deck; returns null when it is empty.
	/// </summary>
	private USAnimatableCard DequeueDeck() {
		if(this.deck.Count == 0) {
			return null;
		}
		USAnimatableCard card = this.deck [0];
		this.deck.RemoveAt (0);
		return card;
	}

	/// <summary>
	/// Waits for the automatic finish and NORMAL_TO_ROTATOR_SPEED, then hands all cards from the
	/// emptied containers to the rotator.
	/// </summary>
	public IEnumerator PushToRotator () {

		while (autoPushToFoundationsCR != null) {
			yield return null;
		}
		yield return new WaitForSeconds (USConstants.NORMAL_TO_ROTATOR_SPEED);
		Debug.Log ("Pushing to rotator");
		this.rotator.gameObject.SetActive (true);
		this.RemoveAllCardsFromAllContainers ();
		this.rotator.PushToRotator (allCards);
	}

	/// <summary>
	/// Fisher–Yates shuffle using cryptographic random bytes. Bytes at or above n × (255 / n) are
	/// redrawn so each index is equally likely: for n = 52, 255 / 52 is 4, so only bytes below 208
	/// are kept and k = byte % 52. The chosen card is swapped into position n − 1.
	/// </summary>
	public void Shuffle(List<USAnimatableCard> list)
	{
        System.Security.Cryptography.RNGCryptoServiceProvider provider = new System.Security.Cryptography.RNGCryptoServiceProvider();
        int n = list.Count;
        while (n > 1)
        {
            byte[] box = new byte[1];
            do provider.GetBytes(box);
            while (!(box[0] < n * (Byte.MaxValue / n)));
            int k = (box[0] % n);
            n--;
            USAnimatableCard value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
        provider.Dispose();
    }



    #region Solver

	/// <summary>
	/// Auto-plays the game from the current position; while solverCr is set, hint searches are also
	/// blocked.
	/// </summary>
	public void Solve() {
        solverCr = SolveCR();
        StartCoroutine(solverCr);
	}

    public void StopSolver() {

        if(solverCr != null) {
            StopCoroutine(solverCr);
            solverCr = null;
        }
        
    }



    public void SolveStep() {
		takeStep = true;
	}

	/// <summary>
	/// Solves on a thread with a limit of 50000, then replays each action through the same draw,
	/// recycle and push paths the player uses. It waits LerpSpeed between steps so animations and
	/// OnCardMoved bookkeeping keep up. The local solver shadows the field.
	/// </summary>
	public IEnumerator SolveCR() {
        KlondikeSolver.SolverThread solver = new KlondikeSolver.SolverThread(ShuffleToKlondikeSolverString(allCards), movesMade, 50000);

        Thread solverThread = new Thread(new ThreadStart(solver.Solve));

        solverThread.Start();
        
        while (!solver.Solved) {
            yield return null;
        }


        Debug.Log("Solver completed");
        Debug.Log("Solve result:" + (solver.SolveResult));

        foreach(KlondikeSolver.SolverAction action in solver.SolverActions) {
            switch (action.Type) {
                case KlondikeSolver.SolverActionType.DRAW:

                    OnRequestDraw();
                    break;
                case KlondikeSolver.SolverActionType.RECYCLE:
                    OnRequestRecycle();

                    break;
                case KlondikeSolver.SolverActionType.MOVE:
                    KlondikeSolver.SolverActionMove moveAction = (KlondikeSolver.SolverActionMove)action;
                    USDynamicContainer fromDc = pileLookup[moveAction.From];
                    USDynamicContainer toDc = pileLookup[moveAction.To];
                    USAnimatableCard card;

                    if (fromDc.tag == "Waste") {
                        card = fromDc.GetTopCard();
                    }else {
                        card = fromDc.GetCardFromTop(moveAction.NumCards);
                    }
                   
                    toDc.PushCard(card, false, false, false, true);
                    break;

            }

            yield return new WaitForSeconds(USSettings.instance.LerpSpeed);
            // A three-card draw lands its last card after twice DrawSpeed, which can outlast LerpSpeed.
            while (drawingCards) {
                yield return null;
            }
        }

        solverCr = null;
    }
    #endregion



    #region Winnable Shuffle Generator

    /// <summary>
    /// winnableShuffle holds a tested card order ready for the next Restart; winnableShuffleTest is
    /// the order under test.
    /// </summary>
    List<USAnimatableCard> winnableShuffle;
    List<USAnimatableCard> winnableShuffleTest;

    KlondikeSolver.SolverThread winnableGameGeneratorSolverThread;
    Thread winnableGameGeneratorThread;
    IEnumerator startGeneratingWinnableShuffleCR;

    /// <summary>
    /// Starts at most one generator coroutine; a second call while one runs only logs.
    /// </summary>
    private void StartGeneratingWinnableShuffle() {
        if (startGeneratingWinnableShuffleCR == null) {
            
            startGeneratingWinnableShuffleCR = StartGeneratingWinnableShuffleCR();
            StartCoroutine(startGeneratingWinnableShuffleCR);

        } else {
            Debug.Log("Already generating winnable shuffle");
        }
    }
    /// <summary>
    /// Clears both lists, so a ready shuffle is dropped. It also stops the coroutine and aborts the
    /// thread if it is alive.
    /// </summary>
    private void StopGeneratingWinnableShuffle() {

        winnableShuffle = null;
        winnableShuffleTest = null;

        if (startGeneratingWinnableShuffleCR != null) {
           
            StopCoroutine(startGeneratingWinnableShuffleCR);
            startGeneratingWinnableShuffleCR = null;
        }
        

        if (winnableGameGeneratorThread != null && winnableGameGeneratorThread.IsAlive) {
            winnableGameGeneratorThread.Abort();
            winnableGameGeneratorThread = null;
        }
        

    }
    /// <summary>
    /// Shuffles a copy of allCards and tests it on a lowest-priority thread with twice the hint
    /// limit. Any result other than Impossible, including one that could not complete, keeps the
    /// order; an impossible one is retried after one second.
    /// </summary>
    IEnumerator StartGeneratingWinnableShuffleCR() {

        Debug.Log("Start generating winnable shuffle");

        winnableShuffleTest = new List<USAnimatableCard>(allCards);
        Shuffle(winnableShuffleTest);
        string shuffle = ShuffleToKlondikeSolverString(winnableShuffleTest);

        Debug.Log("Testing new shuffle: "+ shuffle);

        winnableGameGeneratorSolverThread = new KlondikeSolver.SolverThread(shuffle, new List<SLEvents.CardMove>(), solverThreadHintMaxClosed*2);

        winnableGameGeneratorThread = new Thread(new ThreadStart(winnableGameGeneratorSolverThread.Solve));
        winnableGameGeneratorThread.Priority = System.Threading.ThreadPriority.Lowest;

        winnableGameGeneratorThread.Start();

        while (!winnableGameGeneratorSolverThread.Solved) {
            yield return null;
        }

        Debug.Log("Winnable solver completed");

        // Cleared before the retry below; otherwise StartGeneratingWinnableShuffle would refuse to
        // start a new run.
        startGeneratingWinnableShuffleCR = null;
        winnableGameGeneratorThread = null;
        
        
        KlondikeSolver.SolveResult winnableResult = winnableGameGeneratorSolverThread.SolveResult;


        Debug.Log("Winnable result:" + (winnableResult));

        if (winnableResult != KlondikeSolver.SolveResult.Impossible) {
            winnableShuffle = new List<USAnimatableCard>(winnableShuffleTest);
        }
        else {
            yield return new WaitForSeconds(1);
            StartGeneratingWinnableShuffle();
        }
    }

    #endregion
}
