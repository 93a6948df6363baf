/*
 * Drives the login screen from login events: buttons hide during an attempt and return on failure.
 */
using UnityEngine;

public class SLLogin : MonoBehaviour {
    public GameObject uiPlayLogin;
    public GameObject uiGuestLogin;

    private void Awake() {
		USEventManager.StartListening (SLEvents.LOGGED_IN, OnLoggedIn);
		USEventManager.StartListening (SLEvents.LOGGING_IN, OnLoggingIn);
		USEventManager.StartListening (SLEvents.LOGIN_FAILED, OnLoginFailed);
	}

	void OnLoggedIn () {
		// Deactivates the whole login screen, not just its buttons.
		gameObject.SetActive(false);
	}

	void OnLoggingIn () {
		uiPlayLogin.SetActive(false);
		uiGuestLogin.SetActive(false);
	}

	void OnLoginFailed () {
		uiPlayLogin.SetActive(true);
		uiGuestLogin.SetActive(true);
	}
}
