/*
 * Keeps its object alive across scene loads and asks the page's kongregateUnitySupport script once
 * a second to start the API, naming this object and OnKongregateAPILoaded as the callback;
 * SubmitStat forwards a named value to kongregate.stats.submit.
 */
using System;
using System.Collections;
using UnityEngine;
using Boo.Lang.Runtime;

[Serializable]
public class Kongregate : MonoBehaviour
{
	private bool isInitialized;

	public virtual IEnumerator Start()
	{
		UnityEngine.Object.DontDestroyOnLoad(this.transform.gameObject);
		while (!isInitialized)
		{
			UnityEngine.Application.ExternalEval("if(typeof(kongregateUnitySupport) != 'undefined'){" + " kongregateUnitySupport.initAPI('" + ((UnityEngine.Object)this.gameObject).name + "', 'OnKongregateAPILoaded');" + "};");
			yield return (object)new WaitForSeconds(1f);
		}
	}

	public virtual void OnKongregateAPILoaded(object userInfoString)
	{
		// Setting this ends the retry loop in Start.
		isInitialized = true;
	}

	public static void SubmitStat(string stat, int value)
	{
		UnityEngine.Application.ExternalCall("kongregate.stats.submit", new object[2] { stat, value });
	}

	public virtual void Main()
	{
	}
}
