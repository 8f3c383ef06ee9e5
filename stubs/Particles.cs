// Stand-in for the game engine's legacy particles, written for these scripts: an emitter keeps a
// list of particles that it emits (in bursts, continuously while `emit` is on, or one by one),
// moves and ages each frame; the animator grows, pushes and damps them and can end the object.
// Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Particle
	{
		public Vector3 position;
		public Vector3 velocity;
		public float energy;
		public float startEnergy;
		public float size;
		public Color color;
		public float rotation;
		public float angularVelocity;
	}

	// Particle positions are world positions when useWorldSpace, else local to the emitter.
	public class ParticleEmitter : Component, IEngineTick, IEngineClone
	{
		public bool enabled = true;
		public bool emit = true;
		public float minSize = 0.1f, maxSize = 0.1f;
		public float minEnergy = 3f, maxEnergy = 3f;
		public float minEmission = 50f, maxEmission = 50f;
		public Vector3 worldVelocity, localVelocity, rndVelocity;
		public bool useWorldSpace = true;
		List<Particle> list = new List<Particle>();
		float emitCarry;
		bool hadParticles;
		System.Random rng;

		public Particle[] particles
		{
			get { return list.ToArray(); }
			set { list = new List<Particle>(value ?? new Particle[0]); }
		}

		// Its own random numbers (seeded from the object's name), so particles never shift the scripts' Random.
		float Rand(float min, float max)
		{
			if (rng == null)
			{
				int seed = 17;
				foreach (char c in name) seed = seed * 31 + c;
				rng = new System.Random(seed);
			}
			return min + (max - min) * (float)rng.NextDouble();
		}

		// A burst of minEmission..maxEmission particles.
		public void Emit() { Emit((int)Mathf.Round(Rand(minEmission, maxEmission))); }
		public void Emit(int count)
		{
			for (int i = 0; i < count; i++)
			{
				Vector3 v = worldVelocity + transform.TransformDirection(localVelocity)
					+ new Vector3(Rand(-0.5f, 0.5f) * rndVelocity.x, Rand(-0.5f, 0.5f) * rndVelocity.y, Rand(-0.5f, 0.5f) * rndVelocity.z);
				Vector3 offset = SpawnOffset();
				Vector3 pos = useWorldSpace ? transform.TransformPoint(offset) : offset;
				if (!useWorldSpace) v = transform.InverseTransformDirection(v);
				Add(pos, v, Rand(minSize, maxSize), Rand(minEnergy, maxEnergy), Color.white, 0f, 0f);
			}
		}
		public void Emit(Vector3 pos, Vector3 velocity, float size, float energy, Color color) { Add(pos, velocity, size, energy, color, 0f, 0f); }
		public void Emit(Vector3 pos, Vector3 velocity, float size, float energy, Color color, float rotation, float angularVelocity)
		{
			Add(pos, velocity, size, energy, color, rotation, angularVelocity);
		}

		// Where a new particle starts, in the emitter's local space.
		internal virtual Vector3 SpawnOffset() { return Vector3.zero; }
		internal Vector3 RandomInUnitSphere()
		{
			Vector3 p;
			do p = new Vector3(Rand(-1f, 1f), Rand(-1f, 1f), Rand(-1f, 1f)); while (p.sqrMagnitude > 1f);
			return p;
		}

		void Add(Vector3 pos, Vector3 velocity, float size, float energy, Color color, float rotation, float angularVelocity)
		{
			if (energy <= 0f) return;
			list.Add(new Particle { position = pos, velocity = velocity, size = size, energy = energy, startEnergy = energy, color = color, rotation = rotation, angularVelocity = angularVelocity });
			hadParticles = true;
		}

		void IEngineTick.EngineTick(float dt)
		{
			if (!enabled) return;
			var animator = (ParticleAnimator)owner.GetComponent(typeof(ParticleAnimator));
			Vector3 force = Vector3.zero;
			if (animator) force = useWorldSpace ? animator.force : transform.InverseTransformDirection(animator.force);
			for (int i = list.Count - 1; i >= 0; i--)
			{
				Particle p = list[i];
				p.energy -= dt;
				if (p.energy <= 0f) { list.RemoveAt(i); continue; }
				if (animator)
				{
					p.velocity = (p.velocity + force * dt) * Mathf.Pow(Mathf.Clamp01(animator.damping), dt);
					p.size = Mathf.Max(0f, p.size + p.size * animator.sizeGrow * dt);
				}
				p.position += p.velocity * dt;
				p.rotation += p.angularVelocity * dt;
				list[i] = p;
			}
			if (emit)
			{
				emitCarry += Rand(minEmission, maxEmission) * dt;
				int n = (int)emitCarry;
				emitCarry -= n;
				Emit(n);
			}
			else emitCarry = 0f;
			if (animator && animator.autodestruct && hadParticles && list.Count == 0 && !emit) Destroy(gameObject);
		}

		void IEngineClone.AfterClone(Func<object, object> remap)
		{
			list = new List<Particle>(list);
			rng = null;
		}
	}

	// Emits from inside an ellipsoid of the given local size (its centre when the size is zero).
	public class EllipsoidParticleEmitter : ParticleEmitter
	{
		public Vector3 ellipsoid = Vector3.one;
		internal override Vector3 SpawnOffset() { return Vector3.Scale(RandomInUnitSphere(), ellipsoid * 0.5f); }
	}

	// Works on the emitter of its object each frame (the emitter calls it): force, damping, sizeGrow (relative
	// growth per second); autodestruct ends the object once its emitter has had particles, has none left and is not emitting.
	public class ParticleAnimator : Component
	{
		public Vector3 force;
		public float damping = 1f;
		public float sizeGrow;
		public bool autodestruct;
	}
}
