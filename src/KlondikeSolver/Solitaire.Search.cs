using System;
using System.Collections.Generic;

namespace KlondikeSolver {
	/// <summary>
	/// Best-first search over positions. A step is one move of a card or run, a move of a talon card
	/// together with the draws (and recycle) that bring it to the waste's top, or a foundation card
	/// back down; moves that cannot help are left out. After each step the cards that can never be
	/// needed again go to the foundations by themselves. The open position first closed is the one
	/// with the least 16 * Score + actions so far, the newest among equals. Positions are told apart
	/// by a hash that ignores the order of the tableau piles.
	/// </summary>
	public partial class Solitaire {
		/// <summary>
		/// A position waiting to be closed: made by Step from the closed position Parent.
		/// </summary>
		struct Open {
			public int Priority;
			public int Order;
			public int Parent;
			public int Step;
			public int Cost;
		}

		List<Action> solution = new List<Action>();
		SolverHeap<Open> heap = new SolverHeap<Open>(Before);
		List<int> steps = new List<int>();

		/// <summary>
		/// Plays the user's moves from the deal, then searches for a win, closing at most
		/// maxClosedCount positions. GetSolution then gives one action per user move, followed by
		/// the win (or, when the bound stopped the search, the way to the most promising position).
		/// </summary>
		public SolveResult SolveMinimal(int maxClosedCount, List<Move> userMoves) {
			ResetGame();
			solution.Clear();
			foreach (Move move in userMoves) {
				MakeMove(move);
				if (move.From == Piles.STOCK) {
					solution.Add(new Action(Action.Type.DRAW, 1, NO_MOVE, NO_MOVE));
				} else if (move.To == Piles.STOCK) {
					solution.Add(new Action(Action.Type.NEW, 1, move.From, move.To));
				} else {
					solution.Add(new Action(Action.Type.MOVE, move.Count, move.From, move.To));
				}
			}
			byte[] root = (byte[]) pos.Clone();
			AutoPlay(root, null);
			List<byte[]> closed = new List<byte[]>();
			List<int> parents = new List<int>();
			List<int> closedSteps = new List<int>();
			HashSet<ulong> seen = new HashSet<ulong>();
			heap.Clear();
			seen.Add(Hash(root));
			int best = 0, bestScore = int.MaxValue, order = 0;
			byte[] child = new byte[LENGTH];
			if (Won(root)) {
				return Finish(parents, closedSteps, -1, -1);
			}
			heap.Push(new Open { Priority = 16 * Score(root), Parent = -1, Step = -1 });
			while (heap.Count > 0) {
				if (closed.Count >= maxClosedCount) {
					Finish(parents, closedSteps, best, -1);
					return SolveResult.CouldNotComplete;
				}
				Open open = heap.Pop();
				byte[] st = open.Parent < 0 ? root : (byte[]) closed[open.Parent].Clone();
				if (open.Parent >= 0) {
					ApplyStep(st, open.Step, null);
				}
				int node = closed.Count;
				closed.Add(st);
				parents.Add(open.Parent);
				closedSteps.Add(open.Step);
				if (open.Priority - open.Cost < bestScore) {
					bestScore = open.Priority - open.Cost;
					best = node;
				}
				Steps(st);
				foreach (int step in steps) {
					Buffer.BlockCopy(st, 0, child, 0, LENGTH);
					int cost = open.Cost + ApplyStep(child, step, null);
					if (!seen.Add(Hash(child))) {
						continue;
					}
					if (Won(child)) {
						return Finish(parents, closedSteps, node, step);
					}
					heap.Push(new Open { Priority = 16 * Score(child) + cost, Order = ++order, Parent = node, Step = step, Cost = cost });
				}
			}
			return SolveResult.Impossible;
		}

		public List<Action> GetSolution() {
			return solution;
		}

		/// <summary>
		/// Rebuilds the actions from the position after the user's moves, along the steps that lead
		/// to closed position node and then lastStep (when not negative).
		/// </summary>
		SolveResult Finish(List<int> parents, List<int> closedSteps, int node, int lastStep) {
			List<int> path = new List<int>();
			if (lastStep >= 0) {
				path.Add(lastStep);
			}
			for (int i = node; i > 0; i = parents[i]) {
				path.Add(closedSteps[i]);
			}
			path.Reverse();
			byte[] st = (byte[]) pos.Clone();
			int first = solution.Count, actions = 0;
			AutoPlay(st, solution);
			foreach (int step in path) {
				ApplyStep(st, step, solution);
			}
			for (int i = first; i < solution.Count; i++) {
				actions += solution[i].type == Action.Type.DRAW ? solution[i].NumCards + (solution[i].From == NO_MOVE ? 0 : 1) : 1;
			}
			return actions == MinimumMovesLeft(pos) ? SolveResult.SolvedMinimal : SolveResult.SolvedMayNotBeMinimal;
		}

		/// <summary>
		/// How far the position looks from a win: the lower bound, the cards still in the talon, and
		/// the face-down cards, weighing more in piles that hold more of them.
		/// </summary>
		int Score(byte[] st) {
			int score = MinimumMovesLeft(st) + st[TALON_SIZE];
			for (int p = 0; p < 7; p++) {
				score += (4 + st[DOWN + p]) * st[DOWN + p];
			}
			return score;
		}

		static bool Won(byte[] st) {
			return st[FOUND] + st[FOUND + 1] + st[FOUND + 2] + st[FOUND + 3] == 52;
		}

		/// <summary>
		/// Fills steps with every step from the position: from | to &lt;&lt; 4 | count &lt;&lt; 8, and
		/// for a talon card its place in the talon &lt;&lt; 16.
		/// </summary>
		void Steps(byte[] st) {
			steps.Clear();
			for (int i = 0; i < st[TALON_SIZE]; i++) {
				int before, draws;
				// In draw 1 every talon card stays within reach, so one moves only to its foundation or
				// to hold a card that is face up now.
				if (Route(st, i, out before, out draws) && (drawCount > 1 || Wanted(st, st[TALON + i]))) {
					AddSteps(st, st[TALON + i], Piles.WASTE, 1, false, i << 16);
				}
			}
			for (int p = 0; p < 7; p++) {
				for (int i = st[DOWN + p]; i < st[SIZE + p]; i++) {
					if (i == st[DOWN + p] || Wanted(st, st[TABLEAU + p * PILE + i - 1])) {
						AddSteps(st, st[TABLEAU + p * PILE + i], p + 1, st[SIZE + p] - i, i == 0, 0);
					}
				}
			}
			for (int suit = 0; suit < 4; suit++) {
				int card = suit << 4 | st[FOUND + suit];
				if (st[FOUND + suit] > 0 && !Safe(st, card) && Wanted(st, card)) {
					AddSteps(st, card, Piles.FOUNDATION1C + suit, 1, false, 0);
				}
			}
		}

		/// <summary>
		/// Whether the card could be used on top of a pile: it can go to its foundation, or a card that
		/// fits on it lies face up somewhere. Parts of runs move only to leave such a card on top.
		/// </summary>
		static bool Wanted(byte[] st, int card) {
			if (st[FOUND + (card >> 4)] == (card & 15) - 1) {
				return true;
			}
			for (int other = (card >> 4 & 1) ^ 1; other < 4; other += 2) {
				int fits = other << 4 | (card & 15) - 1;
				if (st[FOUND + other] == (card & 15) - 1 || Array.IndexOf(st, (byte) fits, TALON, st[TALON_SIZE]) >= 0) {
					return true;
				}
				for (int p = 0; p < 7; p++) {
					if (Array.IndexOf(st, (byte) fits, TABLEAU + p * PILE + st[DOWN + p], st[SIZE + p] - st[DOWN + p]) >= 0) {
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Adds the moves of card (with count - 1 cards on it) from pile from: to its foundation when
		/// alone, and to every tableau pile that takes it (a king at the bottom of a pile not to an
		/// empty one).
		/// </summary>
		void AddSteps(byte[] st, int card, int from, int count, bool atBottom, int extra) {
			if (count == 1 && from < Piles.FOUNDATION1C && st[FOUND + (card >> 4)] == (card & 15) - 1) {
				steps.Add(from | (Piles.FOUNDATION1C + (card >> 4)) << 4 | 1 << 8 | extra);
			}
			for (int q = 0; q < 7; q++) {
				int size = st[SIZE + q], top = st[TABLEAU + q * PILE + size - 1 + (size == 0 ? 1 : 0)];
				if (q + 1 != from && (size == 0 ? (card & 15) == 13 && !atBottom : (top & 15) == (card & 15) + 1 && ((top ^ card) & 16) != 0)) {
					steps.Add(from | (q + 1) << 4 | count << 8 | extra);
				}
			}
		}

		/// <summary>
		/// Plays a step and the foundation moves that follow by themselves, adding their actions to
		/// emit (when not null); returns the number of draws, recycles and moves of the step.
		/// </summary>
		int ApplyStep(byte[] st, int step, List<Action> emit) {
			int from = step & 15, to = step >> 4 & 15, count = step >> 8 & 255, draws = 0, cost = 1;
			if (from == Piles.WASTE) {
				int i = step >> 16, before;
				Route(st, i, out before, out draws);
				if (before > 0 && emit != null) {
					emit.Add(new Action(Action.Type.DRAW, before, NO_MOVE, NO_MOVE));
				}
				if (before >= 0 && emit != null) {
					emit.Add(new Action(Action.Type.NEW, 1, Piles.WASTE, Piles.STOCK));
				}
				st[WASTE_SIZE] = (byte) (i + 1);
				cost += draws + (before >= 0 ? before + 1 : 0);
			}
			Play(st, from, to, count);
			if (emit != null) {
				emit.Add(draws > 0 ? new Action(Action.Type.DRAW, draws, from, to) : new Action(Action.Type.MOVE, count, from, to));
			}
			AutoPlay(st, emit);
			return cost;
		}

		/// <summary>
		/// The draws that bring talon card i to the waste's top: draws, after a recycle that follows
		/// before draws when before is not negative. False when no sequence of draws shows it.
		/// </summary>
		bool Route(byte[] st, int i, out int before, out int draws) {
			int n = st[TALON_SIZE], w = st[WASTE_SIZE], d = drawCount;
			before = -1;
			draws = (i + 1 - w + d - 1) / d;
			if (i + 1 >= w && ((i + 1 - w) % d == 0 || i + 1 == n)) {
				return true;
			}
			before = (n - w + d - 1) / d;
			draws = (i + d) / d;
			return (i + 1) % d == 0 || i + 1 == n;
		}

		/// <summary>
		/// Moves to the foundations the tableau tops (and in draw 1 the waste's top) that no card could
		/// ever need to be put on; every card once the talon is empty and all cards are face up.
		/// </summary>
		void AutoPlay(byte[] st, List<Action> emit) {
			for (bool again = true; again; ) {
				again = false;
				bool allUp = st[TALON_SIZE] == 0;
				for (int p = 0; p < 7; p++) {
					allUp &= st[DOWN + p] == 0;
				}
				for (int p = 0; p <= 7; p++) {
					int from = p < 7 ? p + 1 : Piles.WASTE;
					int size = p < 7 ? st[SIZE + p] : drawCount == 1 ? st[WASTE_SIZE] : 0;
					int card = p < 7 ? st[TABLEAU + p * PILE + size - 1] : st[TALON + size - 1];
					if (size > 0 && st[FOUND + (card >> 4)] == (card & 15) - 1 && (allUp || Safe(st, card))) {
						Play(st, from, Piles.FOUNDATION1C + (card >> 4), 1);
						if (emit != null) {
							emit.Add(new Action(Action.Type.MOVE, 1, from, Piles.FOUNDATION1C + (card >> 4)));
						}
						again = true;
					}
				}
			}
		}

		/// <summary>
		/// True when both cards of the other colour one value lower are on the foundations, so no card
		/// could ever need to be put on this one.
		/// </summary>
		static bool Safe(byte[] st, int card) {
			int other = (card >> 4 & 1) ^ 1;
			return (card & 15) <= 2 || (st[FOUND + other] >= (card & 15) - 1 && st[FOUND + other + 2] >= (card & 15) - 1);
		}

		/// <summary>
		/// A 64-bit hash of the position that does not change when tableau piles change places.
		/// </summary>
		static ulong Hash(byte[] st) {
			ulong hash = 0, talon = st[WASTE_SIZE] + 1UL;
			for (int p = 0; p < 7; p++) {
				ulong pile = st[DOWN + p] + 1UL;
				for (int i = 0; i < st[SIZE + p]; i++) {
					pile = pile * 1099511628211UL + st[TABLEAU + p * PILE + i];
				}
				hash += Mix(pile);
			}
			for (int i = 0; i < st[TALON_SIZE]; i++) {
				talon = talon * 1099511628211UL + st[TALON + i];
			}
			return hash + Mix(talon ^ 0x9E3779B97F4A7C15UL);
		}

		static ulong Mix(ulong h) {
			h = (h ^ h >> 33) * 0xFF51AFD7ED558CCDUL;
			h = (h ^ h >> 33) * 0xC4CEB9FE1A85EC53UL;
			return h ^ h >> 33;
		}

		/// <summary>
		/// Lower priority first; among equals the newer position, so the search goes deep.
		/// </summary>
		static bool Before(Open a, Open b) {
			return a.Priority < b.Priority || a.Priority == b.Priority && a.Order > b.Order;
		}
	}
}
