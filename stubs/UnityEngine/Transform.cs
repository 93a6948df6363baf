// Stand-in for the Unity engine's Transform and RectTransform: the parent/child hierarchy with local
// and world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Transform : Component, IEnumerable {
		Vector3 lp;
		Quaternion lr = Quaternion.identity;
		Vector3 ls = new Vector3(1, 1, 1);
		internal Transform parentT;
		internal List<Transform> children = new List<Transform>();

		internal Transform() { }

		public Vector3 localPosition { get { return lp; } set { lp = value; } }
		public Quaternion localRotation { get { return lr; } set { lr = value; } }
		public Vector3 localScale { get { return ls; } set { ls = value; } }
		public Vector3 localEulerAngles { get { return lr.eulerAngles; } set { lr = Quaternion.Euler(value); } }

		public Vector3 position {
			get { return parentT == null ? lp : parentT.TransformPoint(lp); }
			set { lp = parentT == null ? value : parentT.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { return parentT == null ? lr : parentT.rotation * lr; }
			set { lr = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		/// <summary>
		/// Unity offers this as the public lossyScale, but here it is internal, so scripts cannot
		/// read it.
		/// </summary>
		internal Vector3 LossyScale { get { return parentT == null ? ls : Scale(parentT.LossyScale, ls); } }

		public Vector3 TransformPoint(Vector3 p) {
			p = lp + lr * Scale(ls, p);
			return parentT == null ? p : parentT.TransformPoint(p);
		}
		public Vector3 InverseTransformPoint(Vector3 p) {
			if (parentT != null) p = parentT.InverseTransformPoint(p);
			return Divide(Quaternion.Inverse(lr) * (p - lp), ls);
		}
		static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
		static Vector3 Divide(Vector3 a, Vector3 b) { return new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z); }

		public Transform parent { get { return parentT; } set { SetParent(value, true); } }
		internal Transform Root { get { Transform t = this; while (t.parentT != null) t = t.parentT; return t; } }

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays) {
			if (p == parentT) return;
			for (Transform t = p; t != null; t = t.parentT) {
				if (t == this) { Debug.LogError("Cannot make " + name + " a child of its own descendant."); return; }
			}
			Vector3 wp = position, wsc = LossyScale;
			Quaternion wr = rotation;
			bool wasActive = go.activeInHierarchy;
			GameObject oldRoot = Root.go;
			if (parentT != null) parentT.children.Remove(this);
			parentT = null;
			if (p != null) {
				Attach(p);
			} else if (oldRoot != go) {
				// A detached child stays in its former root's scene.
				go.scene = oldRoot.scene;
				go.keep = oldRoot.keep;
			}
			if (worldPositionStays) {
				position = wp;
				rotation = wr;
				ls = parentT == null ? wsc : Divide(wsc, parentT.LossyScale);
			}
			EngineHost.ActiveChanged(go, wasActive);
		}
		internal void Attach(Transform p) {
			parentT = p;
			p.children.Add(this);
		}
		internal void CopyLocal(Transform t) {
			lp = t.lp; lr = t.lr; ls = t.ls;
		}
		// Takes over the place in the hierarchy of the transform it replaces (Transform -> RectTransform).
		internal void Replace(Transform old) {
			CopyLocal(old);
			parentT = old.parentT;
			if (parentT != null) parentT.children[parentT.children.IndexOf(old)] = this;
			children = old.children;
			foreach (Transform c in children) c.parentT = this;
			old.destroyed = true;
		}

		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

		/// <summary>A direct child by name, or a descendant by "a/b" path; inactive ones included.</summary>
		public Transform Find(string n) {
			Transform t = this;
			foreach (string part in n.Split('/')) {
				t = t.children.FirstOrDefault(c => c.name == part);
				if (t == null) return null;
			}
			return t;
		}

		public void Rotate(Vector3 eulers) { lr = lr * Quaternion.Euler(eulers); }
		public void LookAt(Transform target) { LookAt(target.position); }
		public void LookAt(Vector3 worldPosition) {
			Quaternion q;
			// Like Unity, a degenerate view (target here, or straight along up) leaves the rotation alone.
			if (Quaternion.LookRotation(worldPosition - position, new Vector3(0, 1, 0), out q)) rotation = q;
		}
	}

	public class RectTransform : Transform {
		/// <summary>
		/// Unlike Unity's RectTransform, this holds no anchors, pivot, sizeDelta or rect, only what
		/// Transform holds.
		/// </summary>
		internal RectTransform() { }
	}
}
