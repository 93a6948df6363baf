/*
 * Drives the example's main scene through Session text commands and checks the returned view line
 * by line, along with engine objects, analytics records and logged lines. Each test has its own
 * prefs file, which is deleted in Dispose. A second Session on the same file acts as a restart.
 * Line returns the first view line with a given prefix. NoFaults fails the test if any exception
 * or error line was logged.
 */
using System;
using System.IO;
using System.Linq;
using Example;
using Firebase.Analytics;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Game mode, settings, language and themes, through the example's main scene and commands.
public class SettingsTests : IDisposable {
	readonly string prefs = Path.Combine(Path.GetTempPath(), "settings-tests-" + Guid.NewGuid().ToString("N") + ".json");

	public void Dispose() {
		File.Delete(prefs);
	}

	static string Line(string view, string start) {
		// Carriage returns are trimmed so prefix and equality checks work with either line ending.
		// The result is null when no line matches, which tests use to assert that a section is
		// absent.
		return view.Split('\n').Select(l => l.TrimEnd('\r')).FirstOrDefault(l => l.StartsWith(start));
	}

	static void NoFaults() {
		Assert.DoesNotContain(UnityEngine.Debug.Lines, l => l.StartsWith("[Exception]") || l.StartsWith("[Error]"));
	}

	[Fact]
	public void ChoosingAModeDealsItInPlaceOfTheRunningGameAndSingleGameModeHidesThePicker() {
		Session session = new Session(prefs);
		SLGame klondike = USManager.instance.game;
		session.Run("click Game Mode");
		Assert.Equal("windows: Game Mode Window", Line(session.Run("show"), "windows:"));
		session.Run("click FreeCell");
		string view = session.Run("show");
		Assert.True(klondike == null);
		Assert.StartsWith("game: Freecell", view);
		// FreeCell has no stock, so a missing "Stack:" line shows the Klondike layout was not left
		// behind.
		Assert.Null(Line(view, "Stack:"));
		Assert.Equal("windows: ", Line(view, "windows:"));

		session.Run("click Game Mode");
		session.Run("click Klondike");
		EngineHost.Run(2);
		view = session.Run("show");
		Assert.StartsWith("game: Klondike", view);
		Assert.Null(Line(view, "Freecell 0:"));
		// Splitting a pile line on spaces gives two label tokens ("Pile", "n:") plus one per card.
		// Klondike deals 1 to 7 cards over seven piles, and 1+2+...+7 = 28.
		Assert.Equal(28, Enumerable.Range(0, 7).Sum(p => Line(view, "Pile " + p + ":").Split(' ').Length - 2));
		NoFaults();

		// The config's single-game mode deals its default game and hides what does not apply to it.
		string original = Resources.RootPath, root = Path.Combine(Path.GetTempPath(), "settings-tests-" + Guid.NewGuid().ToString("N"));
		try {
			foreach (string file in Directory.GetFiles(original, "*", SearchOption.AllDirectories)) {
				// The path relative to the original root is appended to the new root. Its
				// directory is created first because File.Copy does not create directories.
				Directory.CreateDirectory(Path.GetDirectoryName(root + file.Substring(original.Length)));
				File.Copy(file, root + file.Substring(original.Length));
			}
			string config = Path.Combine(root, "sl-config.json");
			// Plain text replacement only works if the config has these exact spellings, including
			// the space after each colon. Otherwise the file is unchanged and the Spider assertion
			// fails.
			File.WriteAllText(config, File.ReadAllText(config).Replace("\"singleGameMode\": false", "\"singleGameMode\": true")
				.Replace("\"defaultGameMode\": \"Klondike\"", "\"defaultGameMode\": \"Spider\""));
			Resources.RootPath = root;
			session = new Session(prefs);
			session.Run("click Settings");
			view = session.Run("show");
			Assert.StartsWith("game: Spider", view);
			Assert.DoesNotContain("Game Mode", Line(view, "buttons:"));
			// Three Card and Hints are missing here, unlike the full toggle list in the next test.
			Assert.Equal("toggles: Music on, Sound on, Info Bubbles off, Single Tap on, Highlight Movable on, Fast on", Line(view, "toggles:"));
		} finally {
			Resources.RootPath = original;
			Directory.Delete(root, true);
		}
	}

	[Fact]
	public void EachSettingChangesTheGameIsReportedAndIsKeptAcrossARestart() {
		Session session = new Session(prefs);
		// Both lists are cleared first so the assertions below see only what this test's clicks
		// recorded.
		FirebaseAnalytics.UserProperties.Clear();
		FirebaseAnalytics.Events.Clear();
		session.Run("click Settings");
		foreach (string toggle in new[] { "Music", "Sound", "Three Card", "Hints", "Highlight Movable", "Single Tap", "Fast", "Info Bubbles" })
			session.Run("click " + toggle);
		session.Run("click Intermediate");
		EngineHost.Run(3);
		string view = session.Run("show");

		USSettings settings = USSettings.instance;
		settings.mixer.GetFloat("Music", out float music);
		settings.mixer.GetFloat("Sound Effects", out float sound);
		// -80 dB is the lowest volume a Unity mixer group accepts, so both groups are muted.
		Assert.Equal(new[] { -80f, -80f }, new[] { music, sound });
		// The comparison is ordered and exact: only these five settings set user properties, in
		// click order.
		Assert.Equal(new[] { "pref_music=off", "pref_sound=off", "pref_three_card=on", "pref_single_tap=off", "pref_difficulty=intermediate" },
			FirebaseAnalytics.UserProperties);
		// Difficulty restarts and closes the settings; the new deal draws three and moves at normal speed.
		Assert.Contains("RequestRestart", FirebaseAnalytics.Events);
		Assert.Equal("windows: ", Line(view, "windows:"));
		// Face-down cards are bracketed, so after skipping the "Waste:" label this counts face-up
		// cards.
		Assert.Equal(3, Line(view, "Waste:").Split(' ').Skip(1).Count(c => !c.StartsWith("[")));
		Assert.Contains("Three Label: 3x", view);
		Assert.NotNull(Line(view, "Bubble Draw:"));
		Assert.All(UnityEngine.Object.FindObjectsOfType<USAnimatableCard>(), c => Assert.Equal(USConstants.NORMAL_LERP_SPEED, c.duration));

		session = new Session(prefs);
		session.Run("click Settings");
		view = session.Run("show");
		// The display order differs from the click order above, so the whole line is compared.
		Assert.Equal("toggles: Music off, Sound off, Three Card on, Info Bubbles on, Single Tap off, Hints off, Highlight Movable off, Fast off", Line(view, "toggles:"));
		Assert.Equal(USConstants.INTERMEDIATE, USSettings.instance.difficulty);
		Assert.True(USSettings.instance.mixer.GetFloat("Music", out music) && music == -80);
		NoFaults();
	}

	[Fact]
	public void ChoosingALanguageSwitchesEveryTextFlipsArabicAndClosesTheWindow() {
		Session session = new Session(prefs);
		session.Run("click Language");
		string view = session.Run("show");
		Assert.Contains("Button (English), Button (Français), Button (العربية)", view);
		Assert.Equal(new[] { "Flag en", "Flag fr", "Flag ar" },
			GameObject.Find("Lang Panel").GetComponentsInChildren<Button>().Select(b => b.GetComponent<Image>().sprite.name));

		session.Run("click العربية");
		view = session.Run("show");
		Assert.StartsWith("game: Klondike, theme: ", view);
		Assert.Contains("lang: ar", Line(view, "game:"));
		Assert.Equal("windows: ", Line(view, "windows:"));
		Assert.Equal("Score: النقاط: 0", Line(view, "Score:"));
		Assert.Equal("Game Name: اللعبة: Classic", Line(view, "Game Name:"));
		Assert.Contains("Restart (لعبة جديدة)", view);
		Assert.Equal(TextAnchor.MiddleRight, GameObject.Find("Score").GetComponent<Text>().alignment);
		NoFaults();
	}

	[Fact]
	public void ChoosingAThemeLoadsItsSceneRetexturesTheCardsAndFadesToItsMusic() {
		Session session = new Session(prefs);
		AudioSource music = GameObject.Find("Background Music").GetComponent<AudioSource>();
		string[] themes = { "Random", "Pond", "Spooky", "Aliens", "Candy", "Retro", "Pirates", "Plain" };
		for (int theme = 0; theme < themes.Length; theme++) {
			session.Run("click Settings");
			// Starting at offset 2 and wrapping, the clicks cover every theme once, with Random
			// next to last. Random can load any theme, so the expected name comes from the loaded
			// theme's id rather than from the click.
			session.Run("click " + themes[(theme + 2) % themes.Length]);
			EngineHost.Run(3);
			USTheme loaded = GameObject.Find("Theme").GetComponent<USTheme>();
			string name = themes[loaded.themeId];
			Assert.Equal(name + " Music", music.clip.name);
			Assert.All(UnityEngine.Object.FindObjectsOfType<USCard>(),
				c => Assert.Equal(name + " cardBack", c.transform.Find("CardBack").GetComponent<Renderer>().material.GetTexture("_MainTex").name));
		}
		// Eight switches leave one theme object, so each load replaces the one before.
		Assert.Single(UnityEngine.Object.FindObjectsOfType<USTheme>());
		NoFaults();
	}
}
