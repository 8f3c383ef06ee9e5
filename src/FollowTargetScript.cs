/*
 * Each frame moves this object to the target's position plus offset; X and Y are zeroed unless
 * followX or followY is set, so unfollowed axes stay fixed at the offset value.
 */
using System;
using UnityEngine;

[Serializable]
public class FollowTargetScript : MonoBehaviour
{
	public Transform target;

	public bool followX = false;

	public bool followY = false;

	public Vector3 offset;

	public virtual void Update()
	{
		if ((bool) target)
		{
			Vector3 targetPos = target.position;
			if (!followX)
			{
				targetPos.x = 0;
			}
			if (!followY)
			{
				targetPos.y = 0;
			}
			targetPos += offset;
			transform.position = targetPos;
		}
	}

	public virtual void Main()
	{
	}
}
