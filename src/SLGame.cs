/*
 * Abstract camera-aware base holding a game mode; subclasses define Destroy.
 */
using UnityEngine;
using UnityEngine.Networking;

public abstract class SLGame : USCameraAware {

	public GameMode gameMode;

	public abstract void Destroy ();
}
