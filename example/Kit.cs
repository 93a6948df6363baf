// The pieces a scene file is made of, made in code: objects, components with their inspector
// values, UI texts, buttons, toggles and windows, and blank placeholder assets.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Example {
	static class Kit {
		public static GameObject Go(string name, GameObject parent = null, bool active = true, string tag = null) {
			GameObject go = new GameObject(name);
			if (parent != null) go.transform.SetParent(parent.transform, false);
			if (tag != null) go.tag = tag;
			if (!active) go.SetActive(false);
			return go;
		}

		// Adds a component and sets its inspector values.
		public static T Add<T>(this GameObject go, Action<T> set = null) where T : Component {
			T c = go.AddComponent<T>();
			if (set != null) set(c);
			return c;
		}

		public static Text Label(GameObject parent, string name, string text = "") {
			return Go(name, parent).Add<Text>(t => t.text = text);
		}

		// A text translated by key (USi18nAware).
		public static Text I18n(GameObject parent, string name, string key) {
			Text t = Label(parent, name);
			t.gameObject.Add<USi18nAware>(a => a.key = key);
			return t;
		}

		// A translated text with {data} placeholders (SLI18nString).
		public static Text I18nData(GameObject parent, string name, string key, TextAnchor alignment = TextAnchor.MiddleLeft) {
			Text t = Label(parent, name);
			t.alignment = alignment;
			t.gameObject.Add<SLI18nString>(s => s.key = key);
			return t;
		}

		// A text showing a USData value (USDataAware).
		public static Text Data(GameObject parent, string name, string key, bool isInt = false) {
			Text t = Label(parent, name);
			t.gameObject.Add<USDataAware>(d => { d.key = key; d.isInt = isInt; });
			return t;
		}

		// A button with an image, a translated label and its onClick calls.
		public static Button Btn(GameObject parent, string name, string key, params UnityAction[] calls) {
			GameObject go = Go(name, parent);
			go.Add<Image>();
			Button b = go.Add<Button>();
			if (key != null) I18n(go, "Label", key);
			foreach (UnityAction call in calls) b.onClick.AddListener(call);
			return b;
		}

		public static Toggle Tgl(GameObject parent, string name, string key, bool isOn, UnityAction<bool> call) {
			GameObject go = Go(name, parent);
			Toggle t = go.Add<Toggle>(x => x.isOn = isOn);
			I18n(go, "Label", key);
			t.onValueChanged.AddListener(call);
			return t;
		}

		// A closed window with its title and a Close button.
		public static GameObject Window(GameObject parent, string name, string titleKey) {
			GameObject w = Go(name, parent, false);
			w.Add<Image>();
			I18n(w, "Title", titleKey);
			Btn(w, "Close", "button.close", () => SLWindowManager.instance.HideWindow(w));
			return w;
		}

		public static UnityAction Open(GameObject window) {
			return () => window.SetActive(true);
		}

		// Blank placeholder assets, named for what they stand for.
		public static Texture Tex(string name) { return new Texture2D(2, 2) { name = name }; }
		public static Sprite Spr(string name) { return new Sprite { name = name }; }
		public static Material Mat(string name) { return new Material(Shader.Find("Standard")) { name = name }; }
		public static AudioClip Clip(string name) { return new AudioClip { name = name, length = 1 }; }

		public static Renderer Rend(GameObject go, string material) {
			Renderer r = go.Add<MeshRenderer>();
			r.material = Mat(material);
			return r;
		}

		public static ParticleSystem Particles(GameObject parent, string name, bool active = true) {
			GameObject go = Go(name, parent, active);
			Rend(go, name);
			return go.Add<ParticleSystem>();
		}
	}
}
