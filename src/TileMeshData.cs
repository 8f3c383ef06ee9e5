/*
 * Serializable tile variant: a mesh, its chance, optional contents and an effect.
 */
using System;

using UnityEngine;

[Serializable]
public class TileMeshData
{
	public Mesh tileMesh;
	
	public float chance;
	
	public Transform tileContents;
	
	public int tileContentCount;
	
	public Transform meshEffect;
}
