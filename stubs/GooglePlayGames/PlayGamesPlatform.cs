// Stand-in for Google Play Games' platform (GooglePlayGames.PlayGamesPlatform): sign-in always succeeds as a
// local player; achievements, scores and events are recorded (Records) and logged ("[PlayGames] ..."); its
// screens are logged as opened. Activate starts it afresh: signed out, no room, records cleared.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Events;
using GooglePlayGames.BasicApi.Multiplayer;

namespace GooglePlayGames {
	public class PlayGamesLocalUser : ILocalUser {
		public bool authenticated { get; internal set; }
		public string userName { get { return "Player"; } }
		public string id { get { return "local"; } }
	}

	public class PlayGamesPlatform : ISocialPlatform {
		// What was reported, in order, as logged without the "[PlayGames] " prefix.
		public static readonly List<string> Records = new List<string>();
		// The UTF-8 text of every message broadcast to the room, in order.
		public static readonly List<string> Broadcasts = new List<string>();
		public static bool DebugLogEnabled { get; set; }

		static PlayGamesClientConfiguration configuration;
		static PlayGamesPlatform instance;
		public static PlayGamesPlatform Instance { get { return instance ?? (instance = new PlayGamesPlatform()); } }

		readonly PlayGamesLocalUser user = new PlayGamesLocalUser();
		public ILocalUser localUser { get { return user; } }
		public EventsClient Events { get; private set; }
		public RealTimeMultiplayerClient RealTime { get; private set; }

		PlayGamesPlatform() {
			Events = new EventsClient();
			RealTime = new RealTimeMultiplayerClient(user);
		}

		public static void InitializeInstance(PlayGamesClientConfiguration config) {
			configuration = config;
		}

		public static PlayGamesPlatform Activate() {
			instance = new PlayGamesPlatform();
			Records.Clear();
			Broadcasts.Clear();
			Social.Active = instance;
			Record("activated" + (configuration != null ? " with configuration" : ""));
			return instance;
		}

		public void Authenticate(Action<bool> callback) {
			user.authenticated = true;
			Record("signed in as " + user.userName + " (" + user.id + ")");
			callback(true);
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback) {
			Report("achievement " + achievementID + " progress " + progress, callback);
		}

		public void IncrementAchievement(string achievementID, int steps, Action<bool> callback) {
			Report("achievement " + achievementID + " incremented by " + steps, callback);
		}

		public void ReportScore(long score, string board, Action<bool> callback) {
			Report("score " + score + " to leaderboard " + board, callback);
		}

		public void ShowLeaderboardUI() { Record("leaderboards screen opened"); }
		public void ShowAchievementsUI() { Record("achievements screen opened"); }

		// Host side: the room's opponent sends a message (UTF-8 text) to the local player.
		public static bool DeliverOpponentMessage(string message) {
			return Instance.RealTime.Deliver(message);
		}

		void Report(string text, Action<bool> callback) {
			if (user.authenticated) Record(text);
			if (callback != null) callback(user.authenticated);
		}

		internal static void Record(string text) {
			Records.Add(text);
			Debug.Log("[PlayGames] " + text);
		}
	}
}
