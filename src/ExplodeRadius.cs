/*
 * Keeps this component live for a quarter second after Start; during that window every collider
 * tagged BreakableTile that enters its trigger is told to explode and dig out.
 */
using System;
using UnityEngine;
using System.Collections;

[Serializable]
public class ExplodeRadius : MonoBehaviour
{
	public virtual IEnumerator Start()
	{
		yield return new WaitForSeconds(0.25f);
		// Destroy(this) removes only this component, so its GameObject remains but stops reacting
		// to triggers.
		Destroy(this);
	}

	public virtual void OnTriggerEnter(Collider collision)
	{
		Transform other = collision.transform;
		if (other.CompareTag("BreakableTile"))
		{
			other.SendMessage("OnExplode", null, SendMessageOptions.DontRequireReceiver);
			other.SendMessage("OnDigOut", 0, SendMessageOptions.DontRequireReceiver);
		}
	}

	public virtual void Main()
	{
	}
}
