/*
 * Holds shared static values: theme scene paths with matching translation keys, card dimensions,
 * rank symbols, header names, game mode and difficulty strings, and animation speeds. It also has
 * time helpers, sigmoid easing, and a pair of methods that write a deck order to a string and
 * restore it.
 */
using System.Collections.Generic;
using SCG = System.Collections.Generic;
using UnityEngine;

public class USConstants : MonoBehaviour {

    /// <summary>
    /// Parallel to THEME_I18N_NAMES, 8 entries each; index 0 has no scene and pairs with
    /// "theme.random".
    /// </summary>
    public static string[] THEME_SCENES = new string[]{
        null,
        "Themes/Pond/Pond",
        "Themes/Spooky/Spooky",
        "Themes/Alien/Aliens",
        "Themes/Candy/Candy",
        "Themes/Retro/Retro",
        "Themes/Pirates/Pirates",
        "Themes/Plain/Plain"
    };
	public static string[] THEME_I18N_NAMES = new string[]{
        "theme.random",
        "theme.pond",
        "theme.spooky",
        "theme.aliens",
        "theme.candy",
        "theme.retro",
        "theme.pirates",
        "theme.plain"
    };

    public static float CARD_HEIGHT = 889;
    public static float CARD_WIDTH = 635;
    /// <summary>
    /// 889 / 635, about 1.4, height over width.
    /// </summary>
    public static float CARD_ASPECT_RATIO = CARD_HEIGHT / CARD_WIDTH;
    public static float CARD_THICKNESS = 0.002f;

    /// <summary>
    /// Thirteen rank labels from ace to king.
    /// </summary>
    public static string[] USSymbol = {"A", "2", "3", "4", "5", "6", "7", "8", "9", "10", "J", "Q", "K"};

    public static string HTTP_HEADER_CLIENT_TOKEN = "X-Client-Token";
    public static string HTTP_HEADER_ERROR = "X-Error";

    public static string CALL_TO_ACTION_PLAY_STORE_REVIEW = "PLAY_STORE_REVIEW";
    public static string CALL_TO_ACTION_INVITE_FB_FRIENDS = "FB_ANDROID_APP_INVITE";

    public static readonly string EASY = "easy";
    public static readonly string INTERMEDIATE = "intermediate";
    public static readonly string HARD = "hard";

    public static readonly string KLONDIKE = "Klondike";
    public static readonly string FREECELL = "Freecell";
    public static readonly string CARD_MATCH = "CardMatch";
    public static readonly string SPIDER = "Spider";
    public static readonly string POKER_HAND = "PokerHand";

    public static readonly string STATS_GAMES_WON = "StatsGamesWon";

    public static readonly string RATED_GAME = "RatedGame";
    public static readonly int RATE_GAME_THRESHOLD = 2;

    public static readonly float NORMAL_LERP_SPEED = 0.4f;
    public static readonly float MEDIUM_LERP_SPEED = 0.3f;
    public static readonly float FAST_LERP_SPEED = 0.15f;

    public static readonly float NORMAL_DRAW_SPEED = 0.2f;
    public static readonly float FAST_DRAW_SPEED = 0.1f;
    public static readonly float NORMAL_DEAL_SPEED = 0.15f;
    public static readonly float FAST_DEAL_SPEED = 0.1f;
    public static readonly float NORMAL_TO_ROTATOR_SPEED = 0.5f;

    public static int secondsSinceEpoch{
        get {
            // Subtracting DateTimes ignores Kind, so this is UTC time since 1970 in whole seconds,
            // truncated to int.
            System.TimeSpan diff = System.DateTime.UtcNow - new System.DateTime(1970, 1, 1);
            return (int)diff.TotalSeconds;
        }
    }

    public static long millisSinceEpoch{
        get {
            return (long) (System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalMilliseconds;
        }
    }

    public static float Sigmoid(float x) {
        return 1 / (float) (1 + System.Math.Exp(-x));
    }

    /// <summary>
    /// center is half the span; x = center gives offset 0 and 0.5, x = 0 gives about 0.73, x =
    /// 2·center about 0.27, so the curve falls as x rises; min enters only through center.
    /// </summary>
    public static float Sigmoid(float x, float min, float max) {
        float center = (max - min) / 2;
        float scaled = x / center;
        float offset = scaled - 1;
        return 1 / (float) (1 + System.Math.Exp(offset));
    }

    /// <summary>
    /// t is scaled by max before the sigmoid; with min 0, t = 0.5 gives 0.5 and t = 1 about 0.27.
    /// </summary>
    public static float Slerp (float min, float max, float t) {
        return Sigmoid(t * max, min, max);
    }

    /// <summary>
    /// Each card becomes "face:value" using the enum integers, joined by commas; a card with face 2
    /// and value 13 gives "2:13".
    /// </summary>
    public static string ShuffleToString(SCG.List<USAnimatableCard> cards) {
        string s = string.Empty;
        bool first = true;
        foreach (USAnimatableCard card in cards) {
            if (!first) {
                s += ",";
            }
            s += ((int) card.card.face) + ":" + ((int) card.card.value);
            first = false;
        }
        return s;
    }

    /// <summary>
    /// Reverses ShuffleToString and reorders the list in place. A count mismatch throws, and a key
    /// with no matching card makes the dictionary indexer throw KeyNotFoundException. If two cards
    /// share a key, only the last one is kept.
    /// </summary>
    public static void SortByShuffle(SCG.List<USAnimatableCard> cards, string shuffle) {
        string[] cardKeys = shuffle.Split(new char[] { ',' });
        if (cardKeys.Length != cards.Count){
            throw new System.Exception("Deck has " + cards.Count + " cards, but shuffle has " + cardKeys.Length);
        }

        SCG.Dictionary<string, USAnimatableCard> cardDictionary = new SCG.Dictionary<string, USAnimatableCard>();

        foreach (USAnimatableCard card in cards) {
            cardDictionary[(int)card.Suit + ":" + (int)card.Rank] = card;
        }
        SCG.List<USAnimatableCard> newCards = new SCG.List<USAnimatableCard>();
        foreach (string s in cardKeys) {
            newCards.Add(cardDictionary[s]);
        }
        cards.Clear();
        cards.AddRange(newCards);
    }
}
