/*
 * Works as a scene-wide publish/subscribe hub keyed by event name, with one table for events
 * without arguments and another for events carrying one object. Every call lowercases the name, so
 * callers may use any case. The instance is found lazily with FindObjectOfType and initialised on
 * first lookup, and the static methods all go through it. Subscribing to an unseen name creates
 * its event, and triggering a name nobody listens to does nothing. The two tables are separate, so
 * a trigger with an argument reaches only the object listeners.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;

public class USEventManager : MonoBehaviour {
    private Dictionary<string, UnityEvent > eventDictionary;
    private Dictionary<string, SLEvent1> eventDictionary1;

    private static USEventManager eventManager;

    /// <summary>
    /// If no manager exists in the scene, this logs an error and returns null.
    /// </summary>
    public static USEventManager instance {
        get {
            if(!eventManager) {
                eventManager = (USEventManager)FindObjectOfType(typeof (USEventManager));

                if(!eventManager) {
                    Debug.LogError("There needs to be one active USEventManager script on a GameObject in your scene.");
                } else {
                    eventManager.Init();
                }
            }

            return eventManager;
        }
    }

    private void Init() {
        if(eventDictionary == null) {
            eventDictionary = new Dictionary<string, UnityEvent>();
            eventDictionary1 = new Dictionary<string, SLEvent1>();
        }
    }

    public static void StartListening(string eventName, UnityAction listener) {
        eventName = eventName.ToLower();
        UnityEvent thisEvent = null;
        if(instance.eventDictionary.TryGetValue(eventName, out thisEvent)) {
            thisEvent.AddListener(listener);
        } else {
            thisEvent = new UnityEvent();
            thisEvent.AddListener(listener);
            instance.eventDictionary.Add(eventName, thisEvent);
        }
    }

    /// <summary>
    /// Checks the cached field and not instance, so a call after the manager is gone returns
    /// without a scene search or an error log.
    /// </summary>
    public static void StopListening(string eventName, UnityAction listener) {
        eventName = eventName.ToLower();
        if(eventManager == null) {
            return;
        }

        UnityEvent thisEvent = null;
        if(instance.eventDictionary.TryGetValue(eventName, out thisEvent)) {
            thisEvent.RemoveListener(listener);
        }
    }

    public static void TriggerEvent(string eventName) {
        eventName = eventName.ToLower();
        UnityEvent thisEvent = null;
        if(instance.eventDictionary.TryGetValue(eventName, out thisEvent)) {
            thisEvent.Invoke();
        }
    }

    public static void StartListening(string eventName, UnityAction<object> listener) {
        eventName = eventName.ToLower();
        SLEvent1 thisEvent = null;
        if(instance.eventDictionary1.TryGetValue(eventName, out thisEvent)) {
            thisEvent.AddListener(listener);
        } else {
            thisEvent = new SLEvent1();
            thisEvent.AddListener(listener);
            instance.eventDictionary1.Add(eventName, thisEvent);
        }
    }

    public static void StopListening(string eventName, UnityAction<object> listener) {
        eventName = eventName.ToLower();
        if(eventManager == null) {
            return;
        }

        SLEvent1 thisEvent = null;
        if(instance.eventDictionary1.TryGetValue(eventName, out thisEvent)) {
            thisEvent.RemoveListener(listener);
        }
    }

    public static void TriggerEvent(string eventName, object arg) {
        eventName = eventName.ToLower();
        SLEvent1 thisEvent = null;
        if(instance.eventDictionary1.TryGetValue(eventName, out thisEvent)) {
            thisEvent.Invoke(arg);
        }
    }

    /// <summary>
    /// Non-static and taking a single string, so it can be bound to UI events in the inspector.
    /// </summary>
    public void TriggerEventFromGUI(string eventName)
    {
        eventName = eventName.ToLower();
        UnityEvent thisEvent = null;
        if (instance.eventDictionary.TryGetValue(eventName, out thisEvent))
        {
            thisEvent.Invoke();
        }
    }
}

/// <summary>
/// Concrete event type for the one-argument table.
/// </summary>
public class SLEvent1 : UnityEvent<object>
{
}
