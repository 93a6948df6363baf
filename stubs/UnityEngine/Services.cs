// Stand-in for the Unity engine's static services: Time, Screen, Input, Random, Debug (lines kept for the
// host), Application, PlayerPrefs (kept in a JSON file), Resources (text files as TextAssets) and
// JsonUtility (Newtonsoft.Json with Unity's field rules).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine {
	public static class Time {
		internal static double timeD;
		/// <summary>Game time in seconds, advanced by EngineHost.Frame.</summary>
		public static float time { get { return (float)timeD; } }
		public static float deltaTime { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
	}

	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

	/// <summary>Size and orientation, settable by the host.</summary>
	public static class Screen {
		public static int width { get; set; }
		public static int height { get; set; }
		public static ScreenOrientation orientation { get; set; }
		static Screen() { Reset(); }
		internal static void Reset() { width = 1080; height = 1920; orientation = ScreenOrientation.Portrait; }
	}

	public static class Input {
		/// <summary>Pointer position in screen pixels, set by the host.</summary>
		public static Vector3 mousePosition { get; set; }
	}

	public static class Random {
		static readonly System.Random rng = new System.Random();
		/// <summary>An int from min up to max, max excluded.</summary>
		public static int Range(int min, int max) { return max > min ? rng.Next(min, max) : min; }
		/// <summary>A float from min to max, both included.</summary>
		public static float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }
	}

	public static class Debug {
		/// <summary>Kept log lines: "[Log] ...", "[Warning] ...", "[Error] ...", "[Exception] ...", and
		/// the stand-ins' records such as "[Audio] ...". Lock it when reading while threads run.</summary>
		public static readonly List<string> Lines = new List<string>();
		public static bool isDebugBuild { get; set; }

		public static void Log(object message) { Record("[Log] ", message); }
		public static void LogWarning(object message) { Record("[Warning] ", message); }
		public static void LogError(object message) { Record("[Error] ", message); }
		public static void LogException(Exception exception) {
			string at = (exception.StackTrace ?? "").Split('\n')[0].Trim();
			Record("[Exception] ", exception.GetType().Name + ": " + exception.Message + (at.Length > 0 ? " (" + at + ")" : ""));
		}
		internal static void Record(string kind, object message) {
			lock (Lines) Lines.Add(kind + message);
		}
	}

	public static class Application {
		public static string version { get { return "1.0"; } }
	}

	public static class PlayerPrefs {
		class Store {
			public Dictionary<string, int> ints = new Dictionary<string, int>();
			public Dictionary<string, float> floats = new Dictionary<string, float>();
			public Dictionary<string, string> strings = new Dictionary<string, string>();
		}
		static Store store;
		static string filePath = "playerprefs.json";

		/// <summary>Host side: the file prefs are kept in; setting it drops what was loaded.</summary>
		public static string FilePath { get { return filePath; } set { lock (typeof(PlayerPrefs)) { filePath = value; store = null; } } }
		internal static void Unload() { lock (typeof(PlayerPrefs)) store = null; }

		static Store Data {
			get {
				if (store == null) store = File.Exists(filePath) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(filePath)) ?? new Store() : new Store();
				return store;
			}
		}

		static void Set<T>(string key, T value, Func<Store, Dictionary<string, T>> table) {
			lock (typeof(PlayerPrefs)) {
				Store s = Data;
				s.ints.Remove(key); s.floats.Remove(key); s.strings.Remove(key);
				table(s)[key] = value;
				Save();
			}
		}
		static T Get<T>(string key, T defaultValue, Func<Store, Dictionary<string, T>> table) {
			lock (typeof(PlayerPrefs)) return table(Data).TryGetValue(key, out T v) ? v : defaultValue;
		}

		public static void SetInt(string key, int value) { Set(key, value, s => s.ints); }
		public static void SetFloat(string key, float value) { Set(key, value, s => s.floats); }
		public static void SetString(string key, string value) { Set(key, value, s => s.strings); }
		public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue, s => s.ints); }
		public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue, s => s.floats); }
		public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue, s => s.strings); }
		public static bool HasKey(string key) {
			lock (typeof(PlayerPrefs)) { Store s = Data; return s.ints.ContainsKey(key) || s.floats.ContainsKey(key) || s.strings.ContainsKey(key); }
		}
		public static void DeleteKey(string key) {
			lock (typeof(PlayerPrefs)) { Store s = Data; s.ints.Remove(key); s.floats.Remove(key); s.strings.Remove(key); Save(); }
		}
		public static void DeleteAll() { lock (typeof(PlayerPrefs)) { store = new Store(); Save(); } }
		/// <summary>Writes the file (every change also writes it).</summary>
		public static void Save() { lock (typeof(PlayerPrefs)) File.WriteAllText(filePath, JsonConvert.SerializeObject(Data, Formatting.Indented)); }
	}

	public class TextAsset : Object {
		public TextAsset(string text) { bytes = Encoding.UTF8.GetBytes(text); }
		internal TextAsset(byte[] bytes) { this.bytes = bytes; }
		public byte[] bytes { get; }
		public string text { get { using (var r = new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true)) return r.ReadToEnd(); } }
	}

	public static class Resources {
		/// <summary>Host side: the folder Load reads.</summary>
		public static string RootPath { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");

		/// <summary>"a/b" finds the file a/b.* (name without its extension, as Unity names assets) under
		/// RootPath and gives it as a TextAsset; null when there is none.</summary>
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type systemTypeInstance) {
			string full = Path.Combine(RootPath, path.Replace('/', Path.DirectorySeparatorChar));
			string dir = Path.GetDirectoryName(full), name = Path.GetFileName(full);
			if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset)) || !Directory.Exists(dir)) return null;
			string file = Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal)
				.FirstOrDefault(f => !f.EndsWith(".meta") && Path.GetFileNameWithoutExtension(f) == name);
			return file == null ? null : new TextAsset(File.ReadAllBytes(file)) { name = name };
		}
	}

	public static class JsonUtility {
		static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new FieldResolver() };

		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
		public static object FromJson(string json, Type type) { return JsonConvert.DeserializeObject(json, type, settings); }
		public static string ToJson(object obj, bool prettyPrint = false) {
			return obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
		}

		// Unity's rules: public fields and [SerializeField] ones, never properties.
		class FieldResolver : DefaultContractResolver {
			protected override List<MemberInfo> GetSerializableMembers(Type type) {
				return type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
					.Where(f => !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
					.Cast<MemberInfo>().ToList();
			}
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization) {
				JsonProperty p = base.CreateProperty(member, memberSerialization);
				p.Readable = p.Writable = true;
				return p;
			}
		}
	}
}
