// Stand-in for the Unity engine's UnityEvent and UnityAction: runtime listeners only.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public abstract class UnityEventBase {
		internal readonly List<Delegate> calls = new List<Delegate>();

		public void RemoveAllListeners() { calls.Clear(); }
		protected void Add(Delegate call) { calls.Add(call); }
		protected void Remove(Delegate call) { calls.RemoveAll(c => c.Equals(call)); }
		// Like the engine, a call whose target object was destroyed is skipped.
		protected static bool Live(Delegate call) { return !(call.Target is Object o) || o; }

		// Instantiate's copy: listeners on objects inside the copied tree move to the copies.
		internal UnityEventBase Remapped(IDictionary<Object, Object> map) {
			var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
			foreach (Delegate d in calls) {
				copy.calls.Add(d.Target is Object o && map.TryGetValue(o, out Object c) ? Delegate.CreateDelegate(d.GetType(), c, d.Method) : d);
			}
			return copy;
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase {
		public void AddListener(UnityAction call) { Add(call); }
		public void RemoveListener(UnityAction call) { Remove(call); }
		public void Invoke() { foreach (UnityAction a in calls.ToArray()) if (Live(a)) a(); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase {
		public void AddListener(UnityAction<T0> call) { Add(call); }
		public void RemoveListener(UnityAction<T0> call) { Remove(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in calls.ToArray()) if (Live(a)) a(arg0); }
	}
}
