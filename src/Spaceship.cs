/*
 * Controls the ship that ends a level. It bobs its armature, emits engine trail particles while
 * the enginesOn flag stays true, and briefly shakes the side camera. When the player touches its
 * trigger while holding a Fuel-tagged object, it removes the player and plays the Exit animation.
 * It then submits stats and the score, and loads LevelSelect once that animation finishes.
 * MainEnginesOff clears the shared flag to end the MainEnginesOn loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class Spaceship : MonoBehaviour
{
	public Transform shipArmature;
	
	public Transform engineTrailParticles;
	
	public Transform[] engines;
	
	public Color ColourTop;
	
	public Color ColourBottom;
	
	public SideCamera cameraScript;
	
	public AudioClip flyBySound;
	
	public AudioClip landingSound;
	
	public Transform exitEffect;
	
	private bool enginesOn;
	
	private Vector3 offset;
	
	private Animation anim;
	
	public void Start()
	{
		anim = animation;
		// Entry and Exit sit on layer 2, above Wait on layer 1, so they take precedence when
		// blended.
		anim["Entry"].layer = 2;
		anim["Exit"].layer = 2;
		anim["Wait"].layer = 1;
	}
	
	public void Update()
	{
		Vector3 armaturePosition = shipArmature.position;
		// Only y changes, swinging up to 0.1 units around the root, one cycle every 2π seconds.
		armaturePosition.y = transform.position.y + Mathf.Sin(Time.time * 1) * 0.1f;
		shipArmature.position = armaturePosition;
	}
	
	public IEnumerator MainEnginesOn()
	{
		var num = true;
		enginesOn = num;
		int num2 = 0;
		Transform[] array = engines;
		for (int length = array.Length; num2 < length; num2++)
		{
			array[num2].particleEmitter.emit = num;
		}
		// Loops until MainEnginesOff sets enginesOn false; each pass emits six particles per
		// engine.
		while (enginesOn == num)
		{
			int num3 = 0;
			Transform[] array2 = engines;
			for (int length2 = array2.Length; num3 < length2; num3++)
			{
				for (int i = 1; i <= 6; i++)
				{
					offset = UnityEngine.Random.insideUnitSphere;
					// Colour follows the offset's height: y = -1 gives ColourBottom, y = 1 gives
					// ColourTop, and y = 0 gives the midpoint.
					engineTrailParticles.particleEmitter.Emit(array2[num3].position + offset * 3, Vector3.zero, 7f, 10f, Color.Lerp(ColourBottom, ColourTop, (offset.y + 1) / 2));
				}
			}
			yield return new WaitForSeconds(0.01f);
		}
	}
	
	public void MainEnginesOff()
	{
		int num = 0;
		Transform[] array = engines;
		Transform transform;
		for (int length = array.Length; num < length; num++)
		{
			transform = array[num];
			transform.particleEmitter.emit = false;
		}
		enginesOn = false;
	}
	
	public IEnumerator ShakeCamera()
	{
		var factor = 0.5f;
		while(factor > 0)
		{
			factor -= Time.deltaTime;
			// factor falls from 0.5 to 0 over about half a second, so the shake eases from Lerp(0,
			// 0.5, 0.15) = 0.075 down to 0.
			cameraScript.shakeAmount = Mathf.Lerp(0, 0.5f, factor*0.3f);
			yield return null;
		}
	}
	
	public void PassSound()
	{
		PlaySound(flyBySound, 1, 1, 128);
	}
	
	public void LandingSound()
	{
		PlaySound(landingSound, 1, 1, 128);
	}
	
	public IEnumerator OnTriggerStay(Collider collision)
	{
		if (collision.CompareTag("Player"))
		{
			object obj = collision.GetComponent(typeof(Player));
			// heldObject is read through runtime lookups; it must be set and tagged Fuel for the
			// exit sequence to run.
			if (Boo.Lang.Runtime.RuntimeServices.ToBool(UnityRuntimeServices.GetProperty(obj, "heldObject")) && Boo.Lang.Runtime.RuntimeServices.ToBool(Boo.Lang.Runtime.RuntimeServices.Invoke(UnityRuntimeServices.GetProperty(obj, "heldObject"), "CompareTag", new object[] { "Fuel" })))
			{
				UnityRuntimeServices.Invoke(UnityRuntimeServices.GetProperty(obj, "heldObject"), "SendMessage", new object[2]
				{
					"OnDeactivate", 
					null
				}, typeof(MonoBehaviour));
				cameraScript.defaultPosition = collision.transform.position;
				if (exitEffect)
				{
					UnityEngine.Object.Instantiate(exitEffect, collision.transform.position, exitEffect.transform.rotation);
				}
				cameraScript.target = null;
				// Destroy only takes effect after the current frame, so the player is moved away
				// at once.
				collision.transform.position = new Vector3(0, 100, 0);
				UnityEngine.Object.Destroy(collision.gameObject);
				animation.Play("Exit");
				Kongregate.SubmitStat("OrbsRetrieved", 1);
				Kongregate.SubmitStat("CompletedLevel", 1);
				PersistentData.SubmitScore();
				var exitAnim = anim["Exit"];
				// Waits one frame at a time until Exit has played through before loading the level
				// select scene.
				while (exitAnim.normalizedTime < 1)
				{
					yield return null;
				}
				Application.LoadLevel("LevelSelect");
			}
		}
	}
	
	public void PlaySound(AudioClip clip, float pitch, float volume, int priority)
	{
		AudioSource audioSource = (AudioSource)gameObject.AddComponent(typeof(AudioSource));
		audioSource.volume = volume;
		audioSource.clip = clip;
		audioSource.pitch = pitch;
		audioSource.rolloffMode = AudioRolloffMode.Linear;
		audioSource.priority = priority;
		audioSource.Play();
		// At pitch 1, a 2 s clip's source is removed after 2.1 s.
		UnityEngine.Object.Destroy(audioSource, clip.length / pitch + 0.1f);
	}
	
	public void Main()
	{
	}
}
