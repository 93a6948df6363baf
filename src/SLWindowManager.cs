using UnityEngine;

/// <summary>
/// Opens and closes the app's windows; a closed window is simply deactivated.
/// </summary>
public class SLWindowManager : MonoBehaviour {

	private static SLWindowManager _instance;
	public static SLWindowManager instance {
		get {
			if (!_instance) {
				_instance = FindObjectOfType(typeof(SLWindowManager)) as SLWindowManager;
				if (!_instance) {
					Debug.LogError("There needs to be one active SLWindowManager script on a GameObject in your scene.");
				}
			}
			return _instance;
		}
	}

	public void HideWindow(GameObject window) {
		window.SetActive(false);
	}
}
