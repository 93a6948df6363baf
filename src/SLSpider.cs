/*
 * Runs a two-deck Spider solitaire table in Unity. A single persistent instance builds a stock,
 * eight foundations and ten tableau piles, and creates the cards once so they can be reused for
 * every game. Restart resets the counters and shuffles the cards into the deck list; the next
 * UpdateGame call then starts the Deal coroutine, which lays 54 cards on the tableau and puts the
 * rest in the stock. Play reaches this class through USEventManager events. After a non-undo move,
 * a pile whose top 13 cards run in one suit from rank value 1 to 13 is moved to the first empty
 * foundation, and Win is called when every foundation holds cards. Layout places the containers
 * for portrait or landscape and runs again whenever the screen changes, while score, moves, time
 * and win state are published to USData.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;

public class SLSpider : SLGame
{
	/// <summary>
	/// Set by the first Awake; any later instance finds it non-null and destroys itself.
	/// </summary>
	private static SLSpider instance;
	public float padding = 0.1f;
	private float z;
	
	/// <summary>
	/// Set at the end of Initialize; until then Update and UpdateGame return at once, so layout and
	/// dealing never touch containers that don't exist yet.
	/// </summary>
	private bool initialized;
	/// <summary>
	/// Set by Destroy so that Update stops reacting to screen changes and stops driving the game.
	/// </summary>
	private bool destroying;

	public GameObject sceneRoot;

	public USDynamicContainer dynamicContainerPrefab;
	
	/// <summary>
	/// Ten tableau piles, filled in Initialize and indexed by column in Layout, Deal and DrawCards.
	/// </summary>
	private List<USDynamicContainer> tableau = new List<USDynamicContainer>();
	private List<USDynamicContainer> foundations = new List<USDynamicContainer>();
	/// <summary>
	/// Every container made by CreateContainer, including the stock; used to show, hide, pulse or
	/// empty all of them at once.
	/// </summary>
	private List<USDynamicContainer> allContainers = new List<USDynamicContainer>();
	
	/// <summary>
	/// rows splits the visible depth into cells for card sizing; cols is both the pile count and
	/// the portrait grid width.
	/// </summary>
	private int rows = 8;
	private int cols = 10;
	
	private float cellWidth;
	private float cellHeight;
	private float cardWidth;
	private float cardHeight;
	/// <summary>
	/// In portrait, one thirteenth of the depth left below the top row.
	/// </summary>
	public float tableauSpacing;

	private USDynamicContainer stack;
	
	/// <summary>
	/// Cards waiting to be dealt, taken from the front by DequeueDeck; Restart fills it and Deal
	/// drains it.
	/// </summary>
	private List<USAnimatableCard> deck = new List<USAnimatableCard>();
	/// <summary>
	/// Every card instance, created once in Initialize and reused for each game; SetFaces relies on
	/// its creation order.
	/// </summary>
	private List<USAnimatableCard> allCards = new List<USAnimatableCard>();
	
	/// <summary>
	/// World width and depth from the last layout; a layout is skipped when both are unchanged,
	/// unless it is forced.
	/// </summary>
	private float lastWidth;
	private float lastHeight;
	private float sidePadding;

	private int screenWidth;
	private int screenHeight;
	private ScreenOrientation orientation;

	/// <summary>
	/// True from Restart until Deal finishes; it keeps the clock at 00:00.
	/// </summary>
	private bool dealing = true;
	private int numDealCards = 1;
	/// <summary>
	/// Starts at -1 so the first Restart brings it to 0; each Restart adds one and WinCR sets it
	/// back to -1.
	/// </summary>
	private int losingStreak = -1;
	
	private Dictionary<USColor,Shader> shaders = new Dictionary<USColor, Shader>();

	public Dictionary<int, USDynamicContainer> pileLookup = new Dictionary<int, USDynamicContainer>();
	public USAnimatableCard animatableCardPrefab;
	public static USAnimatableCard draggingCard;
	private bool dealt;
	
	/// <summary>
	/// Time.time when dealing finished; OnGUI measures play time from here.
	/// </summary>
	private float dealtTime;
	private float playTime;
	private string playTimeFormatted;
	private int moves;
	private int score;
	
	//UI
	private int _numCardsOnFoundation;
	/// <summary>
	/// 1, 2 or 4, set by SetNumSuits; SetFaces spreads this many suits over the cards.
	/// </summary>
	private int numSuits = 1;
	private bool _won;
	private bool _impossible;

	public SLRotator rotator;

	/// <summary>
	/// Only the first instance runs base.Awake and Initialize and survives scene loads. instance is
	/// assigned after Initialize, so a second Awake during Initialize would still see null.
	/// </summary>
	protected override void Awake() 
	{
		gameMode = GameMode.SPIDER;
		if (instance == null)
		{
			base.Awake();
			
			//Make sure we keep our instance between scenes
			DontDestroyOnLoad(gameObject);
			
			//Set up the game
			Initialize();
			
			instance = this;
		}
		else
		{
			//Destroy yourself if you already have an instance
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// The setter writes the new count as a string to USData only when it changes, so the UI is not
	/// updated for repeated equal values.
	/// </summary>
	private int numCardsOnFoundation
	{
		set
		{
			if (_numCardsOnFoundation != value)
			{
				_numCardsOnFoundation = value;
				USData.instance.SetValue("numCardsOnFoundation", value.ToString());
			}
		}
		get
		{
			return _numCardsOnFoundation;
		}
	}

	/// <summary>
	/// Publishes "True" or "False" (bool.ToString) to USData, and only on a change.
	/// </summary>
	private bool won
	{
		set
		{
			if (_won != value)
			{
				_won = value;
				USData.instance.SetValue("won", value.ToString());
			}
		}
		get
		{
			return _won;
		}
	}
	
	private bool impossible
	{
		set
		{
			if (_impossible != value)
			{
				_impossible = value;
				USData.instance.SetValue("impossible", value.ToString());
			}
		}
		get
		{
			return _impossible;
		}
	}

	/// <summary>
	/// Polls the screen each frame. The orientation event fires only when the orientation itself
	/// changed, and an unforced Layout still returns early if the world size is unchanged.
	/// </summary>
	private void Update() 
	{
		if (destroying) return;

		if (!initialized) return;
		
		if (orientation != Screen.orientation || screenWidth != Screen.width || screenHeight != Screen.height)
		{
			Debug.Log("Res changed, performing layout " + Screen.orientation);
			screenWidth = Screen.width;
			screenHeight = Screen.height;
			if (orientation != Screen.orientation)
			{
				orientation = Screen.orientation;
				USEventManager.TriggerEvent(SLEvents.SCREEN_ORIENTATION_CHANGED);
			}
			Layout();
		}

		// The stock placeholder is active exactly while the stock has cards.
		stack.placeHolder.gameObject.SetActive(stack.HasCards());
		
		UpdateGame();
	}

	/// <summary>
	/// Parents the new container under sceneRoot and registers it in allContainers. The stock gets
	/// index 0, foundations 1–8 and piles 1–10, so an index is unique only within its tag.
	/// </summary>
	private USDynamicContainer CreateContainer(string name, string tag, int index)
	{
		USDynamicContainer c = Instantiate(dynamicContainerPrefab);
		c.transform.parent = sceneRoot.transform;
		c.name = name;
		c.tag = tag;
		c.index = index;
		allContainers.Add(c);
		return c;
	}

	/// <summary>
	/// Any difficulty other than "easy" or "intermediate", including null, gives four suits.
	/// </summary>
	private void SetNumSuits()
	{
		if (USSettings.instance.difficulty == "easy") {
			numSuits = 1;
        } else if (USSettings.instance.difficulty == "intermediate") {
			numSuits = 2;
        } else {
			numSuits = 4;
		}
	}

	/// <summary>
	/// The containers must exist before Restart and Layout use them. Restart only fills the deck;
	/// the actual deal starts from UpdateGame once initialized is true.
	/// </summary>
	public void Initialize()
	{
		USData.instance.SetValue("hasHints", "false");

		screenWidth = Screen.width;
		screenHeight = Screen.height;
		orientation = Screen.orientation;
		
		stack = CreateContainer("Stack", "Stack", 0);
		
		for (int i = 0; i < 8; i++)
		{
			USDynamicContainer container = CreateContainer("Foundation " + i, "Foundation", i + 1);
			foundations.Add(container);
		}
		
		for (int i = 0; i < cols; i++)
		{
			USDynamicContainer container = CreateContainer("Pile " + i, "Tableau", i + 1);
			tableau.Add(container);
		}
		
		screenWidth = Screen.width;
		screenHeight = Screen.height;
		
		AddEventListeners();

		//Create a deck of all available cards
		for(int j = 0; j < 2; j++) {
			foreach (USFace face in Enum.GetValues(typeof(USFace)))
			{
				foreach (USValue rank in Enum.GetValues(typeof(USValue)))
				{
					USAnimatableCard ac = Instantiate(animatableCardPrefab);
					ac.name = "Animatable Card";
					ac.GetComponentInChildren<USCard>().SetCardFace(face, rank);
					allCards.Add(ac);
				}
			}
        }

		Restart();
		
		Layout(true);

		initialized = true;
	}

	/// <summary>
	/// Changes only the face field of each card's USCard and leaves the rank alone.
	/// </summary>
	private void SetDeckFace(List<USAnimatableCard> deck, USFace face)
	{
		foreach (USAnimatableCard ac in deck)
		{
			ac.GetComponentInChildren<USCard>().face = face;
		}
	}

	/// <summary>
	/// Each listener here has a matching StopListening in RemoveEventListeners; edit both lists
	/// together, or a handler stays registered after Destroy.
	/// </summary>
	private void AddEventListeners()
	{
		USEventManager.StartListening("TableauToTableau", OnTableauToTableau);
		USEventManager.StartListening("TableauToFoundation", OnTableauToFoundation);
		USEventManager.StartListening("FoundationToTableau", OnFoundationToTableau);
		USEventManager.StartListening(SLEvents.TABLEAU_TURN_OVER, OnTableauTurnOver);
		USEventManager.StartListening(SLEvents.CARD_MOVED, OnCardMoved);
		USEventManager.StartListening(SLEvents.CARD_DOUBLE_TAPPED, OnCardDoubleTapped);
		USEventManager.StartListening(SLEvents.CARD_TAPPED, OnCardTapped);
		USEventManager.StartListening(SLEvents.UNDO, OnUndo);
		USEventManager.StartListening(SLEvents.REQUEST_DRAW, OnRequestDraw);
		USEventManager.StartListening(SLEvents.REQUEST_RESTART, Restart);
	}

	private void RemoveEventListeners()
	{
		USEventManager.StopListening("TableauToTableau", OnTableauToTableau);
		USEventManager.StopListening("TableauToFoundation", OnTableauToFoundation);
		USEventManager.StopListening("FoundationToTableau", OnFoundationToTableau);
		USEventManager.StopListening(SLEvents.TABLEAU_TURN_OVER, OnTableauTurnOver);
		USEventManager.StopListening(SLEvents.CARD_MOVED, OnCardMoved);
		USEventManager.StopListening(SLEvents.CARD_DOUBLE_TAPPED, OnCardDoubleTapped);
		USEventManager.StopListening(SLEvents.CARD_TAPPED, OnCardTapped);
		USEventManager.StopListening(SLEvents.UNDO, OnUndo);
		USEventManager.StopListening(SLEvents.REQUEST_DRAW, OnRequestDraw);
		USEventManager.StopListening(SLEvents.REQUEST_RESTART, Restart);
	}

	/// <summary>
	/// Resets the published won, impossible and foundation count so the UI reads a fresh state. It
	/// then unsubscribes, stops the running coroutines and moves every card back under sceneRoot.
	/// </summary>
	public override void Destroy()
	{
		destroying = true;
		won = false;
		impossible = false;
		numCardsOnFoundation = 0;
		RemoveEventListeners();
		StopPushSequenceToFoundationCR();
		StopAutoPushingToFoundations();
		rotator.StopPushingToRotator();

		foreach (USAnimatableCard ac in allCards)
		{
			ac.transform.parent = sceneRoot.transform;
		}
	}

	/// <summary>
	/// The +100 score is stored in revertPoints, so OnUndo removes exactly this bonus.
	/// </summary>
	private void PushSequenceToFoundation(SLUndo undo, Queue<USAnimatableCard> sequence, USDynamicContainer foundation)
	{
		moves++;
		score += 100;
		undo.revertPoints = 100;

		pushSequenceToFoundationCR = PushSequenceToFoundationCR(undo, sequence, foundation);
		StartCoroutine(pushSequenceToFoundationCR);
	}

	/// <summary>
	/// Kept so that Restart and Destroy can stop the running push; only
	/// StopPushSequenceToFoundationCR sets it back to null.
	/// </summary>
	private IEnumerator pushSequenceToFoundationCR;
	private void StopPushSequenceToFoundationCR()
	{
		if (pushSequenceToFoundationCR != null)
		{
			StopCoroutine(pushSequenceToFoundationCR);
			pushSequenceToFoundationCR = null;
		}
	}

	/// <summary>
	/// Colliders stay off while the cards fly. Each foundation push is recorded as a side effect of
	/// the undo for the move that completed the set, so one undo reverts the move and all 13 pushes
	/// together.
	/// </summary>
	private IEnumerator PushSequenceToFoundationCR(SLUndo undo, Queue<USAnimatableCard> sequence, USDynamicContainer foundation)
	{
		USEventManager.TriggerEvent(SLEvents.REQUEST_DISABLE_COLLIDERS);
		while (sequence.Count > 0)
		{
			undo.PushSideEffect(foundation.PushCard(sequence.Dequeue(), false, true, true, true));
			yield return new WaitForSeconds(USSettings.instance.DrawSpeed);
		}

		// After the set lands, the game is won only if no foundation is empty; with eight
		// foundations that is the eighth set.
		bool allContainersStacked = true;
		foreach (USDynamicContainer container in foundations)
		{
			if (!container.HasCards())
			{
				allContainersStacked = false;
				break;
			}
		}
		
		if (allContainersStacked)
		{
			Win();
		}
		USEventManager.TriggerEvent(SLEvents.REQUEST_ENABLE_COLLIDERS);
	}

	/// <summary>
	/// Undo moves are ignored so that reverting a move never triggers a completed-set push again.
	/// </summary>
	private void OnCardMoved(object cardMoveObj)
	{
		SLEvents.CardMove cardMove = (SLEvents.CardMove)cardMoveObj;
		if (!cardMove.IsUndo)
		{
			USDynamicContainer to = cardMove.To;
			// A pile with fewer than 13 cards cannot hold a full run.
			if (to.tag == "Tableau" && to.NumCards() >= 13)
			{
				Queue<USAnimatableCard> completeSet = new Queue<USAnimatableCard>();
				// Walks down from the top: GetCardFromTop(1) must have rank value 1, the next 2,
				// and so on, all in the moved card's suit. For example, top ranks 1, 2, 4 stop the
				// loop at the third card with 2 queued, so nothing moves.
				int cardValue = 1;
				USFace cardFace = cardMove.Card.Suit;
				for (int i = 0; i < 13; i++)
				{
					USAnimatableCard card = to.GetCardFromTop(i + 1);
					if (((int)card.Rank != cardValue) || (card.Suit != cardFace))
					{
						break;
					}
					completeSet.Enqueue(card);
					cardValue++;
				}
				if (completeSet.Count == 13)
				{
					USDynamicContainer toFoundation = null;
					foreach (USDynamicContainer container in foundations)
					{
						if (!container.HasCards())
						{
							toFoundation = container;
							break;
						}
					}

					// If no foundation is empty, Win is called directly and no cards are moved.
					if (toFoundation == null)
					{
						Win();
					}
					else
					{
						PushSequenceToFoundation(cardMove.Undo, completeSet, toFoundation);
					}
				}
			}	
		}
	}

	/// <summary>
	/// Cycling state: the last double-tapped card, its candidate piles and the index of the next
	/// candidate to try.
	/// </summary>
	private USAnimatableCard lastCardDoubleTapped;
	private int lastCardPossibleContainersIndex;
	private List<USDynamicContainer> lastCardPossibleContainers = new List<USDynamicContainer>();
	/// <summary>
	/// Double taps on stock cards do nothing. A repeated double tap on the same card pushes it to
	/// the next stored candidate, wrapping around at the end; these cycling pushes don't change
	/// moves or score. Any other card resets the cycle.
	/// </summary>
	private void OnCardDoubleTapped(object cardObj)
	{
		USAnimatableCard card = (USAnimatableCard)cardObj;
		if (card.dc.tag == "Stack")
		{
			return;
		}

		//if we are cycling we go to the next possible container
		if (card == lastCardDoubleTapped && lastCardPossibleContainers.Count > 0)
		{
			if (lastCardPossibleContainers.Count > 0)
			{
				// With 3 candidates, index 3 wraps to 0.
				if (lastCardPossibleContainersIndex > lastCardPossibleContainers.Count - 1)
				{
					lastCardPossibleContainersIndex = 0;
				}
				lastCardPossibleContainers[lastCardPossibleContainersIndex].PushCard(card, false, false, false, true);
				lastCardPossibleContainersIndex++;
				return;
			}
		}
		else
		{
			lastCardDoubleTapped = card;
			lastCardPossibleContainers = new List<USDynamicContainer>();
			lastCardPossibleContainersIndex = 0;
		}
		
		bool moveWithinSamePile = false;
		//No cycling, so we find all the possible spaces for our card
		//We store the possibilities and choose the best option from all possibilities
		List<USDynamicContainer> possibleContainers = new List<USDynamicContainer>();

		// The card's own pile is a candidate when the card is the pile's bottom card or sits on a
		// card exactly one rank higher, because it is already in a valid place.
		USAnimatableCard cardAbove = card.GetParent();

		bool ownColumnIsCandidate = (cardAbove == null || (cardAbove.Rank == card.Rank + 1));
		// A card that is already alone at the bottom of its pile gets no empty pile offered, since
		// moving it there would change nothing.
		bool emptySpaceAvailable = (cardAbove == null);

		//We check the possible spaces on the Tableau
		foreach (USDynamicContainer c in tableau)
		{
			if (c.Accepts(card))
			{
				if (c.HasCards())
				{
					possibleContainers.Add(c);
				}
				else
				{
					if (!emptySpaceAvailable) // this ensures that we add only one empty container (saves unnecessary checks afterwards)
					{
						possibleContainers.Add(c);
						emptySpaceAvailable = true; //if empty space available, no need to add another empty container
					}
				}
			}
		}

		//we add the container where the card is because it could be the best option
		if (ownColumnIsCandidate && possibleContainers.Count > 0)
		{
			possibleContainers.Add(card.dc);
		}

		//if we actually don't have a single possible option we shake the card
		if (!moveWithinSamePile && possibleContainers.Count == 0)
		{
			card.card.Shake();
		}
		else if (!moveWithinSamePile && possibleContainers.Count > 0)
		{
			//We sort so the container to which is best to push the card is going to be in front of the list
			possibleContainers.Sort(delegate (USDynamicContainer x, USDynamicContainer y) {
				int result = 0;
				if (x.NumCards() > 0 && y.NumCards() > 0)
				{
					result = Mathf.Abs(x.GetTopCard().Suit.CompareTo(card.Suit)) - Mathf.Abs(y.GetTopCard().Suit.CompareTo(card.Suit));
				}

				if (result == 0)
				{
					result = -1 * x.NumCards().CompareTo(y.NumCards());
				}
				return result;
			});

			USDynamicContainer finalDynamicContainer = possibleContainers[0];
			if (possibleContainers.Count == 1 && finalDynamicContainer == card.dc)
			{
				card.card.Shake();
			}
			else
			{
				// With several candidates, the list is saved and the index becomes 1, so the next
				// double tap goes to the second candidate. If the best candidate is the own pile,
				// the second is used instead and the index becomes 2.
				if (possibleContainers.Count > 1)
				{	
					lastCardPossibleContainers = possibleContainers;
					lastCardPossibleContainersIndex++;
					if (finalDynamicContainer == card.dc)
					{
						finalDynamicContainer = possibleContainers[1];
						lastCardPossibleContainersIndex++;
					}
				}

				// Each double-tap move costs one point.
				moves++;
				score--;

				finalDynamicContainer.PushCard(card, false, false, false, true);
			}
		}
	}

	private void OnCardTapped(object cardObj)
	{
		USAnimatableCard card = (USAnimatableCard)cardObj;

		// Tapping a face-down stock card acts like a draw request.
		if (card.card.faceDown && card.dc.tag == "Stack")
		{
			//Request Draw
			OnRequestDraw();
		}
	}

	/// <summary>
	/// Fires the placement event, pushes the card, then plays its foundation drop.
	/// </summary>
	private void MoveToFoundation(USDynamicContainer foundation, USAnimatableCard card)
	{
		USEventManager.TriggerEvent("CardPlace");
		foundation.PushCard(card, false, false, false, true);
		card.card.DropFoundation();
	}
	
	private void OnRequestDraw()
	{
		// Moves and score are charged only when there is something to draw.
		if (stack.HasCards())
		{
			moves++;
			score--;
			drawCardsCR = DrawCards();
			StartCoroutine(drawCardsCR);
		}
	}

	private IEnumerator drawCardsCR;
	/// <summary>
	/// Deals one stock card onto each of the ten piles. The first push returns the undo, and the
	/// other nine are its side effects, so one undo takes back the whole row. The 50 cards left
	/// after the deal allow five draws.
	/// </summary>
	private IEnumerator DrawCards()
	{
		if (stack.HasCards())
		{
			USEventManager.TriggerEvent(SLEvents.REQUEST_DISABLE_COLLIDERS);

			SLUndo undo = tableau[0].PushCard(stack.GetTopCard(), false, false, false, true);

			for (int i = 1; i < cols; i++)
			{
				undo.PushSideEffect(tableau[i].PushCard(stack.GetTopCard(), false, false, true, true));
				yield return new WaitForSeconds(USSettings.instance.DrawSpeed);
			}
			USEventManager.TriggerEvent(SLEvents.REQUEST_ENABLE_COLLIDERS);
		}
	}
	
	/// <summary>
	/// Forced landscape, or a landscape orientation, uses LandscapeLayout. Otherwise the screen
	/// corners are projected at depth 10 minus padding, with the top trimmed by 0.3.
	/// </summary>
	public void Layout(bool forceLayout = false)
	{
		if (USData.instance.ForceLandscape || Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight)
		{
			LandscapeLayout(forceLayout);
			return;
		}

		float depth = 10f - padding;
		bottomLeft = cam.ScreenToWorldPoint(new Vector3(0f, 0f, depth));
		topRight = cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth, cam.pixelHeight, depth));
		topRight = new Vector3(topRight.x, topRight.y, topRight.z - 0.3f);
		
		float width = topRight.x - bottomLeft.x;
		float depthLength = topRight.z - bottomLeft.z;
		if (!forceLayout && lastWidth == width && lastHeight == depthLength)
		{
			return;
		}
		lastWidth = width;
		lastHeight = depthLength;

		cellWidth = width / cols;
		cellHeight = depthLength / rows;
		
		// The card is fitted to a cell: bounded by height when the cell is wider than tall,
		// otherwise by width. For example, width 10 and depth 16 give a 1×2 cell, so cardWidth is
		// 1 and cardHeight is 1 times the aspect ratio.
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
		
		SLLayout.instance.cardWidth = cardWidth;
		SLLayout.instance.cardHeight = cardHeight;
		
		// The leftover width is split on both sides to centre the grid; it is 0 when the card size
		// is bounded by width.
		sidePadding = width - (cardWidth * cols);

		// Top row: column 0 is the stock, column 1 stays empty, and columns 2–9 hold foundations
		// 0–7 at full scale.
		for (int i = 0; i < cols; i++)
		{
			if (i == 1) continue;

			float xPos = cardWidth / 2f + bottomLeft.x + i * cardWidth + sidePadding / 2;
			float zPos = topRight.z - cardHeight / 2;

			USDynamicContainer c = null;
			switch (i) {
			case 0:
				c = stack;
				break;
			case 1:
				break;
			default:
				c = foundations[i - 2];
				c.GetComponent<USScaledCard>().multiplier = 1f;
				break;
			}

			if (c != null)
			{
				c.transform.position = new Vector3(xPos, USConstants.CARD_THICKNESS, zPos);
			}
		}

		float tableauLength = depthLength - cardHeight;
		tableauSpacing = tableauLength / 13f;
		for(int i = 0; i < cols; i++)
		{
			float xPos = (cardWidth / 2f) + bottomLeft.x + i * cardWidth + sidePadding / 2;
			
			// Piles begin one and a half card heights below the top, just under the top row.
			float zPosBottom = (topRight.z) - cardHeight* 3f / 2f;
			
			USDynamicContainer container = tableau[i];
			container.transform.position = new Vector3(xPos, USConstants.CARD_THICKNESS, zPosBottom);
		}

		USEventManager.TriggerEvent("LayoutChanged");
	}

	/// <summary>
	/// Uses 14 card-width columns: the stock on the left, the ten piles in columns 2–11, and
	/// foundations on the right at half scale. The top is trimmed by 1.
	/// </summary>
	private void LandscapeLayout(bool forceLayout = false)
	{
		Debug.Log("Performing landscape layout");
		
		float depth = 10f - padding;
		bottomLeft = cam.ScreenToWorldPoint(new Vector3(0f, 0f, depth));
		topRight = cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth, cam.pixelHeight, depth));
		topRight = new Vector3(topRight.x, topRight.y, topRight.z - 1f);
		
		Debug.Log("BottomLeft " + bottomLeft + " ,TopRight=" + topRight);
		
		float width = topRight.x - bottomLeft.x;
		float depthLength = topRight.z - bottomLeft.z;
		if (!forceLayout && lastWidth == width && lastHeight == depthLength)
		{
			return;
		}
		lastWidth = width;
		lastHeight = depthLength;

		cellWidth = width / (cols + 4);
		cellHeight = depthLength / rows;

		cardWidth = cellWidth;
		cardHeight = cardWidth * USConstants.CARD_ASPECT_RATIO;
		
		SLLayout.instance.cardWidth = cardWidth;
		SLLayout.instance.cardHeight = cardHeight;

		for(int i = 0; i < cols; i++)
		{
			float xPos = bottomLeft.x + (i + 2) * cardWidth;
			
			float zPosBottom = topRight.z;
			
			USDynamicContainer container = tableau[i];
			container.transform.position = new Vector3(xPos, USConstants.CARD_THICKNESS, zPosBottom);
		}

		for (int i = 0; i < cols; i++)
		{
			if (i == 1) continue;

			float xPos = cardWidth / 2f + bottomLeft.x  + sidePadding / 2;
			float zPos = topRight.z - i * cardHeight;

			USDynamicContainer c = null;
			switch (i) {
			case 0:
				c = stack;
				break;
			case 1:
				break;
			default:
				c = foundations[i - 2];
				// Places the foundations at 12 card widths from the left edge, one column past the
				// last pile.
				xPos += cardWidth * 2f + cols * cardWidth - (cardWidth / 2);
				c.GetComponent<USScaledCard>().multiplier = 0.5f;
				// Foundation i is lowered by cardHeight/1.8 per step. For i=2 it sits about 0.11
				// card heights below the top; each later one is 0.56 card heights lower, which is
				// more than a half-scale card.
				zPos = topRight.z - i * cardHeight/1.8f + cardHeight;
				break;
			}

			if (c != null)
			{
				c.transform.position = new Vector3(xPos, USConstants.CARD_THICKNESS, zPos);
			}
		}
		
		USEventManager.TriggerEvent("LayoutChanged");
	}

	/// <summary>
	/// StopCoroutine("Deal") uses the string form because Deal is started by name, and Unity stops
	/// a name-started coroutine only by name.
	/// </summary>
	public void Restart()
	{
		USEventManager.TriggerEvent(SLEvents.TOGGLE_UI_VISIBILITY_OFF);
		StopPushSequenceToFoundationCR();
		if (drawCardsCR != null)
		{
			StopCoroutine(drawCardsCR);
		}
		StopCoroutine("Deal");
		rotator.StopPushingToRotator();
		SLUndoManager.instance.Reset();
		USEventManager.TriggerEvent(SLEvents.REQUEST_AD);

		// Counts as a loss only if at least one move was made and the game wasn't won.
		if (!won && moves > 0)
		{
			USEventManager.TriggerEvent(SLEvents.GAME_LOST);
		}
		
		won = false;

		playTime = 0;
		playTimeFormatted = null;
		
		foreach (USDynamicContainer container in allContainers)
		{
			container.Show(true);
		}
		rotator.gameObject.SetActive(false);

		USEventManager.TriggerEvent("DealingStarted");

		numCardsOnFoundation = 0;

		losingStreak++;
		SetNumSuits();
		SetFaces();

		//Create a copy of the deck
		List<USAnimatableCard> localDeck = new List<USAnimatableCard>(allCards);
		Shuffle(localDeck);
		foreach (USAnimatableCard c in localDeck)
		{
			deck.Add(c);
		}
		
		score = 500;
		moves = 0;
		// dealt=false makes the next UpdateGame start Deal.
		dealt = false;
		dealing = true;
	}

	/// <summary>
	/// The card at index i gets faces[i % numSuits] and keeps its rank. With 2 suits, even indices
	/// take the first face and odd ones the second; the foundations follow the same rule.
	/// </summary>
	private void SetFaces()
	{
		USFace[] faces = (USFace[])Enum.GetValues(typeof(USFace));

		for (int i = 0; i < 8; i++) {
			foundations[i].face = faces[i % numSuits];
		}

		for (int i = 0; i < 104; i++) {
			allCards[i].card.SetCardFace(faces[i % numSuits], allCards[i].card.value);
        }
	}

	/// <summary>
	/// Does nothing after a win; otherwise it starts the deal once and pulses the piles that accept
	/// the card being dragged.
	/// </summary>
	private void UpdateGame()
	{
		if (!initialized)
		{
			return;
		}

		if (won) return;

		//Dealing
		if (!dealt)
		{
			dealing = true;
			dealt = true;
			USEventManager.TriggerEvent("DealCards");
			StartCoroutine("Deal");
		}
		
		//Highlight containers that can receive cards
		if (draggingCard != null)
		{
			foreach (USDynamicContainer container in tableau) {
				if (container.Accepts(draggingCard))
				{
					container.PulseMatch();
				}
			}
		}
		else
		{
			foreach (USDynamicContainer container in allContainers)
			{
				container.PulseStop();
			}
		}
	}

	/// <summary>
	/// The clock counts from dealtTime, so 125 s shows 02:05. The value published to USData is the
	/// string built on the previous call, because the assignment comes after SetValue.
	/// </summary>
	void OnGUI()
	{
		if (won) return;
		
		playTime = Time.time - dealtTime;

		string minutes = Mathf.Floor(playTime / 60).ToString("00");
		string seconds = Mathf.Floor(playTime % 60).ToString("00");

		if (dealing || !dealt)
		{
			minutes = "00";
			seconds = "00";
		}

		USData.instance.SetValue("playTimeFormatted", playTimeFormatted);
		USData.instance.SetValue("score", "" + score);
		USData.instance.SetValue("moves", "" + moves);

		playTimeFormatted = minutes + ":" + seconds;
	}

	private void OnTableauToTableau()
	{
	}

	private void OnTableauToFoundation()
	{
		// A count of 104 means every card is on a foundation.
		numCardsOnFoundation++;
		TestWin();
	}

	private void OnTableauTurnOver()
	{
		if (dealing) return;
	}

	private void OnFoundationToTableau()
	{
		numCardsOnFoundation--;
	}

	/// <summary>
	/// An undo counts as a move, takes back its revertPoints and clears the double-tap cycle, so
	/// the next double tap recomputes its candidates.
	/// </summary>
	private void OnUndo(object undoObj)
	{
		lastCardDoubleTapped = null;
		moves++;
		SLUndo undo = (SLUndo)undoObj;
		score -= undo.revertPoints;
	}

	private void TestWin()
	{
        if (numCardsOnFoundation == 104)
		{
            Win();
		}
	}

	public void DevWin()
	{
		// Fixed figures for the win screen, then the normal win path.
		moves = 80;
		score = 100;
		playTime = 59;
		Win();
	}

	public void Win()
	{
		USEventManager.TriggerEvent(SLEvents.TOGGLE_UI_VISIBILITY_ON);
		StartCoroutine(WinCR());
	}
	
	/// <summary>
	/// Waits while autopush is still running (the field is nulled when it ends). It then records
	/// the win, hides the containers, publishes the final score and hands the cards to the rotator.
	/// </summary>
	private IEnumerator WinCR()
	{
		USEventManager.TriggerEvent(SLEvents.REQUEST_DISABLE_COLLIDERS);

		while (autoPushToFoundationsCR != null)
		{
			yield return null;
		}

		losingStreak = -1;
		
		won = true;
		
		foreach (USDynamicContainer container in allContainers)
		{
			container.Show(false);
		}

		SLEvents.WinEvent winEvt = new SLEvents.WinEvent(moves, (int)playTime, score, false);
		USData.instance.SetValue("lastWonFinalScore", winEvt.finalScore.ToString());
		USEventManager.TriggerEvent(SLEvents.GAME_WON, winEvt);

		StartCoroutine(PushToRotator());
	}

	/// <summary>
	/// Starts autopush only when every pile's bottom card is face up and the stock is empty.
	/// </summary>
	private void TestAllFaceUp()
	{
		foreach (USDynamicContainer t in tableau)
		{
			//abort routine if one tableau is not face up
			if (!t.IsBottomCardFaceUp())
			{
				return;
			}
		}

		//only do autopush routine if cardstack is empty
		if (stack.HasCards())
		{
			return;
		}

		AutoPushToFoundations();
	}

    private void AutoPushToFoundations()
	{
		autoPushToFoundationsCR = AutoPushToFoundationsCR();
		StartCoroutine(autoPushToFoundationsCR);
	}

	private void StopAutoPushingToFoundations()
	{
		if (autoPushToFoundationsCR != null)
		{
			StopCoroutine(autoPushToFoundationsCR);
		}
	}

	private IEnumerator autoPushToFoundationsCR;
	/// <summary>
	/// Each pass moves the top card of every non-empty pile to the first foundation that accepts it
	/// and repeats until all piles are empty. The delay shrinks as foundations fill, for example
	/// 0.2 s at 52 cards and 0 at 104. Nulling the field releases WinCR and PushToRotator.
	/// </summary>
	private IEnumerator AutoPushToFoundationsCR()
	{
		Debug.Log("Auto pushing to foundations");

		bool hasCardsLeft = false;

		//loop until all tableaus are empty
		do
		{
			hasCardsLeft = false;

			foreach (USDynamicContainer t in tableau)
			{
				if (t.HasCards())
				{
					USAnimatableCard card = t.PeekCard();

					if (card != null)
					{
						foreach (USDynamicContainer f in foundations)
						{
							if (f.Accepts(card))
							{
								USEventManager.TriggerEvent("CardPlace");
								f.PushCard(card, false, false, false, true);
								card.card.DropFoundation();
								yield return new WaitForSeconds( 0.4f * (1 - (numCardsOnFoundation / 104f)) );
								break;
							}
						}
					}
					hasCardsLeft = true;
				}
			}
			
		} while (hasCardsLeft);

		autoPushToFoundationsCR = null;
	}

	/// <summary>
	/// Forces a layout, then stacks every card face down under the stock. Dealing 54 cards
	/// round-robin gives piles 0–3 six cards and piles 4–9 five; the other 50 go to the stock. Card
	/// motion lasts 1 s during the deal and LerpSpeed afterwards.
	/// </summary>
	private IEnumerator Deal() 
	{
		Layout(true);
		
		USEventManager.TriggerEvent(SLEvents.REQUEST_DISABLE_COLLIDERS);

		//Prepare the deck of cards
		int z = 0;
		foreach (USAnimatableCard card in allCards)
		{
			card.Reset();
			card.dc = null;
			card.card.FlipDown();
			card.duration = 1f;
			card.transform.SetParent(stack.transform, true);
			// Each card sits one card thickness deeper than the one before, so the stacked deck
			// has a visible order.
			card.transform.localPosition = new Vector3(0, 0, -z * USConstants.CARD_THICKNESS);
			z++;
		}

		//Remove all cards from containers
		foreach (USDynamicContainer container in tableau)
		{
			container.RemoveAllCards();
		}

		//Deal the tableau
		{
			for (int i = 0; i < 54; i++)
			{
				USDynamicContainer container = tableau[i % cols];
				
				USAnimatableCard card = DequeueDeck();
				card.transform.position = container.transform.position;
				container.DealCard(card);
			}

			//Reset the positions of all tableau cards
			foreach (USDynamicContainer t in tableau)
			{
				t.UpdateCards(false);
			}
		}
		
		//Remove all cards from containers
		foreach (USDynamicContainer container in foundations)
		{
			container.RemoveAllCards();
		}

		//Remove all cards from containers
		stack.RemoveAllCards();

		// The stock receives the remaining cards in reverse of their shuffled order.
		deck.Reverse();
		while (deck.Count > 0)
		{
			USAnimatableCard card = DequeueDeck();
			stack.DealCard(card);
		}

		foreach (USDynamicContainer t in tableau)
		{
			t.UpdateCards(true);
			yield return new WaitForSeconds(USSettings.instance.DealSpeed);
		}

		stack.UpdateCards(false);
		
		yield return new WaitForSeconds(USSettings.instance.DealSpeed);

		foreach (USDynamicContainer f in foundations)
		{
			f.UpdateCards(true);
		}

		foreach (USAnimatableCard card in allCards)
		{
			card.duration = USSettings.instance.LerpSpeed;
		}
		
		// Play time starts only now, once the deal has finished.
		dealtTime = Time.time;
		dealing = false;
		USEventManager.TriggerEvent(SLEvents.DEALING_COMPLETED);
		
		USEventManager.TriggerEvent(SLEvents.REQUEST_ENABLE_COLLIDERS);
	}

	public void RemoveAllCardsFromAllContainers()
	{
		foreach (USDynamicContainer container in allContainers)
		{
			container.RemoveAllCards();
		}
	}

	private USAnimatableCard DequeueDeck()
	{
		// Returns null on an empty deck; RemoveAt(0) shifts the rest forward.
		if (deck.Count == 0) return null;
		USAnimatableCard card = deck[0];
		deck.RemoveAt(0);
		return card;
	}

	public IEnumerator PushToRotator()
	{
		// Waits for any autopush to end so the rotator doesn't take cards still in flight.
		while (autoPushToFoundationsCR != null)
		{
			yield return null;
		}

		yield return new WaitForSeconds(USConstants.NORMAL_TO_ROTATOR_SPEED);
		Debug.Log("Pushing to rotator");
		rotator.gameObject.SetActive(true);
		RemoveAllCardsFromAllContainers();
		rotator.PushToRotator(allCards);
	}

	/// <summary>
	/// Fisher–Yates shuffle with cryptographic bytes. A byte is accepted only below the largest
	/// multiple of n not above 255, so the modulo stays uniform: for n=104, 255/104 is 2, bytes
	/// 0–207 are accepted and k is the byte mod 104. One byte per draw requires the list to hold at
	/// most 255 items.
	/// </summary>
	public void Shuffle(List<USAnimatableCard> list)
	{

		System.Security.Cryptography.RNGCryptoServiceProvider provider = new System.Security.Cryptography.RNGCryptoServiceProvider();
		int n = list.Count;

		while (n > 1)
		{
			byte[] box = new byte[1];
			do provider.GetBytes(box);
			while (!(box[0] < n * (System.Byte.MaxValue / n)));
			int k = (box[0] % n);
			// Swaps the chosen card into the last unshuffled slot, n-1, and then shrinks the
			// range.
			n--;
			USAnimatableCard value = list[k];
			list[k] = list[n];
			list[n] = value;
		}
		provider.Dispose();
	}
}
