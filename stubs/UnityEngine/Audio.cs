// Stand-in for the Unity engine's audio: AudioClip, AudioSource and AudioMixer. No sound is made; a
// source records what it played (and logs "[Audio] ..." lines) and a mixer keeps the levels set.
using System.Collections.Generic;

namespace UnityEngine {
	public class AudioClip : Object {
		public float length;
	}

	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float volume = 1f, pitch = 1f;
		public bool loop, mute;
		public bool isPlaying { get; private set; }
		/// <summary>Host-side record: the clip last played (Play or PlayOneShot) and how many plays.</summary>
		public AudioClip LastClipPlayed { get; private set; }
		public int PlayCount { get; private set; }

		public void Play() { isPlaying = true; Played(clip); }
		public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { Played(clip); }
		public void Stop() { isPlaying = false; }

		void Played(AudioClip c) {
			LastClipPlayed = c;
			PlayCount++;
			Debug.Record("[Audio] ", name + " plays " + (c ? c.name : "no clip"));
		}
	}
}

namespace UnityEngine.Audio {
	public class AudioMixer : Object {
		readonly Dictionary<string, float> values = new Dictionary<string, float>();
		public bool SetFloat(string name, float value) { values[name] = value; return true; }
		public bool GetFloat(string name, out float value) { return values.TryGetValue(name, out value); }
	}
}
