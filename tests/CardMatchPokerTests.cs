using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using Firebase.Analytics;
using GooglePlayGames;
using UnityEngine;
using Xunit;

// Card Match and Poker Hand through the example's scene, then the hand ranking they show.
public class CardMatchPokerTests : IDisposable {
	readonly string prefs = Path.Combine(Path.GetTempPath(), "cardmatch-poker-" + Guid.NewGuid().ToString("N") + ".json");

	public void Dispose() {
		File.Delete(prefs);
	}

	Session Start(string mode) {
		Session session = new Session(prefs);
		session.Run("click Game Mode");
		session.Run("click " + mode);
		return session;
	}

	static string Line(string view, string start) {
		return view.Split('\n').Select(l => l.TrimEnd('\r')).FirstOrDefault(l => l.StartsWith(start));
	}

	// "Pile 0:1" -> its cards as shown, "[QH]" face down.
	static Dictionary<string, string[]> Piles(string view) {
		return view.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.StartsWith("Pile "))
			.ToDictionary(l => l.Substring(0, l.LastIndexOf(':')), l => l.Substring(l.LastIndexOf(':') + 1).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
	}

	[Fact]
	public void CardMatchDealsTheGridByDifficultyMatchesFlipsBackAndWins() {
		Session session = Start("Card Match");
		foreach (var size in new[] { Tuple.Create("Hard", 6, 6), Tuple.Create("Intermediate", 6, 4), Tuple.Create("Easy", 4, 4) }) {
			if (size.Item1 != "Hard") {
				session.Run("click Settings");
				session.Run("click " + size.Item1);
				EngineHost.Run(1);
			}
			var dealt = Live<USDynamicContainer>().Where(p => p.HasCards()).ToList();
			Assert.Equal(size.Item2 * size.Item3, dealt.Count);
			Assert.Equal(size.Item2, dealt.Select(p => p.transform.position.x).Distinct().Count());
			Assert.Equal(size.Item3, dealt.Select(p => p.transform.position.z).Distinct().Count());
		}
		var piles = Piles(session.Run("show"));
		Assert.All(piles.Values, cards => Assert.StartsWith("[", cards.Single()));
		var pairs = piles.GroupBy(p => p.Value[0], p => p.Key).Select(g => g.ToArray()).ToList();
		Assert.Equal(8, pairs.Count);

		// Two different cards show for a second, then turn back.
		session.Run("tap " + pairs[0][0]);
		session.Run("tap " + pairs[1][0]);
		var shown = Piles(session.Run("show"));
		Assert.False(shown[pairs[0][0]][0].StartsWith("[") || shown[pairs[1][0]][0].StartsWith("["));
		EngineHost.Run(1);
		shown = Piles(session.Run("show"));
		Assert.True(shown[pairs[0][0]][0].StartsWith("[") && shown[pairs[1][0]][0].StartsWith("["));

		// Equal cards go away, 10 points a pair; the last pair wins.
		session.Run("tap " + pairs[0][0]);
		session.Run("tap " + pairs[0][1]);
		string view = session.Run("show");
		Assert.Empty(Piles(view)[pairs[0][0]].Concat(Piles(view)[pairs[0][1]]));
		Assert.Contains("Score: Score: 10", view);
		FirebaseAnalytics.Events.Clear();
		foreach (string[] pair in pairs.Skip(1)) {
			session.Run("tap " + pair[0]);
			session.Run("tap " + pair[1]);
		}
		view = session.Run("show");
		Assert.All(Piles(view).Values, cards => Assert.Empty(cards));
		Assert.Equal("Win Window", Line(view, "windows:").Substring(9));
		Assert.Equal("Score: Score: " + pairs.Count() * 10, Line(view, "Score:"));
		Assert.Contains("GameWon", FirebaseAnalytics.Events);
	}

	// On a near-square screen a cell is taller than wide but not as tall as a card: the cards fit
	// the cells' height, so the rows stay on the screen (upright 4x4, on its side 6x4).
	[Fact]
	public void CardMatchGridFitsTheScreenHeightWhenTheCellsAreNarrowerThanACard() {
		Session session = Start("Card Match");
		foreach (var board in new[] { Tuple.Create("Easy", "portrait", 4), Tuple.Create("Intermediate", "landscape", 4) }) {
			session.Run("click Settings");
			session.Run("click " + board.Item1);
			session.Run("turn " + board.Item2);
			Screen.width = board.Item2 == "portrait" ? 1536 : 2048;
			Screen.height = board.Item2 == "portrait" ? 2048 : 1536;
			EngineHost.Run(1);
			float depth = 10f - ((SLCardMatch)USManager.instance.game).padding;
			float screenHeight = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, depth)).z - 0.3f - Camera.main.ScreenToWorldPoint(new Vector3(0, 0, depth)).z;
			var rows = Live<USDynamicContainer>().Where(p => p.HasCards()).Select(p => p.transform.position.z).Distinct().OrderBy(z => z).ToList();
			Assert.Equal(board.Item3, rows.Count);
			Assert.InRange(rows[1] - rows[0], 0, screenHeight / board.Item3 + 1e-4f);
			Assert.InRange(SLLayout.instance.cardHeight, 0, screenHeight / board.Item3 + 1e-4f);
		}
	}

	// Seat s's cards as shown, left to right.
	static string[] Seat(string view, int s) {
		return Piles(view).Where(p => p.Key.StartsWith("Pile " + s + ":")).SelectMany(p => p.Value).ToArray();
	}

	static string HandName(int seat) {
		var cards = Live<USDynamicContainer>().Where(p => p.name.StartsWith("Pile " + seat + ":") && p.HasCards()).Select(p => p.GetTopCard()).ToList();
		return SLPokerRanking.rankTests.First(test => test.Matches(cards)).GetDescription();
	}

	static void AssertDealt(string view) {
		Assert.Equal("Instructions: Draw a card or stay", Line(view, "Instructions:"));
		Assert.Equal(5, Seat(view, 0).Count(c => !c.StartsWith("[")));
		for (int s = 1; s < 4; s++) Assert.Equal(5, Seat(view, s).Count(c => c.StartsWith("[")));
	}

	[Fact]
	public void PokerHandAgainstComputersDrawsDiscardsStaysAndNamesTheHands() {
		Session session = Start("Poker Hand");
		EngineHost.Run(6);
		string view = session.Run("show");
		AssertDealt(view);
		Assert.Contains("Game Name: Game: Poker Hand", view);

		// Draw from the stack into the free slot; the six cards' hand is named.
		session.Run("tap Stack");
		view = session.Run("show");
		Assert.Equal(6, Seat(view, 0).Length);
		Assert.Equal("Your Hand: " + HandName(0), Line(view, "Your Hand:"));
		Assert.Contains("Score: Score: 900", view);
		string discard = Seat(view, 0)[0];
		session.Run("tap Pile 0:0");
		Assert.Contains(discard + "*", session.Run("show"));
		session.Run("click Accept");
		string waste = Line(session.Run("show"), "Waste");
		Assert.EndsWith(" " + discard, waste);

		// The computers draw and discard in turn, then it is ours again; staying shows every hand.
		EngineHost.Run(8);
		view = session.Run("show");
		AssertDealt(view);
		Assert.Equal(waste.Split(' ').Length + 3, Line(view, "Waste").Split(' ').Length);
		string mine = HandName(0);
		session.Run("click Stay");
		EngineHost.Run(40);
		view = session.Run("show");
		Assert.Equal("Instructions: Pick opponent", Line(view, "Instructions:"));
		Assert.Equal("Your Hand: " + mine, Line(view, "Your Hand:"));
		// Each seat, in order, shows the whole hand it is named by.
		string[] named = view.Split('\n').Where(l => l.StartsWith("Hand: ")).Select(l => l.TrimEnd('\r')).ToArray();
		Assert.Equal(4, named.Length);
		for (int s = 0; s < 4; s++) {
			string[] shown = Seat(view, s).Select(c => c.Trim('[', ']')).ToArray();
			PokerHandRank kept = shown.Length > 1 ? Ranked(string.Join(" ", shown)) : null;
			Assert.Equal(named[s] + " " + shown.Length, kept == null ? "Hand: One Up 1" : "Hand: " + kept.GetDescription() + " " + kept.match.Count);
		}
		Assert.Contains("Online", Line(view, "buttons:"));

		session.Run("click Restart");
		EngineHost.Run(6);
		AssertDealt(session.Run("show"));
	}

	// "3:12" (suit, value) -> "QH".
	static string CardName(string code) {
		string[] sv = code.Split(':');
		return USConstants.USSymbol[int.Parse(sv[1]) - 1] + "CDSH"[int.Parse(sv[0])];
	}

	[Fact]
	public void PokerHandOnlineDealsTheBroadcastShuffleAndAppliesTheOpponentsMessages() {
		Session session = Start("Poker Hand");
		EngineHost.Run(6);
		session.Run("click Stay");
		EngineHost.Run(40);

		// Online: the wait screen shows the room's setup, then the match starts.
		SLPokerHand game = UnityEngine.Object.FindObjectOfType<SLPokerHand>();
		var seen = new List<string>();
		Live<UnityEngine.UI.Button>().Single(b => b.name == "Online").onClick.Invoke();
		for (int f = 0; f < 5; f++) {
			EngineHost.Frame();
			seen.Add(game.uiWaitingForMatch.activeSelf ? game.uiMatchLoadingProgressText.text : "closed " + game.uiMatchLoadingProgressText.text);
		}
		Assert.Equal(new[] { "", "20%", "50%", "100%", "closed Ready" }, seen);

		// The dealer (this player) broadcasts its shuffle and deals it; it is our turn.
		string shuffle = PlayGamesPlatform.Broadcasts.Single(m => m.StartsWith("{\"Cmd\":0,\"NextPlayerIdx\":0,"));
		string[] order = shuffle.Split('"')[7].Split(',');
		Assert.Equal(52, order.Distinct().Count());
		EngineHost.Run(6);
		string view = session.Run("show");
		AssertDealt(view);
		Assert.Equal(CardName(order[51]), Seat(view, 0)[0]);
		Assert.Contains("Name: Opponent", view);
		session.Run("tap Stack");
		Assert.Single(Piles(session.Run("show"))["Pile 0:5"]);
		Assert.Equal("{\"Cmd\":2,\"NextPlayerIdx\":0,\"Payload\":\"5\"}", PlayGamesPlatform.Broadcasts.Last());

		// The opponent's shuffle is dealt again, a drawn card lands in its seat, a played one on the waste.
		session.Run("peer {\"Cmd\":0,\"NextPlayerIdx\":0,\"Payload\":\"" + string.Join(",", order.Reverse()) + "\"}");
		EngineHost.Run(6);
		view = session.Run("show");
		Assert.Equal(CardName(order[0]), Seat(view, 0)[0]);
		string top = Line(view, "Stack").Split(' ').Last().Trim('[', ']');
		session.Run("peer {\"Cmd\":2,\"NextPlayerIdx\":2,\"Payload\":\"5\"}");
		view = session.Run("show");
		Assert.Equal(top, Piles(view)["Pile 2:5"].Single().Trim('[', ']'));
		Assert.Equal("Instructions: Waiting for Opponent", Line(view, "Instructions:"));
		string played = Piles(view)["Pile 2:0"].Single().Trim('[', ']');
		session.Run("peer {\"Cmd\":1,\"NextPlayerIdx\":2,\"Payload\":\"0\"}");
		view = session.Run("show");
		Assert.Empty(Piles(view)["Pile 2:0"]);
		Assert.EndsWith(played, Line(view, "Waste").TrimEnd(']'));

		// A player or pile index out of range is ignored.
		session.Run("peer {\"Cmd\":2,\"NextPlayerIdx\":4,\"Payload\":\"0\"}");
		session.Run("peer {\"Cmd\":1,\"NextPlayerIdx\":2,\"Payload\":\"6\"}");
		Assert.Equal(view, session.Run("show"));
		Assert.Equal(2, session.Run("log").Split('\n').Count(l => l.StartsWith("[Warning] Ignoring realtime message")));

		// The opponent's draw from the waste takes the waste's top card; ours is sent as a draw from the waste.
		session.Run("peer {\"Cmd\":4,\"NextPlayerIdx\":2,\"Payload\":\"0\"}");
		Assert.Equal(played, Piles(session.Run("show"))["Pile 2:0"].Single().Trim('[', ']'));
		played = Piles(view)["Pile 2:1"].Single().Trim('[', ']');
		session.Run("peer {\"Cmd\":1,\"NextPlayerIdx\":2,\"Payload\":\"1\"}");
		session.Run("peer {\"Cmd\":3,\"NextPlayerIdx\":0}");
		session.Run("tap Waste");
		Assert.Equal(played, Piles(session.Run("show"))["Pile 0:5"].Single().Trim('[', ']'));
		Assert.Equal("{\"Cmd\":4,\"NextPlayerIdx\":0,\"Payload\":\"5\"}", PlayGamesPlatform.Broadcasts.Last());
	}

	// Cards "AH KH ..." as inactive objects: no engine start needed to rank them.
	static List<USAnimatableCard> Hand(string cards) {
		return cards.Split(' ').Select(name => {
			GameObject go = new GameObject(name);
			go.SetActive(false);
			USAnimatableCard card = go.AddComponent<USAnimatableCard>();
			card.card = go.AddComponent<USCard>();
			card.card.face = (USFace)"CDSH".IndexOf(name[name.Length - 1]);
			card.card.value = (USValue)(Array.IndexOf(USConstants.USSymbol, name.Substring(0, name.Length - 1)) + 1);
			return card;
		}).ToList();
	}

	static PokerHandRank Ranked(string cards) {
		return SLPokerRanking.rankTests.First(test => test.Matches(Hand(cards)));
	}

	[Fact]
	public void EachHandRankIsRecognisedFirstByTheStrongestTest() {
		EngineHost.Reset();
		var hands = new Dictionary<string, SLPokerHandRank> {
			{ "10H JH QH KH AH", SLPokerHandRank.ROYAL_FLUSH }, { "5S 6S 7S 8S 9S", SLPokerHandRank.STRAIGHT_FLUSH },
			{ "9C 9D 9S 9H 2C", SLPokerHandRank.FOUR_OF_A_KIND }, { "KC 2H KD 2C KS", SLPokerHandRank.FULL_HOUSE },
			{ "2D 9D 5D KD JD", SLPokerHandRank.FLUSH }, { "9C 7D 5S 8H 6C", SLPokerHandRank.STRAIGHT },
			{ "10C JD QS KH AD", SLPokerHandRank.STRAIGHT }, { "7C 7D 2H 7S 9C", SLPokerHandRank.THREE_OF_A_KIND },
			{ "4C 9S 4D KC 9H", SLPokerHandRank.TWO_PAIR }, { "4C 9S 4D KC JH", SLPokerHandRank.ONE_PAIR },
			{ "2C 9S 5D KC JH", SLPokerHandRank.ONE_UP },
			// Six cards, as after a draw: the best five make the hand.
			{ "3S 8C 4S 6H 5C 7H", SLPokerHandRank.STRAIGHT }, { "2D 9D 5D KD JD 4D", SLPokerHandRank.FLUSH },
			{ "4C 5S 6D 7C 8S KC", SLPokerHandRank.STRAIGHT }, { "2C 4C 5S 6D 7C 8S", SLPokerHandRank.STRAIGHT },
			{ "4C 5S 6D 7C 8S 8H", SLPokerHandRank.STRAIGHT }, { "2S 3S 4S 5S 6S 9S", SLPokerHandRank.STRAIGHT_FLUSH },
			{ "4C 5S 5D 6D 7C 8S", SLPokerHandRank.STRAIGHT },
		};
		foreach (var hand in hands) Assert.Equal(hand.Value + " " + hand.Key, Ranked(hand.Key).rank + " " + hand.Key);
		Assert.Equal("4C 5S 6D 7C 8S", string.Join(" ", Ranked("4C 5S 6D 7C 8S KC").match.Select(c => c.name)));
		// The cards outside three of a kind, whichever sort first.
		Assert.Equal("KC 2C", string.Join(" ", Ranked("KC 7D 7S 7H 2C").remainder.Select(c => c.name)));
	}

	[Fact]
	public void CompareToOrdersHandsByRankThenWithinTheRank() {
		EngineHost.Reset();
		Func<string, string, int> compare = (a, b) => Math.Sign(Ranked(a).CompareTo(Ranked(b)));
		Assert.Equal(1, compare("2D 9D 5D KD JD", "9C 7D 5S 8H 6C"));   // flush over straight
		Assert.Equal(-1, compare("4C 9S 4D KC JH", "4S 9C 4H KS 9H"));  // one pair under two pairs
		Assert.Equal(1, compare("2C 9S 5D KC JH", "2D 9C 5H QC JS"));   // king high over queen high
		Assert.Equal(1, compare("AC 9S 5D 3C JH", "2D 9C 5H KC JS"));   // ace high over king high
		Assert.Equal(1, compare("9C 9S 5D KC JH", "4C 4S 5H QC JS"));   // higher pair
		Assert.Equal(1, compare("9C 9D 5D KC JH", "9S 9H 5H QC JS"));   // equal pairs: the club wins
		Assert.Equal(-1, compare("9S 9H 5H QC JS", "9C 9D 5D KC JH"));
		Assert.Equal(1, compare("9C 9D 4C 4D KC", "9S 9H 4S 4H QC"));   // equal pairs: the kicker
		Assert.Equal(1, compare("9C 9D 5C 5D KC", "9S 9H 4S 4H QC"));   // equal top pairs: the second pair
		Assert.Equal(1, compare("AC AD 2C 2D 9H", "KC KD QC QD JH"));   // aces up over kings up
		Assert.Equal(1, compare("KD 9D 7D 5D 3D", "QS JS 10S 8S 6S"));  // flush: the highest card
		Assert.Equal(-1, compare("KH 9H 7H 5H 3H", "KS QS 4S 3S 2S"));  // flush: equal highest, the next
		Assert.Equal(1, compare("7C 7D 7S 2H 9C", "5C 5D 5S 2C 9D"));   // higher three
		Assert.Equal(1, compare("10C JD QS KH AD", "9C 10D JS QH KD")); // ace-high straight
		Assert.Equal(1, compare("KC KD KS 2H 2C", "QC QD QS AH AC"));   // full house by its three
		Assert.Equal(1, compare("9C 9D 9S 9H 2C", "8C 8D 8S 8H AC"));   // higher four
		Assert.Equal(1, compare("6S 7S 8S 9S 10S", "5H 6H 7H 8H 9H"));  // higher straight flush
	}

	static List<T> Live<T>() where T : Component {
		return UnityEngine.Object.FindObjectsOfType<T>().Where(c => c.gameObject.activeInHierarchy).ToList();
	}
}
