/*
 * On Start, including in edit mode, finds the cm object and places one instance of each prefab it
 * lists in a single row along x, parented under this object. The order is rooms, then dirtClumps,
 * surfaceRooms and entranceRooms, and each is one roomSize.x step from the last. This puts every
 * room type side by side for inspection.
 */
using System;
using UnityEngine;
[Serializable]
[ExecuteInEditMode()]
public class DebugRooms : MonoBehaviour {
	public virtual void Start() {
		cm cMgr = (cm) FindObjectOfType(typeof(cm));
		Transform option = default(Transform);
		int i = 0;
		for (; i < UnityScript.Lang.Extensions.get_length(cMgr.rooms); i++)
		{
			// Create a room test
			option = (Transform) Instantiate(cMgr.rooms[i], new Vector3((i) * cMgr.roomSize.x, 0.0f, 0f), cMgr.rooms[i].transform.rotation);
			option.parent = transform;
		}
		// curIndex is the number of slots already used, so each later group starts right after the
		// previous one. For example, with 3 rooms and 2 dirtClumps, the first surface room lands
		// at x = 5 * roomSize.x.
		int curIndex = i;
		i = 0;
		for (; i < UnityScript.Lang.Extensions.get_length(cMgr.dirtClumps); i++)
		{
			// Create a room test
			option = (Transform) Instantiate(cMgr.dirtClumps[i], new Vector3((curIndex + i) * cMgr.roomSize.x, 0.0f, 0f), cMgr.dirtClumps[i].transform.rotation);
			option.parent = transform;
		}
		curIndex = curIndex + i;
		i = 0;
		for (; i < UnityScript.Lang.Extensions.get_length(cMgr.surfaceRooms); i++)
		{
			// Create a room test
			option = (Transform) Instantiate(cMgr.surfaceRooms[i], new Vector3((curIndex + i) * cMgr.roomSize.x, 0.0f, 0f), cMgr.surfaceRooms[i].transform.rotation);
			option.parent = transform;
		}
		curIndex = curIndex + i;
		i = 0;
		for (; i < UnityScript.Lang.Extensions.get_length(cMgr.entranceRooms); i++)
		{
			// Create a room test
			option = (Transform) Instantiate(cMgr.entranceRooms[i], new Vector3((curIndex + i) * cMgr.roomSize.x, 0.0f, 0f), cMgr.entranceRooms[i].transform.rotation);
			option.parent = transform;
		}
	}
	public virtual void Main() {
	}
}
