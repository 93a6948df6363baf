/*
 * Shows the loader overlay while login, level or leaderboard loading is in progress and hides it
 * when each finishes.
 */
using UnityEngine;

public class SLLoader : MonoBehaviour {
    public GameObject uiLoader;

    private void Awake() {
		USEventManager.StartListening (SLEvents.LOGGING_IN, Show);
		USEventManager.StartListening (SLEvents.LOGGED_IN, Hide);
		// A failed login also hides the overlay, so it doesn't stay up after a login error.
		USEventManager.StartListening (SLEvents.LOGIN_FAILED, Hide);
		USEventManager.StartListening (SLEvents.LEVEL_LOADING, Show);
		USEventManager.StartListening (SLEvents.LEVEL_LOADED, Hide);
		USEventManager.StartListening (SLEvents.LEADERBOARD_LOADING, Show);
		USEventManager.StartListening (SLEvents.LEADERBOARD_LOADED, Hide);
	}

	void Show () {
		uiLoader.SetActive(true);
	}

	void Hide () {
		uiLoader.SetActive(false);
	}
}
