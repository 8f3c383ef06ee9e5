/*
 * With probability chanceToReplace, swaps its object for a copy of replacement with the same
 * position, rotation and parent; otherwise removes only this component.
 */
using System;
using UnityEngine;

[Serializable]
public class RandomReplace : MonoBehaviour
{
	public float chanceToReplace;

	public Transform replacement;

	public virtual void Start()
	{
		if (!(UnityEngine.Random.value >= chanceToReplace))
		{
			Transform transform = (Transform)UnityEngine.Object.Instantiate(replacement, this.transform.position, this.transform.rotation);
			transform.parent = this.transform.parent;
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
