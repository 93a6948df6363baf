using System;
using System.Collections.Generic;
using System.Text;

namespace FreecellSolver {
	public enum Area {
		Cascade,
		SwapCell,
		Foundation
	}

	/// <summary>
	/// A place on the table. Index is the pile index for a cascade, and the id of the moved card for
	/// a free cell or a foundation. PopCount is kept for the caller; moves take their count from Move.
	/// </summary>
	public class Location {
		public Area Area;
		public int Index;
		public int PopCount;

		public Location(Area area, int index, int popCount = 0) {
			Area = area;
			Index = index;
			PopCount = popCount;
		}
	}

	/// <summary>
	/// Count cards from From to To; more than one only between cascades.
	/// </summary>
	public class Move {
		public Location From;
		public Location To;
		public int Count;

		public Move(Location from, Location to, int count) {
			From = from;
			To = to;
			Count = count;
		}
	}

	/// <summary>
	/// One pile's card ids from the top card (Cards[0], the one that can move) down to the bottom.
	/// </summary>
	public class Cascade {
		public List<int> Cards = new List<int>();
	}

	public static class GameStateGenerator {
		// The deal generator's card order is rank by rank in clubs, diamonds, hearts, spades; these
		// are those suits' indices in CardUtil's order.
		static readonly int[] DealSuits = { 3, 2, 0, 1 };

		/// <summary>
		/// The classic numbered deals: a linear congruential generator seeded with the game number
		/// picks each next card from the cards left, dealing row by row across the eight piles.
		/// </summary>
		public static GameState GenerateGameState(int gameNumber) {
			int[] deck = new int[52];
			for (int i = 0; i < 52; i++) {
				deck[i] = i;
			}
			List<byte>[] piles = new List<byte>[8];
			for (int c = 0; c < 8; c++) {
				piles[c] = new List<byte>();
			}
			uint seed = (uint)gameNumber;
			for (int i = 0, left = 52; i < 52; i++) {
				seed = (seed * 214013 + 2531011) & 0x7fffffff;
				int j = (int)((seed >> 16) % left);
				piles[i % 8].Add((byte)(DealSuits[deck[j] % 4] * 13 + deck[j] / 4 + 1));
				deck[j] = deck[--left];
			}
			byte[][] cols = new byte[8][];
			for (int c = 0; c < 8; c++) {
				cols[c] = piles[c].ToArray();
			}
			return new GameState(cols, new byte[4], new byte[4]);
		}
	}

	/// <summary>
	/// A position: eight piles, four free cells and four foundations. States are never changed once
	/// made; a move gives a child state that shares the piles it leaves alone. Every child has the
	/// cards that are safe to play already put on the foundations.
	/// </summary>
	public class GameState {
		internal readonly byte[][] cols; // each pile from its bottom card to its top card
		internal readonly byte[] cells; // card ids, 0 for an empty cell
		internal readonly byte[] found; // how many cards each foundation holds, by suit

		internal GameState(byte[][] cols, byte[] cells, byte[] found) {
			this.cols = cols;
			this.cells = cells;
			this.found = found;
		}

		public List<Cascade> Cascades {
			get {
				List<Cascade> cascades = new List<Cascade>();
				foreach (byte[] col in cols) {
					Cascade cascade = new Cascade();
					for (int i = col.Length - 1; i >= 0; i--) {
						cascade.Cards.Add(col[i]);
					}
					cascades.Add(cascade);
				}
				return cascades;
			}
		}

		/// <summary>
		/// The top card id of each foundation (hearts, spades, diamonds, clubs), or 0 when empty.
		/// </summary>
		public List<int> Foundations {
			get {
				List<int> tops = new List<int>();
				for (int s = 0; s < 4; s++) {
					tops.Add(FoundationTop(s));
				}
				return tops;
			}
		}

		/// <summary>
		/// The card id in each free cell slot, or 0 when empty.
		/// </summary>
		public List<int> FreeCells {
			get {
				return new List<int>(Array.ConvertAll(cells, c => (int)c));
			}
		}

		/// <summary>
		/// Free cells and foundation tops on the first line, then the piles as columns, bottom cards
		/// in the first row.
		/// </summary>
		public string Description {
			get {
				StringBuilder text = new StringBuilder("FC");
				foreach (byte card in cells) {
					text.Append(' ').Append(CardUtil.Name(card));
				}
				text.Append("  F");
				for (int s = 0; s < 4; s++) {
					text.Append(' ').Append(CardUtil.Name(FoundationTop(s)));
				}
				for (int row = 0; ; row++) {
					string line = string.Empty;
					foreach (byte[] col in cols) {
						line += (row < col.Length ? CardUtil.Name(col[row]) : "  ") + " ";
					}
					if (line.Trim().Length == 0) {
						return text.ToString();
					}
					text.Append('\n').Append(line.TrimEnd());
				}
			}
		}

		/// <summary>
		/// The position after a move the player made, followed by the safe plays to the foundations.
		/// </summary>
		public GameState CreateChildState(Move move) {
			Location from = move.From;
			Location to = move.To;
			int source = from.Index;
			int card = from.Index;
			if (from.Area == Area.Cascade) {
				byte[] col = cols[source];
				card = col[col.Length - move.Count];
			} else if (from.Area == Area.SwapCell) {
				source = Array.IndexOf(cells, (byte)card);
			} else {
				source = CardUtil.Suit(card);
			}
			int target = to.Area == Area.Cascade ? to.Index : to.Area == Area.Foundation ? CardUtil.Suit(card) : Array.IndexOf(cells, (byte)0);
			return Step(from.Area, source, to.Area, target, move.Count, null);
		}

		internal int FoundationTop(int suit) {
			return found[suit] == 0 ? 0 : suit * 13 + found[suit];
		}

		internal int Top(int c) {
			byte[] col = cols[c];
			return col.Length == 0 ? 0 : col[col.Length - 1];
		}

		internal int FreeCellCount() {
			return Array.FindAll(cells, c => c == 0).Length;
		}

		internal bool Won() {
			return found[0] + found[1] + found[2] + found[3] == 52;
		}

		/// <summary>
		/// Moves count cards. Source and target are pile indices, free cell slots or foundation suit
		/// indices. When actions is given, the steps a player takes are added to it, each followed by
		/// its safe plays: a player drags at most one card more than there are free cells, so a larger
		/// run goes half to an empty pile, the rest to its target, then the first half on top.
		/// </summary>
		internal GameState Step(Area fromArea, int from, Area toArea, int to, int count, List<SolverAction> actions) {
			for (int spare = 0; actions != null && toArea == Area.Cascade && count > FreeCellCount() + 1 && spare < 8; spare++) {
				if (cols[spare].Length == 0 && spare != to) {
					GameState half = Step(fromArea, from, toArea, spare, count / 2, actions).Step(fromArea, from, toArea, to, count - count / 2, actions);
					int left = half.cols[spare].Length;
					return left == 0 ? half : half.Step(Area.Cascade, spare, Area.Cascade, to, left, actions);
				}
			}
			GameState s = new GameState((byte[][])cols.Clone(), (byte[])cells.Clone(), (byte[])found.Clone());
			byte[] moved;
			if (fromArea == Area.Cascade) {
				byte[] col = cols[from];
				moved = Slice(col, col.Length - count, count);
				s.cols[from] = Slice(col, 0, col.Length - count);
			} else if (fromArea == Area.SwapCell) {
				moved = new byte[] { cells[from] };
				s.cells[from] = 0;
			} else {
				moved = new byte[] { (byte)FoundationTop(from) };
				s.found[from]--;
			}
			if (toArea == Area.Cascade) {
				byte[] col = new byte[cols[to].Length + count];
				cols[to].CopyTo(col, 0);
				moved.CopyTo(col, cols[to].Length);
				s.cols[to] = col;
			} else if (toArea == Area.SwapCell) {
				s.cells[to] = moved[0];
			} else {
				s.found[to]++;
			}
			if (actions != null) {
				if (fromArea == Area.Cascade && toArea == Area.Cascade) {
					actions.Add(new SolverActionMoveBetweenCascades(from, to, count));
				} else if (fromArea == Area.Cascade && toArea == Area.SwapCell) {
					actions.Add(new SolverActionToFreeCell(from, to));
				} else {
					actions.Add(new SolverActionMoveBetweenAreas(fromArea, from, toArea, to, moved[0]));
				}
			}
			s.AutoPlay(actions);
			return s;
		}

		/// <summary>
		/// Puts on the foundations every top card that no other card could still need to be placed
		/// on: aces, twos, and cards whose two lower opposite-colour cards are already up.
		/// </summary>
		void AutoPlay(List<SolverAction> actions) {
			List<SolverActionMoveBetweenAreas> played = actions == null ? null : new List<SolverActionMoveBetweenAreas>();
			byte[][] piles = played == null ? null : (byte[][])cols.Clone();
			byte[] tops = played == null ? null : (byte[])found.Clone();
			for (bool more = true; more; ) {
				more = false;
				for (int i = 0; i < 12; i++) {
					int card = i < 8 ? Top(i) : cells[i - 8];
					int rank = CardUtil.Rank(card);
					int suit = CardUtil.Suit(card);
					if (card == 0 || found[suit] != rank - 1 || (rank > 2 && (found[(suit + 1) & 3] < rank - 1 || found[(suit + 3) & 3] < rank - 1))) {
						continue;
					}
					if (i < 8) {
						cols[i] = Slice(cols[i], 0, cols[i].Length - 1);
					} else {
						cells[i - 8] = 0;
					}
					found[suit]++;
					more = true;
					if (played != null) {
						played.Add(new SolverActionMoveBetweenAreas(i < 8 ? Area.Cascade : Area.SwapCell, i < 8 ? i : i - 8, Area.Foundation, suit, card));
					}
				}
			}
			if (played == null) {
				return;
			}
			// The table lists these cards suit by suit in foundation order, sorts the list by rank
			// with List.Sort, then goes over it again and again putting up each card that is free and
			// fits. Doing the same gives the order in which the table reports the moves.
			played.Sort((a, b) => a.Card.CompareTo(b.Card));
			played.Sort((a, b) => CardUtil.Rank(a.Card).CompareTo(CardUtil.Rank(b.Card)));
			while (played.Count > 0) {
				List<SolverActionMoveBetweenAreas> left = new List<SolverActionMoveBetweenAreas>();
				foreach (SolverActionMoveBetweenAreas move in played) {
					byte[] pile = move.SourceArea == Area.Cascade ? piles[move.From] : null;
					if (tops[move.To] == CardUtil.Rank(move.Card) - 1 && (pile == null || pile[pile.Length - 1] == move.Card)) {
						actions.Add(move);
						tops[move.To]++;
						if (pile != null) {
							piles[move.From] = Slice(pile, 0, pile.Length - 1);
						}
					} else {
						left.Add(move);
					}
				}
				played = left;
			}
		}

		static byte[] Slice(byte[] cards, int start, int count) {
			byte[] part = new byte[count];
			Array.Copy(cards, start, part, 0, count);
			return part;
		}

		/// <summary>
		/// A hash that is the same whatever order the piles or the free cells are in. The foundations
		/// follow from the cards left on the table.
		/// </summary>
		internal ulong Key() {
			ulong key = 0;
			foreach (byte[] col in cols) {
				ulong h = 14695981039346656037;
				foreach (byte card in col) {
					h = (h ^ card) * 1099511628211;
				}
				key += Mix(h);
			}
			foreach (byte card in cells) {
				key += Mix(card + 0x9e3779b97f4a7c15UL);
			}
			return key;
		}

		static ulong Mix(ulong x) {
			x = (x ^ (x >> 30)) * 0xbf58476d1ce4e5b9UL;
			x = (x ^ (x >> 27)) * 0x94d049bb133111ebUL;
			return x ^ (x >> 31);
		}
	}
}
