// Stand-in for the Unity engine's UnityEngine.Object: names, instance ids, Unity's null semantics (a
// destroyed object equals null and is false), Instantiate (copies the object tree and the fields Unity
// would serialize), Destroy, DestroyImmediate, DontDestroyOnLoad and FindObject(s)OfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using UnityEngine.Events;

namespace UnityEngine {
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute {
		public readonly Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	public class Object {
		static int nextId;
		readonly int id = ++nextId;
		internal bool destroyed;
		string objectName = "";

		public virtual string name { get { return objectName; } set { objectName = value; } }
		public int GetInstanceID() { return id; }

		static bool Dead(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static bool operator ==(Object a, Object b) { return ReferenceEquals(a, b) || (Dead(a) && Dead(b)); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !Dead(o); }
		public override bool Equals(object other) { return other == null ? destroyed : other is Object o && this == o; }
		public override int GetHashCode() { return id; }
		public override string ToString() { return destroyed ? "null" : name + " (" + GetType().FullName + ")"; }

		public static void Destroy(Object obj, float t = 0f) { EngineHost.QueueDestroy(obj, t); }
		public static void DestroyImmediate(Object obj) { EngineHost.DestroyNow(obj); }

		/// <summary>Keeps the object's root when a scene builder replaces the loaded scene.</summary>
		public static void DontDestroyOnLoad(Object target) {
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			// Unlike Unity, which only warns and keeps nothing when given a child object, this
			// marks the whole hierarchy's root to be kept.
			if (go) go.transform.Root.gameObject.keep = true;
		}

		public static Object FindObjectOfType(Type type) { return Found(type).FirstOrDefault(); }
		public static T FindObjectOfType<T>() where T : Object { return Found(typeof(T)).OfType<T>().FirstOrDefault(); }
		public static Object[] FindObjectsOfType(Type type) { return Found(type).ToArray(); }
		public static T[] FindObjectsOfType<T>() where T : Object { return Found(typeof(T)).OfType<T>().ToArray(); }

		// Objects on active game objects only, like Unity.
		static IEnumerable<Object> Found(Type type) {
			foreach (GameObject go in EngineHost.objects.ToArray()) {
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) yield return go;
				foreach (Component c in go.components) if (type.IsInstanceOfType(c)) yield return c;
			}
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, false, null, Quaternion.identity); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays = false) where T : Object {
			return (T)Clone(original, parent, worldPositionStays, null, Quaternion.identity);
		}
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object {
			return (T)Clone(original, parent, true, position, rotation);
		}

		static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion rotation) {
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			// Unity can instantiate any Object, such as a Material or ScriptableObject, but this
			// stub throws for anything that is not a GameObject or a component.
			if (!src) throw new ArgumentException("The Object you want to instantiate is null or not a GameObject or component.");
			var map = new Dictionary<Object, Object>();
			GameObject copy = CopyTree(src, map);
			copy.name = src.name + "(Clone)";
			foreach (var pair in map) if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
			Transform t = copy.transform;
			if (parent) {
				t.SetParent(parent, worldStays);
			} else {
				t.localPosition = src.transform.position;
				t.localRotation = src.transform.rotation;
			}
			if (position.HasValue) {
				t.position = position.Value;
				t.rotation = rotation;
			}
			// Awake/OnEnable run only now that the whole tree and its fields exist, as in Unity.
			if (copy.activeInHierarchy) EngineHost.Wake(copy);
			return map[original];
		}

		static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map) {
			var go = new GameObject(src.name, src.transform is RectTransform);
			go.tag = src.tag;
			go.activeSelfFlag = src.activeSelfFlag;
			map[src] = go;
			map[src.transform] = go.transform;
			go.transform.CopyLocal(src.transform);
			foreach (Component c in src.components) {
				if (c is Transform) continue;
				Component cc = go.AddComponentRaw(c.GetType());
				map[c] = cc;
				if (c is Behaviour b) ((Behaviour)cc).enabledFlag = b.enabledFlag;
			}
			foreach (Transform child in src.transform.children) CopyTree(child.gameObject, map).transform.Attach(go.transform);
			return go;
		}

		// Unity's serialization rules: public or [SerializeField] instance fields of serializable kinds,
		// walking base classes up to (not including) the engine's own Component/Behaviour/MonoBehaviour.
		static void CopyFields(object src, object dst, Dictionary<Object, Object> map) {
			for (Type t = src.GetType(); t != null && t != typeof(object) && t != typeof(MonoBehaviour)
					&& t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !Serializable(f.FieldType)) continue;
					f.SetValue(dst, CopyValue(f.GetValue(src), map));
				}
			}
		}

		static bool Serializable(Type t) {
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && Serializable(t.GetElementType());
			// A List of Lists or of arrays passes this check, although Unity does not serialize
			// nested collections.
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			if (t.IsValueType) return t.Namespace == "UnityEngine" || t.IsSerializable;
			return t.IsClass && !t.IsAbstract && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t)
				&& !(t.Namespace ?? "").StartsWith("System");
		}

		// References into the copied tree point at the copies; others keep pointing at the original.
		static object CopyValue(object v, Dictionary<Object, Object> map) {
			switch (v) {
				// A null field stays null here, whereas after Unity's copy a string, list or array
				// becomes empty and a plain serializable class becomes a new instance.
				case null: return null;
				case Object o: return map.TryGetValue(o, out Object c) ? c : o;
				case UnityEventBase e: return e.Remapped(map);
				case string _: return v;
				case Array a:
					Array na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
					return na;
				case IList l:
					var nl = (IList)Activator.CreateInstance(v.GetType());
					foreach (object x in l) nl.Add(CopyValue(x, map));
					return nl;
			}
			Type type = v.GetType();
			if (type.IsValueType) return v;
			// The copy keeps the value's runtime type, whereas Unity copies a plain class field as
			// its declared type and drops a derived instance's extra fields.
			object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(type, true) : FormatterServices.GetUninitializedObject(type);
			CopyFields(v, copy, map);
			return copy;
		}
	}
}
