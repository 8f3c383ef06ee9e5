/*
 * Serializable settings for spawning debris: a prefab, a count and a size spread.
 */
using System;
using UnityEngine;

[Serializable]
public class TileGibs
{
	public Transform prefab;
	
	public int count = 1;
	
	public float sizeVariation = 0.1f;
}
