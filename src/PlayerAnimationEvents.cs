/*
 * Plays footstep, landing, servo and jump feedback through public methods that animation events
 * can call by name. Each method plays a clip through PlaySound at a slightly randomized pitch. The
 * step methods first raycast 0.1 units down from a foot and only then move the one shared effect
 * transform there and emit a particle burst.
 */
using UnityEngine;

public class PlayerAnimationEvents : MonoBehaviour
{
	public LayerMask mask = 11;
	public Transform effect;
	public Transform leftFoot;
	public Transform rightFoot;
	public AudioClip stepSound;
	public AudioClip servoSound;
	public AudioClip landSound;
	public AudioClip jumpSound;
	
	/// <summary>
	/// Cached in Start; every step method calls Emit on it, so steps rely on Start having run
	/// first.
	/// </summary>
	private ParticleEmitter effectEmitter = null;
	
	public void Start()
	{
		effectEmitter = effect.GetComponent(typeof(ParticleEmitter)) as ParticleEmitter;
	}
	
	public void PlaySound(AudioClip clip, float pitch, float volume)
	{
		// A new AudioSource per call lets overlapping sounds play together. Lower pitch plays
		// slower, so the lifetime is clip.length/pitch plus a margin: a 1 s clip at pitch 0.8 is
		// removed after 1.35 s.
		AudioSource audio = gameObject.AddComponent(typeof(AudioSource)) as AudioSource;
		audio.volume = volume;
		audio.clip = clip;
		audio.pitch = pitch;
		audio.rolloffMode = AudioRolloffMode.Linear;
		audio.Play();
		Destroy(audio, clip.length/pitch + 0.1f);
	}
	
	public void LeftStep()
	{
		if (Physics.Raycast(leftFoot.position, -Vector3.up, 0.1f, mask))
		{
			effect.position = leftFoot.position;
			effectEmitter.Emit();
			PlaySound(stepSound, Random.Range(0.8f, 1.1f), 0.5f);
		}
	}
	
	public void RightStep()
	{
		if (Physics.Raycast(rightFoot.position, -Vector3.up, 0.1f, mask))
		{
			effect.position = rightFoot.position;
			effectEmitter.Emit();
			PlaySound(stepSound, Random.Range(0.8f, 1.1f), 0.5f);
		}
	}
	
	/// <summary>
	/// Each grounded foot gets its own burst, and the effect is moved before each Emit because both
	/// feet share one emitter. The landing sound plays even if neither raycast hits.
	/// </summary>
	public void BothStep()
	{
		if (Physics.Raycast(leftFoot.position, -Vector3.up, 0.1f, mask))
		{
			effect.position = leftFoot.position;
			effectEmitter.Emit();
		}
		if (Physics.Raycast(rightFoot.position, -Vector3.up, 0.1f, mask))
		{
			effect.position = rightFoot.position;
			effectEmitter.Emit();
		}
		PlaySound(landSound, Random.Range(0.9f, 1.1f), 1);
	}
	
	public void ServoSound()
	{
		PlaySound(servoSound, Random.Range(0.95f, 1.0f), 0.5f);
	}
	
	public void JumpSound()
	{
		PlaySound(jumpSound, Random.Range(0.9f, 1.0f), 1);
	}
}
