namespace FreecellSolver {
	/// <summary>
	/// A card as the table reads it from a solver id; rank runs from Ace = 1 to King = 13.
	/// </summary>
	public class Card {
		public int rank;

		public Card(int rank) {
			this.rank = rank;
		}
	}

	/// <summary>
	/// Card ids run from 1 to 52: suit index * 13 + rank, with the suits in foundation order
	/// hearts, spades, diamonds, clubs (0 to 3), so odd suit indices are black. 0 means no card.
	/// </summary>
	public static class CardUtil {
		const string Suits = "hsdc";
		const string Ranks = "A23456789TJQK";

		/// <summary>
		/// Reads a suit letter (h, c, s or d) followed by a rank letter (A, 2..9, T, J, Q, K), e.g. "hT".
		/// </summary>
		public static int ParseCard(string text) {
			return Suits.IndexOf(char.ToLowerInvariant(text[0])) * 13 + Ranks.IndexOf(char.ToUpperInvariant(text[1])) + 1;
		}

		public static Card GetCard(int id) {
			return new Card(Rank(id));
		}

		internal static int Rank(int id) {
			return (id - 1) % 13 + 1;
		}

		internal static int Suit(int id) {
			return (id - 1) / 13;
		}

		/// <summary>
		/// Two letters for the text picture: rank then suit, e.g. "TD".
		/// </summary>
		internal static string Name(int id) {
			return id == 0 ? ".." : Ranks[Rank(id) - 1] + Suits.Substring(Suit(id), 1).ToUpperInvariant();
		}
	}
}
