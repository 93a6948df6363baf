/*
 * On a theme change, reads the clip from the USTheme on the object named Theme, fades the
 * AudioSource down in steps, switches to that clip, plays it and fades back up.
 */
using System.Collections;
using UnityEngine;

public class SLBackgroundMusic : MonoBehaviour {

    public static SLBackgroundMusic instance
    {
        get
        {
            // The first access searches the scene and caches the result; if none is found it logs
            // an error and returns null.
            if (!_instance)
            {
                _instance = FindObjectOfType(typeof(SLBackgroundMusic)) as SLBackgroundMusic;
                if (!_instance)
                    Debug.LogError("There needs to be one active SLBackgroundMusic script on a GameObject in your scene.");
            }

            return _instance;
        }
    }

	public float yieldTime = 0.2f;
	public float delta = 0.1f;

    private AudioSource audioSource;

    private static SLBackgroundMusic _instance;

	void Awake () {
		USEventManager.StartListening (SLEvents.THEME_CHANGED, OnThemeChanged);
		audioSource = GetComponent <AudioSource>();
	}

	private void OnThemeChanged() {
		USTheme uiTheme = GameObject.Find("Theme").GetComponent<USTheme>();
		SetBackgroundMusic (uiTheme.backgroundMusic);
	}

	public void SetBackgroundMusic (AudioClip music) {
		// A fade still running would work against the new one; the new fade starts from the current volume.
		StopAllCoroutines ();
		StartCoroutine (FadeOutIn (music));
	}

	private IEnumerator FadeOutIn(AudioClip music) {
		// With delta 0.1 and yieldTime 0.2, a full-volume source takes about ten steps, roughly
		// two seconds, to reach zero.
		while (audioSource.volume > 0) {
			audioSource.volume -= delta;
			yield return new WaitForSeconds (yieldTime);
		}
		audioSource.clip = music;
		audioSource.Play ();
		// FadeIn runs as a coroutine on this component, so a later StopAllCoroutines halts it too.
		StartCoroutine (FadeIn ());
	}

	private IEnumerator FadeIn() {
		while (audioSource.volume < 1) {
			audioSource.volume += delta;
			yield return new WaitForSeconds (yieldTime);
		}
	}
}
