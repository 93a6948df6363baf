/*
 * Sets this object's Text to the translation of key at Start, and again on every "LangChanged"
 * event.
 */
using UnityEngine;
using UnityEngine.UI;

public class USi18nAware : MonoBehaviour {

	public string key;

	void Start () {
		Text text = GetComponent<Text> ();
            text.text = USi18n.instance.GetValue(key);
		
		USEventManager.StartListening("LangChanged", OnLangChanged);
	}

	void OnLangChanged() {
		Text text = GetComponent<Text> ();
            text.text = USi18n.instance.GetValue(key);
    }
}
