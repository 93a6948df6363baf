/*
 * Keeps a static reference to the first USStats that wakes. Whenever "TopScoresLoaded" fires, it
 * destroys every SLScoreEntry found under this object.
 */
using UnityEngine;
using UnityEngine.UI;

public class USStats : MonoBehaviour {

	public SLScoreEntry entryPrefab;
	public Color evenRowColor;
	public Color oddRowColor;

	public static USStats instance;

	void Awake() {
		if(instance == null) {
			instance = this;
		}
		USEventManager.StartListening("TopScoresLoaded", OnTopScoresLoaded);
	}

	void Start () {
		
	}
	
	void OnTopScoresLoaded(object dto) {
		foreach(SLScoreEntry e in GetComponentsInChildren<SLScoreEntry>()) {
			print("DESTROY");
			Destroy(e.gameObject);
		}
	}
}
