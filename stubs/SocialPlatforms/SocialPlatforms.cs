// Stand-in for the Unity engine's social API (UnityEngine.SocialPlatforms and UnityEngine.Social):
// Social hands every call on to the platform set as Social.Active (Play Games after its Activate).
using System;

namespace UnityEngine.SocialPlatforms {
	public interface ILocalUser {
		bool authenticated { get; }
		string userName { get; }
		string id { get; }
	}

	public interface ISocialPlatform {
		ILocalUser localUser { get; }
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void ShowLeaderboardUI();
		void ShowAchievementsUI();
	}
}

namespace UnityEngine {
	public static class Social {
		public static SocialPlatforms.ISocialPlatform Active { get; set; }
		public static SocialPlatforms.ILocalUser localUser { get { return Active.localUser; } }

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) {
			Active.ReportProgress(achievementID, progress, callback);
		}

		public static void ShowLeaderboardUI() { Active.ShowLeaderboardUI(); }
		public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
	}
}
