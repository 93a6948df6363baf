/*
 * Shows one USData value in the Text on this object, or in an InputField when there is no Text. It
 * refreshes at Start and on each "DataChanged_" event for its key. With isInt set, a change of 10
 * or more counts up over half a second instead of jumping.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class USDataAware : MonoBehaviour {
    public String key;
    public bool isInt;
    
    private int initialNumber;

    private int targetValue;
    private float lerpStartTime;
    private bool lerping = false;
    private float lerpDuration = 0.5f; // of updating a score numerically

    // Use this for initialization
    void Start () {
        OnValueChanged();
        USEventManager.StartListening("DataChanged_"+key, new UnityAction(OnValueChanged));
    }

    void OnDestroy () {
        USEventManager.StopListening("DataChanged_"+key, new UnityAction(OnValueChanged));
    }

    void Update() {
        if (lerping) {
            // SmoothStep clamps t to 0..1, so late frames hold the target until the step below
            // ends the count.
            float lerped = Mathf.SmoothStep(initialNumber, targetValue, (Time.time - lerpStartTime)/ lerpDuration);
            SetValue("" + (int) lerped);
            if (Time.time - lerpStartTime > lerpDuration) {
                lerping = false;
                SetValue("" + targetValue);
                initialNumber = targetValue;
            }
        }
    }

    void OnValueChanged() {
        String value = USData.instance.GetValue(key);

        if (!isInt) {
            SetValue(value);
        }
        else { // lerp number values
            // Convert.ToInt32 gives 0 for null and throws FormatException for a non-numeric
            // string.
            int intValue = System.Convert.ToInt32(value);
            // From 100, a new value of 105 is shown at once, while 150 starts a count from 100 up
            // to 150.
            if (Math.Abs(initialNumber - intValue) < 10) {
                initialNumber = intValue;
                targetValue = intValue;
                lerping = false;
                SetValue(value);
            } else {
                lerpStartTime = Time.time;
                targetValue = intValue;
                lerping = true;
            }
        }
    }

    void SetValue(string value) {
        Text text = GetComponent<Text>();
        if (text != null) {
            text.text = value;
        } else {
            InputField inputField = GetComponent<InputField>();
            inputField.text = value;
        }
    }

}
