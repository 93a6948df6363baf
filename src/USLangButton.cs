/*
 * On click, sets the app language to this button's code and hides the language window; USLangPanel
 * fills in both fields.
 */
using UnityEngine;
using UnityEngine.UI;

public class USLangButton : MonoBehaviour {

    public GameObject langWindow;
    public string lang;

	// Use this for initialization
	void Awake () {
        GetComponentInChildren<Button>().onClick.AddListener(OnClick);
	}

    private void OnClick()
    {
        USSettings.instance.lang = lang;
        SLWindowManager.instance.HideWindow(langWindow);
    }
}
