// Stand-in for the Unity engine's audio: AudioClip, AudioSource, AudioMixer and its groups. No sound
// is made; a source records what it played (and logs "[Audio] ..." lines) and a mixer keeps the
// levels set. A group's level is the mixer's exposed parameter of the group's name; a play through
// a group held at -80 dB (the mixer's lowest) is recorded as silent.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine {
	public class AudioClip : Object {
		public float length;
	}

	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float volume = 1f, pitch = 1f;
		public bool loop, mute;
		public AudioMixerGroup outputAudioMixerGroup;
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
			float level = 0;
			bool silent = outputAudioMixerGroup && outputAudioMixerGroup.audioMixer.GetFloat(outputAudioMixerGroup.name, out level) && level <= -80;
			Debug.Record("[Audio] ", name + " plays " + (c ? c.name : "no clip") + (silent ? " (silent)" : ""));
		}
	}
}

namespace UnityEngine.Audio {
	public class AudioMixer : Object {
		readonly Dictionary<string, float> values = new Dictionary<string, float>();
		public bool SetFloat(string name, float value) { values[name] = value; return true; }
		public bool GetFloat(string name, out float value) { return values.TryGetValue(name, out value); }
	}

	public class AudioMixerGroup : Object {
		public AudioMixer audioMixer;
	}
}
