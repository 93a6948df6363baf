/*
 * Checks the FreeCell solver on the numbered generated deals: the layout of deal one, and a full
 * solve of deal one replayed until the four kings are on the foundations. It also checks the size
 * and order of every run move in deals one to three. Solve fails the test unless the solver
 * reports success. Follow turns each action back into a Move on a child GameState, so each action
 * is applied to the position it was chosen for.
 */
using System.Collections.Generic;
using System.Linq;
using FreecellSolver;
using Xunit;

public class FreecellSolverTests {
	static int Id(string card) {
		return CardUtil.ParseCard(card);
	}

	static List<SolverAction> Solve(GameState state, int bound = 1000) {
		SolverThread solver = new SolverThread(state, bound);
		solver.Solve();
		Assert.True(solver.Solved);
		return solver.SolverActions;
	}

	/// <summary>
	/// Makes the player's move for an action the way SLFreecell does; a move to a foundation that
	/// the state has already made by itself is skipped, as SLFreecell leaves those to the sync.
	/// </summary>
	static GameState Follow(GameState state, SolverAction action) {
		switch (action.Type) {
			case SolverActionType.MOVE_CASCADES:
				return state.CreateChildState(new Move(new Location(Area.Cascade, action.From), new Location(Area.Cascade, action.To), ((SolverActionMoveBetweenCascades)action).NumCards));
			case SolverActionType.TO_FREECELL:
				// A free-cell action names only its source cascade, so the moved card is read from
				// that cascade's top, index 0. A swap-cell Location is keyed by that card.
				int top = state.Cascades[action.From].Cards[0];
				return state.CreateChildState(new Move(new Location(Area.Cascade, action.From), new Location(Area.SwapCell, top), 1));
			default:
				int card = ((SolverActionMoveBetweenAreas)action).Card;
				// A foundation holds the id of its top card, and ids rise with rank within a suit.
				// If the foundation's id is already the card's or higher, the state played the
				// card itself. For example, a three on it and an action moving the two: the state
				// comes back unchanged.
				if (action.TargetArea == Area.Foundation && state.Foundations[action.To] >= card) {
					return state;
				}
				Location from = action.SourceArea == Area.Cascade ? new Location(Area.Cascade, action.From) : new Location(action.SourceArea, card);
				Location to = action.TargetArea == Area.Cascade ? new Location(Area.Cascade, action.To) : new Location(action.TargetArea, card);
				return state.CreateChildState(new Move(from, to, 1));
		}
	}

	[Fact]
	public void DealOneIsTheKnownLayout() {
		GameState state = GameStateGenerator.GenerateGameState(1);
		List<Cascade> cascades = state.Cascades;
		// Cards.Last() is each cascade's bottom card and Cards[0] its top.
		Assert.Equal(new[] { "dJ", "d2", "h9", "cJ", "d5", "h7", "c7", "h5" }.Select(Id), cascades.Select(c => c.Cards.Last()));
		Assert.Equal(new[] { "s6", "c9", "h2", "h6", "c6", "d3", "c8", "cT" }.Select(Id), cascades.Select(c => c.Cards[0]));
		Assert.Equal(new[] { 7, 7, 7, 7, 6, 6, 6, 6 }, cascades.Select(c => c.Cards.Count));
		Assert.Equal(new[] { 0, 0, 0, 0 }, state.Foundations);
		Assert.Equal(4, CardUtil.GetCard(Id("s4")).rank);
		Assert.Contains("JD 2D 9H JC 5D 7H 7C 5H", state.Description);
	}

	[Fact]
	public void SolverWinsDealOne() {
		GameState state = GameStateGenerator.GenerateGameState(1);
		List<SolverAction> actions = Solve(state);
		Assert.NotEmpty(actions);
		foreach (SolverAction action in actions) {
			state = Follow(state, action);
		}
		Assert.Equal(new[] { "hK", "sK", "dK", "cK" }.Select(Id), state.Foundations);
	}

	[Fact]
	public void RunsMoveOnlyAsFarAsFreeCellsAndEmptyCascadesAllow() {
		int moves = 0;
		foreach (int deal in new[] { 1, 2, 3 }) {
			GameState state = GameStateGenerator.GenerateGameState(deal);
			foreach (SolverAction action in Solve(state)) {
				SolverActionMoveBetweenCascades run = action as SolverActionMoveBetweenCascades;
				if (run != null) {
					// A player drags one card more than there are free cells; longer runs are
					// handed over in parts through the empty cascades.
					List<int> cards = state.Cascades[run.From].Cards;
					List<int> target = state.Cascades[run.To].Cards;
					// Free cells holding 0 count as open. With two open, a run may be one to three
					// cards long.
					Assert.InRange(run.NumCards, 1, state.FreeCells.Count(c => c == 0) + 1);
					// Index 0 is the run's top, and each following card is one rank higher, e.g.
					// 7, 8, 9 going down into the cascade.
					for (int i = 1; i < run.NumCards; i++) {
						Assert.Equal(CardUtil.GetCard(cards[i - 1]).rank + 1, CardUtil.GetCard(cards[i]).rank);
					}
					// The run's deepest card must sit one rank below the target's top card.
					if (target.Count > 0) {
						Assert.Equal(CardUtil.GetCard(cards[run.NumCards - 1]).rank + 1, CardUtil.GetCard(target[0]).rank);
					}
					// Only runs of two or more cards are counted, so the final assert proves at
					// least one real run was checked.
					moves += run.NumCards > 1 ? 1 : 0;
				}
				state = Follow(state, action);
			}
		}
		Assert.True(moves > 0);
	}

	[Fact]
	public void NoWinWithinTheBoundGivesNoActions() {
		Assert.Null(Solve(GameStateGenerator.GenerateGameState(1), 0));
	}
}
