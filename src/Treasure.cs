using System;

[Serializable]
public class Treasure : UnityEngine.MonoBehaviour
{
	public int scoreValue;
	public UnityEngine.AudioClip collectSound;
	/// <summary>
	/// With newObject true the sound plays on a fresh GameObject, so it survives the Destroy of
	/// this treasure right after pickup.
	/// </summary>
	public virtual void  PlaySound (UnityEngine.AudioClip clip, float pitch, float volume, int priority, bool newObject ) 
	{
		UnityEngine.GameObject tempGO = gameObject;

		if (newObject) 
		{
			tempGO = new UnityEngine.GameObject();
			tempGO.transform.position = transform.position;
		}

		UnityEngine.AudioSource source = (UnityEngine.AudioSource) tempGO.AddComponent(typeof(UnityEngine.AudioSource));

		source.volume = volume;
		source.clip = clip;
		source.pitch = pitch;
		source.rolloffMode = UnityEngine.AudioRolloffMode.Linear;
		source.priority = priority;
		source.Play();
		// Removes the new object, or else only the AudioSource, once the clip ends; playback time
		// is length divided by pitch, e.g. a 2 s clip at pitch 2 lasts 1 s, plus 0.1 s margin.
		if (newObject)
			UnityEngine.Object.Destroy(tempGO, clip.length/pitch + 0.1f);
		else
			UnityEngine.Object.Destroy(source, clip.length/pitch + 0.1f);
	}

	/// <summary>
	/// Collision and trigger paths do the same pickup, so the treasure works with either collider
	/// setup.
	/// </summary>
	public virtual void  OnCollisionEnter ( UnityEngine.Collision collision  ) 
	{
		if (collision.transform.CompareTag("Player")) 
		{
			PersistentData.AddScore(scoreValue);
			PlaySound(collectSound, 1, 1, 128, true);
			UnityEngine.Object.Destroy(gameObject);
		}
		
	}

	public virtual void  OnTriggerEnter ( UnityEngine.Collider collision  ) 
	{
		if (collision.CompareTag("Player")) 
		{
			PersistentData.AddScore(scoreValue);
			PlaySound(collectSound, 1, 1, 128, true);
			UnityEngine.Object.Destroy(gameObject);
		}
	}

	public virtual void Main() {}
}
