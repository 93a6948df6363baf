using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

// FreeCell and Spider played from the start through the example's scene, then the drag rules
// they rest on: FreeCell's run-size limit and Spider's same-suit runs.
public class FreecellSpiderTests : IDisposable {
	readonly string prefs = Path.Combine(Path.GetTempPath(), "freecell-spider-" + Guid.NewGuid().ToString("N") + ".json");

	public void Dispose() {
		File.Delete(prefs);
	}

	// Drags need Single Tap off, as a player who drags sets it.
	Session Start(string mode, string difficulty, bool hints) {
		EngineHost.Reset();
		PlayerPrefs.FilePath = prefs;
		PlayerPrefs.SetInt("singleTap", 0);
		PlayerPrefs.SetInt("hints", hints ? 1 : 0);
		if (difficulty != null) PlayerPrefs.SetString("difficulty", difficulty);
		PlayerPrefs.Save();
		Session session = new Session(prefs);
		session.Run("click Game Mode");
		session.Run("click " + mode);
		EngineHost.Run(1.5f);
		return session;
	}

	static string Line(string view, string start) {
		return view.Split('\n').Select(l => l.TrimEnd('\r')).FirstOrDefault(l => l.StartsWith(start));
	}

	// The pile lines of "show", to compare tables.
	static string Table(string view) {
		return string.Join("\n", view.Split('\n').Select(l => l.TrimEnd('\r')).TakeWhile(l => !l.StartsWith("windows:")).Skip(1));
	}

	// Each pile's cards bottom to top as shown; a hinted pile's name loses its "*".
	static Dictionary<string, string[]> Piles(string view) {
		return Table(view).Split('\n').ToDictionary(l => l.Substring(0, l.IndexOf(':')).TrimEnd('*'), l => l.Substring(l.IndexOf(':') + 1).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
	}

	static string Top(string[] cards) {
		return cards.Length == 0 ? null : cards[cards.Length - 1];
	}

	static int Rank(string card) {
		card = card.Trim('[', ']', '*');
		return Array.IndexOf(USConstants.USSymbol, card.Substring(0, card.Length - 1)) + 1;
	}

	static bool Red(string card) {
		return "DH".IndexOf(card.Last()) >= 0;
	}

	static string Name(USAnimatableCard card) {
		return USConstants.USSymbol[(int)card.Rank - 1] + "CDSH"[(int)card.Suit];
	}

	static string Where(string view, string card) {
		return Piles(view).First(p => p.Value.Contains(card)).Key;
	}

	static USDynamicContainer Pile(string name) {
		return UnityEngine.Object.FindObjectsOfType<USDynamicContainer>().First(p => p.name == name);
	}

	static bool Greyed(USDynamicContainer pile, int fromTop) {
		USAnimatableCard card = pile.GetCardFromTop(fromTop);
		return card.card.GetComponent<Renderer>().material.color.Equals(card.greyoutColor);
	}

	// Lays cards out by hand, face up ("K?": a king of any suit); every card must go somewhere.
	static void Lay(List<USAnimatableCard> pool, string pile, params string[] cards) {
		USDynamicContainer to = Pile(pile);
		foreach (string name in cards) {
			USAnimatableCard card = pool.First(c => Rank(name) == (int)c.Rank && (name.Last() == '?' || "CDSH".IndexOf(name.Last()) == (int)c.Suit));
			pool.Remove(card);
			to.DealCard(card);
			card.card.FlipUp();
		}
		to.UpdateCards(false);
	}

	// Empties every pile; returns all the cards, to lay out again.
	static List<USAnimatableCard> ClearTable() {
		foreach (USDynamicContainer pile in UnityEngine.Object.FindObjectsOfType<USDynamicContainer>()) pile.RemoveAllCards();
		return UnityEngine.Object.FindObjectsOfType<USAnimatableCard>().ToList();
	}

	static int SolverRuns() {
		return UnityEngine.Debug.Lines.Count(l => l.Contains("Hint solver completed"));
	}

	[Fact]
	public void FreeCellIsDealtNumberedPlayedUndoneFollowsTheSolverAndIsWon() {
		Session session = Start("FreeCell", "easy", false);
		SLFreecell game = (SLFreecell)USManager.instance.game;

		// New games until one has an ace on top and a card above two that another pile takes (a two
		// would go on up with its ace as soon as a move lets the game state play safe cards).
		string view = null, ace = null, card = null;
		for (int i = 0; i < 40 && card == null; i++) {
			if (i > 0) session.Run("click Restart");
			view = session.Run("show");
			var tops = Piles(view).Where(p => p.Key.StartsWith("Pile ")).Select(p => Top(p.Value)).ToList();
			ace = tops.FirstOrDefault(c => Rank(c) == 1);
			card = ace == null ? null : tops.FirstOrDefault(c => Rank(c) > 2 && tops.Any(t => Rank(t) == Rank(c) + 1 && Red(t) != Red(c)));
		}
		Assert.NotNull(card);
		var dealt = Piles(view);
		string table = Table(view);
		string diagram = game.diagramText.text;
		// The deal is one of the numbered deals: eight piles, four empty free cells.
		string[][] piles = Enumerable.Range(0, 8).Select(p => dealt["Pile " + p]).ToArray();
		Assert.Contains(Enumerable.Range(1, 31999), n => FreecellSolver.GameStateGenerator.GenerateGameState(n).Cascades
			.Select((c, p) => c.Cards.AsEnumerable().Reverse().Select(id => USConstants.USSymbol[(id - 1) % 13] + "HSDC"[(id - 1) / 13]).SequenceEqual(piles[p])).All(same => same));
		Assert.All(Enumerable.Range(0, 4), c => Assert.Empty(dealt["Freecell " + c]));

		// A double tap sends the ace to its foundation; Undo brings it back.
		string foundation = new[] { "Clubs", "Diamonds", "Spades", "Hearts" }["CDSH".IndexOf(ace.Last())];
		session.Run("doubletap " + ace);
		Assert.Equal(ace, Piles(session.Run("show"))[foundation][0]);
		session.Run("click Undo");
		Assert.Equal(table, Table(session.Run("show")));
		// The ace put in a free cell is played to its foundation by the game state (synced); one
		// undo takes both moves back and all four free cells are open again.
		session.Run("drag " + ace + " Freecell 0");
		var played = Piles(session.Run("show"));
		Assert.Equal(ace, played[foundation][0]);
		Assert.Empty(played["Freecell 0"]);
		session.Run("click Undo");
		Assert.Equal(table, Table(session.Run("show")));
		Assert.Equal(4, game.openFreeCells);

		// Double taps: onto the pile that takes the card, on through the other places to a free cell,
		// and out of it again.
		string from = Where(view, card);
		session.Run("doubletap " + card);
		view = session.Run("show");
		Assert.StartsWith("Pile ", Where(view, card));
		Assert.NotEqual(from, Where(view, card));
		int taps = 1;
		for (; taps < 5 && !Where(session.Run("show"), card).StartsWith("Freecell"); taps++) session.Run("doubletap " + card);
		Assert.Equal("Freecell 0", Where(session.Run("show"), card));
		Assert.Equal(3, game.openFreeCells);
		session.Run("doubletap " + card);
		Assert.StartsWith("Pile ", Where(session.Run("show"), card));
		// Undo steps back through the states to the deal.
		for (int i = 0; i <= taps; i++) session.Run("click Undo");
		Assert.Equal(table, Table(session.Run("show")));
		Assert.Equal(diagram, game.diagramText.text);
		Assert.Equal(4, game.openFreeCells);

		// The solver's hints, followed one by one (the game's own foundation plays among them),
		// take one solver run and win the game.
		session.Run("click Settings");
		session.Run("click Hints");
		session.Run("click Settings Window/Close");
		int runs = SolverRuns();
		for (int i = 0; i < 400 && USData.instance.GetValue("won") != "True"; i++) {
			USAnimatableCard hinted = UnityEngine.Object.FindObjectsOfType<USAnimatableCard>().FirstOrDefault(c => c.highlighted);
			USDynamicContainer target = UnityEngine.Object.FindObjectsOfType<USDynamicContainer>().FirstOrDefault(p => p.particlesHint.gameObject.activeSelf);
			if (hinted == null || target == null) {
				session.Run("click Hint");
				continue;
			}
			// "show" marks them: the hinted card ("8D*") and the hinted pile ("Pile 2*:").
			if (i < 3) {
				view = session.Run("show");
				Assert.Contains(Name(hinted) + "*", view);
				Assert.Contains(target.name + "*:", view);
			}
			session.Run("drag " + Name(hinted) + " " + target.name);
		}
		EngineHost.Run(1);
		view = session.Run("show");
		Assert.Equal(runs + 1, SolverRuns());
		Assert.Equal("windows: Win Window", Line(view, "windows:"));
		Assert.Equal("52", USData.instance.GetValue("numCardsOnFoundation"));
		Assert.Equal("Win Score: Final score: " + USData.instance.GetValue("lastWonFinalScore"), Line(view, "Win Score:"));
		Assert.Contains(UnityEngine.Debug.Lines, l => l.Contains("to leaderboard sl.leaderboard.freecell_highest_scores"));
	}

	[Fact]
	public void SpiderDealsByDifficultyDealsRowsMovesRunsToFoundationsAndIsWon() {
		Session session = Start("Spider", null, true);
		// The stored difficulty (hard) deals four suits; intermediate two, easy one.
		foreach (var deal in new[] { Tuple.Create("", 4), Tuple.Create("Intermediate", 2), Tuple.Create("Easy", 1) }) {
			if (deal.Item1 != "") {
				session.Run("click Settings");
				session.Run("click " + deal.Item1);
				EngineHost.Run(1.5f);
			}
			var shown = Piles(session.Run("show"));
			Assert.Equal(deal.Item2, shown.Values.SelectMany(c => c).Select(c => c.TrimEnd(']').Last()).Distinct().Count());
			Assert.Equal(50, shown["Stack"].Count(c => c.StartsWith("[")));
			Assert.Equal(new[] { 6, 6, 6, 6, 5, 5, 5, 5, 5, 5 }, Enumerable.Range(0, 10).Select(p => shown["Pile " + p].Length));
			Assert.All(Enumerable.Range(0, 10), p => Assert.Equal(1, shown["Pile " + p].Count(c => !c.StartsWith("["))));
		}

		// Tapping the stock deals a row, face up; one undo takes the whole row back.
		string view = session.Run("show");
		session.Run("tap Stack");
		EngineHost.Run(1.5f);
		var dealtRow = Piles(session.Run("show"));
		Assert.Equal(40, dealtRow["Stack"].Length);
		Assert.All(Enumerable.Range(0, 10), p => Assert.Equal(Piles(view)["Pile " + p].Length + 1, dealtRow["Pile " + p].Length));
		Assert.All(Enumerable.Range(0, 10), p => Assert.False(Top(dealtRow["Pile " + p]).StartsWith("[")));
		session.Run("click Undo");
		Assert.Equal(Table(view), Table(session.Run("show")));
		// A restart while a row is still being dealt deals the new game alone.
		session.Run("tap Stack");
		session.Run("click Restart");
		EngineHost.Run(1.5f);
		var redealt = Piles(session.Run("show"));
		Assert.Equal(50, redealt["Stack"].Length);
		Assert.Equal(new[] { 6, 6, 6, 6, 5, 5, 5, 5, 5, 5 }, Enumerable.Range(0, 10).Select(p => redealt["Pile " + p].Length));

		// The end of a game: six runs done, two to finish.
		List<USAnimatableCard> pool = ClearTable();
		string[] run = USConstants.USSymbol.Reverse().Select(r => r + "?").ToArray();
		for (int f = 0; f < 6; f++) Lay(pool, "Foundation " + f, run);
		Lay(pool, "Pile 0", run.Take(10).ToArray());
		Lay(pool, "Pile 1", run.Skip(10).ToArray());
		Lay(pool, "Pile 2", run.Take(12).ToArray());
		Lay(pool, "Pile 3", run.Skip(12).ToArray());
		Assert.Empty(pool);
		EngineHost.Run(0.5f);
		int score = int.Parse(USData.instance.GetValue("score"));

		// A run of three onto the four finishes King to Ace: it goes to a foundation for 100 points,
		// and one undo takes it back with its points.
		session.Run("drag Pile 1/3 Pile 0");
		EngineHost.Run(2);
		view = session.Run("show");
		Assert.Equal(13, Piles(view)["Foundation 6"].Length);
		Assert.Empty(Piles(view)["Pile 0"].Concat(Piles(view)["Pile 1"]));
		Assert.Contains("Score: Score: " + (score + 100), view);
		session.Run("click Undo");
		view = session.Run("show");
		Assert.Empty(Piles(view)["Foundation 6"]);
		Assert.Equal(new[] { 10, 3 }, new[] { Piles(view)["Pile 0"].Length, Piles(view)["Pile 1"].Length });
		Assert.Contains("Score: Score: " + score, view);

		// The last run ends the game with its score.
		session.Run("drag Pile 1/3 Pile 0");
		EngineHost.Run(2);
		session.Run("drag Pile 3/1 Pile 2");
		EngineHost.Run(2);
		view = session.Run("show");
		Assert.Equal("windows: Win Window", Line(view, "windows:"));
		Assert.Equal("Win Score: Final score: " + USData.instance.GetValue("lastWonFinalScore"), Line(view, "Win Score:"));
		Assert.Equal((score + 200).ToString(), USData.instance.GetValue("score"));
	}

	[Fact]
	public void FreeCellRunsMoveOnlyUpToOneMoreThanTheOpenFreeCellsAndInAlternatingColours() {
		Session session = Start("FreeCell", "easy", false);
		SLFreecell game = (SLFreecell)USManager.instance.game;
		List<USAnimatableCard> pool = ClearTable();
		Lay(pool, "Pile 0", "10S", "9H", "8C");
		Lay(pool, "Pile 1", "JD");
		Lay(pool, "Pile 2", "10D", "9S", "8S");
		Lay(pool, "Hearts", pool.Select(Name).ToArray()); // the rest out of the way

		// One open free cell: a run of two may move, a run of three is greyed and stays.
		game.openFreeCells = 1;
		EngineHost.Run(0.5f);
		Assert.False(Greyed(Pile("Pile 0"), 2));
		Assert.True(Greyed(Pile("Pile 0"), 3));
		session.Run("drag Pile 0/3 Pile 1");
		Assert.Equal(new[] { 3, 1 }, new[] { Pile("Pile 0").NumCards(), Pile("Pile 1").NumCards() });
		// Two open free cells: the run of three may move (not greyed); a run of one colour never may.
		game.openFreeCells = 2;
		EngineHost.Run(0.5f);
		Assert.False(Greyed(Pile("Pile 0"), 3));
		Assert.True(Greyed(Pile("Pile 2"), 2));
		Assert.False(Greyed(Pile("Pile 2"), 1));
		// With Highlight Movable off nothing is greyed.
		session.Run("click Settings");
		session.Run("click Highlight Movable");
		Assert.False(Greyed(Pile("Pile 2"), 2));
	}

	[Fact]
	public void SpiderRunsMoveOnlyInOneSuit() {
		Session session = Start("Spider", "hard", false);
		List<USAnimatableCard> pool = ClearTable();
		Lay(pool, "Pile 0", "9H", "8S");
		Lay(pool, "Pile 1", "9S", "8S");
		Lay(pool, "Pile 2", "10D");
		Lay(pool, "Stack", pool.Select(Name).ToArray()); // the rest out of the way
		EngineHost.Run(0.5f);

		// Nine of hearts under the eight of spades: greyed, and it stays.
		Assert.True(Greyed(Pile("Pile 0"), 2));
		Assert.False(Greyed(Pile("Pile 0"), 1));
		session.Run("drag Pile 0/2 Pile 2");
		Assert.Equal(2, Pile("Pile 0").NumCards());
		// Nine and eight of spades move onto the ten of diamonds.
		Assert.False(Greyed(Pile("Pile 1"), 2));
		session.Run("drag Pile 1/2 Pile 2");
		Assert.Equal("10D 9S 8S", string.Join(" ", Piles(session.Run("show"))["Pile 2"]));
	}
}
