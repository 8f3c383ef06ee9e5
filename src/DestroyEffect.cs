/*
 * Spawns an explosion effect and plays a break sound the first time OnExplode is received; the
 * hasExploded flag makes later calls do nothing.
 */
using System;
using UnityEngine;

[Serializable]
public class DestroyEffect : MonoBehaviour
{
	public Transform explosionEffect;
	
	public AudioClip breakSound;
	
	private bool hasExploded;
	
	public void PlaySound(AudioClip clip, float pitch, float volume, int priority)
	{
		AudioSource audioSource = (AudioSource)gameObject.AddComponent(typeof(AudioSource));
		audioSource.volume = volume;
		audioSource.clip = clip;
		audioSource.pitch = pitch;
		audioSource.rolloffMode = AudioRolloffMode.Linear;
		audioSource.priority = priority;
		audioSource.Play();
		// The temporary source is removed once its clip has played: at pitch 0.8 a 1 s clip lasts
		// 1.25 s, plus a 0.1 s margin.
		UnityEngine.Object.Destroy(audioSource, clip.length / pitch + 0.1f);
	}
	
	public void OnExplode()
	{
		if (!hasExploded)
		{
			// The effect is placed one unit along negative z from this object.
			UnityEngine.Object.Instantiate(explosionEffect, transform.position + new Vector3(0, 0, -1), explosionEffect.transform.rotation);
			hasExploded = true;
			PlaySound(breakSound, UnityEngine.Random.Range(0.8f, 1f), 0.7f, 128);
		}
	}
	
	public void Main()
	{
	}
}
