using System.Collections.Generic;
using GooglePlayGames;
using GooglePlayGames.BasicApi.Multiplayer;

/// <summary>
/// A game that can also be played against other people in a Play Games real-time room. The
/// derived game names the room's size and variant in its constructor and overrides the room
/// callbacks it cares about.
/// </summary>
public abstract class SLMultiPlayerGame : SLGame, RealTimeMultiplayerListener {

	public enum Type {
		REALTIME,
	}

	readonly uint minOpponents;
	readonly uint maxOpponents;
	readonly uint variant;

	protected SLMultiPlayerGame(uint minOpponents, uint maxOpponents, uint variant, Type type) {
		this.minOpponents = minOpponents;
		this.maxOpponents = maxOpponents;
		this.variant = variant;
	}

	/// <summary>
	/// The opponent strip's Online button: asks Play Games for a quick real-time game with any
	/// opponents and shows the wait screen until the room is set up.
	/// </summary>
	public void StartQuickGame() {
		ShowWaitScreen();
		PlayGamesPlatform.Instance.RealTime.CreateQuickGame(minOpponents, maxOpponents, variant, this);
	}

	protected void BroadcastMessageRealtime(byte[] data, bool reliable) {
		PlayGamesPlatform.Instance.RealTime.SendMessageToAll(reliable, data);
	}

	protected List<Participant> GetParticipantsRealtime() {
		return PlayGamesPlatform.Instance.RealTime.GetConnectedParticipants();
	}

	protected Participant GetMyself() {
		return PlayGamesPlatform.Instance.RealTime.GetSelf();
	}

	/// <summary>
	/// In a two-person room, the participant who is not this player.
	/// </summary>
	protected Participant Get2pOpponent() {
		foreach (Participant participant in GetParticipantsRealtime()) {
			if (participant.ParticipantId != GetMyself().ParticipantId) {
				return participant;
			}
		}
		return null;
	}

	protected virtual void ShowWaitScreen(float percent = -1) { }
	protected virtual void OnMatchStarted() { }
	protected virtual void OnMatchStartFailed() { }

	public virtual void OnRoomSetupProgress(float percent) {
		ShowWaitScreen(percent);
	}

	public virtual void OnRoomConnected(bool success) { }

	// The room reports its connection here first, so the game's own OnRoomConnected runs (even
	// when overridden without calling base) before the match is marked started or failed.
	void RealTimeMultiplayerListener.OnRoomConnected(bool success) {
		OnRoomConnected(success);
		if (success) {
			OnMatchStarted();
		} else {
			OnMatchStartFailed();
		}
	}

	public virtual void OnLeftRoom() { }
	public virtual void OnParticipantLeft(Participant participant) { }
	public virtual void OnPeersConnected(string[] participantIds) { }
	public virtual void OnPeersDisconnected(string[] participantIds) { }
	public virtual void OnRealTimeMessageReceived(bool isReliable, string senderId, byte[] data) { }
}
