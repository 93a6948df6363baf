using System;
using System.Collections.Generic;
using System.Text;

namespace KlondikeSolver {
	/// <summary>
	/// A Klondike position that follows the table card move by card move, and searches it for a win
	/// (Solitaire.Search.cs). The position is one byte array, so the search copies it cheaply. A card is
	/// a byte: the suit digit in the high nibble, the value (ace 1 to king 13) in the low one; odd suit
	/// digits (diamonds, hearts) are red.
	/// </summary>
	public partial class Solitaire {
		/// <summary>
		/// One step of a solution. DRAW draws NumCards times (up to the draw count of cards each), then
		/// moves the waste's top card From WASTE To a pile, or nothing when From is NO_MOVE. NEW turns the
		/// waste over into the stock. MOVE moves NumCards cards From To.
		/// </summary>
		public class Action {
			public enum Type {
				NEW,
				DRAW,
				MOVE
			}

			public Type type;
			public int NumCards;
			public int From;
			public int To;

			public Action(Type type, int numCards, int from, int to) {
				this.type = type;
				NumCards = numCards;
				From = from;
				To = to;
			}
		}

		// A position: the foundation's value per suit; per tableau pile its size and face-down count;
		// the talon's size and how many of its cards are in the waste; the talon (waste bottom to top,
		// then the stock in drawing order); the tableau piles bottom to top.
		const int FOUND = 0, SIZE = 4, DOWN = 11, TALON_SIZE = 18, WASTE_SIZE = 19, TALON = 20, TABLEAU = 44, PILE = 19;
		const int LENGTH = TABLEAU + 7 * PILE;
		internal const int NO_MOVE = 99;

		byte[] deck = new byte[52];
		byte[] pos = new byte[LENGTH];
		int drawCount = 1;
		// MakeMove's records for UndoMove: from, to, count and whether a card turned over.
		List<int> history = new List<int>();

		public void SetDrawCount(int drawCount) {
			this.drawCount = drawCount;
		}

		/// <summary>
		/// Reads ShuffleToKlondikeSolverString's deck: three characters a card, the two-digit value
		/// then the suit digit, in dealing order.
		/// </summary>
		public void LoadSolitaire(string cards) {
			for (int i = 0; i < 52; i++) {
				deck[i] = (byte) ((cards[i * 3 + 2] - '0') << 4 | int.Parse(cards.Substring(i * 3, 2)));
			}
		}

		/// <summary>
		/// Deals as SLStandardGame.Deal does: row i gives one card to each of piles i to 6, the last
		/// card of each pile face up; the other 24 cards form the stock, card 28 drawn first.
		/// </summary>
		public void ResetGame() {
			Array.Clear(pos, 0, LENGTH);
			int k = 0;
			for (int row = 0; row < 7; row++) {
				for (int p = row; p < 7; p++) {
					pos[TABLEAU + p * PILE + row] = deck[k++];
				}
			}
			for (int p = 0; p < 7; p++) {
				pos[SIZE + p] = (byte) (p + 1);
				pos[DOWN + p] = (byte) p;
			}
			pos[TALON_SIZE] = 24;
			Array.Copy(deck, 28, pos, TALON, 24);
			history.Clear();
		}

		public void ResetGame(int drawCount) {
			SetDrawCount(drawCount);
			ResetGame();
		}

		/// <summary>
		/// Plays one card move of the table; a tableau card left on top face down turns over.
		/// </summary>
		public void MakeMove(Move move) {
			int turned = Play(pos, move.From, move.To, move.Count);
			history.Add(move.From | move.To << 8 | move.Count << 16 | turned << 24);
		}

		/// <summary>
		/// Takes back the last MakeMove, turning its turned-over card down again.
		/// </summary>
		public void UndoMove() {
			int record = history[history.Count - 1];
			history.RemoveAt(history.Count - 1);
			int from = record & 255;
			if (record >> 24 != 0) {
				pos[DOWN + from - 1]++;
			}
			Transfer(pos, record >> 8 & 255, from, record >> 16 & 255);
		}

		/// <summary>
		/// Moves the cards and turns over the tableau card they uncover; returns 1 when one turned.
		/// </summary>
		static int Play(byte[] st, int from, int to, int count) {
			Transfer(st, from, to, count);
			int p = from - 1;
			if (from <= 7 && st[SIZE + p] > 0 && st[DOWN + p] == st[SIZE + p]) {
				st[DOWN + p]--;
				return 1;
			}
			return 0;
		}

		static void Transfer(byte[] st, int from, int to, int count) {
			if (from == Piles.STOCK || to == Piles.STOCK) {
				// A draw or a recycle of one card only moves the border between waste and stock: the
				// waste's top card goes onto the stock as the next one drawn.
				st[WASTE_SIZE] = (byte) (st[WASTE_SIZE] + (from == Piles.STOCK ? count : -count));
			} else if (from <= 7 && to <= 7) {
				Array.Copy(st, TABLEAU + (from - 1) * PILE + st[SIZE + from - 1] - count, st, TABLEAU + (to - 1) * PILE + st[SIZE + to - 1], count);
				st[SIZE + from - 1] -= (byte) count;
				st[SIZE + to - 1] += (byte) count;
			} else {
				Put(st, to, Take(st, from));
			}
		}

		static byte Take(byte[] st, int pile) {
			int n = st[TALON_SIZE], w = st[WASTE_SIZE];
			if (pile <= 7) {
				return st[TABLEAU + (pile - 1) * PILE + --st[SIZE + pile - 1]];
			} else if (pile == Piles.WASTE) {
				byte card = st[TALON + w - 1];
				Array.Copy(st, TALON + w, st, TALON + w - 1, n - w);
				st[TALON_SIZE]--;
				st[WASTE_SIZE]--;
				return card;
			}
			int suit = pile - Piles.FOUNDATION1C;
			return (byte) (suit << 4 | st[FOUND + suit]--);
		}

		static void Put(byte[] st, int pile, byte card) {
			int n = st[TALON_SIZE], w = st[WASTE_SIZE];
			if (pile <= 7) {
				st[TABLEAU + (pile - 1) * PILE + st[SIZE + pile - 1]++] = card;
			} else if (pile == Piles.WASTE) {
				Array.Copy(st, TALON + w, st, TALON + w + 1, n - w);
				st[TALON + w] = card;
				st[TALON_SIZE]++;
				st[WASTE_SIZE]++;
			} else {
				st[FOUND + (card >> 4)]++;
			}
		}

		/// <summary>
		/// A lower bound of the moves to win: one per card off the foundations, the draws that empty
		/// the stock, and one more for each tableau card lying above a lower card of its own suit.
		/// </summary>
		public int MinimumMovesLeft() {
			return MinimumMovesLeft(pos);
		}

		int MinimumMovesLeft(byte[] st) {
			int moves = 52 + (st[TALON_SIZE] - st[WASTE_SIZE] + drawCount - 1) / drawCount;
			for (int suit = 0; suit < 4; suit++) {
				moves -= st[FOUND + suit];
			}
			for (int p = 0; p < 7; p++) {
				// The lowest value seen so far in the pile, four bits per suit.
				int lowest = 0xFFFF;
				for (int i = 0; i < st[SIZE + p]; i++) {
					int card = st[TABLEAU + p * PILE + i], shift = (card >> 4) * 4;
					if ((lowest >> shift & 15) < (card & 15)) {
						moves++;
					} else {
						lowest = lowest & ~(15 << shift) | (card & 15) << shift;
					}
				}
			}
			return moves;
		}

		/// <summary>
		/// The position as text: foundations, stock (in drawing order) and waste (bottom to top),
		/// then each tableau pile bottom to top; face-down cards are in brackets.
		/// </summary>
		public string GameDiagram() {
			StringBuilder text = new StringBuilder("Draw " + drawCount + "  Foundations:");
			for (int suit = 0; suit < 4; suit++) {
				text.Append(' ').Append(pos[FOUND + suit] == 0 ? "--" : Name(suit << 4 | pos[FOUND + suit]));
			}
			text.Append("\nStock:");
			for (int i = pos[WASTE_SIZE]; i < pos[TALON_SIZE]; i++) {
				text.Append(" [").Append(Name(pos[TALON + i])).Append(']');
			}
			text.Append("\nWaste:");
			for (int i = 0; i < pos[WASTE_SIZE]; i++) {
				text.Append(' ').Append(Name(pos[TALON + i]));
			}
			for (int p = 0; p < 7; p++) {
				text.Append('\n').Append(p + 1).Append(':');
				for (int i = 0; i < pos[SIZE + p]; i++) {
					string name = Name(pos[TABLEAU + p * PILE + i]);
					text.Append(' ').Append(i < pos[DOWN + p] ? "[" + name + "]" : name);
				}
			}
			return text.ToString();
		}

		static string Name(int card) {
			return "A23456789TJQK"[(card & 15) - 1].ToString().Replace("T", "10") + "CDSH"[card >> 4];
		}
	}
}
