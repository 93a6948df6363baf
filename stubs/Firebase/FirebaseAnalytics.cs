// Stand-in for Firebase Analytics (Firebase.Analytics.FirebaseAnalytics): nothing is sent anywhere; each
// event and user property is logged ("[Firebase] ...") and kept in the public lists for the host to read.
using System.Collections.Generic;
using UnityEngine;

namespace Firebase.Analytics {
	public static class FirebaseAnalytics {
		public const string EventUnlockAchievement = "unlock_achievement";
		public const string ParameterAchievementId = "achievement_id";

		// "name" or "name parameter=value", in the order logged.
		public static readonly List<string> Events = new List<string>();
		// "name=value", in the order set.
		public static readonly List<string> UserProperties = new List<string>();

		public static void LogEvent(string name) {
			Add(Events, "event", name);
		}

		public static void LogEvent(string name, string parameterName, string parameterValue) {
			Add(Events, "event", name + " " + parameterName + "=" + parameterValue);
		}

		public static void SetUserProperty(string name, string property) {
			Add(UserProperties, "user property", name + "=" + property);
		}

		static void Add(List<string> list, string kind, string text) {
			list.Add(text);
			Debug.Log("[Firebase] " + kind + " " + text);
		}
	}
}
