using System.Collections.Generic;

/// <summary>
/// One undoable card move: the card and the container it came from, plus the later moves of the
/// same action attached as side effects, so that one undo reverts them all.
/// </summary>
public class SLUndo {
	public USDynamicContainer from;
	public USAnimatableCard card;
	/// <summary>
	/// Points the game takes back when this move is undone.
	/// </summary>
	public int revertPoints;
	/// <summary>
	/// True for a record attached to another one, and for the moves that undo such a record.
	/// </summary>
	public bool isSideEffect = SLUndoManager.undoingSideEffect;
	public List<SLUndo> sideEffects = new List<SLUndo>();
	// The move turns the card below it face up; undo turns that card down again.
	private bool turnsOver;

	public SLUndo(USDynamicContainer from, USAnimatableCard card) {
		this.from = from;
		this.card = card;
		turnsOver = from != null && from.tag != "Stack" && card.IsParentFaceDown();
	}

	public void PushSideEffect(SLUndo undo) {
		undo.isSideEffect = true;
		sideEffects.Add(undo);
	}

	/// <summary>
	/// Reverts the side effects newest first, then pushes the card back where it came from.
	/// </summary>
	public void Revert() {
		bool wasUndoingSideEffect = SLUndoManager.undoingSideEffect;
		SLUndoManager.undoingSideEffect = true;
		for (int i = sideEffects.Count - 1; i >= 0; i--) {
			sideEffects[i].Revert();
		}
		SLUndoManager.undoingSideEffect = wasUndoingSideEffect;

		if (turnsOver && from.HasCards()) {
			from.PeekCard().card.FlipDown();
		}
		from.PushCard(card, true);
		// The stock keeps its cards face down.
		if (from.tag == "Stack") {
			card.card.FlipDown();
		}
	}
}
