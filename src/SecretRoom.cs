/*
 * Submits a FoundSecretRoom stat each time a Player-tagged collider enters this trigger.
 */
using UnityEngine;

public class SecretRoom : MonoBehaviour {
	public void OnTriggerEnter(Collider collision)
	{
		if (collision.CompareTag("Player"))
		{
			Kongregate.SubmitStat("FoundSecretRoom", 1);
		}
	}
}
