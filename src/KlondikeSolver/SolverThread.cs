/*
 * Replays a Klondike deal and the player's moves through the Solitaire solver, then turns the
 * solver's answer into a flat list of draw, recycle and move actions. The constructor stores the
 * shuffle, the moves already made and the search limit. Solve does the work in one pass and sets
 * Solved last, so SolveResult and SolverActions are complete once Solved reads true. The first
 * UserMovesMade.Count solution entries are dropped, so the list holds only what comes after them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SL = KlondikeSolver.SolverAction;
using SLD = KlondikeSolver.SolverActionDrawCard;
using SLM = KlondikeSolver.SolverActionMove;
using SLR = KlondikeSolver.SolverActionRecycle;

namespace KlondikeSolver {
	/// <summary>
	/// Base of the action list; each subclass sets Type in its constructor, so code reading the
	/// list can switch on Type instead of testing the class.
	/// </summary>
	public abstract class SolverAction  {
		public SolverActionType Type;

		protected SolverAction() {

		}
	}

	public class SolverActionRecycle : SolverAction {
		public SolverActionRecycle() {
			Type = SolverActionType.RECYCLE;
		}
	}

	public class SolverActionDrawCard : SolverAction {
		public SolverActionDrawCard() {
			Type = SolverActionType.DRAW;
		}
	}

	/// <summary>
	/// Move of NumCards cards between the solver's pile ids From and To.
	/// </summary>
	public class SolverActionMove : SolverAction {
		public int NumCards;
		public int From;
		public int To;

		public SolverActionMove(int numCards, int from, int to) {
			Type = SolverActionType.MOVE;
			NumCards = numCards;
			From = from;
			To = to;
		}
	}



	public class SolverThread {
		public string Shuffle;
		public SolveResult SolveResult;
		/// <summary>
		/// True once Solve has run to the end, whatever SolveResult says; it does not mean a
		/// solution was found.
		/// </summary>
		public bool Solved;

		public List<SLEvents.CardMove> UserMovesMade;
		public List<SL> SolverActions;

		/// <summary>
		/// Search limit passed to SolveMinimal.
		/// </summary>
		int MaxClosedCount;

		public SolverThread(string shuffle, List<SLEvents.CardMove> userMovesMade, int maxClosedCount) {
			Shuffle = shuffle;
			UserMovesMade = userMovesMade;
			SolverActions = new List<SL>();
			MaxClosedCount = maxClosedCount;
		}


		public void Solve() {
			Solitaire solitaire = new Solitaire();
			// Draw count comes from the three-card setting: 3 when set, else 1.
			solitaire.SetDrawCount(USSettings.instance.threeCard ? 3 : 1);
			solitaire.LoadSolitaire(Shuffle);
			solitaire.ResetGame();

			List<KlondikeSolver.Move> userMoves = new List<KlondikeSolver.Move>();

			// Converts each player move into the solver's byte fields, using the pile's
			// klondikeSolverId for From and To.
			foreach (SLEvents.CardMove cardMove in UserMovesMade) {
				Move move;
				move = new Move();
				move.From = (byte) cardMove.From.klondikeSolverId;
				move.To = (byte) cardMove.To.klondikeSolverId;
				move.Extra = (byte) cardMove.Extra;
				move.Count = (byte) cardMove.Count;
				userMoves.Add(move);
			}

			solitaire.ResetGame(USSettings.instance.threeCard ? 3 : 1);

			SolveResult result = solitaire.SolveMinimal(MaxClosedCount, userMoves);
			List<Solitaire.Action> solution = solitaire.GetSolution();
			SolveResult = result;
			// Skipping counts solution entries, not produced actions; with 3 player moves and 10
			// entries, only entries 4 to 10 are converted.
			int actionsToSkip = UserMovesMade.Count;

			foreach (Solitaire.Action action in solution) {
				if (actionsToSkip-- > 0) {
					continue;
				}
				switch (action.type) {
				case Solitaire.Action.Type.NEW:
					SolverActions.Add(new SLR());
					break;
				// A draw entry expands into NumCards draw actions, plus one single-card move when
				// From is not NO_MOVE; NumCards 3 with a move gives 4 actions.
				case Solitaire.Action.Type.DRAW:
					for (int j = 0; j < action.NumCards; j++) {
						SolverActions.Add(new SLD());
					}
					// NO_MOVE marks a draw with no following move; otherwise the drawn card is moved as
					// a single card.
					if (action.From != Solitaire.NO_MOVE) {
							SolverActions.Add(new SLM(1, action.From, action.To));
					}
					break;
				case Solitaire.Action.Type.MOVE:

					SolverActions.Add(new SLM(action.NumCards, action.From, action.To));
					break;
				}
			}
			Solved = true;
		}
	}
}
