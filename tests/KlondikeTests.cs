using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Example;
using UnityEngine;
using Xunit;

// Klondike played from the start through the example's scene and commands, then the rules
// they rest on: what a pile accepts, the win score, and the shuffle order's card count.
public class KlondikeTests : IDisposable {
	readonly string prefs = Path.Combine(Path.GetTempPath(), "klondike-tests-" + Guid.NewGuid().ToString("N") + ".json");

	public void Dispose() {
		File.Delete(prefs);
	}

	// A player who drags turns Single Tap off; on easy hints show after 2 s.
	Session Start(bool threeCard, bool hints, int gamesWon = 0) {
		EngineHost.Reset();
		PlayerPrefs.FilePath = prefs;
		PlayerPrefs.SetInt("singleTap", 0);
		PlayerPrefs.SetInt("threeCard", threeCard ? 1 : 0);
		PlayerPrefs.SetInt("hints", hints ? 1 : 0);
		PlayerPrefs.SetString("difficulty", USConstants.EASY);
		PlayerPrefs.SetInt(USConstants.STATS_GAMES_WON, gamesWon);
		PlayerPrefs.Save();
		return new Session(prefs);
	}

	static SLStandardGame Game => (SLStandardGame)USManager.instance.game;

	static Dictionary<string, USAnimatableCard> Cards() =>
		UnityEngine.Object.FindObjectsOfType<USAnimatableCard>().ToDictionary(c => USConstants.USSymbol[(int)c.Rank - 1] + "CDSH"[(int)c.Suit]);

	static USDynamicContainer Pile(string name) => UnityEngine.Object.FindObjectsOfType<USDynamicContainer>().First(p => p.name == name);

	static string Line(string view, string start) => view.Split('\n').Select(l => l.Replace("*", "")).First(l => l.StartsWith(start));

	// A pile's cards as shown, bottom to top, without hint marks.
	static string[] Shown(string view, string pile) =>
		Line(view, pile + ":").Substring(pile.Length + 1).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

	// Piles bottom to top, then the stock in draw order (the rest follow). In the ladder every card
	// can go up in turn, in three-card draw too.
	static readonly string[] Ladder = { "KD", "QD AS", "KS QS KH", "JS 10S 9S 8S", "QH JH 10H 9H 8H", "7S 6S 5S 4S 3S 2S", "7H 6H 5H 4H 3H 2H AH",
		"3C 2C AC 6C 5C 4C 9C 8C 7C QC JC 10C 2D AD KC 5D 4D 3D 8D 7D 6D JD 10D 9D" };
	static readonly string[] Drags = { "KC", "2C 9H", "3C 4C 10S", "5C 6C 7C JH", "2D 3D 4D 6D 5D", "2H 3H 4H 5H 6H AS", "7D 8D 9D 10D JD QD 8C", "QS 8S" };
	// Every top is red; the aces and every card that could go on a top lie face down.
	static readonly string[] Stuck = { "2H", "AC 2D", "AS AH 3H", "AD 2C 2S 3D", "3C 3S 4C 4S 4H", "KC KD KS KH QC 4D", "QD QS QH JC JD JS 5H" };

	// The deal goes row by row across the piles (row r on piles r to 6), then the rest to the stock.
	static int Place(int row, int pile) => 7 * row - row * (row - 1) / 2 + pile - row;

	static List<string> DeckOrder(string[] layout) {
		string[] order = new string[28];
		for (int pile = 0; pile < 7; pile++)
			for (int row = 0; row <= pile; row++) order[Place(row, pile)] = layout[pile].Split(' ')[row];
		return order.Concat(layout.Skip(7).SelectMany(stock => stock.Split(' '))).ToList();
	}

	// Restart deals the game's winnable shuffle when one is ready: this layout is made the ready one.
	static void NextDeal(Session session, string[] layout) {
		Dictionary<string, USAnimatableCard> cards = Cards();
		List<string> order = DeckOrder(layout);
		typeof(SLStandardGame).GetField("winnableShuffle", BindingFlags.NonPublic | BindingFlags.Instance)
			.SetValue(Game, order.Concat(cards.Keys.Except(order)).Select(n => cards[n]).ToList());
		session.Run("click Restart");
		EngineHost.Run(1.5f);
	}

	[Fact]
	public void DealDrawDragDoubleTapTurnOverRecycleAndThreeCardDraw() {
		Session session = Start(false, false);
		NextDeal(session, Drags);
		string time = Line(session.Run("show"), "Time:");
		Assert.Equal("tapped 8S on Stack", session.Run("tap Stack"));
		session.Run("drag 9H Pile 2");      // turns 2C over
		session.Run("drag 10S Pile 3");     // 9H goes with it; turns 4C over
		session.Run("drag 5D Pile 0");      // not on a king: snaps back
		session.Run("doubletap AS");        // to its foundation; turns 6H over
		session.Run("doubletap 8S");        // from the waste to the first pile that takes it
		session.Run("doubletap KC");        // fits nowhere
		string view = session.Run("show");
		Assert.Equal(new[] { "[3C]", "4C" }, Shown(view, "Pile 2"));
		Assert.Equal(new[] { "[5C]", "[6C]", "[7C]", "JH", "10S", "9H", "8S" }, Shown(view, "Pile 3"));
		Assert.Equal("5D", Shown(view, "Pile 4").Last());
		Assert.Equal(Pile("Pile 4").transform.position.x, Cards()["5D"].transform.position.x, 3);
		Assert.Equal(new[] { "AS" }, Shown(view, "Spades"));
		Assert.Equal("Shake", Cards()["KC"].card.GetComponent<Animator>().LastStatePlayed);
		// 5 for each turn-over and the waste card on a pile, 10 for the foundation; the draw is a move.
		Assert.Contains("Score: Score: 30", view);
		Assert.Contains("Moves: Moves: 5", view);
		Assert.True(string.CompareOrdinal(Line(view, "Time:"), time) > 0);

		for (int i = 0; i < 22; i++) session.Run("tap Stack");
		string[] waste = Shown(session.Run("show"), "Waste");
		Assert.Equal("tapped Stack", session.Run("tap Stack"));
		view = session.Run("show");
		Assert.Equal(waste.Reverse().Select(c => "[" + c + "]"), Shown(view, "Stack"));   // the whole waste, turned over
		Assert.Contains("Score: Score: 0", view);   // 30 - 100, not below 0
		Assert.Contains("Moves: Moves: 27", view);

		session.Run("click Settings");
		Assert.Equal("Three Card on", session.Run("click Three Card"));   // deals anew
		EngineHost.Run(1.5f);
		Assert.Equal(3, Shown(session.Run("show"), "Waste").Length);
		session.Run("tap Stack");
		view = session.Run("show");
		Assert.Equal(6, Shown(view, "Waste").Length);
		Assert.Equal(18, Shown(view, "Stack").Length);
	}

	// The hinted card and pile (or just the stock) in a shown table.
	static string[] Hinted(string view) => view.Split('\n').Skip(1).TakeWhile(l => !l.StartsWith("windows:")).Select(l => l.Split(':'))
		.SelectMany(l => l[1].Split(' ').Prepend(l[0])).Where(t => t.EndsWith("*")).Select(t => t.TrimEnd('*')).ToArray();

	// The move the shown hint points at, checked to be legal.
	static string Follow(string view) {
		string[] hinted = Hinted(view);
		Assert.NotEmpty(hinted);
		if (hinted.SequenceEqual(new[] { "Stack" })) return "tap Stack";
		string card = hinted.Single(h => Cards().ContainsKey(h)), pile = hinted.Single(h => h != card);
		Assert.True(Pile(pile).Accepts(Cards()[card]), card + " to " + pile);
		return "drag " + card + " " + pile;
	}

	[Fact]
	public void WinnableShuffleTimedAndAskedHintsImpossibleFlagAndAutoSolve() {
		Session session = Start(true, true);
		List<string> lines = null;
		int ready = -1;
		for (int i = 0; i < 20 && ready < 0; i++) {
			session.Run("wait 0.5");
			lock (UnityEngine.Debug.Lines) lines = UnityEngine.Debug.Lines.ToList();
			ready = lines.FindLastIndex(l => l.StartsWith("[Log] Winnable result:") && !l.EndsWith("Impossible"));
		}
		string shuffle = lines.Take(ready).Last(l => l.StartsWith("[Log] Testing new shuffle: ")).Split(' ').Last();
		// The solver's string: each card's two-digit value and suit, in the order the deal takes them.
		session.Run("click Restart");
		EngineHost.Run(1.5f);
		string view = session.Run("show");
		string[] dealt = Enumerable.Range(0, 7).Select(p => "Pile " + p).Append("Waste").Select(p => string.Join(" ", Shown(view, p)).Replace("[", "").Replace("]", "")).ToArray();
		Assert.Equal(Enumerable.Range(0, 31).Select(i => USConstants.USSymbol[int.Parse(shuffle.Substring(3 * i, 2)) - 1] + "CDSH"[shuffle[3 * i + 2] - '0']), DeckOrder(dealt));

		// The clubs' ace comes up on the third tap on the stock: three draws in a row on the path.
		NextDeal(session, Ladder.Take(7).Append("6C 5C 4C 9C 8C 7C QC JC 10C 3C 2C AC 2D AD KC 5D 4D 3D 8D 7D 6D JD 10D 9D").ToArray());
		Assert.Empty(Hinted(session.Run("show")));
		session.Run("wait 3.5");
		Follow(session.Run("show"));
		session.Run("doubletap AS");
		Assert.Empty(Hinted(session.Run("show")));
		session.Run("wait 0.3");
		Assert.Equal("clicked Hint", session.Run("click Hint"));
		view = session.Run("show");
		Assert.Contains("Score: Score: 10", view);   // 10 for the ace, 5 for the turn-over, 5 off for the hint
		// Every hint is legal, and following them wins.
		for (int i = 0; i < 150 && !view.Contains("Win Window"); i++) {
			session.Run(Hinted(view).Length > 0 ? Follow(view) : "wait 0.3");
			session.Run("click Hint");
			view = session.Run("show");
		}
		Assert.Contains("Win Window", Line(view, "windows:"));

		EngineHost.Run(1);   // the rotator takes the cards before the next deal
		NextDeal(session, Ladder);
		session.Run("click Solve");
		for (int i = 0; i < 100 && !(view = session.Run("show")).Contains("windows: Win Window"); i++) EngineHost.Run(0.25f);
		foreach (string suit in new[] { "Hearts", "Spades", "Diamonds", "Clubs" })
			Assert.Equal(USConstants.USSymbol.Select(r => r + suit[0]), Shown(view, suit));

		EngineHost.Run(1);
		NextDeal(session, Stuck);
		for (int i = 0; i < 10 && !view.Contains("Impossible:"); i++) view = session.Run("show") + session.Run("wait 0.3");
		Assert.Contains("Impossible: This game can no longer be won", view);
	}

	[Fact]
	public void UndoTakesBackAMoveADrawOfThreeAndARecycleEachAsOneStep() {
		Session session = Start(true, true);
		UnityEngine.Debug.isDebugBuild = true;   // the diagram text follows the position the hint search replays
		NextDeal(session, Ladder);
		session.Run("doubletap AS");
		session.Run("doubletap AH");
		string before = Game.diagramText.text;
		session.Run("doubletap 2H");           // turns 3H over
		Assert.NotEqual(before, Game.diagramText.text);
		session.Run("click Undo");
		string view = session.Run("show");
		Assert.Equal(new[] { "[7H]", "[6H]", "[5H]", "[4H]", "[3H]", "2H" }, Shown(view, "Pile 6"));
		Assert.Contains("Score: Score: 10", view);   // 45, less 15 for the card off the foundation and 20 for the undo
		Assert.Equal(before, Game.diagramText.text);
		session.Run("wait 0.3");
		session.Run("click Hint");
		Follow(session.Run("show"));

		session.Run("tap Stack");
		Assert.Equal(new[] { "3C", "2C", "AC", "6C", "5C", "4C" }, Shown(session.Run("show"), "Waste"));
		session.Run("click Undo");
		view = session.Run("show");
		Assert.Equal(new[] { "3C", "2C", "AC" }, Shown(view, "Waste"));
		Assert.Equal(21, Shown(view, "Stack").Count(c => c.StartsWith("[")));

		for (int i = 0; i < 8; i++) session.Run("tap Stack");   // the eighth recycles
		Assert.Equal(24, Shown(session.Run("show"), "Stack").Length);
		session.Run("click Undo");
		view = session.Run("show");
		Assert.Equal(DeckOrder(Ladder).Skip(28), Shown(view, "Waste"));
		Assert.Empty(Shown(view, "Stack"));
	}

	[Fact]
	public void LastCardsGoUpByThemselvesAndTheWinIsScoredShownAndReported() {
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
		// The last waste card left the stock and waste empty and every card face up: QD and KD,
		// never touched, went up by themselves.
		Assert.Equal(USConstants.USSymbol.Select(r => r + "D"), Shown(atWin, "Diamonds"));
		Assert.Contains("[Log] Auto pushing to foundations", UnityEngine.Debug.Lines);
		string view = session.Run("show");

		Assert.False(win.impossible);
		Assert.Contains("Score: Score: " + win.strategy, view);
		Assert.Contains("Win Score: Final score: " + win.finalScore, view);
		Assert.Contains("Win Window, ", Line(view, "windows:"));
		Assert.Contains("Rate Window", Line(view, "windows:"));   // the second win asks for a rating
		Assert.Equal(2, PlayerPrefs.GetInt(USConstants.STATS_GAMES_WON));
		foreach (string record in new[] { "score " + win.finalScore + " to leaderboard sl.leaderboard.classic_highest_scores",
			"achievement sl.achievement.beginner incremented by 1", "event sl.event.games_won incremented by 1" })
			Assert.Contains("[Log] [PlayGames] " + record, UnityEngine.Debug.Lines);

		// The rotator takes the cards one by one (and, once full, now and then starts over).
		Func<int> rotating = () => Game.rotator.GetComponentsInChildren<USAnimatableCard>().Length;
		for (int i = 0; i < 250 && rotating() < 52; i++) EngineHost.Run(0.1f);
		Assert.Equal(52, rotating());
	}

	[Fact]
	public void RestartStopsTheDealAndTheLastCardsGoingUpAndTheNextGameIsWon() {
		Session session = Start(false, false);
		// A second restart while the first deal is still on its way deals one game, drawn once.
		session.Run("click Restart");
		session.Run("click Restart");
		EngineHost.Run(1.5f);
		string view = session.Run("show");
		Assert.Single(Shown(view, "Waste"));
		Assert.Equal(23, Shown(view, "Stack").Length);

		// Every card turned up with two runs of twelve left on the table, so the last cards take a
		// while to go up by themselves; the next game is dealt meanwhile.
		NextDeal(session, Ladder.Take(7).Append("QC JD 10C 9D 8C 7D 6C 5D 4C 3D 2C AD KC JC 10D 9C 8D 7C 6D 5C 4D 3C 2D AC").ToArray());
		foreach (string card in "AS AH 2H 3H 4H 5H 6H 7H 2S 3S 4S 5S 6S 7S 8H 9H 10H JH 8S 9S 10S".Split(' '))
			session.Run("doubletap " + card);
		session.Run("drag KH Pile 6");
		session.Run("drag QS Pile 6");
		session.Run("drag QC Pile 0");   // the card the deal drew
		foreach (string drag in "JD 10C 9D 8C 7D 6C 5D 4C 3D 2C".Split(' ').Select(c => c + " Pile 0").Concat(new[] { "AD Diamonds", "KC Pile 5", "QD Pile 5" })
			.Concat("JC 10D 9C 8D 7C 6D 5C 4D 3C 2D".Split(' ').Select(c => c + " Pile 5")).Append("AC Clubs")) {
			if (!drag.StartsWith("QD")) session.Run("tap Stack");
			session.Run("drag " + drag);
		}
		Assert.Contains("[Log] Auto pushing to foundations", UnityEngine.Debug.Lines);
		Assert.NotEmpty(Shown(session.Run("show"), "Pile 0"));
		NextDeal(session, Ladder.Take(7).Append("AC 2C 3C 4C 5C 6C 7C 8C 9C 10C JC QC KC AD 2D 3D 4D 5D 6D 7D 8D 9D 10D JD").ToArray());

		// This game, its stock drawn one by one in foundation order, ends on a card from the table
		// with nothing going up by itself: it is won.
		session.Run("doubletap AC");
		for (int i = 0; i < 23; i++) {
			session.Run("tap Stack");
			session.Run("doubletap Waste/1");
		}
		foreach (string card in "AS QD KD AH 2H 3H 4H 5H 6H 7H 2S 3S 4S 5S 6S 7S 8S 9S 10S JS 8H 9H 10H JH QH KH QS KS".Split(' '))
			session.Run("doubletap " + card);
		Assert.Contains("Win Window", Line(session.Run("show"), "windows:"));
		Assert.Equal(1, PlayerPrefs.GetInt(USConstants.STATS_GAMES_WON));
	}

	// Lays cards face up on an emptied pile, bottom to top.
	static USDynamicContainer Lay(string pile, params string[] cards) {
		USDynamicContainer to = Pile(pile);
		to.RemoveAllCards();
		foreach (string name in cards) to.DealCard(Cards()[name]);
		foreach (string name in cards) Cards()[name].card.FlipUp();
		to.UpdateCards(false);
		return to;
	}

	[Fact]
	public void TableauTakesOneLowerOfTheOtherColourOrAKingWhenEmptyAndFoundationsOneCardOfTheirSuitUp() {
		Start(false, false);
		Dictionary<string, USAnimatableCard> c = Cards();
		foreach (USAnimatableCard card in c.Values) card.transform.SetParent(null, true);
		USDynamicContainer ten = Lay("Pile 0", "10S"), empty = Lay("Pile 1"), down = Lay("Pile 2", "JH");
		Lay("Pile 3", "9H", "8S");
		down.PeekCard().card.FlipDown();
		Assert.True(ten.Accepts(c["9H"]));      // with 8S on it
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
		Lay("Pile 4", "AH", "2D");
		Assert.False(hearts.Accepts(c["AH"]));  // only a single card goes up
	}

	[Fact]
	public void WinScoreAddsClampedBonusesOrTheImpossibleTermsThenTheNoHintBonusThenDividesByDifficulty() {
		Start(false, true);
		USSettings.instance.difficulty = USConstants.HARD;
		Assert.Equal(912402, new SLEvents.WinEvent(100, 200, 2, false).finalScore);   // (120 - 100) * 12321 + (240 - 200) * 15751 + 2 * 17971
		Assert.Equal(10 * 17971, new SLEvents.WinEvent(130, 300, 10, false).finalScore);   // slow and long: no bonus, nothing taken off
		USSettings.instance.difficulty = USConstants.INTERMEDIATE;
		Assert.Equal(912402 / 2, new SLEvents.WinEvent(100, 200, 2, false).finalScore);
		USSettings.instance.hints = false;
		USSettings.instance.difficulty = USConstants.EASY;
		Assert.Equal((31582 * 2 + 2 * 200 * 13531 + 2 * 100 * 12321 + 234543) / 3, new SLEvents.WinEvent(100, 200, 2, true).finalScore);
	}

	[Fact]
	public void SortByShuffleRefusesAShuffleOfAnotherCountAndLeavesTheDeckAsItWas() {
		Start(false, false);
		List<USAnimatableCard> deck = Cards().Values.Take(3).ToList(), before = deck.ToList();
		Exception refused = Assert.Throws<Exception>(() => USConstants.SortByShuffle(deck, USConstants.ShuffleToString(deck) + ",0:1"));
		Assert.Equal("Deck has 3 cards, but shuffle has 4", refused.Message);
		Assert.Equal(before, deck);
	}
}
