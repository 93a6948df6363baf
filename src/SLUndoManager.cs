using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the undo records of the running game. Automatic moves are attached to the newest record,
/// so the Undo button reverts them with the move that caused them.
/// </summary>
public class SLUndoManager : MonoBehaviour {
	private static SLUndoManager _instance;
	public static bool undoingSideEffect;

	private Stack<SLUndo> undos = new Stack<SLUndo>();

	public static SLUndoManager instance {
		get {
			if (!_instance) {
				_instance = FindObjectOfType(typeof(SLUndoManager)) as SLUndoManager;
				if (!_instance) {
					Debug.LogError("There needs to be one active SLUndoManager script on a GameObject in your scene.");
				}
			}
			return _instance;
		}
	}

	public void Push(SLUndo undo, bool isAuto) {
		if (isAuto && undos.Count > 0) {
			undos.Peek().PushSideEffect(undo);
		} else {
			undos.Push(undo);
		}
	}

	public void Reset() {
		undos.Clear();
	}

	/// <summary>
	/// Called by the Undo button: reverts the newest record and tells the games with UNDO.
	/// </summary>
	public void Undo() {
		if (undos.Count == 0) {
			return;
		}
		SLUndo undo = undos.Pop();
		undo.Revert();
		USEventManager.TriggerEvent(SLEvents.UNDO, undo);
	}
}
