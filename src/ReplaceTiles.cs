/*
 * Whenever toPerform is ticked, each Update swaps every active object named "Tile-Dirt" for a new
 * instance of replaceWith. The new instance gets the same parent and position, and the
 * chanceToErase of any RandomErase on the old tile. The old object is then destroyed at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityScript.Lang;
using System.Collections;
[Serializable]
[ExecuteInEditMode()]
public class ReplaceTiles : MonoBehaviour {
	public Transform replaceWith;
	public bool toPerform;
	public virtual void Update() {
		if(toPerform)
		{
			// Find all of the blocks
			object tiles = FindObjectsOfType(typeof(Transform));
			Transform newTile = default(Transform);
			RandomErase reOriginal = default(RandomErase);
			IEnumerator tilesEnumerator = UnityRuntimeServices.GetEnumerator(tiles);
			while (tilesEnumerator.MoveNext())
			{
				Transform tile = (Transform) Boo.Lang.Runtime.RuntimeServices.Coerce(tilesEnumerator.Current, typeof(Transform));
				if(tile.transform.name == "Tile-Dirt")
				{
					// Create a replacement
					newTile = (Transform) Instantiate(replaceWith);
					// Only parent and position are copied; the rotation stays that of replaceWith.
					newTile.parent = tile.parent;
					newTile.position = tile.position;
					// A fresh RandomErase is added to the new tile only when the old tile had one,
					// and only its chanceToErase value carries over.
					reOriginal = (RandomErase) tile.GetComponent(typeof(RandomErase));
					if(reOriginal)
					{
						RandomErase reNewBlock = (RandomErase) newTile.gameObject.AddComponent(typeof(RandomErase));
						reNewBlock.chanceToErase = reOriginal.chanceToErase;
					}
					// Remove the old one.
					DestroyImmediate(tile.gameObject);
				}
			}
		}
	}
	public virtual void Main() {
	}
}
