/*
 * Follows a Player, easing toward its collider center at a fixed z distance and zooming the
 * orthographic size by depth and distance from the generator's entry. It also sets the reverb
 * underground and adds random shake. PlayMusic loops through depth-based tracks and switches to
 * escape tracks, and Update restarts it when an escape begins. Music plays through AudioSources
 * added to a child musicObject created in Start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SideCamera : MonoBehaviour {
	public Player target;
	public Vector3 defaultPosition;
	public float distance = 10;
	public float followSpeed = 15;
	public Vector2 offset;
	public Vector3 angle = Vector3.zero;
	public cm generator;
	public float maxZoomSize = 4;
	public float minZoomSize = 2;
	public float shakeAmount = 0.0f;
	public AudioClip[] surfaceMusic;
	public AudioClip[] depthAMusic;
	public AudioClip[] depthBMusic;
	public AudioClip escapeMusicA;
	public AudioClip escapeMusicB;
	public AudioClip escapeMusicC;
	public AudioClip escapeMusicD;
	private Vector3 centerOffset = Vector3.zero;
	private Vector3 curPos = Vector3.zero;
	/// <summary>
	/// Grows by 5 per second while in ball mode, so the blend into ball following lasts 0.2 s.
	/// </summary>
	private float switchToBallTimer = 0;
	private Camera camObj;
	private float zoomFactor = 1;
	private AudioClip curClip;
	/// <summary>
	/// Holds every music AudioSource so Update can clear them all at once.
	/// </summary>
	private GameObject musicObject;
	
	private AudioReverbFilter reverbFilter;
	
	/// <summary>
	/// Update restarts the music only while this is false, and the coroutine sets it on its first
	/// escape pass, so the restart happens once per escape.
	/// </summary>
	private bool playingEscapeMusic = false;


	public void PlaySound(AudioClip clip, float pitch, float volume)
	{
		AudioSource audio = musicObject.AddComponent(typeof(AudioSource)) as AudioSource;
		audio.volume = volume;
		audio.clip = clip;
		audio.pitch = pitch;
		audio.rolloffMode = AudioRolloffMode.Linear;
		// Priority 0 is the highest. bypassEffects skips filter effects for the music.
		audio.priority = 0;
		audio.bypassEffects = true;
		audio.Play();
		Destroy(audio, clip.length/pitch + 0.1f);
	}

	public void Start()
	{
		curPos = transform.position;
		camObj = GetComponent(typeof(Camera)) as Camera;
		
		musicObject = new GameObject();
		musicObject.transform.parent = transform;
		
		reverbFilter = GetComponent(typeof(AudioReverbFilter)) as AudioReverbFilter;
	}

	public IEnumerator PlayMusic()
	{
		while(true)
		{
			//get the next clip
			float clipLength = 16;
			// The loop waits a fixed 16 s, or 24 s while escaping, whatever the clip's real
			// length.
			if (target)
			{
				// The first escape pass plays A. Later passes pick by the remaining fraction: 15
				// of 60 s (0.25) gives B, 30 of 60 (0.5) gives C, and otherwise D.
				if (LevelData.escaping && LevelData.timeLeft >= 0)
				{
					//play the escape music instead
					clipLength = 24;
					
					if (!playingEscapeMusic)
					{
						playingEscapeMusic = true;
						PlaySound(escapeMusicA, 1, 1.5f);
					}
					else if (LevelData.timeLeft/LevelData.escapeTime < 0.33f)
						PlaySound(escapeMusicB, 1, 1.5f);
					else if (LevelData.timeLeft/LevelData.escapeTime < 0.66f)
						PlaySound(escapeMusicC, 1, 1.5f);
					else
						PlaySound(escapeMusicD, 1, 1.5f);
				}
				else
				{
					playingEscapeMusic = false;
					
					clipLength = 16;
					float musicLevel = 0;
					if (generator)
					{
						Vector2 curDist;
						curDist = (Vector2)(target.transform.position - generator.entryPos);
						// Same distance ratio as the zoom, but unclamped; without a generator it
						// stays 0, which selects the depth A clips.
						musicLevel = curDist.magnitude / generator.furthestDistance.magnitude;
					}
					
					//get the clips appropriate for the depth level
					List<AudioClip> possibleClips = null;
					// Above y = 0 the surface clips are used; below it, depth A until halfway out,
					// then depth B.
					if (target.transform.position.y > 0)
						possibleClips = new List<AudioClip>(surfaceMusic);
					else
					{
						if (musicLevel < 0.5f)
							possibleClips = new List<AudioClip>(depthAMusic);
						else
							possibleClips = new List<AudioClip>(depthBMusic);
					}
					
					//remove the current clip
					if (curClip && possibleClips.Count > 1)
					{
						// Dropping the current clip avoids an immediate repeat when there is more
						// than one choice. If the clip is not in this list, nothing is removed.
						for (int i = 0; i < possibleClips.Count; i++)
						{
							if (possibleClips[i] == curClip)
							{
								possibleClips.RemoveAt(i);
								break;
							}
						}
					}
					
					//get the next clip
					curClip = possibleClips[Random.Range(0,possibleClips.Count)];
					
					//play the clip
					PlaySound(curClip, 1, 1.5f);
				}
			}
			
			//wait the length and do it again
			yield return new WaitForSeconds(clipLength);
		}
	}

	/// <summary>
	/// Stopping the coroutine and destroying every music source cuts the current track, so escape
	/// music A starts at once instead of after the pending wait.
	/// </summary>
	public void Update()
	{
		//check if we're escaping
		if (LevelData.escaping && !playingEscapeMusic && LevelData.timeLeft >= 0)
		{
			//delete some shizz
			StopCoroutine("PlayMusic");
			
			//delete the clips
			Component[] sources = musicObject.GetComponents(typeof(AudioSource));
			foreach (Component source in sources)
				Destroy(source);
			
			//do it
			StartCoroutine("PlayMusic");
		}
	}

	public void LateUpdate()
	{
		//center on the target
		if (target)
		{
			//get the distance
			if (generator)
			{
				Vector2 dist = (Vector2)(target.transform.position - generator.entryPos);
				// The zoom is the smaller of the distance ratio and 1 minus the height factor. A
				// ratio of 0.8 at camera y = 2 gives min(0.8, 0.6) = 0.6, so the size is 4 - 2*0.6
				// = 2.8 with the defaults.
				zoomFactor = Mathf.Min(dist.magnitude / generator.furthestDistance.magnitude, 1 - Mathf.Clamp01(transform.position.y*0.2f));
				zoomFactor = Mathf.Clamp(zoomFactor,0,1); //max it
				camObj.orthographicSize = maxZoomSize - (maxZoomSize-minZoomSize)*zoomFactor;
			}
			
			//get the center-offset
			Collider col = target.gameObject.collider;
			// Recomputed every frame, so collider changes are followed.
			if (col) centerOffset = col.bounds.center - target.transform.position;
			
			//reverb
			reverbFilter.enabled = target.transform.position.y < 0;
			// Reverb is on only below y = 0. Below the row Ceil(ruinsStartPoint), converted
			// through GridToReal, it uses StoneCorridor; above it, Cave.
			if (generator)
			{
				if (target.transform.position.y < generator.GridToReal(new Vector2(0, Mathf.Ceil(generator.ruinsStartPoint))).y)
					reverbFilter.reverbPreset = AudioReverbPreset.StoneCorridor;
				else
					reverbFilter.reverbPreset = AudioReverbPreset.Cave;
			}
			
			//get the new position for the non-ball version
			Vector3 newPos = target.transform.position + centerOffset;
			newPos.z -= distance;

			
			//check if we're switching
			if (target.ballMode)
			{
				// The blend weight goes from 0 to 1 in 0.2 s, leading by the rigidbody velocity.
				// After that the camera snaps to newPos each frame with no smoothing.
				switchToBallTimer += Time.deltaTime*5;
				if (switchToBallTimer < 1)
					curPos = Vector3.Lerp(curPos, newPos + (!target.rigidbody ? Vector3.zero : target.rigidbody.velocity)*Time.deltaTime, switchToBallTimer);
				else
					curPos = newPos;
			}
			else
			{
				//move towards the player
				curPos = Vector3.Lerp(curPos, newPos +  target.curVel*Time.deltaTime, followSpeed*Time.deltaTime);
				// Normal following moves a fraction followSpeed*deltaTime of the gap per frame
				// (15*0.02 = 0.3). Resetting the timer makes the next switch to ball mode blend
				// again.
				switchToBallTimer = 0;
			}
			
			//add the shakeup
			transform.position = curPos + new Vector3(Mathf.Lerp(-shakeAmount,shakeAmount,Random.value),Mathf.Lerp(-shakeAmount,shakeAmount,Random.value),0) + (Vector3)(offset*(1-zoomFactor));
			
			//angle it
			transform.eulerAngles = angle;
		}
		else
		{
			//get the new pos
			curPos = defaultPosition;
			// With no target the camera sits at defaultPosition with the full offset. The shake
			// picks a random value in -shakeAmount..shakeAmount on x and y only.
			curPos.z -= distance;
		
			//add the shakeup
			transform.position = curPos + new Vector3(Mathf.Lerp(-shakeAmount,shakeAmount,Random.value),Mathf.Lerp(-shakeAmount,shakeAmount,Random.value),0) + (Vector3)offset;
			
			//angle it
			transform.eulerAngles = angle;
		}
	}
}
