/*
 * Replaces this marker object with a copy of tileToPlace at the same position and under the same
 * parent, then destroys the marker.
 */
using System;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class PlaceObject : MonoBehaviour
{
	public Transform tileToPlace;

	public virtual void Start()
	{
		object obj = UnityEngine.Object.Instantiate(tileToPlace);
		Vector3 position = this.transform.position;
		object property = UnityRuntimeServices.GetProperty(obj, "transform");
		RuntimeServices.SetProperty(property, "position", position);
		UnityRuntimeServices.PropagateValueTypeChanges(new UnityRuntimeServices.ValueTypeChange[1] { new UnityRuntimeServices.MemberValueTypeChange(obj, "transform", property) });
		RuntimeServices.SetProperty(obj, "parent", this.transform.parent);
		// DestroyImmediate removes the marker during this Start rather than at the end of the
		// frame.
		UnityEngine.Object.DestroyImmediate(this.gameObject);
	}

	public virtual void Main()
	{
	}
}
