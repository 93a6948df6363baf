// The main scene as a scene file would hold it: the camera, the managers, the UI with its windows,
// and the prefabs the scene refers to (kept as templates under an inactive "Prefabs" object).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;
using static Example.Kit;

namespace Example {
	partial class Scene {
		/// <summary>
		/// Filled once by BuildUi with the eight windows in the order they are made; the text view
		/// lists the active ones in this order.
		/// </summary>
		public readonly List<GameObject> Windows = new List<GameObject>();

		/// <summary>
		/// The fields below are set in BuildMain before BuildUi runs, because BuildUi, Toolbar and
		/// the button lambdas read them. Method groups such as manager.RequestRestart and undo.Undo
		/// are bound to their object when each button is made, so these fields must already be set.
		/// </summary>
		USEventManager events;
		USManager manager;
		USSettings settings;
		SLUndoManager undo;
		SLPlayGames playGames;
		GameObject prefabRoot, canvas, settingsWindow, gameModeWindow, languageWindow, winWindow, rateWindow;
		// The scene's mixer: the card sounds go through its Sound Effects group, the music through Music.
		readonly AudioMixer mixer = new AudioMixer { name = "Main Mixer" };
		/// <summary>
		/// Made in BuildMain and used twice: by the Audio source there and by the pile prefab's
		/// AudioSource. BuildMain must therefore set it before BuildGamePrefabs.
		/// </summary>
		AudioMixerGroup soundEffects;
		/// <summary>
		/// Toolbar adds one Undo button per toolbar, so it holds two. It is copied into
		/// settings.undoButtons with ToArray, so anything added after that copy does not reach the
		/// settings.
		/// </summary>
		readonly List<GameObject> undoButtons = new List<GameObject>();

		/// <summary>
		/// The index in this array is the theme id. Theme button i sets st.theme = i, themeIcons[i]
		/// is named after entry i, and the text view turns USTheme.themeId back into a name with
		/// it.
		/// </summary>
		public static readonly string[] ThemeButtons = { "Random", "Pond", "Spooky", "Aliens", "Candy", "Retro", "Pirates", "Plain" };

		// Loaded as a scene is: every Awake runs once all objects and inspector values are in place.
		public void Build() {
			// BuildMain is handed over, not called here; the host runs it and then wakes the
			// objects.
			EngineHost.BuildScene(BuildMain);
		}

		void BuildMain() {
			// The "MainCamera" tag is what makes Camera.main return this camera, which the drag
			// command uses to place the mouse over a pile.
			GameObject cam = Go("Main Camera", null, true, "MainCamera");
			// Ten units up and turned 90 degrees about x, it looks straight down on the table. The
			// far clip of 15 keeps the table inside the view.
			cam.transform.position = new Vector3(0, 10, 0);
			cam.transform.eulerAngles = new Vector3(90, 0, 0);
			cam.Add<Camera>(c => { c.fieldOfView = 60; c.nearClipPlane = 0.3f; c.farClipPlane = 15; });

			GameObject managers = Go("Managers");
			// Inactive, so the templates built under it never wake; only their Instantiate copies
			// do.
			GameObject prefabs = Go("Prefabs", null, false);
			canvas = Go("Canvas");
			canvas.Add<Canvas>(c => c.scaleFactor = 1);

			events = managers.Add<USEventManager>();
			managers.Add<USData>();
			managers.Add<SLConfig>();
			SLLayout layout = managers.Add<SLLayout>();
			managers.Add<SLWindowManager>();
			undo = managers.Add<SLUndoManager>();
			USi18n i18n = managers.Add<USi18n>();
			settings = managers.Add<USSettings>();
			managers.Add<SLAnalytics>();
			managers.Add<SLPlayerStats>();
			SLLoader loader = managers.Add<SLLoader>();
			playGames = managers.Add<SLPlayGames>();
			manager = managers.Add<USManager>();
			// Unlike the Music group below, this group is kept in a field so the pile prefab can
			// route its sound through it.
			soundEffects = new AudioMixerGroup { name = "Sound Effects", audioMixer = mixer };
			GameObject audio = Go("Audio", managers);
			audio.Add<AudioSource>(a => a.outputAudioMixerGroup = soundEffects);
			audio.Add<USAudioManager>(a => {
				a.cardPlace = Clip("Card Place"); a.wasteToStack = Clip("Waste To Stack"); a.cardFlip = Clip("Card Flip");
				a.cardDeal = Clip("Card Deal"); a.cardsDeal = Clip("Cards Deal");
			});
			GameObject music = Go("Background Music", managers);
			// The Music group is not kept anywhere; it reaches the settings only through
			// settings.mixer.
			music.Add<AudioSource>(a => { a.loop = true; a.volume = 1; a.outputAudioMixerGroup = new AudioMixerGroup { name = "Music", audioMixer = mixer }; });
			music.Add<SLBackgroundMusic>(m => { m.yieldTime = 0.2f; m.delta = 0.1f; });

			// This must be set before BuildUi, because LangButtonPrefab and ScoreEntryPrefab,
			// called from BuildUi, make their templates under prefabRoot.
			prefabRoot = prefabs;
			BuildUi(layout, i18n, loader);
			BuildGamePrefabs();
			// Starts at 1, so scene 0 gets no builder. The loop variable is copied into themeId,
			// so each builder captures its own value. Capturing i directly would give every
			// builder the final value, THEME_SCENES.Length.
			for (int i = 1; i < USConstants.THEME_SCENES.Length; i++) {
				int themeId = i;
				UnityEngine.SceneManagement.SceneManager.RegisterSceneBuilder(USConstants.THEME_SCENES[i], () => BuildTheme(themeId));
			}
		}

		void BuildUi(SLLayout layout, USi18n i18n, SLLoader loader) {
			// Top bar: stats, game name, three-card label, mode, theme, language and show/hide.
			GameObject top = Go("Top Bar", canvas);
			GameObject stats = Go("Stats", top);
			I18nData(stats, "Score", "ui.score");
			I18nData(stats, "Moves", "ui.moves");
			I18nData(stats, "Time", "ui.time");
			Data(stats, "Score Counter", "score", true);
			I18nData(top, "Game Name", "ui.mode");
			// Kept so it can be handed to settings.threeLabel at the end.
			GameObject threeLabel = I18n(top, "Three Label", "ui.three").gameObject;
			Image star = Go("Star", top).Add<Image>();
			Image hand = Go("Hand", top).Add<Image>();
			Button modeButton = Btn(top, "Game Mode", "button.gamemode");
			Button themeButton = Btn(top, "Theme Button", "button.theme");
			Image themeIcon = Go("Theme Icon", themeButton.gameObject).Add<Image>();
			Button langButton = Btn(top, "Language", "button.language");
			Button showHide = Btn(top, "Show Hide", "button.showhide");
			// The stats group is the only object it shows and hides. It starts on, with the Image
			// of the same button as its icon.
			SLShowHideElements showHideElements = showHide.gameObject.Add<SLShowHideElements>(s => {
				s.open = Spr("Eye Open"); s.closed = Spr("Eye Closed"); s.icon = showHide.GetComponent<Image>();
				s.toggleGroup = new[] { stats }; s.on = true;
			});
			// The listener is added only once the component exists, since showHideElements is not
			// assigned until Add returns.
			showHide.onClick.AddListener(showHideElements.Toggle);
			I18n(top, "Impossible", "ui.impossible");
			Label(top, "Build Info", "local build").gameObject.Add<ManifestInfoText>();
			Data(top, "Version", "application.version");

			// Info bubbles, shown with the info bubbles setting.
			GameObject bubbles = Go("Info Bubbles", canvas);
			// These two bubbles are handed to settings.noobGos, which is what the info bubbles
			// setting acts on.
			GameObject[] noob = { I18n(bubbles, "Bubble Draw", "bubble.draw").gameObject, I18n(bubbles, "Bubble Foundation", "bubble.foundation").gameObject };

			// Windows.
			settingsWindow = Window(canvas, "Settings Window", "window.settings");
			gameModeWindow = Window(canvas, "Game Mode Window", "window.gamemode");
			languageWindow = Window(canvas, "Language Window", "window.language");
			winWindow = Window(canvas, "Win Window", "window.win");
			GameObject calendarWindow = Window(canvas, "Calendar Window", "window.calendar");
			GameObject rulesWindow = Window(canvas, "Rules Window", "window.rules");
			GameObject helpWindow = Window(canvas, "Help Window", "window.help");
			rateWindow = Window(canvas, "Rate Window", "window.rate");
			Windows.AddRange(new[] { settingsWindow, gameModeWindow, languageWindow, winWindow, calendarWindow, rulesWindow, helpWindow, rateWindow });
			// Open only sets the window active; it does not go through SLWindowManager.
			modeButton.onClick.AddListener(Open(gameModeWindow));
			themeButton.onClick.AddListener(Open(settingsWindow));
			langButton.onClick.AddListener(Open(languageWindow));

			// Portrait and landscape toolbars, switched by SLLayout.
			GameObject portrait = Go("Portrait UI", canvas);
			// Landscape starts inactive. SLLayout switches between the two roots it is given
			// below.
			GameObject landscape = Go("Landscape UI", canvas, false);
			// Called once per orientation, so every toolbar button, including Undo and Hint,
			// exists twice.
			Toolbar(portrait, calendarWindow, rulesWindow, helpWindow);
			Toolbar(landscape, calendarWindow, rulesWindow, helpWindow);
			layout.uiPortrait = portrait;
			layout.uiLandscape = landscape;

			// Settings window: toggles calling the settings' properties, difficulty, themes, reset.
			GameObject s = settingsWindow;
			USSettings st = settings;
			// Tgl sets isOn before it adds the listener, so these starting values do not call the
			// settings' setters.
			Toggle music = Tgl(s, "Music", "setting.music", true, v => st.music = v);
			Toggle sound = Tgl(s, "Sound", "setting.sound", true, v => st.sound = v);
			Toggle three = Tgl(s, "Three Card", "setting.threecard", false, v => st.threeCard = v);
			Toggle bubblesToggle = Tgl(s, "Info Bubbles", "setting.infobubbles", false, v => st.infoBubbles = v);
			Toggle singleTap = Tgl(s, "Single Tap", "setting.singletap", true, v => st.singleTap = v);
			Toggle hints = Tgl(s, "Hints", "setting.hints", true, v => st.hints = v);
			Toggle movable = Tgl(s, "Highlight Movable", "setting.highlightmovable", true, v => st.highlightMovable = v);
			Toggle fast = Tgl(s, "Fast", "setting.fast", true, v => st.fast = v);
			GameObject difficulty = Go("Difficulty", s);
			I18n(difficulty, "Difficulty Title", "difficulty.title");
			var ticks = new Dictionary<string, GameObject>();
			foreach (string level in new[] { USConstants.EASY, USConstants.INTERMEDIATE, USConstants.HARD }) {
				// Upper-cases the level's first letter to make the object name; an empty level
				// string would throw here. The tick's name must end in " Tick", because the text
				// view's ✓ mark looks for that suffix.
				string name = char.ToUpper(level[0]) + level.Substring(1);
				// foreach gives each pass a fresh level, so each button sets its own difficulty.
				Button b = Btn(difficulty, name, "difficulty." + level, () => st.difficulty = level);
				ticks[level] = Go(name + " Tick", b.gameObject, false);
				ticks[level].Add<Image>();
			}
			// The ticks start inactive; SLDifficulty receives them by level through the
			// dictionary.
			difficulty.Add<SLDifficulty>(d => { d.tickEasy = ticks[USConstants.EASY]; d.tickIntermediate = ticks[USConstants.INTERMEDIATE]; d.tickHard = ticks[USConstants.HARD]; });
			GameObject themes = Go("Themes", s);
			for (int i = 0; i < ThemeButtons.Length; i++) {
				int theme = i;
				// THEME_I18N_NAMES must have at least as many entries as ThemeButtons, or index i
				// throws.
				Btn(themes, ThemeButtons[i], USConstants.THEME_I18N_NAMES[i], () => st.theme = theme);
			}
			Btn(s, "Reset Data", "button.resetdata", () => USData.instance.SafeDeletePrefs());

			// Game mode window: one button per game; choosing one also closes the window.
			string[,] modes = { { "Klondike", USConstants.KLONDIKE, "mode.klondike" }, { "FreeCell", USConstants.FREECELL, "mode.freecell" },
				{ "Spider", USConstants.SPIDER, "mode.spider" }, { "Card Match", USConstants.CARD_MATCH, "mode.cardmatch" },
				{ "Poker Hand", USConstants.POKER_HAND, "mode.pokerhand" } };
			// Each row holds the object name, the mode value and the label key, in columns 0, 1
			// and 2.
			for (int i = 0; i < modes.GetLength(0); i++) {
				string mode = modes[i, 1];
				GameObject w = gameModeWindow;
				// Listeners run in the order they were added, so the mode is set before the window
				// hides.
				Btn(gameModeWindow, modes[i, 0], modes[i, 2], () => st.gameMode = mode, () => SLWindowManager.instance.HideWindow(w));
			}

			// Language window: a panel that makes one button per language pack.
			GameObject langPanel = Go("Lang Panel", languageWindow);
			// The panel copies the template, which lives under prefabRoot.
			langPanel.Add<USLangPanel>(p => { p.langWindow = languageWindow; p.langButtonPrefab = LangButtonPrefab(); });

			// Win window, opened and closed by the "won" value.
			I18nData(winWindow, "Win Score", "win.score");
			I18nData(winWindow, "Win Pot", "win.pot");
			Btn(winWindow, "Play Again", "button.restart", manager.RequestRestart);

			// Calendar window: month, previous and next, and 42 day cells starting on Sunday.
			SLCalendar calendar = calendarWindow.Add<SLCalendar>(c => {
				c.monthText = Label(calendarWindow, "Month");
				c.prevMonthButton = Btn(calendarWindow, "Previous Month", "button.prev");
				c.nextMonthButton = Btn(calendarWindow, "Next Month", "button.next");
				GameObject days = Go("Days", calendarWindow);
				c.entries = new SLCalendarEntry[42];
				for (int i = 0; i < 42; i++) {
					GameObject cell = Go("Day " + (i + 1), days);
					c.entries[i] = cell.Add<SLCalendarEntry>(e => { e.iconImage = Go("Icon", cell).Add<Image>(); e.dateText = Label(cell, "Date"); });
				}
			});
			// The listeners are added here because calendar is only assigned once Add returns.
			calendar.prevMonthButton.onClick.AddListener(calendar.PrevMonth);
			calendar.nextMonthButton.onClick.AddListener(calendar.NextMonth);

			// Rules window: step image, text and progress, previous and next.
			SLRules rules = rulesWindow.Add<SLRules>(r => {
				// Step images and descriptions pair up by index; both arrays have five entries.
				r.stepImages = new[] { Spr("Rules Deal"), Spr("Rules Tableau"), Spr("Rules Stock"), Spr("Rules Foundations"), Spr("Rules Win") };
				r.stepDescriptions = new[] {
					"Cards are dealt into seven piles; only the top card of each is face up.",
					"Build the piles down in alternating colours; move a face-up run as a whole.",
					"Tap the stock to draw cards; tap the empty stock to turn the waste over.",
					"Move each suit to its foundation, from the ace up to the king.",
					"The game is won when all 52 cards are on the foundations." };
				r.uiImage = Go("Step Image", rulesWindow).Add<Image>();
				r.uiText = Label(rulesWindow, "Step Text");
				r.uiStepProgress = Label(rulesWindow, "Step Progress");
				r.uiButtonPrevStep = Btn(rulesWindow, "Previous Step", "button.prev");
				r.uiButtonNextStep = Btn(rulesWindow, "Next Step", "button.next");
			});
			rules.uiButtonPrevStep.onClick.AddListener(rules.Prev);
			rules.uiButtonNextStep.onClick.AddListener(rules.Next);

			helpWindow.Add<SLHelpWindow>();
			I18n(helpWindow, "Help Text", "help.text");
			I18n(rateWindow, "Rate Text", "rate.text");
			// Rate and Later do the same thing: they only hide the window.
			Btn(rateWindow, "Rate", "button.rate", () => SLWindowManager.instance.HideWindow(rateWindow));
			Btn(rateWindow, "Later", "button.later", () => SLWindowManager.instance.HideWindow(rateWindow));

			// Top scores list, shown when a game is won.
			GameObject topScores = Go("Top Scores", canvas);
			// Alternating rows differ only in alpha, 0.2 against 0.1, over white.
			topScores.Add<USStats>(u => { u.entryPrefab = ScoreEntryPrefab(); u.evenRowColor = new Color(1, 1, 1, 0.2f); u.oddRowColor = new Color(1, 1, 1, 0.1f); });

			// Loader and login panel.
			loader.uiLoader = Go("Loader", canvas, false);
			I18n(loader.uiLoader, "Loading", "loader.text");
			GameObject login = Go("Login Panel", canvas);
			login.Add<SLLogin>(l => {
				// The Authenticate callback turns its bool into an event: true triggers LOGGED_IN
				// and false triggers LOGIN_FAILED.
				l.uiPlayLogin = Btn(login, "Play Login", "button.playlogin", () => GooglePlayGames.PlayGamesPlatform.Instance.Authenticate(ok => USEventManager.TriggerEvent(ok ? SLEvents.LOGGED_IN : SLEvents.LOGIN_FAILED))).gameObject;
				l.uiGuestLogin = Btn(login, "Guest Login", "button.guestlogin", () => SLWindowManager.instance.HideWindow(login)).gameObject;
			});

			// Shown and hidden by data values and events.
			canvas.Add<USDataAwareShowHide>(d => { d.key = "impossible"; d.component = top.transform.Find("Impossible").gameObject; });
			canvas.Add<USDataAwareShowHide>(d => { d.key = "won"; d.component = winWindow; });
			// Each call adds a separate USEventAware to the canvas, holding one event name and one
			// action.
			EventAction(SLEvents.REQUEST_SHOW_GAME_MODE_WINDOW, Open(gameModeWindow));
			EventAction(SLEvents.REQUEST_HIDE_SETTINGS, () => SLWindowManager.instance.HideWindow(settingsWindow));
			EventAction(SLEvents.REQUEST_HIDE_WIN_WINDOW, () => SLWindowManager.instance.HideWindow(winWindow));
			EventAction(SLEvents.REQUEST_RATE_GAME, Open(rateWindow));
			EventAction(SLEvents.TOGGLE_UI_VISIBILITY_ON, () => topScores.SetActive(true));
			EventAction(SLEvents.TOGGLE_UI_VISIBILITY_OFF, () => topScores.SetActive(false));

			i18n.langSettingFlag = langButton;
			i18n.en = Spr("Flag en"); i18n.fr = Spr("Flag fr"); i18n.cs = Spr("Flag cs"); i18n.sk = Spr("Flag sk");
			i18n.es = Spr("Flag es"); i18n.de = Spr("Flag de"); i18n.ru = Spr("Flag ru"); i18n.pt = Spr("Flag pt");
			i18n.it = Spr("Flag it"); i18n.ja = Spr("Flag ja"); i18n.zh = Spr("Flag zh"); i18n.ar = Spr("Flag ar");

			// This must come after both Toolbar calls, since ToArray copies the list as it stands.
			settings.undoButtons = undoButtons.ToArray();
			settings.toggleMusic = music; settings.toggleSound = sound; settings.toggle3Card = three;
			settings.toggleInfoBubbles = bubblesToggle; settings.toggleSingleTap = singleTap; settings.toggleHints = hints;
			settings.toggleHighlightMovable = movable; settings.toggleFast = fast;
			settings.threeLabel = threeLabel;
			settings.noobGos = noob;
			// The array is sized from ThemeButtons, one icon per theme, named for example "Pond
			// Icon".
			settings.themeIcons = new Sprite[ThemeButtons.Length];
			for (int i = 0; i < ThemeButtons.Length; i++) settings.themeIcons[i] = Spr(ThemeButtons[i] + " Icon");
			settings.uiGameMode = modeButton.gameObject;
			settings.uiHints = hints.gameObject; settings.uiHighlightMovable = movable.gameObject;
			settings.ui3xDraw = three.gameObject; settings.uiSingleTap = singleTap.gameObject;
			settings.mixer = mixer;
			settings.gameModeButton = modeButton;
			settings.themeButtonIcon = themeIcon;
			settings.klondikeIcon = Spr("Klondike Icon"); settings.freecellIcon = Spr("FreeCell Icon");
			settings.cardMatchIcon = Spr("Card Match Icon"); settings.spiderIcon = Spr("Spider Icon");

			manager.uiStarImage = star; manager.uiHandImage = hand;
			manager.defaultStar = Spr("Star"); manager.defaultHand = Spr("Hand");
			manager.pokerHandCoins = Spr("Coins"); manager.pokerHandPot = Spr("Pot");
		}

		// The game buttons; the Hint button shows only while the game has hints.
		void Toolbar(GameObject parent, GameObject calendarWindow, GameObject rulesWindow, GameObject helpWindow) {
			GameObject bar = Go("Toolbar", parent);
			Btn(bar, "Restart", "button.restart", manager.RequestRestart);
			Btn(bar, "Draw", "button.draw", () => events.TriggerEventFromGUI(SLEvents.REQUEST_DRAW));
			Button hint = Btn(bar, "Hint", "button.hint", () => events.TriggerEventFromGUI(SLEvents.REQUEST_HINT));
			undoButtons.Add(Btn(bar, "Undo", "button.undo", undo.Undo).gameObject);
			Btn(bar, "Settings", "button.settings", Open(settingsWindow));
			Btn(bar, "Calendar", "button.calendar", Open(calendarWindow));
			Btn(bar, "Rules", "button.rules", Open(rulesWindow));
			Btn(bar, "Help", "button.help", Open(helpWindow));
			Btn(bar, "Leaderboards", "button.leaderboards", playGames.ShowLeaderboards);
			Btn(bar, "Achievements", "button.achievements", playGames.ShowAchievements);
			// Each toolbar gets its own show/hide, tied to the "hasHints" data value and that
			// toolbar's Hint button.
			bar.Add<USDataAwareShowHide>(d => { d.key = "hasHints"; d.component = hint.gameObject; });
		}

		void EventAction(string eventName, UnityAction action) {
			// Each USEventAware gets a new UnityEvent, so the actions never share a listener list.
			canvas.Add<USEventAware>(e => { e.eventName = eventName; e.action = new UnityEvent(); e.action.AddListener(action); });
		}
	}
}
