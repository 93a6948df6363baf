/*
 * Starts the example's main scene from prepared stored preferences and checks the resulting deal,
 * texts, theme and sign-in. StartWith writes those preferences to a per-test temporary file before
 * the Session is created, and Dispose deletes the file.
 */
using System;
using System.IO;
using System.Linq;
using Example;
using GooglePlayGames;
using UnityEngine;
using Xunit;

// Start-up through the example's main scene.
public class StartTests : IDisposable {
	readonly string prefs = Path.Combine(Path.GetTempPath(), "start-tests-" + Guid.NewGuid().ToString("N") + ".json");

	public void Dispose() {
		File.Delete(prefs);
	}

	/// <summary>
	/// The engine is reset and PlayerPrefs pointed at the temp file before anything is stored. The
	/// values are saved before the session starts, so start-up reads them.
	/// </summary>
	Session StartWith(Action store) {
		EngineHost.Reset();
		PlayerPrefs.FilePath = prefs;
		store();
		PlayerPrefs.Save();
		return new Session(prefs);
	}

	static string Line(string view, string start) {
		return view.Split('\n').Select(l => l.TrimEnd('\r')).FirstOrDefault(l => l.StartsWith(start));
	}

	[Fact]
	public void StoredThemeLanguageAndThreeCardDrawAreHonouredAndKlondikeIsDealt() {
		Session session = StartWith(() => {
			PlayerPrefs.SetInt("theme", (int)Theme.SPOOKY);
			PlayerPrefs.SetString("gameMode", USConstants.KLONDIKE);
			PlayerPrefs.SetString("lang", "fr");
			PlayerPrefs.SetInt("threeCard", 1);
		});
		string view = session.Run("show");

		Assert.Equal((int)Theme.SPOOKY, GameObject.Find("Theme").GetComponent<USTheme>().themeId);
		Assert.NotNull(GameObject.Find("Bats"));
		Assert.StartsWith("game: Klondike, theme: Spooky, lang: fr", view);
		// Three-card draw: the deal turns three cards onto the waste, and the 3x label shows.
		Assert.Equal(3, Line(view, "Waste:").Split(' ').Skip(1).Count(c => !c.StartsWith("[")));
		// With three-card draw, 52 cards minus 28 dealt to the piles and 3 on the waste leaves 21
		// face-down cards in the stack.
		Assert.Equal(21, Line(view, "Stack:").Split(' ').Skip(1).Count(c => c.StartsWith("[")));
		for (int pile = 0; pile < 7; pile++) {
			// Skip(2) drops the "Pile n:" tokens. Pile n holds n+1 cards, and all but the top one
			// are face down.
			string[] cards = Line(view, "Pile " + pile + ":").Split(' ').Skip(2).ToArray();
			Assert.Equal(pile + 1, cards.Length);
			Assert.Equal(pile, cards.Count(c => c.StartsWith("[")));
		}
		Assert.Contains("Three Label: 3x", view);
		Assert.Contains("Score: Score : 0", view);
		Assert.Contains("Restart (Nouvelle partie)", view);
		Assert.Equal("windows: ", Line(view, "windows:"));
		// The Play Games stand-in reports the player signed in.
		Assert.True(PlayGamesPlatform.Instance.localUser.authenticated);
		Assert.Contains(UnityEngine.Debug.Lines, l => l.Contains("[PlayGames] signed in as"));
	}

	[Fact]
	public void WithNoStoredGameTheModeWindowOpensAndNothingIsDealt() {
		// An empty stored mode counts as no game chosen, so the picker opens instead of a deal.
		Session session = StartWith(() => PlayerPrefs.SetString("gameMode", ""));
		string view = session.Run("show");

		Assert.Equal("windows: Game Mode Window", Line(view, "windows:"));
		Assert.Null(Line(view, "Stack:"));
	}
}
