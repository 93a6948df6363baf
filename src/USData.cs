/*
 * Keeps an in-memory map of string settings with lowercased keys. A change to a key raises
 * "DataChanged_" plus that key, which USDataAware and USDataAwareShowHide listen for. The instance
 * is found with FindObjectOfType on first access, and Init then stores the application version.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class USData : MonoBehaviour
{
    private static USData _instance;

    private IDictionary<string, string> DEFAULT_VALUES = new Dictionary<string, string>();

    public IDictionary<string, string> data = new Dictionary<string, string>();

    /// <summary>
    /// Stores and notifies only when the value differs from the stored one; an absent key counts as
    /// a change, and the event name uses the lowercased key.
    /// </summary>
    public void SetValue(string key, string value, bool triggerEvent = true)
    {
        key = key.ToLower();
        string oldValue;
        data.TryGetValue(key, out oldValue);
        if (oldValue == null || oldValue != value)
        {
            data[key] = value;
            if(triggerEvent)
                USEventManager.TriggerEvent("DataChanged_"+key);
        }
    }

    /// <summary>
    /// A null or empty value falls back to DEFAULT_VALUES; the result is null when neither has the
    /// key.
    /// </summary>
    public string GetValue(string key)
    {
        key = key.ToLower();
        string value;
        data.TryGetValue(key, out value);
        if (value == null || value.Equals(string.Empty))
        {
            DEFAULT_VALUES.TryGetValue(key, out value);
        }
        return value;
    }

    public static USData instance
    {
        get
        {
            if (!_instance)
            {
                _instance = FindObjectOfType(typeof(USData)) as USData;
                if (!_instance)
                {
                    Debug.LogError("There needs to be one active USData script on a GameObject in your scene.");
                }

                _instance.Init();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Touching instance makes the lookup and Init run at scene load rather than on first use.
    /// </summary>
    void Awake()
    {
        instance.Dummy();
    }

    private void Dummy()
    {

    }

    public bool ForceLandscape {
        get {
            return false;
        }
    }

    /// <summary>
    /// Reads userId before PlayerPrefs.DeleteAll and writes it back into the map afterwards.
    /// </summary>
    public void SafeDeletePrefs() {
        // keep userId
        string userId = GetValue("userId");
        PlayerPrefs.DeleteAll();
        SetValue("userId", userId);
    }

    private void Init() {
        SetValue("application.version", Application.version);
    }
}
