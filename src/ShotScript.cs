/*
 * Moves a projectile forward through its rigidbody each physics step. It sweep-tests the path
 * covered since the previous step and also reacts to trigger entries. On a hit it broadcasts
 * OnHurt with damage, 0 and its own transform, spawns impactEffect, plays hitSound on a detached
 * object and destroys itself.
 */
using UnityEngine;

public class ShotScript : MonoBehaviour {
	
	public float shotSpeed = 15;
	
	public float damage = 1;
	
	public LayerMask layersToHit = -1;
	
	public float lifetime = 2;
	public Transform impactEffect;

	/// <summary>
	/// Shared by FixedUpdate and OnTriggerEnter. Destroy only takes effect later, so this flag
	/// keeps the second path from hitting again.
	/// </summary>
	private bool hasHit = false;
	private Vector3 previousPos;
	private RaycastHit hit;
	private float spawnTime;
	
	public AudioClip spawnSound;
	public AudioClip hitSound;
	
	//simple audio function
	public void PlaySound(AudioClip clip, float pitch, float volume, int priority, bool newObject)
	{
		// With newObject set, the sound plays on a separate object at the shot's position, so it
		// outlives the shot. That whole object is destroyed after the clip, while otherwise only
		// the source is.
		GameObject obj = gameObject;
		if (newObject)
		{
			obj = new GameObject();
			obj.transform.position = transform.position;
		}
		AudioSource audio = obj.AddComponent(typeof(AudioSource)) as AudioSource;
		audio.volume = volume;
		audio.clip = clip;
		audio.pitch = pitch;
		audio.rolloffMode = AudioRolloffMode.Linear;
		audio.priority = priority;
		audio.Play();
		if (newObject)
			Destroy(obj, clip.length/pitch + 0.1f);
		else
			Destroy(audio, clip.length/pitch + 0.1f);
	}

	public void Start()
	{
		// Starting from the spawn point makes the first sweep cover zero distance.
		previousPos = transform.position;
		spawnTime = Time.time;
		PlaySound(spawnSound, Random.Range(0.9f, 1.1f), 1, 64, true);
	}

	public void FixedUpdate()
	{
		//move
		rigidbody.velocity = transform.forward*shotSpeed;
		
		//check if we should raycast at all
		if (!hasHit && rigidbody.SweepTest(previousPos - transform.position, out hit, Vector3.Distance(previousPos, transform.position)))
		{
			//hit the guy
			hit.transform.BroadcastMessage("OnHurt", new UnityScript.Lang.Array(new object[] { damage, 0, transform }), SendMessageOptions.DontRequireReceiver);
			hasHit = true;
			Instantiate(impactEffect, hit.point, Quaternion.identity);
			PlaySound(hitSound, Random.Range(0.9f, 1.1f), 1, 64, true);
			Destroy(gameObject);
		}
		
		// Updated after the test, so the next sweep runs backward over exactly the last step's
		// movement.
		previousPos = transform.position;
		
		// With the default of 2, an unhit shot is removed 2 s after Start.
		if (Time.time - spawnTime > lifetime)
			Destroy(gameObject);
	}
	
	public void OnTriggerEnter(Collider collision)
	{
		if (!hasHit)
		{
			Transform hit = collision.transform;
			bool doHit = true;
				
			//check trigger
			if (collision.isTrigger)
				doHit = false;
				
			// Trigger colliders are ignored, so only solid colliders take damage.
			if (doHit)
			{
				//hit the guy
				hit.BroadcastMessage("OnHurt", new UnityScript.Lang.Array(new object[] { damage, 0, transform }), SendMessageOptions.DontRequireReceiver);
				hasHit = true;
				// The impact is placed one step back along the velocity: at speed 15 and a
				// deltaTime of 0.02 that is 0.3 units behind.
				Instantiate(impactEffect, transform.position - rigidbody.velocity*Time.deltaTime, Quaternion.identity);
				PlaySound(hitSound, Random.Range(0.9f, 1.1f), 1, 64, true);
				Destroy(gameObject);
			}
		}
	}
}
