namespace KlondikeSolver {
	/// <summary>
	/// Pile ids shared with the table (USDynamicContainer.klondikeSolverId). The tableau piles are 1 to 7,
	/// and the foundation of suit digit s (USFace: Club 0, Diamond 1, Spade 2, Heart 3) is FOUNDATION1C + s.
	/// </summary>
	public static class Piles {
		public const int STOCK = 8;
		public const int WASTE = 9;
		public const int FOUNDATION1C = 10;
		public const int FOUNDATION2D = 11;
		public const int FOUNDATION3S = 12;
		public const int FOUNDATION4H = 13;
	}

	/// <summary>
	/// One card move as the table reports it: Count cards from pile From to pile To. A draw is one
	/// STOCK to WASTE move per card, a recycle one WASTE to STOCK move per card. Extra is 1 when the
	/// move turned a tableau card over; the solver turns cards over by itself and does not need it.
	/// </summary>
	public struct Move {
		public byte From;
		public byte To;
		public byte Extra;
		public byte Count;
	}

	public enum SolveResult {
		Impossible,
		CouldNotComplete,
		SolvedMayNotBeMinimal,
		SolvedMinimal
	}

	public enum SolverActionType {
		RECYCLE,
		DRAW,
		MOVE
	}
}
