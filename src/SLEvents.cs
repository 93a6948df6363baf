/// <summary>
/// Holds string keys as public static fields, which are not const or readonly, together with two
/// payload classes. CardMove bundles the data for one card transfer between containers. WinEvent
/// turns moves, time and a strategy count into a score when it is constructed. That score reads
/// USSettings.instance for hints and difficulty at that moment, so the settings in effect at
/// construction decide the result.
/// </summary>
public class SLEvents : UnityEngine.MonoBehaviour {
	public static string LOGGING_IN = "LoggingIn";
	public static string LOGGED_IN = "LoggedIn";
	public static string LOGIN_FAILED = "LoginFailed";
	public static string LEADERBOARD_LOADING = "LeaderboardLoading";
	public static string LEADERBOARD_LOADED = "LeaderboardLoaded";
	public static string REQUEST_LEADERBOARD_ALL_TIME = "RequestLeaderboardAllTime";
	public static string REQUEST_LEADERBOARD_DAILY = "RequestLeaderboardDaily";
	public static string REQUEST_LEADERBOARD_WEEKLY = "RequestLeaderboardWeekly";
	public static string REQUEST_AD = "RequestAd";
	public static string REQUEST_SHOW_GAME_MODE_WINDOW = "RequestShowGameModeWindow";
	public static string REQUEST_DISABLE_COLLIDERS = "RequestDisableColliders";
	public static string REQUEST_ENABLE_COLLIDERS = "RequestEnableColliders";
	public static string REQUEST_SHOW_WIN_WINDOW = "RequestShowWinWindow";
	public static string REQUEST_HIDE_WIN_WINDOW = "RequestHideWinWindow";
	public static string REQUEST_RECYCLE = "RequestRecycle";
	public static string REQUEST_DRAW = "RequestDraw";
	public static string REQUEST_RATE_GAME = "RequestRateGame";
	public static string SCREEN_ORIENTATION_CHANGED = "ScreenOrientationChanged";
	public static string LEVEL_LOADING = "LoadingLevel";
	public static string LEVEL_LOADED = "LevelLoaded";
	public static string THEME_CHANGED = "ThemeChanged";
	public static string REQUEST_RESTART = "RequestRestart";
	public static string REQUEST_HINT = "RequestHint";
	public static string REQUEST_HIDE_SETTINGS = "RequestHideSettings";
	public static string TOGGLE_UI_VISIBILITY = "ToggleUIVisibility";
	public static string TOGGLE_UI_VISIBILITY_ON = "ToggleUIVisibilityOn";
	public static string TOGGLE_UI_VISIBILITY_OFF = "ToggleUIVisibilityOff";
	public static string GAME_WON = "GameWon";
	public static string GAME_LOST = "GameLost";
	public static string DEALING_COMPLETED = "DealingCompleted";
	public static string TABLEAU_TURN_OVER = "TableauTurnOver";
	public static string CARD_MOVED = "CardMoved";
	public static string CARD_DOUBLE_TAPPED = "CardDoubleTapped";
	public static string CARD_TAPPED = "CardTapped";
	public static string REQUEST_SHOW_BANNER = "RequestShowBanner";
	public static string REQUEST_HIDE_BANNER = "RequestHideBanner";
	public static string UNDO = "Undo";
	
	/// <summary>
	/// Plain data holder whose fields are all public and can be changed after construction.
	/// </summary>
	public class CardMove {
		public USAnimatableCard Card;
		public USDynamicContainer From;
		public USDynamicContainer To;
		public int Extra;
		public int Count;
		public bool IsUndo;
		public bool IsAuto;
		public SLUndo Undo;
		
		/// <summary>
		/// Only from and to are required. With the defaults, Card and Undo are null, Count is 1,
		/// Extra is 0 and both flags are false.
		/// </summary>
		public CardMove(USDynamicContainer from, USDynamicContainer to, USAnimatableCard card = null, SLUndo undo = null, int count = 1, int extra = 0, bool isUndo = false, bool isAuto = false) {
			this.Card = card;
			this.From = from;
			this.To = to;
			this.Extra = extra;
			this.Count = count;
			this.IsUndo = isUndo;
			this.IsAuto = isAuto;
			this.Undo = undo;
		}
	}
	
	public class WinEvent {
		public int moves;
		public int time;
		public int strategy;
		public bool impossible;
		
		/// <summary>
		/// These bonuses are set only in the non-impossible branch and stay 0 otherwise.
		/// </summary>
		public int movesBonus = 0;
		public int timeBonus = 0;
		public int strategyBonus = 0;
		public int finalScore;
		
		public WinEvent(int moves, int time, int strategy, bool impossible) {
			this. moves = moves;
			this.time = time;
			this.strategy = strategy;
			this.impossible = impossible;
			
			// When impossible is true, the score grows with strategy, time and moves. For example,
			// strategy 1, time 10 and moves 5 give 31582 + 270620 + 123210 = 425412.
			if (impossible) {
				finalScore = 31582 * strategy + 2 * time * 13531 + 2 * moves * 12321;
			} else {
				// Each bonus is clamped at zero. For example, 100 moves gives 20 * 12321 = 246420,
				// while 130 moves gives 0. Likewise, time 200 gives 40 * 15751 = 630040.
				movesBonus = System.Math.Max(0, (120 - moves) * 12321);
				timeBonus = System.Math.Max(0, (240 - time) * 15751);
				strategyBonus = strategy * 17971; 
				finalScore = movesBonus + timeBonus + strategyBonus;
			}
			// The no-hints bonus is added before the difficulty division, so it is divided too.
			if (!USSettings.instance.hints) {
				finalScore += 234543;
			}
			
			// Integer division truncates. On EASY, 900001 becomes 300000. Any difficulty other
			// than EASY or INTERMEDIATE keeps the divisor at 1.
			int difficultyDivisor = 1;
			if (USSettings.instance.difficulty == USConstants.EASY) {
				difficultyDivisor = 3;
			} else if (USSettings.instance.difficulty == USConstants.INTERMEDIATE) {
				difficultyDivisor = 2;
			}
			finalScore /= difficultyDivisor;
		}
	}
}
