/*
 * After waiting one frame, sphere-casts along +z from just in front of each mesh vertex against
 * lightenLayer. Vertices that hit are painted white, and the rest keep their current colors.
 */
using System;
using System.Collections;
using UnityEngine;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class LightenBG : MonoBehaviour
{
	private LayerMask lightenLayer;

	private float rayThickness;

	public virtual IEnumerator OnDoneGenerating()
	{
		yield return null;
		Mesh mesh = (Mesh)RuntimeServices.Coerce(((MeshFilter)((Component)this).GetComponent(typeof(MeshFilter))).mesh, typeof(Mesh));
		Vector3[] vertices = mesh.vertices;
		Color[] array = new Color[checked(vertices.Length - 1 + 1)];
		Vector3 position = this.transform.position;
		int num = 0;
		while (num < UnityScript.Lang.Extensions.get_length(vertices))
		{
			RaycastHit hitInfo = default(RaycastHit);
			// The absolute x makes vertices on both sides of the centre sample the positive-x
			// side; z -5 starts the cast in front of the mesh.
			if (Physics.SphereCast(position + new Vector3(Mathf.Abs(vertices[num].x), vertices[num].y, -5f), rayThickness, new Vector3(0f, 0f, 1f), out hitInfo, float.PositiveInfinity, (int)lightenLayer))
			{
				array[num] = Color.white;
			}
			else
			{
				array[num] = mesh.colors[num];
			}
			num = checked(num + 1);
		}
		mesh.colors = array;
	}

	public virtual void Main()
	{
	}

	public LightenBG()
	{
		// A mask of 2048 is bit 11, so only layer 11 is tested.
		lightenLayer = 2048;
		rayThickness = 0.4f;
	}
}
