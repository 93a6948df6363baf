// Stand-in for Google Play Games' client configuration (GooglePlayGames.BasicApi.PlayGamesClientConfiguration
// and its Builder) and events client (GooglePlayGames.BasicApi.Events): the delegates are kept, event
// increments are recorded and logged through PlayGamesPlatform.
using GooglePlayGames.BasicApi.Multiplayer;

namespace GooglePlayGames.BasicApi {
	public delegate void InvitationReceivedDelegate(Invitation invitation, bool shouldAutoAccept);
	public delegate void MatchDelegate(TurnBasedMatch match, bool shouldAutoLaunch);

	public class PlayGamesClientConfiguration {
		public InvitationReceivedDelegate InvitationDelegate { get; private set; }
		public MatchDelegate MatchDelegate { get; private set; }

		public class Builder {
			readonly PlayGamesClientConfiguration config = new PlayGamesClientConfiguration();

			public Builder WithInvitationDelegate(InvitationReceivedDelegate invitationDelegate) {
				config.InvitationDelegate = invitationDelegate;
				return this;
			}

			public Builder WithMatchDelegate(MatchDelegate matchDelegate) {
				config.MatchDelegate = matchDelegate;
				return this;
			}

			public PlayGamesClientConfiguration Build() { return config; }
		}
	}
}

namespace GooglePlayGames.BasicApi.Events {
	public class EventsClient {
		public void IncrementEvent(string eventId, uint stepsToIncrement) {
			PlayGamesPlatform.Record("event " + eventId + " incremented by " + stepsToIncrement);
		}
	}
}
