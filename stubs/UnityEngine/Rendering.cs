// Stand-in for the Unity engine's rendering, animation, particle and collider types. Nothing is drawn or
// simulated: they hold what scripts set so the host and tests can read it. Camera maps between world
// and screen points with a plain perspective or orthographic projection.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Texture : Object { }

	public class Texture2D : Texture {
		public readonly int width, height;
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public class Sprite : Object { }

	public class Shader : Object {
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		public static Shader Find(string name) {
			if (!shaders.TryGetValue(name, out Shader s) || !s) shaders[name] = s = new Shader { name = name };
			return s;
		}
	}

	public class Material : Object {
		readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		public Shader shader;

		public Material(Shader shader) {
			this.shader = shader;
			colors["_Color"] = Color.white;
		}
		public Material(Material source) {
			name = source.name;
			shader = source.shader;
			textures = new Dictionary<string, Texture>(source.textures);
			colors = new Dictionary<string, Color>(source.colors);
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public void SetColor(string name, Color value) { colors[name] = value; }
		public Color GetColor(string name) { colors.TryGetValue(name, out Color c); return c; }
		public void SetTexture(string name, Texture value) { textures[name] = value; }
		public Texture GetTexture(string name) { textures.TryGetValue(name, out Texture t); return t; }
	}

	public class Renderer : Component {
		public bool enabled = true;
		public Material sharedMaterial;
		Material own;

		/// <summary>This renderer's own copy of its material, made on first use, like Unity.</summary>
		public Material material {
			get {
				if (own == null || !ReferenceEquals(own, sharedMaterial)) {
					own = sharedMaterial ? new Material(sharedMaterial) : new Material((Shader)null) { name = "Default-Material" };
					own.name += " (Instance)";
					sharedMaterial = own;
				}
				return own;
			}
			set { sharedMaterial = value; own = null; }
		}
	}

	public class MeshRenderer : Renderer { }

	public enum TransparencySortMode { Default, Perspective, Orthographic, CustomAxis }

	public class Camera : Behaviour {
		public bool orthographic;
		public float orthographicSize = 5f, fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f;
		public TransparencySortMode transparencySortMode;

		/// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
		public static Camera main {
			get {
				return EngineHost.objects.Where(g => g.tag == "MainCamera" && g.activeInHierarchy)
					.SelectMany(g => g.components).OfType<Camera>().FirstOrDefault(c => c.enabled);
			}
		}
		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }
		public float aspect { get { return (float)pixelWidth / pixelHeight; } }

		// Half the view height at a depth along the view direction.
		float HalfHeight(float depth) { return orthographic ? orthographicSize : depth * (float)Math.Tan(fieldOfView * Math.PI / 360); }

		/// <summary>Screen pixels (0,0 bottom left) and z = depth along the view direction.</summary>
		public Vector3 WorldToScreenPoint(Vector3 position) {
			Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float h = HalfHeight(v.z);
			return new Vector3((v.x / (h * aspect) + 1) * 0.5f * pixelWidth, (v.y / h + 1) * 0.5f * pixelHeight, v.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 position) {
			float h = HalfHeight(position.z);
			var v = new Vector3((position.x / pixelWidth * 2 - 1) * h * aspect, (position.y / pixelHeight * 2 - 1) * h, position.z);
			return transform.position + transform.rotation * v;
		}
	}

	public class Animator : Behaviour {
		readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
		public float speed = 1f;

		/// <summary>Host-side record: the state last asked for with Play.</summary>
		public string LastStatePlayed { get; private set; }
		/// <summary>True while the animator is awake and enabled on an active object.</summary>
		public bool isInitialized { get { return enableCalled; } }
		public void SetBool(string name, bool value) { bools[name] = value; }
		public bool GetBool(string name) { bools.TryGetValue(name, out bool b); return b; }
		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { LastStatePlayed = stateName; }
	}

	public class ParticleSystem : Component {
		public uint randomSeed;
		public bool isPlaying { get; private set; }
		/// <summary>Host-side record: how many times Play reached this system.</summary>
		public int PlayCount { get; private set; }

		IEnumerable<ParticleSystem> Systems(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }; }
		public void Play(bool withChildren = true) { foreach (ParticleSystem p in Systems(withChildren)) { p.isPlaying = true; p.PlayCount++; } }
		public void Stop(bool withChildren = true) { foreach (ParticleSystem p in Systems(withChildren)) p.isPlaying = false; }
		public void Clear(bool withChildren = true) { }
	}

	public class Collider : Component {
		public bool enabled = true;
	}

	public class BoxCollider : Collider { }
}
