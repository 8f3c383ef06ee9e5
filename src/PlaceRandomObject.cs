/*
 * After the first frame ends, rolls once against chanceToPlace. On success, picks one entry from
 * objects by weighted chance and instantiates it at this position, with the prefab's rotation,
 * under this parent. It then destroys its own object either way.
 */
using System;
using System.Collections;
using UnityEngine;
using Boo.Lang;
using UnityScript.Lang;

[Serializable]
public class RandomObjectInfo
{
	public Transform @object;
	public float chance = 1f;
}

[Serializable]
public class PlaceRandomObject : MonoBehaviour
{
	public RandomObjectInfo[] objects;

	public float chanceToPlace = 1f;

	public virtual IEnumerator Start()
	{
		yield return new WaitForEndOfFrame();
		if (!(UnityEngine.Random.value > chanceToPlace))
		{
			// Runs only once; the break exits after placing.
			while (true)
			{
				float num = 0f;
				for (int i = 0; i < UnityScript.Lang.Extensions.get_length(objects); i = checked(i + 1))
				{
					num += objects[i].chance;
				}
				float num2 = 0f;
				for (int i = 0; i < UnityScript.Lang.Extensions.get_length(objects); i = checked(i + 1))
				{
					RandomObjectInfo randomObjectInfo = objects[i];
					// Turns the weights into cumulative fractions in place: chances 1, 1 and 2
					// become 0.25, 0.5 and 1.
					randomObjectInfo.chance = randomObjectInfo.chance / num + num2;
					num2 = randomObjectInfo.chance;
				}
				// Defaults to the last entry; a roll of 0.4 with bounds 0.25, 0.5 and 1 falls in
				// the second slot, index 1.
				int num3 = checked(UnityScript.Lang.Extensions.get_length(objects) - 1);
				float num4 = UnityEngine.Random.value;
				for (int i = 0; i < UnityScript.Lang.Extensions.get_length(objects); i = checked(i + 1))
				{
					RandomObjectInfo randomObjectInfo = objects[i];
					if (i == 0)
					{
						if (num4 <= randomObjectInfo.chance)
						{
							num3 = i;
						}
					}
					else if (num4 <= randomObjectInfo.chance && num4 > objects[checked(i - 1)].chance)
					{
						num3 = i;
					}
				}
				Transform transform = objects[num3].@object;
				Transform transform2 = (Transform)UnityEngine.Object.Instantiate(transform, this.transform.position, transform.transform.rotation);
				transform2.parent = this.transform.parent;
				break;
			}
		}
		UnityEngine.Object.Destroy(this.gameObject);
	}

	public virtual void Main()
	{
	}

	public PlaceRandomObject()
	{
		chanceToPlace = 1f;
	}
}
