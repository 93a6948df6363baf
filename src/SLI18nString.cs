using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the translated text for key, filling each {name} placeholder from USData and refreshing
/// when that value changes.
/// </summary>
public class SLI18nString : MonoBehaviour {

	public string key;
	private string value;
	private string result;
	private string lastLang;
	// The data keys Start listens to, so the listeners go with this label.
	private readonly List<string> listening = new List<string>();
	// The label's own alignment, put back when the language leaves Arabic.
	private TextAnchor alignment;

	private void Awake () {
		// Records the language at wake so Update only reacts to later switches.
		lastLang = USSettings.instance.lang;
		Text text = GetComponent<Text>();
		if (text != null) {
			alignment = text.alignment;
		}
	}

	private void OnDestroy () {
		foreach (string name in listening) {
			USEventManager.StopListening("DataChanged_" + name, new UnityEngine.Events.UnityAction (OnDataChanged));
		}
	}

	private void Start () {
		// 获取i18n的值
		value = USi18n.instance.GetValue(key);
		if (value == null) {
			// With no translation for key, the label keeps its current text and no listeners are
			// added.
			return;
		}
		
		/* 动态替换内容，例如：
		"scoreCaption": "Score: {score}"，
		需要将“{score}”替换为脚本中设置的值，并且当值发生变化时动态更新
		*/
		result = Regex.Replace(value, @"{(\w+)}", m => {
			// 增加事件监听
			USEventManager.StartListening("DataChanged_" + m.Groups[1].Value, new UnityEngine.Events.UnityAction (OnDataChanged));
			listening.Add(m.Groups[1].Value);
			// 返回值
			return USData.instance.GetValue(m.Groups[1].Value);
		});

		// 更新值，并且适配从左到右/从右到左
		OnValueChanged();
	}

	// 数据变更时（val值变更时）
	// 刷新显示
	private void OnDataChanged () {
		// Nothing to refill if Start found no translation.
		if (value == null) {
			return;
		}

		/* 动态替换内容，例如：
		"scoreCaption": "Score: {score}"，
		需要将“{score}”替换为脚本中设置的值，并且当值发生变化时动态更新
		*/
		result = Regex.Replace(value, @"{(\w+)}", m => USData.instance.GetValue(m.Groups[1].Value));
		// 更新值，并且适配从左到右/从右到左
		OnValueChanged();
	}

	// 值或语言发生变化时
	// 调整左右对齐
	private void OnValueChanged () {
		Text text = GetComponent<Text>();
		// For Arabic, left anchors flip to their right-side match; other anchors stay as they are.
		// Other languages take the label's own alignment.
		if (text != null && USSettings.instance.lang == "ar") {
			text.horizontalOverflow = HorizontalWrapMode.Overflow;
			if (text.alignment == TextAnchor.UpperLeft) {
				text.alignment = TextAnchor.UpperRight;
			} else if (text.alignment == TextAnchor.MiddleLeft) {
				text.alignment = TextAnchor.MiddleRight;
			} else if (text.alignment == TextAnchor.LowerLeft) {
				text.alignment = TextAnchor.LowerRight;
			}
		} else if (text != null) {
			text.alignment = alignment;
		}
		if (text != null) {
			text.text = result;
		} else {
			// Without a Text component an InputField must be present, or this throws.
			InputField input = GetComponent<InputField>();
			input.text = result;
		}
	}

	// 检测语言是否发生变化
	void Update () {
		// 检查lang值是否发生变化，以应对动态切换语言环境的情况
		if (lastLang != USSettings.instance.lang) {
			// Listeners are not added again here, so placeholders new to this language do not
			// refresh live.
			value = USi18n.instance.GetValue(key);
			if (value == null) {
				// Returning before lastLang is updated means the lookup runs again every frame
				// until a translation exists.
				return;
			}
			result = Regex.Replace(value, @"{(\w+)}", m => USData.instance.GetValue(m.Groups[1].Value));
			OnValueChanged();
			lastLang = USSettings.instance.lang;
		}
	}

}
