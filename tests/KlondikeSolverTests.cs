using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using KlondikeSolver;
using Xunit;
using Type = KlondikeSolver.Solitaire.Action.Type;

// The Klondike solver follows the table card move by card move and finds wins.
public class KlondikeSolverTests {
	// A deal the solver wins within 100 closed positions, in draw 1 and in draw 3.
	const string Winnable = "023052063040043071081042082061032111031102132101112103010093090041100012120130011022062070050091122030021020113133072123121080053092033013110131073060083051";

	static Move M(int from, int to, int count = 1) {
		return new Move { From = (byte) from, To = (byte) to, Count = (byte) count };
	}

	static Solitaire Dealt(string deck, int draw) {
		Solitaire solitaire = new Solitaire();
		solitaire.SetDrawCount(draw);
		solitaire.LoadSolitaire(deck);
		solitaire.ResetGame();
		return solitaire;
	}

	static List<Solitaire.Action> Solution(string deck, int draw) {
		Solitaire solver = Dealt(deck, draw);
		Assert.Equal(SolveResult.SolvedMayNotBeMinimal, solver.SolveMinimal(500, new List<Move>()));
		return solver.GetSolution();
	}

	/// <summary>
	/// The table's card moves for actions played with stock and waste cards: a draw turns up to draw
	/// cards one by one, a recycle turns the waste back card by card.
	/// </summary>
	static List<Move> TableMoves(IEnumerable<Solitaire.Action> actions, int draw, int stock = 24, int waste = 0) {
		List<Move> moves = new List<Move>();
		foreach (Solitaire.Action action in actions) {
			for (; action.type == Type.NEW && waste > 0; waste--, stock++) {
				moves.Add(M(Piles.WASTE, Piles.STOCK));
			}
			for (int i = 0; action.type == Type.DRAW && i < action.NumCards * draw && stock > 0; i++, stock--, waste++) {
				moves.Add(M(Piles.STOCK, Piles.WASTE));
			}
			if (action.type != Type.NEW && action.From != 99) {
				moves.Add(M(action.From, action.To, action.type == Type.DRAW ? 1 : action.NumCards));
				waste -= action.From == Piles.WASTE ? 1 : 0;
			}
		}
		return moves;
	}

	[Fact]
	public void DealGoesRowByRowAndCard28IsDrawnFirst() {
		// Card k of the deck is value k % 13 + 1 of suit k / 13 (clubs, diamonds, spades, hearts).
		string deck = string.Concat(Enumerable.Range(0, 52).Select(k => (k % 13 + 1).ToString("00") + k / 13));
		Solitaire solitaire = Dealt(deck, 1);
		solitaire.MakeMove(M(Piles.STOCK, Piles.WASTE));
		string[] lines = solitaire.GameDiagram().Split('\n');
		Assert.Equal("Draw 1  Foundations: -- -- -- --", lines[0]);
		Assert.StartsWith("Stock: [4S] [5S]", lines[1]);
		Assert.Equal("Waste: 3S", lines[2]);
		Assert.Equal("1: AC", lines[3]);
		Assert.Equal("7: [7C] [KC] [5D] [9D] [QD] [AS] 2S", lines[9]);
	}

	[Theory]
	[InlineData(1)]
	[InlineData(3)]
	public void SolutionReplayedThroughMakeMovePutsAllCardsOnTheFoundations(int draw) {
		Solitaire table = Dealt(Winnable, draw);
		foreach (Move move in TableMoves(Solution(Winnable, draw), draw)) {
			table.MakeMove(move);
		}
		Assert.Equal(0, table.MinimumMovesLeft());
		Assert.StartsWith("Draw " + draw + "  Foundations: KC KD KS KH", table.GameDiagram());
	}

	[Fact]
	public void DealWhereNoCardCanEverMoveIsImpossible() {
		// The tops are the twos and three kings; the aces and queens that could go on them are face
		// down, and the stock holds neither aces nor queens.
		string[] tops = { "020", "021", "022", "023", "130", "132", "131" };
		List<string> rest = new[] { 1, 12, 3, 4, 5, 6, 7, 8, 9, 10, 11, 13 }.SelectMany(value => Enumerable.Range(0, 4).Select(suit => value.ToString("00") + suit)).Except(tops).ToList();
		string deck = string.Empty;
		int next = 0;
		for (int row = 0; row < 7; row++) {
			for (int pile = row; pile < 7; pile++) {
				deck += pile == row ? tops[pile] : rest[next++];
			}
		}
		deck += string.Concat(rest.Skip(next));
		Assert.Equal(SolveResult.Impossible, Dealt(deck, 1).SolveMinimal(250, new List<Move>()));
		Assert.Equal(SolveResult.Impossible, Dealt(deck, 3).SolveMinimal(250, new List<Move>()));
	}

	[Fact]
	public void UndoMoveTakesBackDrawsRecyclesAndTurnOvers() {
		// A pass through the stock, a recycle, then a won game with its turn-overs.
		List<Move> moves = Enumerable.Repeat(M(Piles.STOCK, Piles.WASTE), 24).Concat(Enumerable.Repeat(M(Piles.WASTE, Piles.STOCK), 24)).Concat(TableMoves(Solution(Winnable, 3), 3)).ToList();
		Solitaire table = Dealt(Winnable, 3);
		List<string> diagrams = new List<string>();
		foreach (Move move in moves) {
			diagrams.Add(table.GameDiagram());
			table.MakeMove(move);
		}
		Assert.Equal(0, table.MinimumMovesLeft());
		for (int i = moves.Count - 1; i >= 0; i--) {
			table.UndoMove();
			Assert.Equal(diagrams[i], table.GameDiagram());
		}
	}

	[Fact]
	public void SolverThreadAfterUserMovesGivesActionsFromTheCurrentPosition() {
		string prefs = Path.GetTempFileName();
		try {
			// The main scene gives USSettings (draw 1 by default) and the table's piles.
			new Session(prefs);
			Dictionary<int, USDynamicContainer> piles = UnityEngine.Object.FindObjectOfType<SLStandardGame>().pileLookup;
			List<Move> userMoves = TableMoves(Solution(Winnable, 1), 1).Take(30).ToList();
			SolverThread thread = new SolverThread(Winnable, userMoves.Select(m => new SLEvents.CardMove(piles[m.From], piles[m.To], null, null, m.Count)).ToList(), 500);
			thread.Solve();
			Assert.True(thread.Solved);
			Assert.Equal(SolveResult.SolvedMayNotBeMinimal, thread.SolveResult);

			Solitaire table = Dealt(Winnable, 1);
			userMoves.ForEach(table.MakeMove);
			int drawn = userMoves.Count(m => m.From == Piles.STOCK), returned = userMoves.Count(m => m.To == Piles.STOCK);
			int played = userMoves.Count(m => m.From == Piles.WASTE && m.To != Piles.STOCK);
			IEnumerable<Solitaire.Action> actions = thread.SolverActions.Select(a => a.Type == SolverActionType.MOVE
				? new Solitaire.Action(Type.MOVE, ((SolverActionMove) a).NumCards, ((SolverActionMove) a).From, ((SolverActionMove) a).To)
				: new Solitaire.Action(a.Type == SolverActionType.DRAW ? Type.DRAW : Type.NEW, 1, 99, 99));
			foreach (Move move in TableMoves(actions, 1, 24 - drawn + returned, drawn - returned - played)) {
				table.MakeMove(move);
			}
			Assert.Equal(0, table.MinimumMovesLeft());
		} finally {
			File.Delete(prefs);
		}
	}
}
