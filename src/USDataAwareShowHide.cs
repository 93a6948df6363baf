using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Activates component when the key's value is "true" in any letter case; null or any other value
/// hides it. This runs at Start and on each change of the key.
/// </summary>
public class USDataAwareShowHide : MonoBehaviour {
    public String key;
    public GameObject component;

    // Use this for initialization
    void Start () {
        OnValueChanged();
        USEventManager.StartListening("DataChanged_"+key, new UnityAction(OnValueChanged));
    }

    void OnDestroy () {
        USEventManager.StopListening("DataChanged_"+key, new UnityAction(OnValueChanged));
    }

    void OnValueChanged() {
        String value = USData.instance.GetValue(key);
        bool isActive = value != null && value.ToLower().Equals("true");
        component.SetActive(isActive);
    }
}
