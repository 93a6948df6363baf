// Stand-in for the Unity engine's Behaviour and MonoBehaviour (enabled, coroutines, print) and the
// things a coroutine can yield: WaitForSeconds, Coroutine, AsyncOperation.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public class Behaviour : Component {
		internal bool enabledFlag = true;
		internal bool enableCalled;  // OnEnable called and no OnDisable since

		/// <summary>Toggling calls OnEnable/OnDisable when the object is active and awake.</summary>
		public bool enabled {
			get { return enabledFlag; }
			set { if (enabledFlag != value) { enabledFlag = value; EngineHost.EnabledChanged(this); } }
		}
	}

	public class MonoBehaviour : Behaviour {
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine) { return EngineHost.StartCoroutine(this, routine, null); }
		public Coroutine StartCoroutine(string methodName, object value = null) {
			MethodInfo m = EngineHost.FindMessage(GetType(), methodName, value);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) {
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			var routine = (IEnumerator)EngineHost.Invoke(this, m, m.GetParameters().Length == 1 ? new[] { value } : null);
			return EngineHost.StartCoroutine(this, routine, methodName);
		}
		public void StopCoroutine(IEnumerator routine) { EngineHost.StopCoroutines(this, c => c.root == routine); }
		public void StopCoroutine(Coroutine routine) { EngineHost.StopCoroutines(this, c => c == routine); }
		public void StopCoroutine(string methodName) { EngineHost.StopCoroutines(this, c => c.method == methodName); }
		public void StopAllCoroutines() { EngineHost.StopCoroutines(this, c => true); }

		public static void print(object message) { Debug.Log(message); }
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction {
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	/// <summary>A running coroutine: a stack of enumerators (nested IEnumerators run inside it).</summary>
	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour owner;
		internal IEnumerator root;
		internal string method;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal double resumeAt;
		internal int stepFrame;
		internal bool done;
	}

	public class AsyncOperation : YieldInstruction {
		public bool isDone { get; internal set; }
		public float progress { get { return isDone ? 1f : 0f; } }
	}
}
