/*
 * Shows only the tick that matches USSettings difficulty, updating on start and on each
 * DataChanged_difficulty event; any other value hides all three.
 */
using UnityEngine;

public class SLDifficulty : MonoBehaviour {

	public GameObject tickEasy;
	public GameObject tickIntermediate;
	public GameObject tickHard;

	void Start () {
		USEventManager.StartListening("DataChanged_difficulty", OnDifficultyChanged);
		UpdateGUI();
	}

	void OnDifficultyChanged() {
		UpdateGUI();
	}

	void UpdateGUI () {
		string difficulty = USSettings.instance.difficulty;
		tickEasy.SetActive(difficulty == "easy");
		tickIntermediate.SetActive(difficulty == "intermediate");
		tickHard.SetActive(difficulty == "hard");
	}

}
