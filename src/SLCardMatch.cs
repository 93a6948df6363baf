/*
 * Runs a pairs-matching card game on a grid whose size comes from the difficulty setting. Awake
 * keeps one instance alive across scene loads and calls Initialize, which builds every container
 * and card pair once, then Restart and a forced Layout. Restart picks the grid, resets counters
 * and clears dealt, so the next Update runs UpdateGame, which starts the Deal coroutine to shuffle
 * and place pairs. Taps arrive through the event manager and feed OnCardTapped, which flips,
 * matches or flips back cards. When every pair is matched, Win hides the grid, hands the cards to
 * the rotator and raises the won event.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using System.Text;
using System.Security.Cryptography;


public class SLCardMatch : SLGame {

    /// <summary>
    /// Set by the first Awake; any later SLCardMatch destroys its own GameObject.
    /// </summary>
    private static SLCardMatch instance;

	#region Globals
	/// <summary>
	/// Filled once by Initialize with all 36 grid containers; activeContainers holds the subset
	/// Restart enables for the current grid, and allContainers holds every container
	/// CreateContainer has made.
	/// </summary>
	private List<USDynamicContainer> tableau = new List<USDynamicContainer>();
    private List<USDynamicContainer> activeContainers = new List<USDynamicContainer>();
    private List<USDynamicContainer> allContainers = new List<USDynamicContainer>();
    /// <summary>
    /// Restart overwrites both from the difficulty before every deal, so these starting values only
    /// last until the first Restart.
    /// </summary>
    private int rows = 4;
    private int cols = 4;

    /// <summary>
    /// One pair per USFace and USValue combination, built once in Initialize and reused every game.
    /// </summary>
    private List<CardPair> allCardPairs = new List<CardPair>();

 	private float z = 0.0f;

	public float padding = 0.0f;

	private bool initialized = false;
	private bool destroying = false;

	public GameObject sceneRoot;
	public USDynamicContainer dynamicContainerPrefab;

	private float cellWidth = 0.0f;
	private float cellHeight = 0.0f;
	private float cardWidth = 0.0f;
	private float cardHeight = 0.0f;
	public float tableauSpacing = 0;

	private float lastWidth = 0.0f; //For caching big computations
	private float lastHeight = 0.0f;
	private float sidePadding = 0.0f;

	/// <summary>
	/// True from Restart until Deal finishes; while it is true OnGUI shows the clock as 00:00.
	/// </summary>
	private bool dealing = true;
	private int screenWidth;
	private int screenHeight;
	private ScreenOrientation orientation;
	#endregion
	public USAnimatableCard animatableCardPrefab;

	public SLRotator rotator;

	private Dictionary<USColor, Shader> shaders = new Dictionary<USColor, Shader>();

    /// <summary>
    /// gameMode is set before the singleton check, so a duplicate sets it too before destroying
    /// itself.
    /// </summary>
    protected override void Awake() {
        gameMode = GameMode.CARD_MATCH;
        if (instance == null)
        {
            base.Awake();

            //If instance doesn't already exist:
            //  Set instance to this 
            DontDestroyOnLoad(gameObject);//Sets this to not be destroyed when reloading scene
            Initialize();

            instance = this;
        }
        else {
            Destroy(gameObject);
        }
    }

    //Game data
    private bool flippingUpAndDown = false;
    /// <summary>
    /// Starts at -1, so the first Restart makes it 0; WinCR sets it back to -1 so the Restart after
    /// a win also lands on 0.
    /// </summary>
    private int losingStreak = -1;
    private List<USAnimatableCard> allDealtCards;
	private int _numCardsOnFoundation = 0;
	/// <summary>
	/// Writes to USData only when the value actually changes, so repeated assignments of the same
	/// number raise no updates.
	/// </summary>
	int numCardsOnFoundation {
		get {
			return _numCardsOnFoundation;
		}
		set {
			if (_numCardsOnFoundation != value) {
				_numCardsOnFoundation = value;
				USData.instance.SetValue("numCardsOnFoundation",""+value,true);	
			}
		}
	}

	private bool _won = false;

	/// <summary>
	/// Stored in USData as the C# bool text, "True" or "False", and only on change.
	/// </summary>
	bool won {
		get {
			return _won;
		}
		set {
			if (_won != value) {
				_won = value;
				USData.instance.SetValue("won",""+value,true);
			}
		}
	}

    #region General Methods

    /// <summary>
    /// Does nothing until Initialize has finished or after Destroy; a change in width, height or
    /// orientation forces a relayout, and only an orientation change raises
    /// SCREEN_ORIENTATION_CHANGED.
    /// </summary>
    private void Update()
    {
        if (destroying) {
			return;
		}
		
		if (!initialized) {
			return;
		}
		if (orientation != Screen.orientation || screenWidth != Screen.width || screenHeight != Screen.height) {
			Debug.Log ("Res changed, performing layout " + Screen.orientation);
			screenWidth = Screen.width;
			screenHeight = Screen.height;

			if (orientation != Screen.orientation) {
				orientation = Screen.orientation;
				USEventManager.TriggerEvent(SLEvents.SCREEN_ORIENTATION_CHANGED);
			}
				
			Layout();
		}

		UpdateGame();
    }

    #endregion General Methods 


    #region Card Instantiation

	/// <summary>
	/// Parents the new container under sceneRoot and records it in allContainers, which Restart,
	/// Deal and WinCR walk.
	/// </summary>
	private USDynamicContainer CreateContainer(String name,String tag,int index) {
		USDynamicContainer newContainer = Instantiate(dynamicContainerPrefab);

		newContainer.transform.parent = sceneRoot.transform;
		newContainer.name = name;
		newContainer.tag = tag;
		newContainer.index = index;

		allContainers.Add(newContainer);
		return newContainer;
	}

	/// <summary>
	/// Must run once before anything else uses the grid; initialized is set last so Update stays
	/// idle until the cards and containers exist and the first Restart and Layout are done.
	/// </summary>
	public void Initialize() {
		USData.instance.SetValue("hasHints","false",true);

		screenWidth = Screen.width;
		screenHeight = Screen.height;
		orientation = Screen.orientation;
		
		// Builds a 6 by 6 set, the largest grid Restart can ask for, so every difficulty can reuse
		// these containers.
		for(int column = 0; column < 6; column++) {
			for(int row = 0; row < 6; row++) {
				USDynamicContainer container = CreateContainer("Pile "+column+":"+row,"CardMatch",row * cols + column);
				tableau.Add (container);
			}
		}

		screenWidth = Screen.width;
		screenHeight = Screen.height;
	


		AddEventListeners();

		// Each face and value combination gets two identical cards, both parked at the sceneRoot
		// origin until Deal places them.
		foreach(USFace face in Enum.GetValues(typeof(USFace))) {

			foreach(USValue value in Enum.GetValues(typeof(USValue))) {

				USAnimatableCard card1 = Instantiate(animatableCardPrefab);
				card1.name = "Animatable Card";
				card1.GetComponentInChildren<USCard>().SetCardFace(face,value);
				card1.transform.parent = sceneRoot.transform;
				card1.transform.SetParent(sceneRoot.transform,true);
					
				card1.transform.localPosition = new Vector3(0,0,0);

				USAnimatableCard card2 = Instantiate(animatableCardPrefab);
				card2.name = "Animatable Card";
				card2.GetComponentInChildren<USCard>().SetCardFace(face,value);
				card2.transform.parent = sceneRoot.transform;
				card2.transform.SetParent(sceneRoot.transform,true);

				card2.transform.localPosition = new Vector3(0,0,0);

				CardPair cardPair = new CardPair(card1, card2);
				allCardPairs.Add(cardPair);
			}
		}
		
		Restart();
		
		Layout(true);
		
		initialized = true;
	}

	private void AddEventListeners() {
		USEventManager.StartListening("TableauToFoundation",OnTableauToFoundation);
		USEventManager.StartListening(SLEvents.CARD_MOVED, OnCardMoved);
        USEventManager.StartListening(SLEvents.CARD_TAPPED, OnCardTapped);
		USEventManager.StartListening(SLEvents.REQUEST_RESTART, Restart);
	}

	private void RemoveEventListeners() {
		USEventManager.StopListening("TableauToFoundation",OnTableauToFoundation);
		USEventManager.StopListening(SLEvents.CARD_MOVED, OnCardMoved);
        USEventManager.StopListening(SLEvents.CARD_TAPPED, OnCardTapped);
		USEventManager.StopListening(SLEvents.REQUEST_RESTART, Restart);
	}


    /// <summary>
    /// Resets won and numCardsOnFoundation through their properties so USData receives the cleared
    /// values, then reparents every card to sceneRoot to take it out of containers and the rotator.
    /// </summary>
    public override void Destroy()
    {
        destroying = true;
		won = false;
		numCardsOnFoundation = 0;
		
		RemoveEventListeners();

		rotator.StopPushingToRotator();
			
		foreach(CardPair cardPair in allCardPairs) {
			cardPair.Card1.transform.parent = sceneRoot.transform;
			cardPair.Card2.transform.parent = sceneRoot.transform;
		}
    }

	#endregion Card Instantiation

	#region Card Delegates

    private void OnCardMoved(object cardMoveObj) {
		if (dealing) {
			return;
		}
    }

	private void OnCardDoubleTapped(object cardObj) {
		USAnimatableCard card = (USAnimatableCard) cardObj;
		bool foundMove = false;
		USDynamicContainer srcDC = card.dc;
		if (srcDC.tag == "Stack") {
			return;
		}
		if (!(srcDC.tag == "Waste" && card.HasChild())) {
			foreach(USDynamicContainer dc in allContainers) {
				if (dc.Accepts(card)) {
					MoveToFoundation(dc,card);
					foundMove = true;
					break;
				}
			}
		}

		if (!foundMove && !card.card.faceDown) {
			card.card.Shake();
		}
	}

    /// <summary>
    /// Every tap counts as a move, including taps that change nothing. Only face-down cards in
    /// CardMatch containers can be flipped; a face-up card can only be turned back if it is the one
    /// waiting for its partner.
    /// </summary>
    private void OnCardTapped(object cardObj)
    {
		moves ++;

		USAnimatableCard card = (USAnimatableCard)cardObj;
		USDynamicContainer srcDC = card.dc;

		if (card.card.faceDown) {

			if (srcDC.tag == "CardMatch") {
				if (lastFlippedCard == null) {
					card.card.FlipUp();
					lastFlippedCard = card;
				}
				else if (lastFlippedCard.Suit == card.Suit && lastFlippedCard.Rank == card.Rank) {
					StartCoroutine(Matched(lastFlippedCard, card));
					score += 10;
					lastFlippedCard = null;
				}
				else {
					StartCoroutine(FlipUpAndDown(lastFlippedCard, card));
					lastFlippedCard = null;
				}
			}

		}
		else {

			// Lets the player take back a single flipped card before picking a second.
			if (card == lastFlippedCard) {
				card.card.FlipDown();
				lastFlippedCard = null;
			}
		}
    }

	USAnimatableCard lastFlippedCard;

	/// <summary>
	/// Plays the star effect on both containers and hides the cards, then counts the pair; on easy,
	/// 4 by 4 gives 8 pairs, so the eighth match calls Win.
	/// </summary>
	private IEnumerator Matched(USAnimatableCard last, USAnimatableCard card) {
		last.dc.PlayStars();
		card.dc.PlayStars();
		last.gameObject.SetActive(false);
		card.gameObject.SetActive(false);
		pairsMatched ++;
		if (pairsMatched == pairsToMatch) {
			Win();
		}
		yield return null;
	}

	/// <summary>
	/// The second card stays face up for one second before both cards turn face down.
	/// </summary>
	private IEnumerator FlipUpAndDown(USAnimatableCard last, USAnimatableCard card) {
		flippingUpAndDown = true;
		card.card.FlipUp();
		yield return new WaitForSeconds(1.0f);
		card.card.FlipDown();
		last.card.FlipDown();
		flippingUpAndDown = false;
	}

	private void MoveToFoundation(USDynamicContainer foundation, USAnimatableCard card) {
		USEventManager.TriggerEvent("CardPlace");
		foundation.PushCard(card,false,false,true,true);
		card.card.DropFoundation();
	}

    #endregion

    #region Layout Methods

	/// <summary>
	/// Board space is the camera view at depth 10 minus padding, with x as width and z as height;
	/// the top edge is pulled in by 0.3. Containers are placed in the x and z plane at
	/// card-thickness height.
	/// </summary>
	public void Layout(bool forceLayout = false) {

		if (USData.instance.ForceLandscape || Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight) {
			LandscapeLayout(forceLayout);
			return;
		}
		
		float worldZ = 10f - padding;
		bottomLeft = cam.ScreenToWorldPoint(new Vector3(0, 0, worldZ));
		topRight = cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth, cam.pixelHeight, worldZ));
		topRight = new Vector3(topRight.x,topRight.y,topRight.z - 0.3f);
		
		float worldWidth = topRight.x - bottomLeft.x;
		float worldHeight = topRight.z - bottomLeft.z;
		
		// Skips the work when the world size is unchanged; callers that change which containers
		// are active pass forceLayout so positions are redone anyway.
		if (!forceLayout && lastWidth == worldWidth && lastHeight == worldHeight) {
			return;
		}
		
		lastWidth = worldWidth;
		lastHeight = worldHeight;
		
		cellWidth = worldWidth / cols;
		cellHeight = worldHeight / rows;
		
		// Fits the card to the cell side that limits it while keeping the card aspect ratio, so
		// cards never overlap neighbouring cells.
		if (cellWidth * USConstants.CARD_ASPECT_RATIO > cellHeight) {
			cardHeight = cellHeight;
			cardWidth = cardHeight / USConstants.CARD_ASPECT_RATIO;
		}
		else {
			cardWidth = cellWidth;
			cardHeight = cardWidth * USConstants.CARD_ASPECT_RATIO;
		}

		SLLayout.instance.cardWidth = cardWidth;
		SLLayout.instance.cardHeight = cardHeight;
		
		
		
		// Leftover width is split evenly on both sides; for example, a world 10 wide with 4 cards
		// 2 wide leaves 2, so each side gets 1.
		sidePadding = worldWidth - (cardWidth * cols);
		
		float tableauHeight = worldHeight - cardHeight;
		tableauSpacing = tableauHeight / 13;
		
		for(int column = 0; column < cols; column ++) {
			for(int row = 0; row < rows; row++) {
				// Columns step right by one card width from the centred left edge, and rows step
				// down by one card height from the top edge.
				float newX = cardWidth/2 + bottomLeft.x + (column * cardWidth) + (sidePadding/2);
				float newZ = topRight.z - (row * cardHeight);
				
				// row * cols + column covers each of the cols * rows active containers exactly
				// once.
				USDynamicContainer container = activeContainers[row * cols + column];
				container.transform.position = new Vector3(newX,USConstants.CARD_THICKNESS,newZ);
			}
		}
		
		USEventManager.TriggerEvent("LayoutChanged");
	}

	/// <summary>
	/// Computes exactly what Layout computes for portrait, so a change to one path must be copied
	/// to the other.
	/// </summary>
	private void LandscapeLayout(bool forceLayout = false) {
		float worldZ = 10f - padding;
		bottomLeft = cam.ScreenToWorldPoint(new Vector3(0, 0, worldZ));
		topRight = cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth, cam.pixelHeight, worldZ));
		topRight = new Vector3(topRight.x,topRight.y,topRight.z - 0.3f);
		
		float worldWidth = topRight.x - bottomLeft.x;
		float worldHeight = topRight.z - bottomLeft.z;
		
		if (!forceLayout && lastWidth == worldWidth && lastHeight == worldHeight) {
			return;
		}
		
		lastWidth = worldWidth;
		lastHeight = worldHeight;
		
		cellWidth = worldWidth / cols;
		cellHeight = worldHeight / rows;
		
		if (cellWidth * USConstants.CARD_ASPECT_RATIO > cellHeight) {
			cardHeight = cellHeight;
			cardWidth = cardHeight / USConstants.CARD_ASPECT_RATIO;
		}
		else {
			cardWidth = cellWidth;
			cardHeight = cardWidth * USConstants.CARD_ASPECT_RATIO;
		}
		
		SLLayout.instance.cardWidth = cardWidth;
		SLLayout.instance.cardHeight = cardHeight;
		
		
		
		sidePadding = worldWidth - (cardWidth * cols);
		
		float tableauHeight = worldHeight - cardHeight;
		tableauSpacing = tableauHeight / 13;
		
		for(int column = 0; column < cols; column ++) {
			for(int row = 0; row < rows; row++) {
				float newX = cardWidth/2 + bottomLeft.x + (column * cardWidth) + (sidePadding/2);
				float newZ = topRight.z - (row * cardHeight);
				
				USDynamicContainer container = activeContainers[row * cols + column];
				container.transform.position = new Vector3(newX,USConstants.CARD_THICKNESS,newZ);
			}
		}
		USEventManager.TriggerEvent("LayoutChanged");
	}

    #endregion



	/// <summary>
	/// Leaves the board ready for a new deal: the grid and counters are reset here and dealt is
	/// cleared, so the next UpdateGame starts Deal.
	/// </summary>
	public void Restart() {
		USEventManager.TriggerEvent(SLEvents.TOGGLE_UI_VISIBILITY_OFF);

		// Easy is 4 by 4, intermediate 6 columns by 4 rows, and any other value 6 by 6; all three
		// give an even cell count, which Deal relies on to fill cells two at a time.
		if (USSettings.instance.difficulty == "easy") {
			cols = 4;
			rows = 4;
		}
		else if (USSettings.instance.difficulty == "intermediate") {
			cols = 6;
			rows = 4;
		}
		else {
			cols = 6;
			rows = 6;
		}

		allDealtCards = new List<USAnimatableCard>();
		pairsMatched = 0;
		// Two cells per pair: 16 cells give 8 pairs, 24 give 12, and 36 give 18.
		pairsToMatch = (cols * rows) / 2;

		lastFlippedCard = null;
		
		foreach(CardPair cardPair in allCardPairs) {
			cardPair.SetActive(false);
		}

		rotator.StopPushingToRotator();
		SLUndoManager.instance.Reset();
		
		USEventManager.TriggerEvent(SLEvents.REQUEST_AD);

		// Must run before won and moves are reset, so an unfinished game with at least one move is
		// reported as lost.
		if (!won && moves > 0) {
			USEventManager.TriggerEvent(SLEvents.GAME_LOST);
		}
        won = false;
		playTime = 0;
		playTimeFormatted = null;
		
		
		foreach(USDynamicContainer dc in allContainers) {
			dc.gameObject.SetActive(false);
		}

		foreach(CardPair cardPair in allCardPairs) {
			cardPair.Card1.card.FlipDown();
			cardPair.Card2.card.FlipDown();
		}

		activeContainers = new List<USDynamicContainer>();

		// Every container was hidden above, and only the first cols * rows entries of tableau are
		// shown again, so cells from a larger previous grid stay hidden.
		for(int column = 0; column < cols; column++) {
			for(int row = 0; row < rows; row++) {
				USDynamicContainer container = tableau[row * cols + column];
				container.gameObject.SetActive(true);
				container.Show(true);
				activeContainers.Add (container);
			}
		}

		rotator.gameObject.SetActive(false);
		USEventManager.TriggerEvent("DealingStarted");
		numCardsOnFoundation = 0;
        
		losingStreak ++;
		score = 0;
		moves = 0;
		// Clearing dealt makes UpdateGame start a new Deal on the next frame.
		dealt = false;
		dealing = true;

		Layout(true);
	}

	private bool dealt = false;
	private float dealtTime;
	private int pairsMatched = 0;
	private int pairsToMatch;

    /// <summary>
    /// The dealt flag makes sure Deal is started only once per Restart, and nothing happens once
    /// the game is won.
    /// </summary>
    private void UpdateGame()
    {
		if (!initialized)
        {
            return;
        }
        if (won)
        {
            return;
        }
		if (!dealt) {
			dealing = true;
			dealt = true;

			USEventManager.TriggerEvent("DealCards");
            
            StartCoroutine("Deal");
		}
    }

	private float playTime = 0;
	private string playTimeFormatted = null;
	private int moves = 0;
	private int score = 0;

	/// <summary>
	/// Publishes time, score and moves to USData each GUI pass until the game is won. The clock
	/// counts from dealtTime and reads 00:00 while dealing.
	/// </summary>
	private void OnGUI() {
		if (won) {
			return;
		}
		playTime =	Time.time - dealtTime;
		// Minutes and seconds are floored and zero-padded; 75 seconds gives "01" and "15".
		string playMinutes	= Mathf.Floor(playTime / 60).ToString("00");
		string playSeconds	= Mathf.Floor(playTime % 60).ToString("00");
		if (dealing || !dealt) {
			playMinutes = "00";
			playSeconds = "00";
		}
		USData.instance.SetValue("playTimeFormatted",playTimeFormatted,true);
		USData.instance.SetValue("score",string.Empty+score,true);
		USData.instance.SetValue("moves","" + moves,true);
		playTimeFormatted = playMinutes + ":" + playSeconds;
	}

	/// <summary>
	/// Each event adds 10 points, one move and one card to the counter, then checks whether the
	/// counter has reached 52.
	/// </summary>
	void OnTableauToFoundation() {
		score += 10;
		moves ++;
		numCardsOnFoundation ++;
		

		TestWin();
	}

	void TestWin() {
		if (numCardsOnFoundation == 52) {
			Win();
		}
	}

	/// <summary>
	/// Fixes the stats and backdates dealtTime by playTime, so the clock and the win event both
	/// report 59 seconds.
	/// </summary>
	public void DevWin() {
		moves = 80;
		score = 100;
		playTime = 59;
		dealtTime = Time.time - playTime;
		Win ();
	}

	public void Win() {
		USEventManager.TriggerEvent(SLEvents.TOGGLE_UI_VISIBILITY_ON);
		StartCoroutine(WinCR());
	}

	/// <summary>
	/// Empties every container, then shows each dealt card again, including matched cards that
	/// Matched hid, face up, before handing the whole list to the rotator.
	/// </summary>
	private void PushToRotator() {
		Debug.Log("Pushing to rotator");
		rotator.gameObject.SetActive(true);
		
		RemoveAllCardsFromAllContainers();
		foreach(USAnimatableCard card in allDealtCards) {
			card.card.FlipDown();
			card.gameObject.SetActive(true);
			card.card.FlipUp();
		}
		
		rotator.PushToRotator(allDealtCards);
	}

	/// <summary>
	/// Waits one frame, then sets won, which stops both UpdateGame and OnGUI. It hides the grid,
	/// pushes the cards to the rotator and raises GAME_WON with the final moves, time and score.
	/// </summary>
	private IEnumerator WinCR() {
		yield return null;
		losingStreak = -1;
		won = true;
		
		foreach(USDynamicContainer container in allContainers) {
			container.Show(false);
		}
		
		PushToRotator();
		
		SLEvents.WinEvent winEvt = new SLEvents.WinEvent(moves,(int) playTime,score,false);
		USData.instance.SetValue("lastWonFinalScore",""+winEvt.finalScore,true);
		USEventManager.TriggerEvent(SLEvents.GAME_WON,winEvt);
	}


    /// <summary>
    /// Runs entirely in one frame, since its only yield is at the end. Colliders stay disabled
    /// while cards are reset, shuffled and placed, and are enabled again after DEALING_COMPLETED.
    /// </summary>
    private IEnumerator Deal()
	{
		Layout(true);

		USEventManager.TriggerEvent(SLEvents.REQUEST_DISABLE_COLLIDERS);

		// Each card leaves its container and returns to the sceneRoot origin face down, with a 1
		// second move duration for the deal.
		foreach(CardPair cardPair in allCardPairs) {
			cardPair.Card1.Reset();
			cardPair.Card1.dc = null;
			cardPair.Card1.card.FlipDown();
			cardPair.Card1.duration = 1.0f;
			cardPair.Card1.transform.SetParent(sceneRoot.transform, true);
			cardPair.Card1.transform.localPosition = new Vector3(0, 0, 0);
			
			cardPair.Card2.Reset();
			cardPair.Card2.dc = null;
			cardPair.Card2.card.FlipDown();
			cardPair.Card2.duration = 1.0f;
			cardPair.Card2.transform.SetParent(sceneRoot.transform, true);
			cardPair.Card2.transform.localPosition = new Vector3(0, 0, 0);
		}

		foreach(USDynamicContainer container in allContainers) {
			container.RemoveAllCards();
		}

		// Shuffling the pairs picks which faces appear, and shuffling a copy of activeContainers
		// picks where they go, without reordering activeContainers, which Layout reads.
		Shuffle(allCardPairs);
		List<USDynamicContainer> containersToShuffle = new List<USDynamicContainer>(activeContainers);
		Shuffle(containersToShuffle);
        
		// Steps by two so each pair fills two shuffled cells; with 16 cells, i runs 0, 2 up to 14,
		// dealing 8 pairs, which matches pairsToMatch.
		for (int i = 0; i < cols * rows; i += 2)
		{
			CardPair cardPair = allCardPairs[i];
			USDynamicContainer container1 = containersToShuffle[i];
			USDynamicContainer container2 = containersToShuffle[i + 1];
            

			container1.DealCard(cardPair.Card1);
			container2.DealCard(cardPair.Card2);
			
			allDealtCards.Add(cardPair.Card1);
			allDealtCards.Add(cardPair.Card2);
			
			cardPair.SetActive(true);
		}

		foreach(USDynamicContainer container in tableau) {
			container.UpdateCards(false);
		}

		// Once dealing is done, the move duration switches to the user's LerpSpeed setting.
		foreach(CardPair cardPair in allCardPairs) {
			cardPair.Card1.duration = USSettings.instance.LerpSpeed;
			cardPair.Card2.duration = USSettings.instance.LerpSpeed;
		}
        
		dealtTime = Time.time;
        
		dealing = false;
		
		USEventManager.TriggerEvent(SLEvents.DEALING_COMPLETED);

		BoxCollider[] boxColliders = FindObjectsOfType<BoxCollider>();

		foreach (BoxCollider bc in boxColliders) {
			bc.enabled = true;
		}

		USEventManager.TriggerEvent(SLEvents.REQUEST_ENABLE_COLLIDERS);
		
		yield return null;
	}

	/// <summary>
	/// Fisher-Yates shuffle in place using cryptographic random bytes; each step swaps a random
	/// index below n with the last unshuffled slot.
	/// </summary>
	public void Shuffle(IList list)
	{
		RNGCryptoServiceProvider provider = new RNGCryptoServiceProvider();
		int n = list.Count;
		while (n > 1) {
			byte[] box = new byte[1];
			do provider.GetBytes(box);
			while (!(box[0] < n * (Byte.MaxValue / n)));
			int k = (box[0] % n);
			n--;
			object value = list[k];
			list[k] = list[n];
			list[n] = value;
		}
		provider.Dispose();
	}

	public void RemoveAllCardsFromAllContainers () {
		foreach (USDynamicContainer container in allContainers) {
			container.RemoveAllCards ();
		}
	}

	/// <summary>
	/// Holds the two identical cards of one face and value so they can be dealt, shown and hidden
	/// together.
	/// </summary>
	public class CardPair {
		public USAnimatableCard Card1;
		public USAnimatableCard Card2;

		public CardPair(USAnimatableCard card1, USAnimatableCard card2) {
			Card1 = card1;
			Card2 = card2;
		}

		public void SetActive(bool active) {
			Card1.gameObject.SetActive(active);
			Card2.gameObject.SetActive(active);
		}
	}
}
