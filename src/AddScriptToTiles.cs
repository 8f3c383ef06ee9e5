/*
 * Whenever toPerform is ticked, each Update (also in edit mode) visits every active Transform in
 * the open scenes and sets sound as the breakSound of any DestroyEffect it carries. The flag is
 * never reset here, so this repeats every frame until it is unticked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityScript.Lang;
using System.Collections;
[Serializable]
[ExecuteInEditMode()]
public class AddScriptToTiles : MonoBehaviour {
	public AudioClip sound;
	public bool toPerform;
	public virtual void Update() {
		if(toPerform)
		{
			// Find all of the blocks
			object tiles = FindObjectsOfType(typeof(Transform));
			IEnumerator tilesEnumerator = UnityRuntimeServices.GetEnumerator(tiles);
			while (tilesEnumerator.MoveNext())
			{
				Component tile = (Component) Boo.Lang.Runtime.RuntimeServices.Coerce(tilesEnumerator.Current, typeof(Component));
				DestroyEffect des = (DestroyEffect) tile.transform.GetComponent(typeof(DestroyEffect));
				// Objects without a DestroyEffect are skipped and keep their components unchanged.
				if(des)
				{
					des.breakSound = sound;
				}
			}
		}
	}
	public virtual void Main() {
	}
}
