// Stand-in for Google Play Games' multiplayer types (GooglePlayGames.BasicApi.Multiplayer): a real-time quick
// game makes a room of the local player and one opponent ("Opponent"), reports setup progress and then the
// connection to the listener over the next frames, records and logs what is broadcast, and lets the host
// deliver the opponent's messages (PlayGamesPlatform.DeliverOpponentMessage).
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace GooglePlayGames.BasicApi.Multiplayer {
	public class Invitation { }

	public class TurnBasedMatch { }

	public class Participant {
		public string ParticipantId { get; private set; }
		public string DisplayName { get; private set; }

		internal Participant(string participantId, string displayName) {
			ParticipantId = participantId;
			DisplayName = displayName;
		}
	}

	public interface RealTimeMultiplayerListener {
		void OnRoomSetupProgress(float percent);
		void OnRoomConnected(bool success);
		void OnLeftRoom();
		void OnParticipantLeft(Participant participant);
		void OnPeersConnected(string[] participantIds);
		void OnPeersDisconnected(string[] participantIds);
		void OnRealTimeMessageReceived(bool isReliable, string senderId, byte[] data);
	}

	public class RealTimeMultiplayerClient {
		public const string OpponentId = "opponent";

		readonly UnityEngine.SocialPlatforms.ILocalUser user;
		RealTimeMultiplayerListener listener;
		bool connected;

		internal RealTimeMultiplayerClient(UnityEngine.SocialPlatforms.ILocalUser user) {
			this.user = user;
		}

		public void CreateQuickGame(uint minOpponents, uint maxOpponents, uint variant, RealTimeMultiplayerListener listener) {
			PlayGamesPlatform.Record("quick game requested: " + minOpponents + "-" + maxOpponents + " opponents, variant " + variant);
			this.listener = listener;
			connected = false;
			GameObject room = new GameObject("PlayGames Room");
			room.AddComponent<RoomRunner>().StartCoroutine(SetUpRoom(room, user.authenticated));
		}

		IEnumerator SetUpRoom(GameObject room, bool ok) {
			foreach (float percent in new float[] { 20, 50, 100 }) {
				yield return null;
				if (!ok) break;
				PlayGamesPlatform.Record("room setup " + percent + "%");
				listener.OnRoomSetupProgress(percent);
			}
			yield return null;
			connected = ok;
			PlayGamesPlatform.Record(ok ? "room connected with Opponent" : "room failed: not signed in");
			Object.Destroy(room);
			listener.OnRoomConnected(ok);
		}

		public List<Participant> GetConnectedParticipants() {
			List<Participant> participants = new List<Participant>();
			if (connected) {
				participants.Add(GetSelf());
				participants.Add(new Participant(OpponentId, "Opponent"));
			}
			return participants;
		}

		public Participant GetSelf() {
			return new Participant(user.id, user.userName);
		}

		public void SendMessageToAll(bool reliable, byte[] data) {
			string text = Encoding.UTF8.GetString(data);
			PlayGamesPlatform.Broadcasts.Add(text);
			PlayGamesPlatform.Record("broadcast " + text);
		}

		internal bool Deliver(string message) {
			if (!connected) {
				Debug.LogWarning("[PlayGames] no room connected; message dropped: " + message);
				return false;
			}
			PlayGamesPlatform.Record("message from Opponent: " + message);
			listener.OnRealTimeMessageReceived(true, OpponentId, Encoding.UTF8.GetBytes(message));
			return true;
		}
	}

	// Runs the room's setup over frames on an object of its own.
	class RoomRunner : MonoBehaviour { }
}
