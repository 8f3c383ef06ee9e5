// Stand-in for the game engine's legacy animation, written for these scripts: clips with a length and
// events, states by name, Play/Stop/CrossFade/Blend/PlayQueued/Rewind, weights fading, and state time
// that runs while a state plays, sending the events it passes. Nothing is posed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
	public enum AnimationBlendMode { Blend, Additive }
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
	public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }

	public sealed class AnimationEvent
	{
		public float time;
		public string functionName;
	}

	// An asset; the host makes placeholders with new AnimationClip("name", 1f).
	public class AnimationClip : Object
	{
		public float length { get; private set; }
		public WrapMode wrapMode;
		internal List<AnimationEvent> events = new List<AnimationEvent>();
		public AnimationClip(string name, float length) { this.name = name; this.length = length; }
		public void AddEvent(AnimationEvent evt) { events.Add(evt); }
	}

	public sealed class AnimationState
	{
		internal Animation owner;
		internal float stateTime, targetWeight, fadeRate;
		internal bool stopWhenFaded, atEnd, playing;
		internal int startFrame = -1;
		internal PlayMode queuedMode;
		internal List<Transform> mixingTransforms = new List<Transform>();

		public string name { get; set; }
		public AnimationClip clip { get; internal set; }
		public float speed = 1f;
		public float weight;
		public int layer;
		public WrapMode wrapMode;
		public AnimationBlendMode blendMode;

		public float length { get { return clip ? clip.length : 0f; } }
		public bool enabled
		{
			get { return playing; }
			set { if (value && !playing) startFrame = Time.frameCount; playing = value; }
		}
		public float time { get { return stateTime; } set { stateTime = value; atEnd = false; } }
		// time / length, held at 1 at the end of a clip that does not loop.
		public float normalizedTime
		{
			get
			{
				if (length <= 0f) return 1f;
				float t = stateTime / length;
				return Looping ? t : Mathf.Min(t, 1f);
			}
			set { time = value * length; }
		}
		public float normalizedSpeed
		{
			get { return length > 0f ? speed / length : 0f; }
			set { speed = value * length; }
		}
		public void AddMixingTransform(Transform mix) { AddMixingTransform(mix, true); }
		public void AddMixingTransform(Transform mix, bool recursive) { if (!mixingTransforms.Contains(mix)) mixingTransforms.Add(mix); }

		// The events whose time the state passed going from one time to the next, on each pass of a loop.
		internal IEnumerable<string> Passed(float from, float to)
		{
			bool loop = Looping && length > 0f;
			if (!clip || !loop && from >= length) yield break;
			for (float pass = loop ? Mathf.Floor(from / length) * length : 0f; pass < to; pass += length)
			{
				foreach (AnimationEvent e in clip.events)
					if (from <= pass + e.time && pass + e.time < to) yield return e.functionName;
				if (!loop) break;
			}
		}

		internal WrapMode Wrap
		{
			get
			{
				WrapMode w = wrapMode != WrapMode.Default ? wrapMode : owner.wrapMode != WrapMode.Default ? owner.wrapMode : clip ? clip.wrapMode : WrapMode.Default;
				return w == WrapMode.Default ? WrapMode.Once : w;
			}
		}
		bool Looping { get { return Wrap == WrapMode.Loop || Wrap == WrapMode.PingPong; } }

		internal AnimationState CopyFor(Animation to, Func<object, object> remap)
		{
			var c = (AnimationState)MemberwiseClone();
			c.owner = to;
			c.mixingTransforms = mixingTransforms.Select(t => (Transform)remap(t)).ToList();
			return c;
		}
	}

	public class Animation : Behaviour, IEngineTick, IEngineClone
	{
		public AnimationClip clip;
		public bool playAutomatically = true;
		public WrapMode wrapMode;
		List<AnimationState> states = new List<AnimationState>();
		List<AnimationState> queue = new List<AnimationState>();

		// A name the scene did not give gets a 1-second placeholder clip.
		public AnimationState this[string name]
		{
			get { return Find(name) ?? AddState(new AnimationClip(name, 1f), name); }
		}
		AnimationState Find(string name) { return states.FirstOrDefault(s => s.name == name); }
		AnimationState AddState(AnimationClip clip, string name)
		{
			var s = new AnimationState { owner = this, name = name, clip = clip };
			states.Add(s);
			return s;
		}
		public void AddClip(AnimationClip clip, string newName)
		{
			AnimationState s = Find(newName);
			if (s != null) s.clip = clip;
			else AddState(clip, newName);
		}

		public bool IsPlaying(string name) { AnimationState s = Find(name); return s != null && s.enabled; }

		// Starts the default clip when the object wakes, as the engine's "play automatically" does.
		void Awake() { if (playAutomatically && clip) Play(); }

		public bool Play()
		{
			if (!clip) return false;
			if (Find(clip.name) == null) AddClip(clip, clip.name);
			return Play(clip.name);
		}
		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
		public bool Play(string animation, PlayMode mode)
		{
			AnimationState s = this[animation];
			Replace(s, mode, 0f);
			Begin(s);
			s.weight = s.targetWeight = 1f;
			s.fadeRate = 0f;
			return true;
		}

		public void CrossFade(string animation, float fadeLength) { CrossFade(animation, fadeLength, PlayMode.StopSameLayer); }
		public void CrossFade(string animation, float fadeLength, PlayMode mode)
		{
			AnimationState s = this[animation];
			Replace(s, mode, fadeLength);
			if (!s.enabled) s.weight = 0f;
			Begin(s);
			FadeTo(s, 1f, fadeLength, false);
		}

		// Fades one state towards a weight, leaving the others alone; blending a stopped state to 0 does nothing.
		public void Blend(string animation, float targetWeight, float fadeLength)
		{
			AnimationState s = this[animation];
			if (!s.enabled)
			{
				if (targetWeight <= 0f) return;
				s.weight = 0f;
				Begin(s);
			}
			FadeTo(s, targetWeight, fadeLength, false);
		}

		// Starts once every other state in its layer has stopped (at once when none plays).
		public AnimationState PlayQueued(string animation) { return PlayQueued(animation, QueueMode.CompleteOthers, PlayMode.StopSameLayer); }
		public AnimationState PlayQueued(string animation, QueueMode queueMode, PlayMode mode)
		{
			AnimationState s = this[animation];
			s.queuedMode = mode;
			if (queueMode == QueueMode.PlayNow || !BusyLayer(s)) Play(animation, mode);
			else if (!queue.Contains(s)) queue.Add(s);
			return s;
		}

		public void Stop()
		{
			foreach (AnimationState s in states) Halt(s);
			queue.Clear();
		}
		public void Stop(string name)
		{
			AnimationState s = Find(name);
			if (s == null) return;
			Halt(s);
			queue.Remove(s);
		}
		public void Rewind(string name) { this[name].time = 0f; }

		bool BusyLayer(AnimationState s) { return states.Any(o => o != s && o.enabled && o.layer == s.layer); }

		// Stops (or fades out and then stops) the others of the layer, or all, and drops their queued starts.
		void Replace(AnimationState s, PlayMode mode, float fadeLength)
		{
			queue.RemoveAll(q => q == s || mode == PlayMode.StopAll || q.layer == s.layer);
			foreach (AnimationState o in states)
				if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer))
				{
					if (fadeLength <= 0f || !o.enabled) Halt(o);
					else FadeTo(o, 0f, fadeLength, true);
				}
		}
		static void Begin(AnimationState s)
		{
			if (s.atEnd) s.time = 0f;
			s.enabled = true;
		}
		void FadeTo(AnimationState s, float weight, float fadeLength, bool stop)
		{
			s.targetWeight = weight;
			s.stopWhenFaded = stop;
			s.fadeRate = fadeLength > 0f ? Mathf.Abs(weight - s.weight) / fadeLength : 0f;
			if (s.fadeRate <= 0f) Faded(s);
		}
		void Faded(AnimationState s)
		{
			s.weight = s.targetWeight;
			s.fadeRate = 0f;
			if (s.stopWhenFaded && s.weight <= 0f) Halt(s);
		}
		static void Halt(AnimationState s)
		{
			s.enabled = false;
			s.time = 0f;
			s.weight = 0f;
			s.fadeRate = 0f;
			s.stopWhenFaded = false;
		}

		void IEngineTick.EngineTick(float dt)
		{
			if (!enabled) return;
			var passed = new List<string>();
			foreach (AnimationState s in states)
			{
				if (s.fadeRate > 0f)
				{
					s.weight = Mathf.MoveTowards(s.weight, s.targetWeight, s.fadeRate * dt);
					if (s.weight == s.targetWeight) Faded(s);
				}
				// Time does not run for a state started this frame.
				if (!s.enabled || s.startFrame == Time.frameCount) continue;
				float len = s.length, from = s.stateTime;
				s.stateTime += dt * s.speed;
				passed.AddRange(s.Passed(from, s.stateTime));
				switch (s.Wrap)
				{
					case WrapMode.Loop:
					case WrapMode.PingPong:
						if (len > 0f) s.stateTime = Mathf.Repeat(s.stateTime, len);
						break;
					case WrapMode.ClampForever:
						s.stateTime = Mathf.Clamp(s.stateTime, 0f, len);
						break;
					default:
						if (s.speed >= 0f && s.stateTime >= len - 1e-4f) { s.stateTime = len; Ended(s); }
						else if (s.speed < 0f && s.stateTime <= 0f) { s.stateTime = 0f; Ended(s); }
						break;
				}
			}
			foreach (AnimationState q in queue.ToList())
				if (!BusyLayer(q))
				{
					queue.Remove(q);
					if (q.queuedMode == PlayMode.StopAll) foreach (AnimationState o in states) if (o != q) Halt(o);
					Begin(q);
					q.weight = q.targetWeight = 1f;
					q.fadeRate = 0f;
				}
			// Clip events go to this object, as SendMessage sends them.
			foreach (string function in passed) SendMessage(function, null);
		}

		// A clip that does not loop stops at its end and keeps its time there (normalizedTime 1).
		static void Ended(AnimationState s)
		{
			s.atEnd = true;
			s.enabled = false;
			s.fadeRate = 0f;
		}

		void IEngineClone.AfterClone(Func<object, object> remap)
		{
			var map = states.ToDictionary(s => s, s => s.CopyFor(this, remap));
			states = states.Select(s => map[s]).ToList();
			queue = queue.Select(q => map[q]).ToList();
		}
	}
}
