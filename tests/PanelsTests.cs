using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using Firebase.Analytics;
using GooglePlayGames;
using UnityEngine;
using Xunit;

// Play Games screens, analytics, calendar, rules, UI bindings, card sounds and reset data,
// through the example's main scene and commands.
public class PanelsTests : IDisposable {
	readonly string prefs = Path.Combine(Path.GetTempPath(), "panels-tests-" + Guid.NewGuid().ToString("N") + ".json");

	public void Dispose() {
		File.Delete(prefs);
	}

	Session Start(string gameMode = null) {
		EngineHost.Reset();
		PlayerPrefs.FilePath = prefs;
		if (gameMode != null) PlayerPrefs.SetString("gameMode", gameMode);
		FirebaseAnalytics.Events.Clear();
		return new Session(prefs);
	}

	static T Find<T>(string name) where T : Component {
		return GameObject.Find(name).GetComponent<T>();
	}

	static string Line(string view, string start) {
		return view.Split('\n').Select(l => l.TrimEnd('\r')).FirstOrDefault(l => l.StartsWith(start));
	}

	[Fact]
	public void PlayGamesScreensOpenSigningInFirstAndAnalyticsHearsTheStartEvents() {
		Session session = Start();
		// The start signs in, loads the theme and deals: each of those listed events reaches Firebase.
		Assert.Subset(new HashSet<string>(FirebaseAnalytics.Events),
			new HashSet<string> { "LoadingLevel", "LevelLoaded", "ThemeChanged", "LoggingIn", "LoggedIn", "RequestRestart", "RequestAd" });

		session.Run("click Leaderboards");
		Assert.Equal("leaderboards screen opened", PlayGamesPlatform.Records.Last());
		// Signed out (the platform started afresh): the screen opens after signing in.
		PlayGamesPlatform.Activate();
		session.Run("click Achievements");
		Assert.Equal(new[] { "signed in as Player (local)", "achievements screen opened" }, PlayGamesPlatform.Records.Skip(1));
	}

	[Fact]
	public void CalendarBrowsesMonthsUpToThisOneAndRulesStepWithinTheirEnds() {
		Session session = Start();
		session.Run("click Calendar");
		SLCalendar calendar = Find<SLCalendar>("Calendar Window");
		void ShowsMonth(int offset) {
			DateTime month = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(offset);
			int first = (int)month.DayOfWeek, days = DateTime.DaysInMonth(month.Year, month.Month);
			Assert.Equal(Enumerable.Range(0, 42).Select(i => i >= first && i < first + days ? (i - first + 1).ToString() : ""),
				calendar.entries.Select(e => e.dateText.text));
			string view = session.Run("show");
			Assert.Contains("Month: " + month.ToString("MMM"), view);
			// Next shows only before this month.
			Assert.Equal(offset < 0, Line(view, "buttons:").Contains("Next Month"));
		}
		ShowsMonth(0);
		session.Run("click Previous Month");
		ShowsMonth(-1);
		session.Run("click Next Month");
		ShowsMonth(0);

		session.Run("click Calendar Window/Close");
		session.Run("click Rules");
		Assert.DoesNotContain("Previous Step", Line(session.Run("show"), "buttons:"));
		for (int i = 0; i < 4; i++) session.Run("click Next Step");
		string last = session.Run("show");
		Assert.Contains("Step Progress: 5/5", last);
		Assert.Contains("Step Text: The game is won when all 52 cards are on the foundations.", last);
		Assert.Equal("Rules Win", Find<UnityEngine.UI.Image>("Step Image").sprite.name);
		Assert.Contains("Previous Step", Line(last, "buttons:"));
		Assert.DoesNotContain("Next Step", Line(last, "buttons:"));
		session.Run("click Previous Step");
		string back = session.Run("show");
		Assert.Contains("Step Progress: 4/5", back);
		Assert.Contains("Next Step", Line(back, "buttons:"));
	}

	[Fact]
	public void UiFollowsItsDataEventsAndOrientation() {
		Session session = Start(USConstants.CARD_MATCH);
		string view = session.Run("show");
		// Card Match has no hints, nothing is impossible or won; signed in, the login panel and loader are gone.
		Assert.DoesNotContain("Hint", Line(view, "buttons:"));
		Assert.DoesNotContain("Impossible:", view);
		Assert.Equal("windows: ", Line(view, "windows:"));
		Assert.Null(GameObject.Find("Login Panel"));
		Assert.Null(GameObject.Find("Loader"));
		Assert.Contains("Build Info: Example v1", view);
		// Data saying the game is impossible shows its text.
		USData.instance.SetValue("impossible", "True");
		Assert.NotNull(GameObject.Find("Top Bar/Impossible"));

		// A matched pair scores 10: the score text shows it at once, the counter counts up to it.
		var pair = UnityEngine.Object.FindObjectsOfType<USAnimatableCard>().GroupBy(c => c.Rank + " " + c.Suit).First(g => g.Count() == 2).ToArray();
		session.Run("tap " + pair[0].dc.name);
		// The second tap as the host delivers it, looked at a fifth of a second later.
		pair[1].gameObject.SendMessage("OnMouseDown");
		EngineHost.Frame();
		pair[1].gameObject.SendMessage("OnMouseUp");
		EngineHost.Run(0.2f);
		string counting = session.Run("show");
		Assert.Contains("Score: Score: 10", counting);
		Assert.InRange(int.Parse(Line(counting, "Score Counter:").Substring(15)), 1, 9);
		EngineHost.Run(0.4f);
		Assert.Contains("Score Counter: 10", session.Run("show"));

		// The show/hide button hides the stats and closes its eye, and back.
		session.Run("click Show Hide");
		Assert.DoesNotContain("Score Counter:", session.Run("show"));
		Assert.Equal("Eye Closed", Find<UnityEngine.UI.Image>("Show Hide").sprite.name);
		session.Run("click Show Hide");
		Assert.Contains("Score Counter:", session.Run("show"));

		// Difficulty ticks follow the setting; the change closes the settings window through its event.
		session.Run("click Settings");
		SLDifficulty ticks = Find<SLDifficulty>("Difficulty");
		Assert.True(ticks.tickHard.activeSelf);
		session.Run("click Easy");
		Assert.Equal(new[] { true, false, false }, new[] { ticks.tickEasy, ticks.tickIntermediate, ticks.tickHard }.Select(t => t.activeSelf));
		Assert.Equal("windows: ", Line(session.Run("show"), "windows:"));

		// The loader shows while signing in and goes on failure.
		USEventManager.TriggerEvent(SLEvents.LOGGING_IN);
		Assert.NotNull(GameObject.Find("Loader"));
		USEventManager.TriggerEvent(SLEvents.LOGIN_FAILED);
		Assert.Null(GameObject.Find("Loader"));

		// Turned to landscape, the landscape toolbar replaces the portrait one.
		Screen.orientation = ScreenOrientation.LandscapeLeft;
		EngineHost.Frame();
		Assert.Null(GameObject.Find("Portrait UI"));
		Assert.NotNull(GameObject.Find("Landscape UI/Toolbar/Restart"));

		// The top scores show with the UI and their old rows go when new scores arrive.
		USEventManager.TriggerEvent(SLEvents.TOGGLE_UI_VISIBILITY_ON);
		USStats top = Find<USStats>("Top Scores");
		Assert.True(top.gameObject.activeSelf);
		SLScoreEntry row = UnityEngine.Object.Instantiate(top.entryPrefab, top.transform);
		USEventManager.TriggerEvent("TopScoresLoaded", null);
		EngineHost.Frame();
		Assert.True(row == null);
	}

	[Fact]
	public void CardEventsPlayTheirSoundsAndTheFoundationRisesInPitch() {
		Session session = Start();
		USDynamicContainer[] foundations = new[] { "Hearts", "Spades", "Diamonds", "Clubs" }.Select(Find<USDynamicContainer>).ToArray();
		string[] sources = { "Waste", "Pile 0", "Pile 1", "Pile 2", "Pile 3", "Pile 4", "Pile 5", "Pile 6" };
		var pitches = new List<float>();
		// Whatever the deal: put the first two cards that can go up on the foundations, drawing and
		// recycling the stock for them, and deal anew after two recycles without.
		for (int i = 0, recycles = 0; i < 400 && pitches.Count < 2; i++) {
			string from = sources.FirstOrDefault(s => {
				USAnimatableCard top = Find<USDynamicContainer>(s).GetTopCard();
				return top != null && !top.card.faceDown && foundations.Any(f => f.Accepts(top));
			});
			int[] before = foundations.Select(f => f.NumCards()).ToArray();
			if (from != null) session.Run("doubletap " + from + "/1");
			else if (Find<USDynamicContainer>("Stack").HasCards() || recycles++ < 2) session.Run("tap Stack");
			else { session.Run("click Restart"); recycles = 0; pitches.Clear(); }
			pitches.AddRange(foundations.Where((f, k) => f.NumCards() > before[k]).Select(f => f.GetComponent<AudioSource>().pitch));
		}
		Assert.Equal(new[] { 0.5f + 1 / 26f, 0.5f + 2 / 26f }, pitches);
		while (Find<USDynamicContainer>("Stack").HasCards()) session.Run("tap Stack");
		session.Run("tap Stack");
		foreach (string sound in new[] { "Audio plays Cards Deal", "Audio plays Card Flip", "Audio plays Card Place", "plays Foundation", "Audio plays Waste To Stack" })
			Assert.Contains(UnityEngine.Debug.Lines, l => l.StartsWith("[Audio] ") && l.EndsWith(sound));
		// The card sounds go through the Sound Effects group: silent with sound off, heard with it on.
		foreach (bool on in new[] { false, true }) {
			foreach (string click in new[] { "Settings", "Sound", "Close" }) session.Run("click " + click);
			session.Run("wait 2");
			session.Run("tap Stack");
			Assert.Equal(!on, UnityEngine.Debug.Lines.Last(l => l.StartsWith("[Audio] Audio plays ")).EndsWith(" (silent)"));
		}
	}

	[Fact]
	public void ResetDataClearsThePrefsAndKeepsTheSignedInUserId() {
		Session session = Start(USConstants.FREECELL);
		Assert.Equal("local", USData.instance.GetValue("userId"));
		session.Run("click Settings");
		session.Run("click Reset Data");
		Assert.False(PlayerPrefs.HasKey("gameMode"));
		Assert.Equal("local", USData.instance.GetValue("userId"));
	}
}
