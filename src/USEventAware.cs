/*
 * Runs an inspector-assigned UnityEvent each time the named event is triggered through
 * USEventManager. It subscribes in Awake and unsubscribes on destroy.
 */
using UnityEngine;
using UnityEngine.Events;

public class USEventAware : MonoBehaviour  {

    public string eventName;

    public UnityEvent action;

	void Awake () {
        USEventManager.StartListening(eventName, OnEvent);
	}

    void OnDestroy () {
        USEventManager.StopListening(eventName, OnEvent);
    }

    private void OnEvent()
    {
        action.Invoke();
    }
}
