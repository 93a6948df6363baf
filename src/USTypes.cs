/// <summary>
/// Card suits. The int value is the suit digit of the Klondike solver's deck string, so the order
/// follows its foundations (FOUNDATION1C, 2D, 3S, 4H).
/// </summary>
public enum USFace {
	Club,
	Diamond,
	Spade,
	Heart
}

public enum USColor {
	Red,
	Black
}

/// <summary>
/// Card ranks, Ace = 1 up to King = 13.
/// </summary>
public enum USValue {
	Ace = 1,
	Two,
	Three,
	Four,
	Five,
	Six,
	Seven,
	Eight,
	Nine,
	Ten,
	Jack,
	Queen,
	King
}

public enum GameMode {
	KLONDIKE,
	FREECELL,
	CARD_MATCH,
	SPIDER,
	POKER_HAND
}

/// <summary>
/// Indices of USConstants.THEME_SCENES; 0 picks a random theme.
/// </summary>
public enum Theme {
	RANDOM,
	POND,
	SPOOKY,
	ALIEN,
	CANDY,
	RETRO,
	PIRATES,
	PLAIN
}

/// <summary>
/// Poker hand ranks, weakest first, so comparing the enum values orders the hands.
/// </summary>
public enum SLPokerHandRank {
	ONE_UP,
	ONE_PAIR,
	TWO_PAIR,
	THREE_OF_A_KIND,
	STRAIGHT,
	FLUSH,
	FULL_HOUSE,
	FOUR_OF_A_KIND,
	STRAIGHT_FLUSH,
	ROYAL_FLUSH
}
