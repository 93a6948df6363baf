using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Example;
using UnityEngine;
using Xunit;

// J2 to J5: Klondike played from the start through the example's scene and commands, then the rules
// they rest on: what a pile accepts, the win score, and the shuffle order's card count.
public class KlondikeTests : IDisposable {
	readonly string prefs = Path.Combine(Path.GetTempPath(), "klondike-tests-" + Guid.NewGuid().ToString("N") + ".json");

	public void Dispose() {
		File.Delete(prefs);
	}

	// A player who drags turns Single Tap off; easy difficulty shows hints after 2 s.
	Session Start(bool threeCard, bool hints, int gamesWon = 0) {
		EngineHost.Reset();
		PlayerPrefs.FilePath = prefs;
		PlayerPrefs.SetInt("singleTap", 0);
		PlayerPrefs.SetInt("threeCard", threeCard ? 1 : 0);
		PlayerPrefs.SetInt("hints", hints ? 1 : 0);
		PlayerPrefs.SetInt("theme", (int)Theme.PLAIN);
		PlayerPrefs.SetString("difficulty", USConstants.EASY);
		PlayerPrefs.SetString("gameMode", USConstants.KLONDIKE);
		PlayerPrefs.SetInt(USConstants.STATS_GAMES_WON, gamesWon);
		PlayerPrefs.Save();
		return new Session(prefs);
	}

	static SLStandardGame Game { get { return (SLStandardGame)USManager.instance.game; } }

	static string Name(USAnimatableCard c) { return USConstants.USSymbol[(int)c.Rank - 1] + "CDSH"[(int)c.Suit]; }

	static Dictionary<string, USAnimatableCard> Cards() {
		return UnityEngine.Object.FindObjectsOfType<USAnimatableCard>().ToDictionary(Name);
	}

	static USDynamicContainer Pile(string name) {
		return UnityEngine.Object.FindObjectsOfType<USDynamicContainer>().First(p => p.name == name);
	}

	static string Line(string view, string start) {
		return view.Split('\n').Select(l => l.TrimEnd('\r')).FirstOrDefault(l => l.StartsWith(start));
	}

	// A pile's cards as shown, bottom to top, without hint marks.
	static string[] Shown(string view, string pile) {
		string line = view.Split('\n').Select(l => l.TrimEnd('\r').Replace("*", "")).First(l => l.StartsWith(pile + ":"));
		return line.Substring(pile.Length + 1).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
	}

	// Piles bottom to top, then the stock in draw order. Every card can go up in turn; in three-card
	// draw each three come up with the one needed first on top.
	static readonly string[] Ladder = { "KD", "QD AS", "KS QS KH", "JS 10S 9S 8S", "QH JH 10H 9H 8H", "7S 6S 5S 4S 3S 2S", "7H 6H 5H 4H 3H 2H AH",
		"3C 2C AC 6C 5C 4C 9C 8C 7C QC JC 10C 2D AD KC 5D 4D 3D 8D 7D 6D JD 10D 9D" };

	static readonly string[] Drags = { "KC", "2C 9H", "3C 4C 10S", "5C 6C 7C JH", "2D 3D 4D 6D 5D", "2H 3H 4H 5H 6H AS", "7D 8D 9D 10D JD QD 8C",
		"QS 8S AC 9C 10C JC QC AD KD AH 7H 8H 10H QH KH 2S 3S 4S 5S 6S 7S 9S JS KS" };

	// Every top is red and every card that could go on one, and every ace, lies face down.
	static readonly string[] Stuck = { "2H", "AC 2D", "AS AH 3H", "AD 2C 2S 3D", "3C 3S 4C 4S 4H", "KC KD KS KH QC 4D", "QD QS QH JC JD JS 5H",
		"5C 6C 7C 8C 9C 10C 5D 6D 7D 8D 9D 10D 5S 6S 7S 8S 9S 10S 6H 7H 8H 9H 10H JH" };

	// The deal goes row by row across the piles (row r on piles r to 6), then the rest to the stock.
	static int Place(int row, int pile) { return 7 * row - row * (row - 1) / 2 + pile - row; }

	static List<string> DeckOrder(string[] layout) {
		string[] order = new string[52];
		for (int pile = 0; pile < 7; pile++)
			for (int row = 0; row <= pile; row++) order[Place(row, pile)] = layout[pile].Split(' ')[row];
		layout[7].Split(' ').CopyTo(order, 28);
		return order.ToList();
	}

	// The next deal: Restart deals the game's winnable shuffle when one is ready; this one is made ready.
	static void NextDeal(Session session, string[] layout) {
		Dictionary<string, USAnimatableCard> cards = Cards();
		typeof(SLStandardGame).GetField("winnableShuffle", BindingFlags.NonPublic | BindingFlags.Instance)
			.SetValue(Game, DeckOrder(layout).Select(n => cards[n]).ToList());
		session.Run("click Restart");
		EngineHost.Run(1.5f);
	}


	[Fact]
	public void J2_DealDrawDragDoubleTapTurnOverRecycleAndThreeCardDraw() {
		Session session = Start(false, false);
		string view = session.Run("show");
		for (int pile = 0; pile < 7; pile++) {
			string[] cards = Shown(view, "Pile " + pile);
			Assert.Equal(pile + 1, cards.Length);
			Assert.Equal(pile, cards.Count(c => c.StartsWith("[")));
			Assert.False(cards.Last().StartsWith("["));
		}
		Assert.Equal(23, Shown(view, "Stack").Count(c => c.StartsWith("[")));
		Assert.Single(Shown(view, "Waste"));

		NextDeal(session, Drags);
		string time = Line(session.Run("show"), "Time:");
		Assert.Equal("tapped 8S on Stack", session.Run("tap Stack"));
		session.Run("drag 9H Pile 2");      // turns 2C over
		session.Run("drag 10S Pile 3");     // 9H goes with it; turns 4C over
		session.Run("drag 5D Pile 0");      // not on a king: snaps back
		session.Run("doubletap AS");        // to its foundation; turns 6H over
		session.Run("doubletap 8S");        // from the waste to the first pile that takes it
		session.Run("doubletap KC");        // fits nowhere
		view = session.Run("show");
		Assert.Equal(new[] { "2C" }, Shown(view, "Pile 1"));
		Assert.Equal(new[] { "[3C]", "4C" }, Shown(view, "Pile 2"));
		Assert.Equal(new[] { "[5C]", "[6C]", "[7C]", "JH", "10S", "9H", "8S" }, Shown(view, "Pile 3"));
		Assert.Equal("5D", Shown(view, "Pile 4").Last());
		Assert.Equal(Pile("Pile 4").transform.position.x, Cards()["5D"].transform.position.x, 3);
		Assert.Equal(new[] { "AS" }, Shown(view, "Spades"));
		Assert.Equal("6H", Shown(view, "Pile 5").Last());
		Assert.Equal(new[] { "KC" }, Shown(view, "Pile 0"));
		Assert.Equal("Shake", Cards()["KC"].card.GetComponent<Animator>().LastStatePlayed);
		// 5 for each turn-over and the waste card on a pile, 10 for the foundation; the draw is a move.
		Assert.Contains("Score: Score: 30", view);
		Assert.Contains("Score Counter: 30", view);
		Assert.Contains("Moves: Moves: 5", view);
		Assert.Matches(@"^Time: Time: 00:\d\d$", Line(view, "Time:"));
		Assert.True(string.CompareOrdinal(Line(view, "Time:"), time) > 0);

		for (int i = 0; i < 22; i++) session.Run("tap Stack");
		view = session.Run("show");
		string[] waste = Shown(view, "Waste");
		Assert.Equal(new[] { "QS", "AC", "9C" }, waste.Take(3));
		Assert.Empty(Shown(view, "Stack"));
		Assert.Equal("tapped Stack", session.Run("tap Stack"));
		view = session.Run("show");
		Assert.Equal(waste.Reverse().Select(c => "[" + c + "]"), Shown(view, "Stack"));
		Assert.Empty(Shown(view, "Waste"));
		Assert.Contains("Score: Score: 0", view);   // 30 - 100, not below 0
		Assert.Contains("Moves: Moves: 27", view);

		session.Run("click Settings");
		Assert.Equal("Three Card on", session.Run("click Three Card"));
		session.Run("click Settings Window/Close");
		EngineHost.Run(1.5f);
		view = session.Run("show");
		Assert.Contains("Three Label: 3x", view);
		Assert.Equal(3, Shown(view, "Waste").Length);
		session.Run("tap Stack");
		view = session.Run("show");
		Assert.Equal(6, Shown(view, "Waste").Length);
		Assert.Equal(18, Shown(view, "Stack").Length);
	}

	// The hinted card and pile (or just the stock) in a shown table.
	static string[] Hinted(string view) {
		return view.Split('\n').Skip(1).TakeWhile(l => !l.StartsWith("windows:")).Select(l => l.TrimEnd('\r').Split(':'))
			.SelectMany(l => l[1].Split(' ').Prepend(l[0])).Where(t => t.EndsWith("*")).Select(t => t.TrimEnd('*')).ToArray();
	}

	static void AssertLegalHint(string view) {
		string[] hinted = Hinted(view);
		if (hinted.SequenceEqual(new[] { "Stack" })) return;
		Assert.Equal(2, hinted.Length);
		string card = hinted.First(h => Cards().ContainsKey(h)), pile = hinted.First(h => h != card);
		Assert.True(Pile(pile).Accepts(Cards()[card]), card + " to " + pile);
	}

	[Fact]
	public void J3_WinnableShuffleTimedAndAskedHintsImpossibleFlagAndAutoSolve() {
		Session session = Start(true, true);
		string shuffle = null;
		for (int i = 0; i < 20 && shuffle == null; i++) {
			session.Run("wait 0.5");
			List<string> lines;
			lock (UnityEngine.Debug.Lines) lines = UnityEngine.Debug.Lines.ToList();
			int ready = lines.FindLastIndex(l => l.StartsWith("[Log] Winnable result:") && !l.EndsWith("Impossible"));
			if (ready >= 0) shuffle = lines.Take(ready).Last(l => l.StartsWith("[Log] Testing new shuffle: ")).Split(' ').Last();
		}
		// The solver's string holds each card as two-digit value and suit; the deal lays them out.
		List<string> order = Enumerable.Range(0, 52).Select(i => USConstants.USSymbol[int.Parse(shuffle.Substring(3 * i, 2)) - 1] + "CDSH"[shuffle[3 * i + 2] - '0']).ToList();
		session.Run("click Restart");
		EngineHost.Run(1.5f);
		string view = session.Run("show");
		for (int pile = 0; pile < 7; pile++)
			Assert.Equal(Enumerable.Range(0, pile + 1).Select(row => row < pile ? "[" + order[Place(row, pile)] + "]" : order[Place(row, pile)]), Shown(view, "Pile " + pile));
		Assert.Equal(order.Skip(28).Take(3), Shown(view, "Waste"));

		// The clubs' ace comes up on the third tap on the stock: three draws in a row on the path.
		NextDeal(session, Ladder.Take(7).Concat(new[] { "6C 5C 4C 9C 8C 7C QC JC 10C 3C 2C AC 2D AD KC 5D 4D 3D 8D 7D 6D JD 10D 9D" }).ToArray());
		Assert.Empty(Hinted(session.Run("show")));
		session.Run("wait 3.5");
		view = session.Run("show");
		AssertLegalHint(view);
		Assert.NotEmpty(Hinted(view));
		session.Run("doubletap AS");
		Assert.Empty(Hinted(session.Run("show")));
		session.Run("wait 0.3");
		Assert.Equal("clicked Hint", session.Run("click Hint"));
		view = session.Run("show");
		Assert.Contains("Score: Score: 10", view);   // 10 for the ace, 5 for the turn-over, 5 off for the hint
		// Each hint, followed, is a legal move, and the hints play the deal out.
		for (int i = 0; i < 150 && !view.Contains("Win Window"); i++) {
			string[] hinted = Hinted(view);
			if (hinted.Length > 0) {
				AssertLegalHint(view);
				session.Run(hinted.Length == 1 ? "tap Stack" : "drag " + hinted.First(h => Cards().ContainsKey(h)) + " " + hinted.First(h => !Cards().ContainsKey(h)));
			} else session.Run("wait 0.3");
			session.Run("click Hint");
			view = session.Run("show");
		}
		Assert.Contains("Win Window", Line(view, "windows:"));

		EngineHost.Run(1);   // the cards go to the rotator before the next deal
		NextDeal(session, Ladder);
		session.Run("click Solve");
		for (int i = 0; i < 100 && !(view = session.Run("show")).Contains("windows: Win Window"); i++) EngineHost.Run(0.25f);
		Assert.Contains("windows: Win Window", view);
		foreach (string suit in new[] { "Hearts", "Spades", "Diamonds", "Clubs" })
			Assert.Equal(USConstants.USSymbol.Select(r => r + suit[0]), Shown(view, suit));

		EngineHost.Run(1);   // the cards go to the rotator before the next deal
		NextDeal(session, Stuck);
		for (int i = 0; i < 10 && !view.Contains("Impossible:"); i++) view = session.Run("show") + session.Run("wait 0.3");
		Assert.Contains("Impossible: This game can no longer be won", view);
	}

	[Fact]
	public void J4_UndoTakesBackAMoveADrawOfThreeAndARecycleEachAsOneStep() {
		Session session = Start(true, true);
		UnityEngine.Debug.isDebugBuild = true;   // the game's diagram text follows the position the hint search starts from
		NextDeal(session, Ladder);
		session.Run("doubletap AS");
		session.Run("doubletap AH");
		string before = Game.diagramText.text;
		session.Run("doubletap 2H");           // turns 3H over
		Assert.NotEqual(before, Game.diagramText.text);
		Assert.Equal("clicked Undo", session.Run("click Undo"));
		string view = session.Run("show");
		Assert.Equal(new[] { "[7H]", "[6H]", "[5H]", "[4H]", "[3H]", "2H" }, Shown(view, "Pile 6"));
		Assert.Equal(new[] { "AH" }, Shown(view, "Hearts"));
		Assert.Contains("Score: Score: 10", view);   // 45, less 15 for the card off the foundation and 20 for the undo
		Assert.Equal(before, Game.diagramText.text);
		session.Run("wait 0.3");
		session.Run("click Hint");
		AssertLegalHint(session.Run("show"));

		session.Run("tap Stack");
		Assert.Equal(new[] { "3C", "2C", "AC", "6C", "5C", "4C" }, Shown(session.Run("show"), "Waste"));
		session.Run("click Undo");
		view = session.Run("show");
		Assert.Equal(new[] { "3C", "2C", "AC" }, Shown(view, "Waste"));
		Assert.Equal(21, Shown(view, "Stack").Count(c => c.StartsWith("[")));

		for (int i = 0; i < 7; i++) session.Run("tap Stack");
		string[] waste = Shown(session.Run("show"), "Waste");
		Assert.Equal(24, waste.Length);
		session.Run("tap Stack");
		Assert.Equal(24, Shown(session.Run("show"), "Stack").Length);
		session.Run("click Undo");
		view = session.Run("show");
		Assert.Equal(waste, Shown(view, "Waste"));
		Assert.Empty(Shown(view, "Stack"));
	}

	[Fact]
	public void J5_LastCardsGoUpByThemselvesAndTheWinIsScoredShownAndReported() {
		Session session = Start(true, false, gamesWon: 1);
		SLEvents.WinEvent win = null;
		string atWin = null;
		USEventManager.StartListening(SLEvents.GAME_WON, (object e) => { win = (SLEvents.WinEvent)e; atWin = session.Run("show"); });
		NextDeal(session, Ladder);
		foreach (string card in "AS AH 2H 3H 4H 5H 6H 7H 2S 3S 4S 5S 6S 7S 8S 9S 10S JS 8H 9H 10H JH QH KH QS KS".Split(' '))
			session.Run("doubletap " + card);
		for (int draw = 0; draw < 8; draw++) {
			for (int i = 0; i < 3; i++) session.Run("doubletap Waste/1");
			session.Run("tap Stack");
		}
		// The last card from the waste left the stock and waste empty and every card face up: QD
		// and KD, never touched, went up by themselves.
		Assert.Equal(USConstants.USSymbol.Select(r => r + "D"), Shown(atWin, "Diamonds"));
		Assert.Empty(Shown(atWin, "Pile 0"));
		Assert.Contains("[Log] Auto pushing to foundations", UnityEngine.Debug.Lines);
		string view = session.Run("show");

		Assert.False(win.impossible);
		Assert.Contains("Score: Score: " + win.strategy, view);
		Assert.Equal(new SLEvents.WinEvent(win.moves, win.time, win.strategy, false).finalScore, win.finalScore);
		Assert.Contains("Win Score: Final score: " + win.finalScore, view);
		Assert.Contains("Win Window", Line(view, "windows:"));
		Assert.Contains("Rate Window", Line(view, "windows:"));   // the second win asks for a rating
		Assert.Equal(2, PlayerPrefs.GetInt(USConstants.STATS_GAMES_WON));
		foreach (string record in new[] { "score " + win.finalScore + " to leaderboard sl.leaderboard.classic_highest_scores",
			"achievement sl.achievement.beginner incremented by 1", "achievement sl.achievement.classic_win_a_game_on_easy_difficulty progress 100",
			"event sl.event.games_won incremented by 1" })
			Assert.Contains("[Log] [PlayGames] " + record, UnityEngine.Debug.Lines);

		EngineHost.Run(9);
		Assert.Equal(52, Game.rotator.GetComponentsInChildren<USAnimatableCard>().Length);
		Assert.Empty(Shown(session.Run("show"), "Diamonds"));
	}

	// Lays cards face up on an emptied pile, bottom to top.
	static USDynamicContainer Lay(string pile, string cards = "") {
		USDynamicContainer to = Pile(pile);
		to.RemoveAllCards();
		foreach (string name in cards.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) {
			to.DealCard(Cards()[name]);
			Cards()[name].card.FlipUp();
		}
		to.UpdateCards(false);
		return to;
	}

	[Fact]
	public void TableauTakesOneLowerOfTheOtherColourOrAKingWhenEmptyAndFoundationsOneCardOfTheirSuitUp() {
		Start(false, false);
		Dictionary<string, USAnimatableCard> c = Cards();
		foreach (USAnimatableCard card in c.Values) card.transform.SetParent(null, true);
		USDynamicContainer ten = Lay("Pile 0", "10S"), empty = Lay("Pile 1"), down = Lay("Pile 2", "JH");
		Lay("Pile 3", "9H 8S");
		down.PeekCard().card.FlipDown();
		Assert.True(ten.Accepts(c["9H"]));      // with 8S on it
		Assert.True(ten.Accepts(c["9D"]));
		Assert.False(ten.Accepts(c["9C"]));     // same colour
		Assert.False(ten.Accepts(c["8H"]));     // not one lower
		Assert.False(down.Accepts(c["10S"]));   // top face down
		Assert.True(empty.Accepts(c["KH"]));
		Assert.False(empty.Accepts(c["QH"]));

		USDynamicContainer hearts = Lay("Hearts"), diamonds = Lay("Diamonds", "AD");
		Assert.True(hearts.Accepts(c["AH"]));
		Assert.False(hearts.Accepts(c["AS"]));  // another suit's ace
		Assert.False(hearts.Accepts(c["2H"]));
		Assert.True(diamonds.Accepts(c["2D"]));
		Assert.False(diamonds.Accepts(c["3D"]));
		Assert.False(diamonds.Accepts(c["2H"]));
		Lay("Pile 4", "AH 2D");
		Assert.False(hearts.Accepts(c["AH"]));  // only a single card goes up
	}

	[Fact]
	public void WinScoreAddsClampedBonusesOrTheImpossibleTermsThenTheNoHintBonusThenDividesByDifficulty() {
		Start(false, true);
		USSettings.instance.difficulty = USConstants.HARD;
		Assert.Equal(20 * 12321 + 40 * 15751 + 2 * 17971, new SLEvents.WinEvent(100, 200, 2, false).finalScore);
		Assert.Equal(10 * 17971, new SLEvents.WinEvent(130, 300, 10, false).finalScore);   // slow and long: no bonus, nothing taken off
		USSettings.instance.difficulty = USConstants.INTERMEDIATE;
		Assert.Equal((20 * 12321 + 40 * 15751 + 2 * 17971) / 2, new SLEvents.WinEvent(100, 200, 2, false).finalScore);
		USSettings.instance.hints = false;
		USSettings.instance.difficulty = USConstants.EASY;
		Assert.Equal((31582 * 2 + 2 * 200 * 13531 + 2 * 100 * 12321 + 234543) / 3, new SLEvents.WinEvent(100, 200, 2, true).finalScore);
	}

	[Fact]
	public void SortByShuffleRefusesAShuffleOfAnotherCountAndLeavesTheDeckAsItWas() {
		Start(false, false);
		List<USAnimatableCard> deck = Cards().Values.Take(3).ToList(), before = deck.ToList();
		string shuffle = USConstants.ShuffleToString(deck);
		Exception refused = Assert.Throws<Exception>(() => USConstants.SortByShuffle(deck, shuffle + ",0:1"));
		Assert.Equal("Deck has 3 cards, but shuffle has 4", refused.Message);
		Assert.Equal(before, deck);
		USConstants.SortByShuffle(deck, string.Join(",", shuffle.Split(',').Reverse()));
		Assert.Equal(Enumerable.Reverse(before), deck);
	}
}
