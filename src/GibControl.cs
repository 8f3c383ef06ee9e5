/*
 * Caps how many objects the shared static list may hold: every half second, once the list exceeds
 * maxGibs, the oldest entries are destroyed from the front until only maxGibs remain.
 */
using System;
using System.Collections;
using UnityEngine;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class GibControl : MonoBehaviour
{
	public int maxGibs;

	public static UnityScript.Lang.Array gibs;

	public virtual void Start()
	{
		gibs = new UnityScript.Lang.Array();
		StartCoroutine(GibCheck());
	}

	public virtual IEnumerator GibCheck()
	{
		while (true)
		{
			if (gibs.length > maxGibs)
			{
				// i never advances, so each pass removes index 0 while the list shrinks; for
				// example, 53 entries with maxGibs 50 takes three frames.
				int i = 0;
				// Destroys and removes the oldest excess entries, one per frame, to spread the cost.
				while (i < checked(gibs.length - maxGibs))
				{
					UnityEngine.Object.Destroy((UnityEngine.Object)RuntimeServices.Coerce(gibs[i], typeof(UnityEngine.Object)));
					gibs.RemoveAt(i);
					yield return (object)null;
				}
			}
			yield return (object)new WaitForSeconds(0.5f);
		}
	}

	public virtual void Main()
	{
	}

	public GibControl()
	{
		maxGibs = 50;
	}
}
