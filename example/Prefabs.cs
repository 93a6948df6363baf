// The prefabs the main scene refers to: the card, the pile, the five games, the language button and
// the score row. Each is a template object under the inactive "Prefabs" object, so none of them
// wakes; Instantiate makes the live copies.
using System;
using UnityEngine;
using UnityEngine.UI;
using static Example.Kit;

namespace Example {
	partial class Scene {
		USAnimatableCard cardPrefab;
		USDynamicContainer pilePrefab;

		void BuildGamePrefabs() {
			cardPrefab = CardPrefab();
			pilePrefab = PilePrefab();
			manager.klondike = Game<SLStandardGame>("Klondike", 52, (g, root, rotator, diagram) => {
				g.sceneRoot = root; g.dynamicContainerPrefab = pilePrefab; g.animatableCardPrefab = cardPrefab;
				g.rotator = rotator; g.diagramText = diagram; g.padding = 0; g.autoHintWaitTime = 3; g.solverThreadHintMaxClosed = 250;
				Btn(g.gameObject, "Solve", null, g.Solve); // the auto-solve, the game's own button
			});
			manager.freecell = Game<SLFreecell>("FreeCell", 52, (g, root, rotator, diagram) => {
				g.sceneRoot = root; g.dynamicContainerPrefab = pilePrefab; g.animatableCardPrefab = cardPrefab;
				g.rotator = rotator; g.diagramText = diagram; g.padding = 0; g.openFreeCells = 4; g.autoHintWaitTime = 3;
			});
			manager.spider = Game<SLSpider>("Spider", 104, (g, root, rotator, diagram) => {
				g.sceneRoot = root; g.dynamicContainerPrefab = pilePrefab; g.animatableCardPrefab = cardPrefab;
				g.rotator = rotator; g.padding = 0.1f;
			});
			manager.cardMatch = Game<SLCardMatch>("Card Match", 36, (g, root, rotator, diagram) => {
				g.sceneRoot = root; g.dynamicContainerPrefab = pilePrefab; g.animatableCardPrefab = cardPrefab;
				g.rotator = rotator; g.padding = 0;
			});
			manager.pokerHand = Game<SLPokerHand>("Poker Hand", 52, (g, root, rotator, diagram) => {
				g.sceneRoot = root; g.dynamicContainerPrefab = pilePrefab; g.animatableCardPrefab = cardPrefab; g.padding = 0;
				PokerUi(g, diagram);
			});
		}

		// A game: its component on the root, a scene root for piles and cards, the win rotator and
		// a debug diagram text (kept hidden).
		T Game<T>(string name, int rotatorCards, Action<T, GameObject, SLRotator, Text> set) where T : SLGame {
			GameObject go = Go(name, prefabRoot);
			GameObject root = Go("Scene Root", go);
			SLRotator rotator = Go("Rotator", go).Add<SLRotator>(r => r.numCards = rotatorCards);
			Text diagram = Label(Go("Debug", go, false), "Diagram");
			return go.Add<T>(g => set(g, root, rotator, diagram));
		}

		// Poker Hand's own canvas: avatars, texts, the opponent strip and its buttons.
		void PokerUi(SLPokerHand g, Text debug) {
			GameObject ui = Go("Poker Canvas", g.gameObject);
			g.canvas = ui.Add<Canvas>(c => c.scaleFactor = 1);
			g.debugText = debug;
			g.computerSprite = Spr("Computer Avatar");
			g.anonOpponent = Spr("Anonymous Avatar");
			g.avatars = new SLPokerHandAvatar[4];
			for (int i = 0; i < 4; i++) {
				GameObject a = Go("Avatar " + (i + 1), ui);
				a.Add<RectTransform>();
				g.avatars[i] = a.Add<SLPokerHandAvatar>(v => {
					v.iconImage = Go("Icon", a).Add<Image>(); v.indexText = Label(a, "Seat"); v.nameText = Label(a, "Name"); v.handText = Label(a, "Hand");
				});
			}
			g.leftAvatar = g.avatars[1].GetComponent<RectTransform>();
			g.rightAvatar = g.avatars[3].GetComponent<RectTransform>();
			g.instructionsText = Label(ui, "Instructions");
			g.uiYourHand = Label(ui, "Your Hand");
			g.uiOpponentHand = Label(ui, "Opponent Hand");
			g.uiButtonStay = Btn(ui, "Stay", "poker.stay", g.Stay).gameObject;
			g.uiButtonAcceptPick = Btn(ui, "Accept", "poker.accept", g.PlayerAccept).gameObject;
			g.uiResultsPanel = Go("Results Panel", ui, false);
			I18n(g.uiResultsPanel, "Results", "poker.results");
			g.uiWaitingForMatch = Go("Waiting For Match", ui, false);
			g.uiWaitingForMatch.Add<Image>();
			g.uiMatchLoadingLabelText = Label(g.uiWaitingForMatch, "Match Loading Label", "Finding an opponent");
			g.uiMatchLoadingProgressText = Label(g.uiWaitingForMatch, "Match Loading Progress");
			g.uiOpponentStrip = Go("Opponent Strip", ui, false);
			I18n(g.uiOpponentStrip, "Play Against", "poker.pickopponent");
			Btn(g.uiOpponentStrip, "Computer", "poker.computer", g.PickOpponentComputer);
			Btn(g.uiOpponentStrip, "Online", "poker.online", g.StartQuickGame);
		}

		// The card: USAnimatableCard with a collider and hint particles; child "Card" with USCard,
		// an animator, and its back, small face and value.
		USAnimatableCard CardPrefab() {
			GameObject go = Go("Animatable Card", prefabRoot);
			go.Add<BoxCollider>();
			ParticleSystem hint = Particles(go, "Hint Particles", false);
			GameObject card = Go("Card", go);
			Rend(card, "Card Face");
			card.Add<Animator>();
			foreach (string part in new[] { "CardBack", "FaceSmall", "Value" }) Rend(Go(part, card), part);
			card.Add<USCard>();
			return go.Add<USAnimatableCard>(a => {
				a.particlesHint = hint; a.duration = 0.2f;
				a.highlightColor = new Color(1f, 0.9f, 0.4f, 1f); a.greyoutColor = new Color(0.6f, 0.6f, 0.6f, 1f);
			});
		}

		// The pile, sized to the layout's card: card holder, placeholder, drop zone with its pulser,
		// suit image and particles.
		USDynamicContainer PilePrefab() {
			GameObject go = Go("Dynamic Container", prefabRoot);
			go.Add<AudioSource>(a => { a.clip = Clip("Foundation"); a.outputAudioMixerGroup = soundEffects; });
			Go("Card Holder", go);
			GameObject place = Go("Place Holder", go);
			Rend(place, "Empty Pile");
			place.Add<BoxCollider>();
			place.Add<USPlaceholder>();
			GameObject drop = Go("Drop Zone", go, true, "DropZone");
			drop.Add<BoxCollider>();
			drop.Add<USDropZone>();
			GameObject pulser = Go("DropZonePulser", drop);
			Rend(pulser, "Drop Zone Pulse");
			pulser.Add<Animator>();
			go.Add<USScaledCard>(c => c.multiplier = 1);
			GameObject suit = Go("Suit Image", go);
			Rend(suit, "Suit");
			return go.Add<USDynamicContainer>(c => {
				c.placeHolder = place; c.suitImage = suit;
				c.particlesStars = Particles(go, "Particles Stars");
				c.particlesFaces = Particles(go, "Particles Faces");
				c.particlesHint = Particles(go, "Particles Hint", false);
				c.hearts = Mat("Hearts Particles"); c.spades = Mat("Spades Particles");
				c.diamonds = Mat("Diamonds Particles"); c.clubs = Mat("Clubs Particles");
				c.emptyStack = Mat("Empty Stack"); c.aceContainer = Mat("Ace Container");
			});
		}

		// The language button the language panel copies: a button with a flag and a name.
		USLangButton LangButtonPrefab() {
			GameObject go = Go("Lang Button", prefabRoot);
			GameObject button = Go("Button", go);
			button.Add<Image>();
			button.Add<Button>();
			Label(button, "Label");
			return go.Add<USLangButton>();
		}

		SLScoreEntry ScoreEntryPrefab() {
			GameObject go = Go("Score Entry", prefabRoot);
			return go.Add<SLScoreEntry>(e => {
				e.date = Label(go, "Date"); e.score = Label(go, "Score"); e.moves = Label(go, "Moves");
				e.time = Label(go, "Time"); e.finalScore = Label(go, "Final Score"); e.x3 = Go("x3", go, false);
			});
		}
	}

	// Stay's persistent call with its argument, PlayerDone(true); bound to the game component, so a
	// copy of the game gets its own.
	static class PokerCalls {
		public static void Stay(this SLPokerHand game) { game.PlayerDone(true); }
	}
}
