/*
 * Sorts a list of cards into a poker hand and breaks ties between two hands. Each PokerHandRank
 * subclass tests one hand type. Matches copies and sorts the cards, and the subclass's DoMatch
 * then fills match with the cards that form the hand and remainder with the rest. SLPokerRanking
 * builds a new test object on every property read, so state from one test does not carry into
 * another; the full house, straight flush and royal flush tests run such new tests internally.
 * CompareTo orders hands by the rank field first and falls back to CompareHand, which also records
 * the deciding cards in winningCards on the hand it is called on.
 */
using System;
using System.Collections.Generic;

public class SLPokerRanking
{

    public static PokerHandRankOneUp oneUpTest
    {
        get
        {
            return new PokerHandRankOneUp();
        }
    }

    public static PokerHandRankOnePair onePairTest
    {
        get
        {
            return new PokerHandRankOnePair();
        }
    }

    public static PokerHandRankTwoPairs twoPairTest
    {
        get
        {
            return new PokerHandRankTwoPairs();
        }
    }

    public static PokerHandRankThreeOfAKind threeTest
    {
        get
        {
            return new PokerHandRankThreeOfAKind();
        }
    }

    public static PokerHandRankStraight straightTest
    {
        get
        {
            return new PokerHandRankStraight();
        }
    }

    public static PokerHandRankFlush flushTest
    {
        get
        {
            return new PokerHandRankFlush();
        }
    }

    public static PokerHandRankFullHouse fullHouseTest
    {
        get
        {
            return new PokerHandRankFullHouse();
        }
    }

    public static PokerHandRankFourOfAKind fourOfAKindTest
    {
        get
        {
            return new PokerHandRankFourOfAKind();
        }
    }

    public static PokerHandRankStraightFlush straightFlushTest
    {
        get
        {
            return new PokerHandRankStraightFlush();
        }
    }

    public static PokerHandRankRoyalFlush royalFlushTest
    {
        get
        {
            return new PokerHandRankRoyalFlush();
        }
    }

    /// <summary>
    /// Ordered from the strongest hand to the weakest; each read builds ten new test objects.
    /// </summary>
    public static PokerHandRank[] rankTests
    {
        get
        {
            return new PokerHandRank[]{
                royalFlushTest,
                straightFlushTest,
                fourOfAKindTest,
                fullHouseTest,
                flushTest,
                straightTest,
                threeTest,
                twoPairTest,
                onePairTest,
                oneUpTest
            };
        }
    }
}

/// <summary>
/// Each instance keeps the results of its last Matches call and of its last comparison, so one
/// instance holds the result for one hand at a time.
/// </summary>
public abstract class PokerHandRank : IComparable
{

    /// <summary>
    /// Written by CompareHand on the hand it is called on, holding either one side's deciding cards
    /// or a single kicker; Matches resets it to null.
    /// </summary>
    public List<USAnimatableCard> winningCards;
    //一致しなかったカード
    public List<USAnimatableCard> remainder;

    private List<USAnimatableCard> _match;

    /// <summary>
    /// Set by each subclass constructor; CompareTo orders hands of different types by this value.
    /// </summary>
    public SLPokerHandRank rank;

    /// There may only be 5 cards in this temporary match array.
    public List<USAnimatableCard> match
    {
        get
        {
            return _match;
        }

        // The value is stored before the size check, so a list of more than five cards stays in
        // place when the exception is thrown.
        set
        {
            _match = value;
            if (value.Count > 5)
            {
                throw new Exception("Woops we may only match up to 5 cards");
            }
        }
    }

    /// <summary>
    /// Returns false for an empty list and leaves earlier results untouched in that case; otherwise
    /// it clears the results of any earlier run before DoMatch fills them again.
    /// </summary>
    public bool Matches(List<USAnimatableCard> cards)
    {
        if (cards.Count == 0)
        {
            return false;
        }
        _match = null;
        remainder = null;
        winningCards = null;
        // DoMatch re-sorts and may remove cards, so it works on this copy and the caller's list
        // keeps its order and contents.
        var cardsToCheck = new List<USAnimatableCard>(cards);
        SortByRankAndSuit(cardsToCheck);
        return DoMatch(cardsToCheck);
    }

    /// <summary>
    /// Receives cards sorted by SortByRankAndSuit and returns whether the hand type is present;
    /// each subclass here sets match and remainder when it succeeds.
    /// </summary>
    protected abstract bool DoMatch(List<USAnimatableCard> cards);

    public abstract string GetDescription();

    /// <summary>
    /// Orders by rank high to low, then suit high to low, with an Ace placed before any non-Ace
    /// card.
    /// </summary>
    protected void SortByRankAndSuit(List<USAnimatableCard> cards)
    {
        cards.Sort((x, y) =>
        {
            var r = 0;
            r = -x.Rank.CompareTo(y.Rank);
            // The Ace checks replace the plain rank result, so an Ace leads whatever its enum
            // value is, and two Aces fall through to the suit test. Example: K, A, 3 sorts to A,
            // K, 3.
            if (x.Rank == USValue.Ace && y.Rank != USValue.Ace)
            {
                r = -1;
            }
            else if (y.Rank == USValue.Ace && x.Rank != USValue.Ace)
            {
                r = 1;
            }

            if (r == 0)
            {
                r = -x.Suit.CompareTo(y.Suit);
            }
            return r;

        });
    }

    /// <summary>
    /// Ascending by default; desc flips the sign. An Ace against a non-Ace always returns m (and a
    /// non-Ace against an Ace -m), so it sorts after non-Aces ascending and before them descending.
    /// </summary>
    protected void SortByRank(List<USAnimatableCard> cards, bool desc = false)
    {
        // List.Sort is not stable, and this comparer ignores suit, so cards of equal rank may come
        // out in any order.
        cards.Sort((x, y) =>
        {
            var r = 0;
            var m = desc ? -1 : 1;
            r = m * x.Rank.CompareTo(y.Rank);
            if (x.Rank == USValue.Ace && y.Rank != USValue.Ace)
            {
                r = m;
            }
            else if (y.Rank == USValue.Ace && x.Rank != USValue.Ace)
            {
                r = -m;
            }
            return r;
        });
    }

    public int CompareTo(object obj)
    {
        // Throws InvalidCastException when obj is not a PokerHandRank.
        var other = (PokerHandRank)obj;
        // Compare the types
        if (this.GetType() != obj.GetType())
        {
            // For different hand types the rank field decides; only a tie there reaches
            // CompareHand, which casts the other hand to this subclass.
            var c = this.rank.CompareTo(other.rank);
            if (c != 0)
            {
                return c;
            }
        }


        // For the same hand type the subclass tie-break decides; a positive result means this hand
        // wins.
        return this.CompareHand(other);
    }


    /// <summary>
    /// Most subclasses store this hand's cards in winningCards only when the result is positive,
    /// and the other hand's cards otherwise.
    /// </summary>
    protected abstract int CompareHand(PokerHandRank other);
}

public class PokerHandRankOneUp : PokerHandRank
{

    public PokerHandRankOneUp()
    {
        this.rank = SLPokerHandRank.ONE_UP;
    }

    public override string GetDescription()
    {
        return "One Up";
    }

    /// <summary>
    /// Always succeeds, because Matches has ruled out an empty list. Match is the first sorted
    /// card, which is the highest, with an Ace ahead of a King.
    /// </summary>
    protected override bool DoMatch(List<USAnimatableCard> cards)
    {
        match = new List<USAnimatableCard>();
        match.Add(cards[0]);

        remainder = new List<USAnimatableCard>();

        for (int i = 1; i < cards.Count; i++)
        {
            remainder.Add(cards[i]);
        }
        return true;

    }


    protected override int CompareHand(PokerHandRank o)
    {
        var ohand = (PokerHandRankOneUp)o;

        var m = this.match[0];
        var om = ohand.match[0];
        // Only the top cards are compared; the cards in remainder are never consulted. On a tie (r
        // == 0) the other hand's card is stored.
        var r = m.CompareTo(om);

        this.winningCards = new List<USAnimatableCard>();
        this.winningCards.Add(r > 0 ? m : om);

        return r;
    }


}

public class PokerHandRankOnePair : PokerHandRank
{
    public PokerHandRankOnePair()
    {
        this.rank = SLPokerHandRank.ONE_PAIR;
    }

    public override string GetDescription()
    {
        return "One Pair";
    }

    /// <summary>
    /// Ranks are bucketed while the sorted cards are read, so the first rank to reach two cards is
    /// the highest pair. Example: A, K, K, 5, 5 yields the two Kings, with remainder A, 5, 5. With
    /// three Kings, the third King goes to remainder.
    /// </summary>
    protected override bool DoMatch(List<USAnimatableCard> cards)
    {
        var hash = new Dictionary<USValue, List<USAnimatableCard>>();

        for (int i = 0; i < cards.Count; i++)
        {
            var t = cards[i];
            List<USAnimatableCard> m;
            hash.TryGetValue(t.Rank, out m);
            if (m == null)
            {
                m = new List<USAnimatableCard>();
                hash.Add(t.Rank, m);
            }
            m.Add(t);
            if (m.Count > 1)
            {
                this.match = m;

                // Remainder keeps every card outside the pair, in sorted order.
                remainder = new List<USAnimatableCard>();
                for (int j = 0; j < cards.Count; j++)
                {
                    if (!m.Contains(cards[j]))
                    {
                        remainder.Add(cards[j]);
                    }
                }
                return true;
            }
        }
        return false;
    }

    protected override int CompareHand(PokerHandRank o)
    {
        var ohand = (PokerHandRankOnePair)o;
        var m = this.match[0];
        var om = ohand.match[0];
        if (m.Rank == om.Rank)
        {
            //スートを比較
            if (match[0].Suit == USFace.Club || match[1].Suit == USFace.Club)
            {
                winningCards = new List<USAnimatableCard>(match);
                return 1;
            }
            else
            {
                winningCards = new List<USAnimatableCard>(ohand.match);
                return -1;
            }
        }
        // When the pair ranks differ, the first pair card of each hand decides.
        var r = m.CompareTo(om);
        if (r > 0)
        {
            winningCards = new List<USAnimatableCard>(match);
        }
        else
        {
            winningCards = new List<USAnimatableCard>(ohand.match);
        }
        return r;
    }
}

public class PokerHandRankTwoPairs : PokerHandRank
{
    public PokerHandRankTwoPairs()
    {
        this.rank = SLPokerHandRank.TWO_PAIR;
    }

    public override string GetDescription()
    {
        return "Two Pairs";
    }

    /// <summary>
    /// Unlike the one-pair test, this buckets every card first and then collects groups of two or
    /// more from the dictionary until it has two. When more than two such groups exist, which two
    /// are taken follows the dictionary's enumeration order.
    /// </summary>
    protected override bool DoMatch(List<USAnimatableCard> cards)
    {

        var hash = new Dictionary<USValue, List<USAnimatableCard>>();

        for (int i = 0; i < cards.Count; i++)
        {
            var t = cards[i];
            List<USAnimatableCard> m;
            hash.TryGetValue(t.Rank, out m);
            if (m == null)
            {
                m = new List<USAnimatableCard>();
                hash.Add(t.Rank, m);
            }
            m.Add(t);
        }

        int pairCount = 0;
        var pending = new List<USAnimatableCard>();

        foreach (var h in hash)
        {
            if (h.Value.Count > 1)
            {
                pairCount++;
                // The whole group is added, so a rank held three times contributes all three
                // cards.
                pending.AddRange(h.Value);

            }

            if (pairCount > 1)
            {
                break;
            }
        }

        if (pairCount > 1)
        {
            match = pending;
            remainder = new List<USAnimatableCard>();
            foreach (var c in cards)
            {
                if (!match.Contains(c))
                {
                    remainder.Add(c);
                }
            }
            return true;
        }

        return false;
    }

    protected override int CompareHand(PokerHandRank o)
    {
        var ohand = (PokerHandRankTwoPairs)o;

        var m1 = this.match[0];
        var m2 = ohand.match[0];

        // Compares the first card of each match; when those ranks agree, index 3 (a card of the
        // second pair) decides, and only when both ranks agree looks at the top kicker.
        if (m1.Rank == m2.Rank)
        {
            var m3 = this.match[3];
            var m4 = ohand.match[3];

            if (m3.Rank == m4.Rank)
            {
                var s1 = this.remainder[0];
                var s2 = ohand.remainder[0];
                var r = s1.CompareTo(s2);
                winningCards = new List<USAnimatableCard>();
                // When both pairs are equal on both sides, only the top kicker decides, and it is
                // the single winning card.
                winningCards.Add(r > 0 ? s1 : s2);
                return r;
            }
            m1 = m3;
            m2 = m4;
        }

        var z = m1.CompareTo(m2);
        if (z > 0)
        {
            winningCards = new List<USAnimatableCard>(match);
        }
        else
        {
            winningCards = new List<USAnimatableCard>(ohand.match);
        }
        return z;
    }
}

public class PokerHandRankThreeOfAKind : PokerHandRank
{
    public PokerHandRankThreeOfAKind()
    {
        this.rank = SLPokerHandRank.THREE_OF_A_KIND;
    }

    public override string GetDescription()
    {
        return "Three of a Kind";
    }

    protected override bool DoMatch(List<USAnimatableCard> cards)
    {
        Dictionary<USValue, List<USAnimatableCard>> hash = new Dictionary<USValue, List<USAnimatableCard>>();

        for (int i = 0; i < cards.Count; i++)
        {
            var t = cards[i];
            List<USAnimatableCard> m;
            hash.TryGetValue(t.Rank, out m);
            if (m == null)
            {
                m = new List<USAnimatableCard>();
                hash.Add(t.Rank, m);
            }
            m.Add(t);
            // Returns on the first rank reaching three cards; remainder keeps every other card, in
            // sorted order.
            if (m.Count > 2)
            {
                this.match = m;
                this.remainder = new List<USAnimatableCard>();
                for (int j = 0; j < cards.Count; j++)
                {
                    if (!m.Contains(cards[j]))
                    {
                        remainder.Add(cards[j]);
                    }
                }
                return true;
            }
        }

        return false;
    }

    protected override int CompareHand(PokerHandRank o)
    {
        var ohand = (PokerHandRankThreeOfAKind)o;
        var m = this.match[0];
        var om = ohand.match[0];
        if (m.Rank == om.Rank)
        {
            // With equal triple ranks, the first kicker decides and then the second. Reading
            // remainder[1] needs at least two kickers per hand, which a five-card hand leaves.
            var r = remainder[0];
            var or = ohand.remainder[0];

            var rr = r.CompareTo(or);
            if (rr != 0)
            {
                winningCards = new List<USAnimatableCard>();
                winningCards.Add(rr > 0 ? r : or);
                return rr;
            }

            r = remainder[1];
            or = ohand.remainder[1];
            rr = r.CompareTo(or);
            winningCards = new List<USAnimatableCard>();
            winningCards.Add(rr > 0 ? r : or);

            return rr;
        }
        // When the triple ranks differ, the first card of each triple decides.
        var z = m.CompareTo(om);

        if (z > 0)
        {
            winningCards = new List<USAnimatableCard>(match);
        }
        else
        {
            winningCards = new List<USAnimatableCard>(ohand.match);
        }
        return z;
    }
}

public class PokerHandRankStraight : PokerHandRank
{
    public PokerHandRankStraight()
    {
        this.rank = SLPokerHandRank.STRAIGHT;
    }

    public override string GetDescription()
    {
        return "Straight";
    }

    /// <summary>
    /// Works on the copy made by Matches, so the re-sort and RemoveAt below change only that copy.
    /// It reads cards[1] without a check, so it needs at least two cards.
    /// </summary>
    protected override bool DoMatch(List<USAnimatableCard> cards)
    {
        // Ascending order with Aces last, so an Ace can only end a run as 14. In 2, 3, 4, 5, A,
        // the card after 5 is the Ace valued 14 rather than 6, so no straight is found.
        SortByRank(cards, false);
        int nextValue = (int)(cards[0].Rank) + 1;
        int start = 1;
        // When the lowest two cards are not consecutive, the lowest is dropped and the run starts
        // at the second card; only that one card can be skipped. Example: 2, 5, 6, 7, 8, 9 starts
        // at 5 and matches 5 to 9.
        if ((int)(cards[1].Rank) != (int)(cards[0].Rank) + 1)
        {
            start = 2;
            nextValue = (int)(cards[1].Rank) + 1;
        }

        int count = 0;
        for (int i = start; i < cards.Count; i++)
        {
            // Four cards after the starting card complete a five-card run.
            if (count >= 4)
            {
                break;
            }
            // A value of 15 means the last card taken was an Ace (14), so no card can follow it.
            if (nextValue == 15)
            {
                return false;
            }
            var m = cards[i];
            var cvalue = m.Rank == USValue.Ace ? 14 : (int)m.Rank;
            // A card of the rank just taken (a pair inside the run) is left out of the run.
            if (nextValue - 1 == cvalue)
            {
                // Decrementing i makes the loop read the card that shifts into this slot.
                cards.RemoveAt(i--);
                continue;
            }
            if (nextValue != cvalue)
            {
                return false;
            }
            nextValue++;
            count++;

        }
        // The starting card was taken before the loop, so the range begins at start - 1. Example
        // 5, 6, 7, 8, 9: start is 1, giving GetRange(0, 5).
        this.match = cards.GetRange(start - 1, Math.Min(5, cards.Count - start + 1));
        this.remainder = new List<USAnimatableCard>();

        // The match is the run's five cards; with fewer than five, no straight is reported.
        if (match.Count < 5)
        {
            return false;
        }

        return true;
    }


    //Biggest straight (highest value cards) wins.
    protected override int CompareHand(PokerHandRank o)
    {
        var ohand = (PokerHandRankStraight)o;
        // Match is ascending, so its last card is the top of the run and decides the comparison.
        var m = this.match[this.match.Count - 1];
        var om = ohand.match[this.match.Count - 1];
        var r = m.CompareTo(om);

        if (r > 0)
        {
            winningCards = new List<USAnimatableCard>(match);
        }
        else
        {
            winningCards = new List<USAnimatableCard>(ohand.match);
        }

        return r;
    }
}

public class PokerHandRankFlush : PokerHandRank
{
    public PokerHandRankFlush()
    {
        this.rank = SLPokerHandRank.FLUSH;
    }

    public override string GetDescription()
    {
        return "Flush";
    }

    //5枚とも同じスートなら
    protected override bool DoMatch(List<USAnimatableCard> cards)
    {

        // Every card must share the first card's suit, not just five of them, so any off-suit card
        // fails the test. The match is the first five cards of the descending sort, which are the
        // highest.
        var suit = cards[0].Suit;

        for (int i = 1; i < cards.Count; i++)
        {
            if (suit != cards[i].Suit)
            {
                return false;
            }
        }

        remainder = new List<USAnimatableCard>();
        this.match = cards.GetRange(0, Math.Min(5, cards.Count));
        return true;
    }



    protected override int CompareHand(PokerHandRank o)
    {
        var ohand = (PokerHandRankFlush)o;
        // Highest cards first; the first rank that differs decides.
        var i = 0;
        // The loop stops at the last index, so when all earlier ranks agree the final cards
        // decide. Example: A, K, 9, 6, 3 against A, K, 9, 5, 2 is decided at index 3.
        while (i < this.match.Count - 1 && this.match[i].Rank == ohand.match[i].Rank)
        {
            i++;
        }
        var m = this.match[i];
        var om = ohand.match[i];
        var r = m.CompareTo(om);

        if (r > 0)
        {
            winningCards = new List<USAnimatableCard>(match);
        }
        else
        {
            winningCards = new List<USAnimatableCard>(ohand.match);
        }

        return r;
    }
}

public class PokerHandRankFullHouse : PokerHandRank
{
    /// <summary>
    /// A copy of the triple's cards from the last successful DoMatch.
    /// </summary>
    protected List<USAnimatableCard> matchingThree;

    public PokerHandRankFullHouse()
    {
        this.rank = SLPokerHandRank.FULL_HOUSE;
    }


    public override string GetDescription()
    {
        return "Full House";
    }


    // Full house is a three of a kind with a pair of another rank in the remaining cards.
    protected override bool DoMatch(List<USAnimatableCard> cards)
    {
        var hash = new Dictionary<USValue, List<USAnimatableCard>>();

        for (int i = 0; i < cards.Count; i++)
        {
            var t = cards[i];
            List<USAnimatableCard> m;
            hash.TryGetValue(t.Rank, out m);
            if (m == null)
            {
                m = new List<USAnimatableCard>();
                hash.Add(t.Rank, m);
            }
            m.Add(t);
        }

        // Cards are removed from this copy, so cards stays whole.
        var rcards = new List<USAnimatableCard>(cards);
        var three = SLPokerRanking.threeTest;
        var pair = SLPokerRanking.onePairTest;


        // A new three-of-a-kind test picks the highest triple. Its cards are removed, and a new
        // pair test looks among the rest. Example: K, K, K, 4, 4, 4 gives three Kings plus the
        // first two Fours.
        if (three.Matches(cards))
        {
            foreach (var c in three.match)
            {
                rcards.Remove(c);
            }
            if (pair.Matches(rcards))
            {
                this.remainder = new List<USAnimatableCard>();
                // Match lists the triple first, so match[0] is a triple card.
                this.match = new List<USAnimatableCard>(three.match);
                this.match.AddRange(pair.match);
                matchingThree = new List<USAnimatableCard>(three.match);
                return true;
            }
        }

        return false;
    }

    protected override int CompareHand(PokerHandRank o)
    {
        var ohand = (PokerHandRankFullHouse)o;
        // Match[0] comes from the triple, so the triple's rank decides and the pair is not
        // compared.
        var m = this.match[0];
        var om = ohand.match[0];
        var r = m.CompareTo(om);
        if (r > 0)
        {
            winningCards = new List<USAnimatableCard>(match);
        }
        else
        {
            winningCards = new List<USAnimatableCard>(ohand.match);
        }

        return r;
    }

}

public class PokerHandRankFourOfAKind : PokerHandRank
{
    public PokerHandRankFourOfAKind()
    {
        this.rank = SLPokerHandRank.FOUR_OF_A_KIND;
    }

    public override string GetDescription()
    {
        return "Four of a Kind";
    }

    protected override bool DoMatch(List<USAnimatableCard> cards)
    {
        var hash = new Dictionary<USValue, List<USAnimatableCard>>();

        for (int i = 0; i < cards.Count; i++)
        {
            var t = cards[i];
            List<USAnimatableCard> m;
            hash.TryGetValue(t.Rank, out m);
            if (m == null)
            {
                m = new List<USAnimatableCard>();
                hash.Add(t.Rank, m);
            }
            m.Add(t);
            // Returns on the first rank to reach four cards in sorted order; remainder keeps every
            // other card in sorted order.
            if (m.Count > 3)
            {
                this.match = m;

                this.remainder = new List<USAnimatableCard>();
                foreach (var c in cards)
                {
                    if (!this.match.Contains(c))
                    {
                        remainder.Add(c);
                    }
                }
                return true;
            }
        }


        return false;
    }


    protected override int CompareHand(PokerHandRank o)
    {
        var ohand = (PokerHandRankFourOfAKind)o;
        var m = this.match[0];
        var om = ohand.match[0];
        // The first card of each quad decides. Because r < 1 covers 0, a tie stores the other
        // hand's cards.
        var r = m.CompareTo(om);

        if (r > 0)
        {
            winningCards = new List<USAnimatableCard>(match);
        }
        else if (r < 1)
        {
            winningCards = new List<USAnimatableCard>(ohand.match);
        }
        else
        {
            var mr = remainder[0];
            var omr = ohand.remainder[0];
            var or = mr.CompareTo(omr);
            winningCards = new List<USAnimatableCard>();
            winningCards.Add(or > 0 ? mr : mr);
            return r;
        }

        return r;
    }
}

public class PokerHandRankStraightFlush : PokerHandRank
{
    public PokerHandRankStraightFlush()
    {
        this.rank = SLPokerHandRank.STRAIGHT_FLUSH;
    }

    public override string GetDescription()
    {
        return "Straight Flush";
    }

    // You get a straight flush.
    protected override bool DoMatch(List<USAnimatableCard> cards)
    {

        // Both new tests read the same sorted list. The straight test sorts and trims its own
        // copy, so the flush test still sees every card. The flush test needs all cards in one
        // suit, so the straight's five cards share that suit.
        var straight = SLPokerRanking.straightTest;
        var flush = SLPokerRanking.flushTest;

        if (straight.Matches(cards) && flush.Matches(cards))
        {
            this.match = new List<USAnimatableCard>(straight.match);
            this.remainder = new List<USAnimatableCard>();
            return true;
        }
        return false;
    }

    protected override int CompareHand(PokerHandRank o)
    {
        var ohand = (PokerHandRankStraightFlush)o;
        // Match[0] is the lowest card of the run, because the straight's match is ascending. With
        // five consecutive ranks, that card fixes the whole run.
        var m = this.match[0];
        var om = ohand.match[0];
        var r = m.CompareTo(om);
        if (r > 0)
        {
            winningCards = new List<USAnimatableCard>(match);
        }
        else
        {
            winningCards = new List<USAnimatableCard>(ohand.match);
        }

        return r;
    }
}

public class PokerHandRankRoyalFlush : PokerHandRank
{
    public PokerHandRankRoyalFlush()
    {
        this.rank = SLPokerHandRank.ROYAL_FLUSH;
    }

    public override string GetDescription()
    {
        return "Royal Flush";
    }

    protected override bool DoMatch(List<USAnimatableCard> cards)
    {

        var straight = SLPokerRanking.straightTest;
        var flush = SLPokerRanking.flushTest;

        if (!(straight.Matches(cards) && flush.Matches(cards)))
        {
            return false;
        }

        // Requires the straight's run to end in an Ace.
        if (straight.match[4].Rank == USValue.Ace)
        {
            // Takes the first five cards of the descending sort, Ace first, rather than the
            // straight's ascending match.
            this.match = new List<USAnimatableCard>(cards.GetRange(0, 5));
            this.remainder = new List<USAnimatableCard>();
            return true;
        }

        return false;
    }

    protected override int CompareHand(PokerHandRank o)
    {
        var ohand = (PokerHandRankRoyalFlush)o;
        // Match[0] is each hand's Ace, so the card comparison of the two Aces decides.
        var m = this.match[0];
        var om = ohand.match[0];
        var r = m.CompareTo(om);
        if (r > 0)
        {
            winningCards = new List<USAnimatableCard>(match);
        }
        else
        {
            winningCards = new List<USAnimatableCard>(ohand.match);
        }

        return r;
    }
}
