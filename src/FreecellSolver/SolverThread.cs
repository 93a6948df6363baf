using System;
using System.Collections.Generic;

namespace FreecellSolver {
	public enum SolverActionType {
		MOVE_AREAS,
		MOVE_CASCADES,
		TO_FREECELL
	}

	/// <summary>
	/// One step of a solution. From and To are pile indices, free cell slots (counted from the left,
	/// a card going to the first empty one) or foundation indices (hearts, spades, diamonds, clubs).
	/// </summary>
	public abstract class SolverAction {
		public SolverActionType Type;
		public Area SourceArea;
		public Area TargetArea;
		public int From;
		public int To;

		protected SolverAction(SolverActionType type, Area sourceArea, int from, Area targetArea, int to) {
			Type = type;
			SourceArea = sourceArea;
			From = from;
			TargetArea = targetArea;
			To = to;
		}
	}

	/// <summary>
	/// One card to a foundation, or from a free cell to a pile.
	/// </summary>
	public class SolverActionMoveBetweenAreas : SolverAction {
		public int Card;

		public SolverActionMoveBetweenAreas(Area sourceArea, int from, Area targetArea, int to, int card) : base(SolverActionType.MOVE_AREAS, sourceArea, from, targetArea, to) {
			Card = card;
		}
	}

	public class SolverActionMoveBetweenCascades : SolverAction {
		public int NumCards;

		public SolverActionMoveBetweenCascades(int from, int to, int numCards) : base(SolverActionType.MOVE_CASCADES, Area.Cascade, from, Area.Cascade, to) {
			NumCards = numCards;
		}
	}

	/// <summary>
	/// The top card of a pile to the first empty free cell.
	/// </summary>
	public class SolverActionToFreeCell : SolverAction {
		public int CascadeIndex;

		public SolverActionToFreeCell(int cascadeIndex, int cell) : base(SolverActionType.TO_FREECELL, Area.Cascade, cascadeIndex, Area.SwapCell, cell) {
			CascadeIndex = cascadeIndex;
		}
	}

	/// <summary>
	/// Searches for a win from a position, best position first, keeping no more than bound hundred
	/// positions (SLFreecell's 1000 allows 100,000). Solve is meant to run on its own thread: Solved
	/// turns true once it ends, with the winning line in SolverActions, or null when none was found.
	/// </summary>
	public class SolverThread {
		public volatile bool Solved;
		public List<SolverAction> SolverActions;

		GameState start;
		int bound;
		HashSet<ulong> seen = new HashSet<ulong>();
		SolverHeap<Node> heap = new SolverHeap<Node>(Before);
		int made;
		Node win;

		class Node {
			public GameState State;
			public Node Parent;
			public Area FromArea, ToArea;
			public int From, To, Count, Depth, Score, Order;
		}

		public SolverThread(GameState gameState, int bound) {
			start = gameState;
			this.bound = bound;
		}

		public void Solve() {
			try {
				SolverActions = Search();
			} finally {
				Solved = true;
			}
		}

		List<SolverAction> Search() {
			Node root = new Node();
			root.State = start;
			seen.Add(start.Key());
			if (start.Won()) {
				win = root;
			}
			heap.Push(root);
			while (win == null && heap.Count > 0 && made < bound * 100L) {
				Expand(heap.Pop());
			}
			if (win == null) {
				return null;
			}
			List<Node> line = new List<Node>();
			for (Node node = win; node.Parent != null; node = node.Parent) {
				line.Insert(0, node);
			}
			List<SolverAction> actions = new List<SolverAction>();
			GameState state = start;
			foreach (Node node in line) {
				state = state.Step(node.FromArea, node.From, node.ToArea, node.To, node.Count, actions);
			}
			return actions;
		}

		void Expand(Node node) {
			GameState s = node.State;
			int free = s.FreeCellCount();
			int freeCell = Array.IndexOf(s.cells, (byte)0);
			int emptyPiles = 0;
			int firstEmpty = -1;
			for (int c = 7; c >= 0; c--) {
				if (s.cols[c].Length == 0) {
					emptyPiles++;
					firstEmpty = c;
				}
			}
			for (int i = 0; i < 4; i++) {
				int card = s.cells[i];
				if (card == 0) {
					continue;
				}
				if (s.found[CardUtil.Suit(card)] == CardUtil.Rank(card) - 1) {
					Add(node, Area.SwapCell, i, Area.Foundation, CardUtil.Suit(card), 1);
				}
				for (int d = 0; d < 8; d++) {
					if (s.cols[d].Length == 0 ? d == firstEmpty : Fits(card, s.Top(d))) {
						Add(node, Area.SwapCell, i, Area.Cascade, d, 1);
					}
				}
			}
			for (int c = 0; c < 8; c++) {
				byte[] col = s.cols[c];
				if (col.Length == 0) {
					continue;
				}
				int top = col[col.Length - 1];
				if (s.found[CardUtil.Suit(top)] == CardUtil.Rank(top) - 1) {
					Add(node, Area.Cascade, c, Area.Foundation, CardUtil.Suit(top), 1);
				}
				int run = 1;
				while (run < col.Length && Fits(col[col.Length - run], col[col.Length - run - 1])) {
					run++;
				}
				for (int d = 0; d < 8; d++) {
					if (d == c) {
						continue;
					}
					int target = s.Top(d);
					if (target == 0) {
						// Any empty pile will do, and a whole pile gains nothing by moving to one.
						int count = Math.Min(run, (free + 1) << (emptyPiles - 1));
						if (d == firstEmpty && count < col.Length) {
							Add(node, Area.Cascade, c, Area.Cascade, d, count);
						}
					} else {
						int count = CardUtil.Rank(target) - CardUtil.Rank(top);
						if (count >= 1 && count <= run && count <= (free + 1) << emptyPiles && Fits(col[col.Length - count], target)) {
							Add(node, Area.Cascade, c, Area.Cascade, d, count);
						}
					}
				}
				if (freeCell >= 0) {
					Add(node, Area.Cascade, c, Area.SwapCell, freeCell, 1);
				}
			}
		}

		static bool Fits(int card, int onto) {
			return CardUtil.Rank(onto) == CardUtil.Rank(card) + 1 && ((CardUtil.Suit(card) ^ CardUtil.Suit(onto)) & 1) == 1;
		}

		void Add(Node parent, Area fromArea, int from, Area toArea, int to, int count) {
			GameState state = parent.State.Step(fromArea, from, toArea, to, count, null);
			if (!seen.Add(state.Key())) {
				return;
			}
			Node node = new Node();
			node.State = state;
			node.Parent = parent;
			node.FromArea = fromArea;
			node.From = from;
			node.ToArea = toArea;
			node.To = to;
			node.Count = count;
			node.Depth = parent.Depth + 1;
			node.Score = Score(state) + node.Depth;
			node.Order = ++made;
			if (state.Won()) {
				win = node;
			}
			heap.Push(node);
		}

		/// <summary>
		/// Lower is better: cards still to go up, how deep the next card of each suit lies, cards
		/// out of sequence on top of lower cards, filled free cells, and fewer empty piles. The
		/// search adds the number of moves made, so that of two equal positions the nearer is first.
		/// </summary>
		static int Score(GameState s) {
			int score = 0;
			for (int suit = 0; suit < 4; suit++) {
				score += 3 * (13 - s.found[suit]);
			}
			for (int c = 0; c < 8; c++) {
				byte[] col = s.cols[c];
				int lowest = 14;
				for (int i = 0; i < col.Length; i++) {
					int rank = CardUtil.Rank(col[i]);
					if (rank > lowest && !Fits(col[i], col[i - 1])) {
						score += 2;
					}
					lowest = Math.Min(lowest, rank);
					if (s.found[CardUtil.Suit(col[i])] == rank - 1) {
						score += col.Length - 1 - i;
					}
				}
				if (col.Length == 0) {
					score -= 3;
				}
			}
			foreach (byte card in s.cells) {
				score += card == 0 ? 0 : 1;
			}
			return score;
		}

		static bool Before(Node a, Node b) {
			return a.Score != b.Score ? a.Score < b.Score : a.Order > b.Order;
		}
	}
}
