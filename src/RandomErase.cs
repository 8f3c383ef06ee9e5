/*
 * With probability chanceToErase, deletes its whole object at once; otherwise removes only this
 * component and leaves the object.
 */
using System;
using UnityEngine;

[Serializable]
public class RandomErase : MonoBehaviour
{
	public float chanceToErase;

	public virtual void Start()
	{
		if (!(UnityEngine.Random.value >= chanceToErase))
		{
			UnityEngine.Object.DestroyImmediate(this.gameObject);
		}
		else
		{
			UnityEngine.Object.Destroy(this);
		}
	}

	public virtual void Main()
	{
	}
}
