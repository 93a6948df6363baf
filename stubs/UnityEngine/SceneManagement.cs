// Stand-in for the Unity engine's SceneManager. Scenes are builders the host registers by name; loading
// one (over the next frame) destroys the objects of the previously loaded builder scenes (not the main
// scene the host built directly, nor DontDestroyOnLoad ones) and runs the builder.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement {
	public enum LoadSceneMode { Single, Additive }

	public static class SceneManager {
		static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		static readonly List<Tuple<string, LoadSceneMode, AsyncOperation>> pending = new List<Tuple<string, LoadSceneMode, AsyncOperation>>();
		internal static string loadingScene;  // the builder scene new objects belong to; null: main scene

		/// <summary>Host side: what loading the scene of that name builds.</summary>
		public static void RegisterSceneBuilder(string sceneName, Action build) { builders[sceneName] = build; }

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) {
			var op = new AsyncOperation();
			if (builders.ContainsKey(sceneName)) {
				pending.Add(Tuple.Create(sceneName, mode, op));
			} else {
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
				op.isDone = true;
			}
			return op;
		}

		internal static void LoadPending() {
			var loads = pending.ToList();
			pending.Clear();
			foreach (var load in loads) {
				if (load.Item2 == LoadSceneMode.Single) {
					foreach (GameObject g in EngineHost.objects.ToArray()) {
						if (g.scene != null && !g.keep && g.transform.parent == null) EngineHost.DestroyNow(g);
					}
				}
				loadingScene = load.Item1;
				EngineHost.BuildScene(builders[load.Item1]);
				loadingScene = null;
				load.Item3.isDone = true;
			}
		}

		internal static void Reset() {
			builders.Clear();
			pending.Clear();
			loadingScene = null;
		}
	}
}

namespace UnityEngine.Networking {
	// The scripts only name this namespace in a using directive; a namespace needs a type to exist.
	public class UnityWebRequest { }
}
