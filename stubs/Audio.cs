// Stand-in for the game engine's audio, written for these scripts: a device that makes no sound.
// Clips have a length; a source plays for clip.length / |pitch| seconds of game time unless it
// loops; the listener's volume and pause are kept; the reverb filter keeps its preset.
namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic, Linear }
	public enum AudioReverbPreset { Cave = 9, StoneCorridor = 14, User = 27 }

	// An asset; the host makes placeholders with new AudioClip("name", 1f).
	public class AudioClip : Object
	{
		public float length { get; private set; }
		public AudioClip(string name, float length) { this.name = name; this.length = length; }
	}

	public class AudioSource : Behaviour, IEngineTick
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool playOnAwake = true;
		public bool bypassEffects;
		public int priority = 128;
		public float maxDistance = 500f;
		public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
		bool playing;
		int playFrame = -1;

		// Seconds into the clip (advanced by game time times |pitch|).
		public float time { get; set; }
		public bool isPlaying { get { return playing; } }

		// Called by the core's Awake pass, as the engine starts a play-on-awake source.
		void Awake() { if (playOnAwake) Play(); }

		public void Play()
		{
			if (!clip) return;
			playing = true;
			time = 0f;
			playFrame = Time.frameCount;
		}
		public void Stop() { playing = false; time = 0f; }

		void IEngineTick.EngineTick(float dt)
		{
			// Time does not run for a source started this frame, nor while the listener is paused.
			if (!playing || !enabled || AudioListener.pause || playFrame == Time.frameCount) return;
			if (!clip) { Stop(); return; }
			time += dt * Mathf.Abs(pitch);
			if (time < clip.length - 1e-4f) return;
			if (loop && clip.length > 0) time = Mathf.Repeat(time, clip.length);
			else Stop();
		}
	}

	public class AudioListener : Behaviour
	{
		public static float volume = 1f;
		public static bool pause;
	}

	public class AudioReverbFilter : Behaviour
	{
		public AudioReverbPreset reverbPreset = AudioReverbPreset.User;
	}
}
