/*
 * Layout singleton holding card sizes and switching portrait and landscape UI roots every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class SLLayout : MonoBehaviour {

	private static SLLayout _instance;

	public static SLLayout instance {
		get {
			// Found lazily and cached; with no active SLLayout, logs an error and returns null.
			if (!_instance) {
				_instance = FindObjectOfType(typeof(SLLayout)) as SLLayout;
				if (!_instance) {
					Debug.LogError ("There needs to be one active SLLayout script on a GameObject in your scene.");
				}
			}
			
			return _instance;
		}
	}

	public float cardWidth;
	public float cardHeight;

	#region 界面方向（横屏和竖屏）调整
	public GameObject uiPortrait;
	public GameObject uiLandscape;
	#endregion

	// Per frame
	void Update () {
		/// 界面方向（横屏和竖屏）调整
		bool isLandscape = USData.instance.ForceLandscape || 
			(Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight);
		// Exactly one root is active; ForceLandscape overrides portrait orientation.
		uiPortrait.SetActive(!isLandscape);
		uiLandscape.SetActive(isLandscape);
	}

}
