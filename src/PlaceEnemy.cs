/*
 * Start only waits for the end of the first frame; enemiesToPlace is not read here.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class PlaceEnemy : MonoBehaviour
{
	public Transform enemiesToPlace;

	public virtual IEnumerator Start()
	{
		yield return new WaitForEndOfFrame();
	}

	public virtual void Main()
	{
	}
}
