// Stand-in for the Unity engine's player loop, driven by the host (not a Unity API): keeps the scene
// registry, calls the script messages in Unity's order (Awake, OnEnable, Start, FixedUpdate, Update,
// coroutines, LateUpdate, OnGUI, OnDisable, OnDestroy), runs coroutines and end-of-frame destroys.
// Exceptions thrown by scripts are logged ("[Exception] ...") and the loop goes on, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
	public static class EngineHost {
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, double>> pendingDestroy = new List<KeyValuePair<Object, double>>();
		static readonly List<GameObject> pendingWake = new List<GameObject>();
		static int suspend;
		static bool inFrame;
		static double fixedTime;

		/// <summary>Destroys every object (they become `== null`) and clears time, log lines, scene
		/// builders, coroutines, screen and input, so the next scene starts as in a new process.
		/// PlayerPrefs.FilePath and Resources.RootPath are kept; the prefs are re-read from the file.</summary>
		public static void Reset() {
			foreach (GameObject g in objects) {
				foreach (Component c in g.components) c.destroyed = true;
				g.destroyed = true;
			}
			foreach (Coroutine co in coroutines) co.done = true;
			objects.Clear(); behaviours.Clear(); coroutines.Clear(); pendingDestroy.Clear(); pendingWake.Clear();
			suspend = 0;
			fixedTime = 0;
			Time.timeD = 0; Time.deltaTime = 0; Time.frameCount = 0; Time.fixedDeltaTime = 0.02f;
			lock (Debug.Lines) Debug.Lines.Clear();
			Debug.isDebugBuild = false;
			SceneManager.Reset();
			Screen.Reset();
			Input.mousePosition = Vector3.zero;
			PlayerPrefs.Unload();
		}

		/// <summary>One frame: pending scene loads, Start for new behaviours, FixedUpdate steps, Update,
		/// coroutines, LateUpdate, OnGUI, then the destroys that are due.</summary>
		public static void Frame(float deltaTime = 1f / 30f) {
			Time.frameCount++;
			inFrame = true;
			Time.deltaTime = deltaTime;
			Time.timeD += deltaTime;
			SceneManager.LoadPending();
			for (bool any = true; any;) {
				any = false;
				foreach (MonoBehaviour b in behaviours.ToArray()) {
					if (b.enableCalled && !b.started && !b.destroyed) { b.started = any = true; Call(b, "Start"); }
				}
			}
			while (fixedTime + Time.fixedDeltaTime <= Time.timeD + 1e-9) {
				fixedTime += Time.fixedDeltaTime;
				Each("FixedUpdate");
			}
			Each("Update");
			foreach (Coroutine co in coroutines.ToArray()) if (!co.done && Ready(co)) Step(co);
			coroutines.RemoveAll(c => c.done);
			Each("LateUpdate");
			Each("OnGUI");
			var due = pendingDestroy.Where(p => p.Value <= Time.timeD + 1e-9).ToList();
			pendingDestroy.RemoveAll(due.Contains);
			foreach (var p in due) DestroyNow(p.Key);
			inFrame = false;
		}

		/// <summary>Frames until that much game time has passed.</summary>
		public static void Run(float seconds, float deltaTime = 1f / 30f) {
			double end = Time.timeD + seconds - 1e-6;
			while (Time.timeD < end) Frame(deltaTime);
		}

		/// <summary>Every live object, roots and children, active or not.</summary>
		public static List<GameObject> AllObjects() { return objects.ToList(); }

		/// <summary>Builds objects the way Unity loads a scene: Awake/OnEnable of everything created inside
		/// `build` run only after it returns, so scripts find each other whatever the creation order.</summary>
		public static void BuildScene(Action build) {
			suspend++;
			try { build(); }
			catch (Exception e) { Debug.LogException(e); }
			finally { suspend--; }
			if (suspend > 0) return;
			while (pendingWake.Count > 0) {
				var roots = pendingWake.Select(g => g.transform.Root.gameObject).Distinct().ToList();
				pendingWake.Clear();
				foreach (GameObject g in roots) if (!g.destroyed && g.activeInHierarchy) Activate(g);
			}
		}

		static void Each(string message) {
			foreach (MonoBehaviour b in behaviours.ToArray()) if (b.enableCalled && b.started && !b.destroyed) Call(b, message);
		}

		// ---- script messages, found by reflection (any visibility, inherited) and cached per type
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> messages = new Dictionary<Type, Dictionary<string, MethodInfo>>();
		const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static MethodInfo Message(Type type, string name) {
			if (!messages.TryGetValue(type, out var byName)) messages[type] = byName = new Dictionary<string, MethodInfo>();
			if (!byName.TryGetValue(name, out MethodInfo m)) {
				for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType) m = t.GetMethod(name, AnyInstance, null, Type.EmptyTypes, null);
				byName[name] = m;
			}
			return m;
		}

		/// <summary>A method named so taking no argument, or one that `value` fits.</summary>
		internal static MethodInfo FindMessage(Type type, string name, object value) {
			MethodInfo none = null;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
				foreach (MethodInfo m in t.GetMethods(AnyInstance)) {
					if (m.Name != name) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) return m;
					if (ps.Length == 0 && none == null) none = m;
				}
			}
			return none;
		}

		internal static object Invoke(MonoBehaviour target, MethodInfo m, object[] args) {
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
		}

		static void Call(Component c, string name) {
			if (!(c is MonoBehaviour mb)) return;
			MethodInfo m = Message(c.GetType(), name);
			if (m != null && Invoke(mb, m, null) is IEnumerator routine) StartCoroutine(mb, routine, null);
		}

		// ---- activation
		internal static void Wake(GameObject go) {
			if (suspend > 0) pendingWake.Add(go);
			else Activate(go);
		}

		// Awake then OnEnable for each component of an object now active in the hierarchy, then its children.
		static void Activate(GameObject go) {
			foreach (Component c in go.components.ToArray()) {
				if (go.destroyed || !go.activeInHierarchy) return;
				if (c.destroyed) continue;
				if (!c.awoken) { c.awoken = true; Call(c, "Awake"); }
				if (c is Behaviour b && b.enabledFlag && !b.enableCalled && !b.destroyed && go.activeInHierarchy) {
					b.enableCalled = true;
					Call(b, "OnEnable");
				}
			}
			foreach (Transform t in go.transform.children.ToArray()) if (t.go.activeSelfFlag) Activate(t.go);
		}

		// OnDisable for an object no longer active in the hierarchy and its children; their coroutines stop.
		static void Deactivate(GameObject go) {
			foreach (Component c in go.components.ToArray()) {
				if (c is MonoBehaviour mb) StopCoroutines(mb, co => true);
				if (c is Behaviour b && b.enableCalled) { b.enableCalled = false; Call(b, "OnDisable"); }
			}
			foreach (Transform t in go.transform.children.ToArray()) if (t.go.activeSelfFlag) Deactivate(t.go);
		}

		internal static void SetActive(GameObject go, bool value) {
			if (go.activeSelfFlag == value) return;
			bool was = go.activeInHierarchy;
			go.activeSelfFlag = value;
			ActiveChanged(go, was);
		}

		internal static void ActiveChanged(GameObject go, bool was) {
			bool now = go.activeInHierarchy;
			if (now && !was) Wake(go);
			else if (was && !now) Deactivate(go);
		}

		internal static void EnabledChanged(Behaviour b) {
			if (!b.awoken || b.go == null || !b.go.activeInHierarchy) return;
			if (b.enabledFlag && !b.enableCalled) { b.enableCalled = true; Call(b, "OnEnable"); }
			else if (!b.enabledFlag && b.enableCalled) { b.enableCalled = false; Call(b, "OnDisable"); }
		}

		// ---- destruction
		internal static void QueueDestroy(Object obj, float t) {
			if (obj) pendingDestroy.Add(new KeyValuePair<Object, double>(obj, Time.timeD + t));
		}

		internal static void DestroyNow(Object obj) {
			if (!obj) return;
			if (obj is GameObject go) {
				if (go.activeInHierarchy) Deactivate(go);
				Transform p = go.transform.parentT;
				if (p != null) p.children.Remove(go.transform);
				go.transform.parentT = null;
				Kill(go);
			} else if (obj is Transform) {
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			} else if (obj is Component c) {
				if (c is Behaviour b && b.enableCalled) { b.enableCalled = false; Call(b, "OnDisable"); }
				c.go.components.Remove(c);
				Kill(c);
			} else {
				obj.destroyed = true;
			}
		}

		static void Kill(GameObject go) {
			foreach (Transform t in go.transform.children.ToArray()) Kill(t.go);
			foreach (Component c in go.components.ToArray()) Kill(c);
			objects.Remove(go);
			go.destroyed = true;
		}

		static void Kill(Component c) {
			if (c.destroyed) return;
			if (c.awoken) Call(c, "OnDestroy");
			if (c is MonoBehaviour mb) { behaviours.Remove(mb); StopCoroutines(mb, co => true); }
			c.destroyed = true;
		}

		// ---- coroutines
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method) {
			if (routine == null) return null;
			if (!owner.go.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = owner, root = routine, method = method };
			co.stack.Push(routine);
			coroutines.Add(co);
			Step(co);  // the first step runs at once, like Unity
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which) {
			foreach (Coroutine co in coroutines) if (ReferenceEquals(co.owner, owner) && which(co)) co.done = true;
		}

		static bool Ready(Coroutine co) {
			if (co.stepFrame >= Time.frameCount) return false;  // never twice in the frame it yielded
			switch (co.wait) {
				case WaitForSeconds _: return Time.timeD >= co.resumeAt - 1e-6;
				case Coroutine c: return c.done;
				case AsyncOperation op: return op.isDone;
				default: return true;
			}
		}

		static void Step(Coroutine co) {
			// What the host does between frames (input, the first scene) is part of the next frame.
			co.stepFrame = Time.frameCount + (inFrame ? 0 : 1);
			co.wait = null;
			while (!co.done) {
				IEnumerator e = co.stack.Peek();
				bool more;
				try { more = e.MoveNext(); }
				catch (Exception ex) { Debug.LogException(ex); co.done = true; return; }
				if (co.done) return;
				if (!more) {
					co.stack.Pop();
					if (co.stack.Count > 0) continue;
					co.done = true;
					// Coroutines waiting for this one go on at once, like Unity.
					foreach (Coroutine parent in coroutines.ToArray()) if (!parent.done && parent.wait == co) Step(parent);
					return;
				}
				object y = e.Current;
				if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
				if (y is Coroutine child && child.done) continue;
				co.wait = y;
				if (y is WaitForSeconds w) co.resumeAt = Time.timeD + w.seconds;
				return;
			}
		}
	}
}
