/*
 * Keeps a non-kinematic rigidbody in the XY plane: every frame it zeroes the z velocity and the x
 * and y angular velocity, so only spin about z remains.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
[RequireComponent(typeof(Rigidbody))]
public class NoZPhysics : MonoBehaviour
{
	public virtual IEnumerator Start()
	{
		Rigidbody rigid = null;
		rigid = (Rigidbody)((Component)this).GetComponent(typeof(Rigidbody));
		while (true)
		{
			// Kinematic bodies are skipped, since physics does not drive their velocity.
			if (!rigid.isKinematic)
			{
				Vector3 velocity = rigid.velocity with
				{
					z = 0
				};
				rigid.velocity = velocity;
				Vector3 angularVelocity = rigid.angularVelocity with
				{
					y = 0
				};
				rigid.angularVelocity = angularVelocity;
				Vector3 angularVelocity2 = rigid.angularVelocity with
				{
					x = 0
				};
				rigid.angularVelocity = angularVelocity2;
			}
			yield return null;
		}
	}

	public virtual void Main()
	{
	}
}
