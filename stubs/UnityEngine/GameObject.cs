// Stand-in for the Unity engine's GameObject and Component: name, tag, active state, components
// (looked up in Unity's order, self first), Find and SendMessage.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfFlag = true;
		internal bool keep;     // DontDestroyOnLoad
		internal string scene;  // null: the main scene; else the builder scene it was created in
		Transform tr;

		/// <summary>
		/// Any string can be set here, and CompareTag only compares text, unlike Unity, which
		/// throws when the tag being set is not defined in the project's tag list.
		/// </summary>
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		public GameObject(string name, params Type[] components) : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0) {
			foreach (Type t in components) if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
		}
		internal GameObject(string name, bool rect) {
			this.name = name;
			scene = SceneManagement.SceneManager.loadingScene;
			tr = rect ? new RectTransform() : new Transform();
			tr.go = this;
			components.Add(tr);
			EngineHost.objects.Add(this);
		}

		public Transform transform { get { return tr; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return activeSelfFlag; } }
		public bool activeInHierarchy { get { return activeSelfFlag && (tr.parentT == null || tr.parentT.go.activeInHierarchy); } }
		public void SetActive(bool value) { EngineHost.SetActive(this, value); }
		public bool CompareTag(string tag) { return this.tag == tag; }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type) {
			if (type == typeof(RectTransform)) { MakeRect(); return tr; }
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
			Component c = AddComponentRaw(type);
			if (activeInHierarchy) EngineHost.Wake(this);
			return c;
		}
		internal Component AddComponentRaw(Type type) {
			var c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			if (c is MonoBehaviour mb) EngineHost.behaviours.Add(mb);
			return c;
		}
		void MakeRect() {
			if (tr is RectTransform) return;
			var r = new RectTransform { go = this };
			r.Replace(tr);
			components[0] = tr = r;
		}

		public Component GetComponent(Type type) { return components.FirstOrDefault(type.IsInstanceOfType); }
		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
		public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return Down(includeInactive).SelectMany(g => g.components).OfType<T>().FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return Down(includeInactive).SelectMany(g => g.components).OfType<T>().ToArray(); }
		public T GetComponentInParent<T>() { return Up(false).SelectMany(g => g.components).OfType<T>().FirstOrDefault(); }
		public T[] GetComponentsInParent<T>(bool includeInactive = false) { return Up(includeInactive).SelectMany(g => g.components).OfType<T>().ToArray(); }

		// Self first, then children depth first; inactive objects (and so their children) skipped unless asked.
		IEnumerable<GameObject> Down(bool includeInactive) {
			if (!includeInactive && !activeInHierarchy) yield break;
			yield return this;
			foreach (Transform c in tr.children.ToArray()) foreach (GameObject g in c.go.Down(includeInactive)) yield return g;
		}
		IEnumerable<GameObject> Up(bool includeInactive) {
			for (Transform t = tr; t != null; t = t.parentT) if (includeInactive || t.go.activeInHierarchy) yield return t.go;
		}

		/// <summary>Calls the named method (any visibility) on every enabled script of this active object.</summary>
		public void SendMessage(string methodName, object value = null) {
			bool received = false;
			if (activeInHierarchy) foreach (Component c in components.ToArray()) {
				if (!(c is MonoBehaviour mb) || !mb.enabled || mb.destroyed) continue;
				MethodInfo m = EngineHost.FindMessage(c.GetType(), methodName, value);
				if (m == null) continue;
				received = true;
				EngineHost.Invoke(mb, m, m.GetParameters().Length == 1 ? new[] { value } : null);
			}
			if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		/// <summary>First active object with that name, or at that "a/b" path ("/a/b": from a root).</summary>
		public static GameObject Find(string name) {
			string[] parts = name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			return EngineHost.objects.FirstOrDefault(g => g.activeInHierarchy && Matches(g.tr, parts, name.StartsWith("/")));
		}
		static bool Matches(Transform t, string[] parts, bool rooted) {
			for (int i = parts.Length - 1; i >= 0; i--, t = t.parentT) if (t == null || t.name != parts[i]) return false;
			return !rooted || t == null;
		}
	}

	public class Component : Object {
		internal GameObject go;
		internal bool awoken;

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }
		public override string name { get { return go.name; } set { go.name = value; } }
		public bool CompareTag(string tag) { return go.tag == tag; }

		public Component GetComponent(Type type) { return go.GetComponent(type); }
		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public T[] GetComponents<T>() { return go.GetComponents<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return go.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
		public T[] GetComponentsInParent<T>(bool includeInactive = false) { return go.GetComponentsInParent<T>(includeInactive); }
		public void SendMessage(string methodName, object value = null) { go.SendMessage(methodName, value); }
	}
}
