/*
 * In Awake, subscribes to a fixed set of game events and sends each to Firebase Analytics under
 * its own name, with a no-argument and a one-argument listener per event so either kind of trigger
 * is logged.
 */
using UnityEngine;
using Firebase.Analytics;

public class SLAnalytics : MonoBehaviour {

    public static string PREF_MUSIC = "pref_music";
	public static string PREF_SOUND = "pref_sound";
	public static string PREF_THREE_CARD = "pref_three_card";
	public static string PREF_SINGLE_TAP = "pref_single_tap";
	public static string PREF_LANG = "pref_lang";
    public static string PREF_DIFFICULTY = "pref_difficulty";
    public static string PREF_GAME_MODE = "pref_game_mode";

	void Awake () {
		string[] eventNames = new string[] {
			SLEvents.LEVEL_LOADED,
			SLEvents.LEVEL_LOADING,
			SLEvents.LOGGED_IN,
			SLEvents.LOGGING_IN,
			SLEvents.LOGIN_FAILED,
			SLEvents.REQUEST_AD,
			SLEvents.REQUEST_RESTART,
			SLEvents.THEME_CHANGED,
			SLEvents.GAME_WON,
			SLEvents.GAME_LOST,
			SLEvents.REQUEST_LEADERBOARD_ALL_TIME,
			SLEvents.REQUEST_LEADERBOARD_DAILY,
			SLEvents.REQUEST_LEADERBOARD_WEEKLY
		};
		foreach (string eventName in eventNames) {
			// Each delegate captures this local, so every listener logs the name it was registered
			// for.
			string name = eventName;
			USEventManager.StartListening (name, delegate () {
				LogEvent (name);
			});
			// GameWon is fired with its WinEvent, which only one-argument listeners hear.
			USEventManager.StartListening (name, delegate (object arg) {
				LogEvent (name);
			});
		}	
	}

    /// <summary>
    /// No parameters are sent; any argument the event carried is dropped.
    /// </summary>
    void LogEvent(string eventName) {
        FirebaseAnalytics.LogEvent(eventName);
    }
}
