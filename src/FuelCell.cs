/*
 * Drives a fuel cell that hovers above the ground until the player touches it, then counts down an
 * escape timer whose length Start derives from level-generator distances. While the countdown
 * runs, Update scales its light, particles, size, camera shake and quake sounds with the elapsed
 * fraction and publishes the remaining time to LevelData. When time runs out, Explode kills the
 * player, returns the cell to its spawn point and shows a five-second whiteout. The countdown only
 * runs after OnPickedUp has set pickedUp.
 */
using System;
using UnityEngine;
using System.Collections;
using UnityScript.Lang;

[Serializable]
public class FuelCell : MonoBehaviour
{
	/// <summary>
	/// A mask of -1 sets every bit, so by default the hover raycasts hit all layers.
	/// </summary>
	public LayerMask floatLayer = -1;

	public float floatHeight = 0.5f;

	public float hoverSpeed = 5.0f;

	public float hoverVariance = 0.1f;

	private bool wasFloating = false;

	private float waveTime = 0.0f;

	private bool pickedUp = false;

	private Vector3 spawnPos;

	private float heldTimer = 0;

	private float explodeTime;

	public bool canExplode = true;

	public float minIntensity;

	public float maxIntensity = 5;

	public float minScale = 0.2f;

	public float maxScale = 0.4f;

	public float beamSmallMinSize = 0.1f;

	public float beamSmallMaxSize = 0.2f;

	public float beamBigMinSize = 0.3f;

	public float beamBigMaxSize = 0.5f;

	public float glowSmallMinSize = 0.4f;

	public float glowSmallMaxSize = 0.5f;

	public float glowBigMinSize = 0.7f;

	public float glowBigMaxSize = 0.8f;

	public float minCamShake = 0.0f;

	public float maxCamShake = 0.1f;

	/// <summary>
	/// Fractions of the countdown at which the light and heavy quake sounds start and begin to gain
	/// volume.
	/// </summary>
	public float lightQuakeStartPercent = 0.33333334f;

	public float heavyQuakeStartPercent = 0.6666667f;

	public float lightQuakeMaxVolume = 0.4f;

	public float heavyQuakeMaxVolume = 0.4f;

	public float escapeTimeScale = 1.5f;

	private SideCamera cam;

	private Light intenseLight;

	private ParticleEmitter beams;

	private ParticleEmitter glow;

	private AudioSource rumbleSound;

	private AudioSource lightQuakeSound;

	private AudioSource heavyQuakeSound;

	public virtual IEnumerator Start()
	{
		// Children are matched by name; if several share a name, the last one enumerated wins.
		Component[] lights = GetComponentsInChildren(typeof(Light));
		IEnumerator e1 = lights.GetEnumerator();
		while (e1.MoveNext())
		{
			Light l = (Light) e1.Current;
			if (l.name == "Intense Light")
			{
				intenseLight = l;
			}
		}
		Component[] emitters = GetComponentsInChildren(typeof(ParticleEmitter));
		IEnumerator e2 = emitters.GetEnumerator();
		while (e2.MoveNext())
		{
			ParticleEmitter emitter = (ParticleEmitter) e2.Current;
			if (emitter.name == "Beams")
			{
				beams = emitter;
			}
			if (emitter.name == "Centre Glow")
			{
				glow = emitter;
			}
		}
		cam = GameObject.Find("Camera").GetComponent(typeof(SideCamera)) as SideCamera;
		Component[] sources = GetComponents(typeof(AudioSource));
		// Assumes at least three AudioSources on this object, in the order rumble, light quake,
		// heavy quake.
		rumbleSound = (AudioSource) sources[0];
		lightQuakeSound = (AudioSource) sources[1];
		heavyQuakeSound = (AudioSource) sources[2];
		spawnPos = transform.position;
		GameObject ggo = GameObject.Find("Generator");
		if ((bool) ggo)
		{
			LevelGenerator gen = ggo.GetComponent(typeof(LevelGenerator)) as LevelGenerator;
			// Waits for generation plus one more second so the distances describe the finished
			// level; with no Generator, explodeTime stays 0.
			while (!LevelGenerator.doneLoading)
			{
				yield return null;
			}
			yield return new WaitForSeconds(1f);
			// Example: furthestDistance (10, -4), shipDistance magnitude 6, escapeTimeScale 1.5
			// gives (10 + 4 + 6) * 1.5 = 30 seconds.
			explodeTime = (Mathf.Abs(gen.furthestDistance.x) + Mathf.Abs(gen.furthestDistance.y) + gen.shipDistance.magnitude) * escapeTimeScale;
		}
	}

	public virtual void Update()
	{
		if (pickedUp)
		{
			if (canExplode)
			{
				heldTimer += Time.deltaTime;
				float pct = heldTimer / explodeTime;
				pct = Mathf.Clamp(pct, 0, 1);
				if (heldTimer > explodeTime)
				{
					// Explode runs synchronously up to its first yield, so pickedUp is already
					// false and this branch fires only once; pct 0 then resets the visuals below
					// in the same frame.
					StartCoroutine_Auto(Explode());
					pct = 0;
					LevelData.timeLeft = -1;
					rumbleSound.Stop();
					lightQuakeSound.Stop();
					heavyQuakeSound.Stop();
				}
				else
				{
					LevelData.timeLeft = Mathf.Clamp(explodeTime - heldTimer, 0, Mathf.Infinity);
					if (!rumbleSound.isPlaying)
					{
						rumbleSound.Play();
					}
					if (!lightQuakeSound.isPlaying && !(pct < lightQuakeStartPercent))
					{
						lightQuakeSound.Play();
					}
					if (!heavyQuakeSound.isPlaying && !(pct < heavyQuakeStartPercent))
					{
						heavyQuakeSound.Play();
					}
					// Volume rises with the fraction past each start point, capped by its maximum;
					// for example, pct 0.5 gives light volume 0.5 - 0.333 = 0.167.
					lightQuakeSound.volume = Mathf.Clamp(pct - lightQuakeStartPercent, 0, lightQuakeMaxVolume);
					heavyQuakeSound.volume = Mathf.Clamp(pct - heavyQuakeStartPercent, 0, heavyQuakeMaxVolume);
				}
				intenseLight.intensity = Mathf.Lerp(minIntensity, maxIntensity, pct);
				beams.particleEmitter.minSize = Mathf.Lerp(beamSmallMinSize, beamBigMinSize, pct);
				beams.particleEmitter.maxSize = Mathf.Lerp(beamSmallMaxSize, beamBigMaxSize, pct);
				glow.particleEmitter.minSize = Mathf.Lerp(glowSmallMinSize, glowBigMinSize, pct);
				glow.particleEmitter.maxSize = Mathf.Lerp(glowSmallMaxSize, glowBigMaxSize, pct);
				transform.localScale = Vector3.Lerp(new Vector3(minScale, minScale, minScale), new Vector3(maxScale, maxScale, maxScale), pct);
				cam.shakeAmount = Mathf.Lerp(minCamShake, maxCamShake, pct);
			}
		}
		else
		{
			if (!rigidbody.isKinematic)
			{
				Ray r = new Ray(transform.position, new Vector3(0, -1, 0));
				RaycastHit hit = default(RaycastHit);
				// The probe reaches floatHeight + hoverVariance, but a cell that was not floating
				// only locks on within floatHeight, so it must settle first and can then bob
				// without dropping out.
				if (Physics.Raycast(r, out hit, floatHeight + hoverVariance, floatLayer))
				{
					bool shouldWaveFloat = true;
					if (!wasFloating)
					{
						if (Physics.Raycast(r, out hit, floatHeight, floatLayer))
						{
							wasFloating = true;
							waveTime = 0;
						}
						else
						{
							shouldWaveFloat = false;
						}
					}
					if (shouldWaveFloat)
					{
						// Position is pinned above the hit point and vertical velocity cleared, so
						// gravity does not build up while hovering.
						transform.position = hit.point + new Vector3(0, floatHeight - Mathf.Sin(waveTime) * hoverVariance, 0);
						rigidbody.velocity = new Vector3(rigidbody.velocity.x,0,rigidbody.velocity.z);
						waveTime += Time.deltaTime * hoverSpeed;
					}
				}
				else
				{
					wasFloating = false;
				}
			}
		}
	}

	public virtual void OnCollisionEnter(Collision collision)
	{
		if ((bool) collision.gameObject.CompareTag("Player"))
		{
			collision.gameObject.SendMessage("OnPickUp", transform, SendMessageOptions.DontRequireReceiver);
		}
	}

	public virtual void OnPickedUp()
	{
		pickedUp = true;
		LevelData.escaping = true;
		LevelData.escapeTime = explodeTime;
	}

	/// <summary>
	/// Disables Update and parks the cell at height 100; coroutines keep running while disabled, so
	/// the sounds still fade linearly to silence over about one second.
	/// </summary>
	public virtual IEnumerator OnDeactivate()
	{
		enabled = false;
		cam.shakeAmount = 0;
		pickedUp = false;
		transform.position = new Vector3(transform.position.x, 100, transform.position.z);
		float rumbleStartVol = rumbleSound.volume;
		float lightStartVol = lightQuakeSound.volume;
		float heavyStartVol = heavyQuakeSound.volume;
		float factor = 0;
		while (factor < 1)
		{
			factor += Time.deltaTime;
			rumbleSound.volume = Mathf.Lerp(rumbleStartVol, 0, factor);
			lightQuakeSound.volume = Mathf.Lerp(lightStartVol, 0, factor);
			heavyQuakeSound.volume = Mathf.Lerp(heavyStartVol, 0, factor);
			yield return null;
		}
	}

	public virtual IEnumerator Explode()
	{
		// SendMessage without DontRequireReceiver expects the player object to handle Die.
		LevelGenerator.playerObject.SendMessage("Die", transform);
		// The cell returns to its spawn point once the player has dropped it so it can be picked up
		// again.
		transform.position = spawnPos;
		pickedUp = false;
		heldTimer = 0;
		// InGameGUI is reached by name at runtime, so EnableWhiteout and DisableWhiteout are
		// looked up by their string names with argument 1.
		object guiScript = GameObject.Find("Camera").GetComponent(typeof(InGameGUI));
		UnityRuntimeServices.Invoke(guiScript, "EnableWhiteout", new object[] { 1 }, typeof(MonoBehaviour));
		yield return new WaitForSeconds(5);
		UnityRuntimeServices.Invoke(guiScript, "DisableWhiteout", new object[] { 1 }, typeof(MonoBehaviour));
		// Clearing escaping only after the whiteout keeps the escape state active during it.
		LevelData.escaping = false;
	}

	public virtual void Main()
	{
	}
}
