/*
 * Checks the event manager, data store, config singleton and undo. The first three tests start
 * from a reset engine and add only what they need. The undo test opens a Session on a temporary
 * prefs file and uses the Stack and Waste piles it finds.
 */
using System.Collections.Generic;
using System.IO;
using Example;
using UnityEngine;
using Xunit;

// The project's own plumbing that every job rests on: events, data and undo.
public class CoreTests {
	[Fact]
	public void EventManagerRoutesNamesCaseBlindAndKeepsListenerKindsApart() {
		EngineHost.Reset();
		new GameObject("Events").AddComponent<USEventManager>();
		var heard = new List<string>();
		USEventManager.StartListening("CardFlip", () => heard.Add("plain"));
		// The two names differ only in case. Each trigger below is heard by just the listener of
		// its own kind, with or without an argument.
		USEventManager.StartListening("cardflip", (object arg) => heard.Add("arg " + arg));

		USEventManager.TriggerEvent("CARDFLIP");
		USEventManager.TriggerEvent("cardFlip", 7);
		Assert.Equal(new[] { "plain", "arg 7" }, heard);
	}

	[Fact]
	public void DataFiresItsChangeEventOnlyWhenTheValueChanges() {
		EngineHost.Reset();
		new GameObject("Events").AddComponent<USEventManager>();
		USData data = new GameObject("Data").AddComponent<USData>();
		int changes = 0;
		USEventManager.StartListening("DataChanged_score", () => changes++);

		data.SetValue("Score", "10");
		data.SetValue("score", "10");
		data.SetValue("SCORE", "20");
		data.SetValue("score", "30", false);
		// Counted: 10 is a change, and the same 10 under "score" is not. 20 is a change, and 30
		// passed with false changes the value without an event, so there are two events.
		Assert.Equal(2, changes);
		Assert.Equal("30", data.GetValue("Score"));
	}

	[Fact]
	public void ConfigReadBeforeItsAwakeIsKeptAndLoaded() {
		EngineHost.Reset();
		SLConfig config = null;
		EngineHost.BuildScene(() => {
			config = new GameObject("Managers").AddComponent<SLConfig>();
			// Another script's Awake may read the config before this one wakes.
			Assert.Same(config, SLConfig.instance);
		});
		EngineHost.Run(1);
		// A Unity Object converts to true only while it is not destroyed, so this shows the config
		// survived its wake.
		Assert.True(config);
		Assert.Equal(USConstants.KLONDIKE, SLConfig.instance.config.defaultGameMode);
	}

	[Fact]
	public void UndoPutsBackTheMoveAndItsSideEffectsAndFiresUndo() {
		string prefs = Path.GetTempFileName();
		Session session = new Session(prefs);
		USDynamicContainer stack = GameObject.Find("Stack").GetComponent<USDynamicContainer>();
		USDynamicContainer waste = GameObject.Find("Waste").GetComponent<USDynamicContainer>();
		int stackCards = stack.NumCards(), wasteCards = waste.NumCards();
		USAnimatableCard first = stack.GetTopCard(), second = stack.GetCardFromTop(2);
		object undone = null;
		USEventManager.StartListening(SLEvents.UNDO, (object undo) => undone = undo);

		SLUndo record = waste.PushCard(first);
		// The second push is recorded as a side effect of the first, so one Undo has to return
		// both cards.
		record.PushSideEffect(waste.PushCard(second, false, true, true));
		EngineHost.Run(1);
		Assert.Equal(wasteCards + 2, waste.NumCards());

		SLUndoManager.instance.Undo();
		EngineHost.Run(1);
		Assert.Same(record, undone);
		Assert.Equal(stackCards, stack.NumCards());
		Assert.Equal(wasteCards, waste.NumCards());
		Assert.Same(first, stack.GetTopCard());
		Assert.True(first.card.faceDown && second.card.faceDown);
		File.Delete(prefs);
	}
}
