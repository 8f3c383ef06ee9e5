/*
 * Keeps this light at a fixed z distance in front of the target's collider center and sets its
 * intensity and colour each frame from its height and the target's distance from
 * generator.entryPos. It also drives a separate sky light, and with ExecuteInEditMode it runs in
 * the editor too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PlayerLights : MonoBehaviour
{
	public Transform target;
	public cm generator;
	public float distance = 10;
	public Vector2 offset;
	public float maxIntensity = 0.7f;
	public float minIntensity = 0.2f;
	public float ambientMaxIntensity = 0.7f;
	public float skyLightMaxIntensity = 0.5f;
	public Color warmColour = new Color(1,1,1);
	public Color coldColour = new Color(1,1,1);
	public Transform skyLight;
	/// <summary>
	/// Offset from the target's pivot to its collider center, taken once in Awake; it stays zero
	/// when there is no target or collider.
	/// </summary>
	private Vector3 centerOffset = Vector3.zero;
	private float intensityFactor = 1;
	private Light lightObj;
	private Light skyLightObj;

	public void Awake()
	{
		//get the center-offset if a player exists
		if (target)
		{
			Collider col = target.collider;
			if (col) centerOffset = col.bounds.center - target.position;
		}
		
		//set the light object
		lightObj = GetComponent(typeof(Light)) as Light;
		skyLightObj = skyLight.GetComponent(typeof(Light)) as Light;
	}

	public void Update()
	{
		if (target)
		{
			//move to the center of the target
			Vector3 pos = target.transform.position + centerOffset;
			pos.z -= distance;
			transform.position = pos + (Vector3)offset;
			
			//reduce intensity based on height
			float fac = Mathf.Clamp01(transform.position.y*0.2f);
		
			//make the light darker in the level
			Vector2 dist;
			if (generator)
			{
				dist = (Vector2)(target.transform.position - generator.entryPos);
				// The distance ratio is clamped to 0..1: 15 units out of a furthestDistance of 30
				// gives 0.5. With no generator the factor is 0, which gives full maxIntensity and
				// warmColour.
				intensityFactor = dist.magnitude / generator.furthestDistance.magnitude;
				intensityFactor = Mathf.Clamp(intensityFactor,0,1);
			}
			else
				intensityFactor = 0;
			
			//fade in/out
			lightObj.intensity = (maxIntensity - (maxIntensity-minIntensity)*intensityFactor) * (1-fac);
			// fac is this light's height times 0.2, clamped, so it reaches 1 at y = 5. With the
			// defaults, a factor of 0.5 gives 0.7 - 0.5*0.5 = 0.45, and at y = 2.5 that is halved
			// to 0.225.
			lightObj.color = Color.Lerp(warmColour,coldColour,intensityFactor);
			
			// The sky light rises with height and with Options.ambientBrightness, but it never
			// exceeds skyLightMaxIntensity or falls below 0.
			skyLightObj.intensity = Mathf.Clamp(skyLightMaxIntensity*fac + Options.ambientBrightness,0,skyLightMaxIntensity);
		}
	}
}
