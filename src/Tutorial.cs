/*
 * Runs the level intro as one Start coroutine. It hides the player, sets the ship and camera
 * around landingPos, and starts every Tile's generation coroutine. It then waits while
 * cm.tilesToLoad stays above zero and starts every RoomInfo's coroutine. After a fixed 5 s it
 * clears the loading flag and plays the ship's "Entry" animation to its end. Finally it spawns the
 * beam effects, then reveals the player at landingPos and hands them to the camera.
 */
using System;
using System.Collections;
using Boo.Lang;
using UnityEngine;

[Serializable]
public class Tutorial : UnityEngine.MonoBehaviour
{
	Transform playerObject;
	public Transform shipObject;
	public SideCamera cameraScript;
	public UnityEngine.Vector3 landingPos;
	public UnityEngine.Transform beamEffectA;
	public UnityEngine.Transform beamEffectB;
	public float beamSpawnDelay;
	public float shipDelay;
	public UnityEngine.Transform terrainParent;
	public InGameGUI guiScript;
	public virtual IEnumerator  Start () 
	{
		guiScript.isLoading = true;
		playerObject = UnityEngine.GameObject.FindWithTag("Player").transform;
		playerObject.gameObject.active = false;
		// The ship starts 12 units along z from the landing spot, e.g. landing (5,0,0) gives ship
		// (5,0,12).
		shipObject.position = landingPos + new Vector3(0, 0, 12);
		cameraScript.defaultPosition = landingPos;
		float x;
		UnityEngine.Vector3 playerPos;
		// Only x is aligned to the landing spot; the player's y and z keep their scene values.
		x = landingPos.x;
		playerPos = (playerObject.position);
		playerPos.x = x;
		playerObject.position = (playerPos);
		yield return new UnityEngine.WaitForEndOfFrame();
		yield return new UnityEngine.WaitForSeconds(0.5f);
		// Zeroed before the tile coroutines start, so the wait loop below depends only on changes
		// made after this point.
		cm.tilesToLoad = 0;
		object[] tileComponents = terrainParent.GetComponentsInChildren(typeof(Tile));
		int i = 0;
		object[] tileList = tileComponents;
		int tileCount = tileList.Length;
		for (; i < tileCount; i++)
		{
			((Tile) tileComponents[i]).StartCoroutine(((Tile) tileComponents[i]).OnDoneGenerating());
		}
		// Lets the tile coroutines run for a frame plus 0.1 s before the counter is polled.
		yield return new UnityEngine.WaitForEndOfFrame();
		yield return new UnityEngine.WaitForSeconds(0.1f);
		while (cm.tilesToLoad > 0)
		{
			yield return null;
		}
		object[] roomComponents = terrainParent.GetComponentsInChildren(typeof(RoomInfo));
		int j = 0;
		object[] roomList = roomComponents;
		int roomCount = roomList.Length;
		for (; j < roomCount; j++)
		{
			((RoomInfo) roomComponents[j]).StartCoroutine(((RoomInfo) roomComponents[j]).OnDoneGenerating());
		}
		// The loading screen then stays a fixed 5 s, however long the room coroutines take.
		guiScript.percentLoaded = 0.5f;
		yield return new UnityEngine.WaitForSeconds(5);
		guiScript.isLoading = false;
		yield return new UnityEngine.WaitForSeconds(shipDelay);
		shipObject.animation.Play("Entry");
		UnityEngine.AnimationState shipAnim = shipObject.gameObject.animation["Entry"];
		// Polls once per frame until the animation reaches its end at normalizedTime 1.
		while (shipAnim.normalizedTime < 1)
		{
			yield return null;
		}
		UnityEngine.Transform newEffect;
		// Each beam effect is optional: an unset reference skips it, but the beamSpawnDelay wait
		// still happens.
		if ((beamEffectA))
		{
			newEffect = ((UnityEngine.Transform) UnityEngine.Object.Instantiate(beamEffectA));
			newEffect.position = landingPos;
		}
		yield return new UnityEngine.WaitForSeconds(beamSpawnDelay);
		if ((beamEffectB))
		{
			newEffect = ((UnityEngine.Transform) UnityEngine.Object.Instantiate(beamEffectB));
			newEffect.position = landingPos;
		}
		playerObject.position = landingPos;
		((Player) playerObject.GetComponent(typeof(Player))).respawnPoint = landingPos;
		// The player stays inactive from the start of the intro until this point.
		playerObject.gameObject.active = true;
		cameraScript.target = ((Player) playerObject.GetComponent(typeof(Player)));
		cameraScript.StartCoroutine("PlayMusic");
	}

	public virtual void Main() {}
}
