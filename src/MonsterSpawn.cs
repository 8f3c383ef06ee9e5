/*
 * Inspector-editable record of an enemy Transform, its rate and size variation.
 */
using UnityEngine;

[System.Serializable]
public class MonsterSpawn
{
 	public Transform enemy;
 	public float rate;
 	public float sizeVariation = 0;
}
