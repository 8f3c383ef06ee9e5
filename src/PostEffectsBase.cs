/*
 * Base class for camera image effects; RequireComponent(typeof(Camera)) means it can only be added
 * to an object with a Camera. Start and CheckShader disable the component through
 * ReportNotSupported when the platform or a shader cannot run. Subclasses override OnRenderImage
 * and draw through the three immediate-mode GL helpers. Each helper binds dest as the active
 * render target and saves and restores the GL matrices. It then draws a quad once per material
 * pass.
 */
using System;
using UnityEngine;
[Serializable]
[RequireComponent(typeof(Camera))]
[ExecuteInEditMode()]
public class PostEffectsBase : MonoBehaviour {
	/// <summary>
	/// Returns false, and also disables the component as a side effect, when s cannot run on the
	/// current GPU.
	/// </summary>
	public virtual bool CheckShader(Shader s) {
		if(!s.isSupported)
		{
			ReportNotSupported();
			return false;
		}
		return true;
	}
	public virtual void Start() {
		if(!SystemInfo.supportsImageEffects || !SystemInfo.supportsRenderTextures)
		{
			Debug.LogError("Image effects or render textures are not supported.");
			ReportNotSupported();
		}
	}
	/// <summary>
	/// Clearing enabled stops Unity from calling OnRenderImage, so the effect is skipped instead of
	/// failing every frame.
	/// </summary>
	public virtual void ReportNotSupported() {
		Debug.LogError("The image effect is not supported on this platform!");
		enabled = false;
	}
	public virtual void OnRenderImage(RenderTexture source, RenderTexture destination) {
		Debug.Log("OnRenderImage in Base called ...");
	}
	/// <summary>
	/// Draws a quad that exactly fills the camera frustum at distance dist in front of the camera,
	/// using that camera's projection with an identity view. This lets shaders see depth-correct
	/// view-space positions.
	/// </summary>
	public virtual void DrawLowLevelPlaneAlignedWithCamera(float dist, RenderTexture source, RenderTexture dest, Material material, UnityEngine.Camera cameraForProjectionMatrix) {
		RenderTexture.active = dest;
		material.SetTexture("_MainTex", source);
		bool renderFlip = true;
		GL.PushMatrix();
		GL.LoadIdentity();
		GL.LoadProjectionMatrix(cameraForProjectionMatrix.projectionMatrix);
		float halfFovRad = (cameraForProjectionMatrix.fieldOfView * 0.5f) * ((float)(Math.PI / 180.0));
		float ar = cameraForProjectionMatrix.aspect;
		float ct = Mathf.Cos(halfFovRad);
		float st = Mathf.Sin(halfFovRad);
		// cotFov2 is cot(fov/2). Dividing 1 and the aspect by it gives the frustum's half height
		// and half width at unit distance. For example, fov 60 gives about 1.732, so with aspect
		// 1.5 and dist 2, tr_x ≈ 1.732 and tr_y ≈ 1.155.
		float cotFov2 = ct / st;
		float bl_x = ar / (-cotFov2);
		float tr_x = ar / cotFov2;
		float bl_y = 1 / (-cotFov2);
		float tr_y = 1 / cotFov2;
		float appScale = 1f;
		bl_x *= dist * appScale;
		tr_x *= dist * appScale;
		bl_y *= dist * appScale;
		tr_y *= dist * appScale;
		// With an identity modelview the camera looks down -z, so the plane sits at z = -dist.
		float camTrans = -dist;
		for (int pass = 0; pass < material.passCount; pass++)
		{
			material.SetPass(pass);
			GL.Begin(GL.QUADS);
			float u1 = default(float), u2 = default(float);
			// renderFlip is fixed true, so v runs from 1 at the bottom to 0 at the top and the
			// source appears vertically flipped.
			if(renderFlip)
			{
				u1 = 1;
				u2 = 0;
			}
			else
			{
				u1 = 0;
				u2 = 1;
			}
			GL.TexCoord2(0, u1); GL.Vertex3(bl_x, bl_y, camTrans);
			GL.TexCoord2(1, u1); GL.Vertex3(tr_x, bl_y, camTrans);
			GL.TexCoord2(1, u2); GL.Vertex3(tr_x, tr_y, camTrans);
			GL.TexCoord2(0, u2); GL.Vertex3(bl_x, tr_y, camTrans);
			GL.End();
		}
		GL.PopMatrix();
		return;
	}
	/// <summary>
	/// Paints one-pixel-thick strips along the left, right, bottom and top edges of dest with
	/// material, in 0..1 ortho space. Unlike the other helpers it binds no _MainTex, so the
	/// material's own texture or color is what gets drawn.
	/// </summary>
	public virtual void DrawBorder(RenderTexture dest, Material material) {
		float x1 = default(float);
		float x2 = default(float);
		float y1 = default(float);
		float y2 = default(float);
		RenderTexture.active = dest;
		bool renderFlip = true;
		GL.PushMatrix();
		GL.LoadOrtho();
		for (int pass = 0; pass < material.passCount; pass++)
		{
			material.SetPass(pass);
			float u1 = default(float), u2 = default(float);
			if(renderFlip)
			{
				u1 = 1.0f;
				u2 = 0;
			}
			else
			{
				u1 = 0;
				u2 = 1.0f;
			}
			// left
			x1 = 0.0f;
			// One pixel in normalized width; for a 256-wide target the strip spans x 0 to 1/256.
			x2 = 0.0f + 1.0f/((float)dest.width*1.0f);
			y1 = 0.0f;
			y2 = 1.0f;
			GL.Begin(GL.QUADS);
			GL.TexCoord2(0, u1); GL.Vertex3(x1, y1, 0.1f);
			GL.TexCoord2(1, u1); GL.Vertex3(x2, y1, 0.1f);
			GL.TexCoord2(1, u2); GL.Vertex3(x2, y2, 0.1f);
			GL.TexCoord2(0, u2); GL.Vertex3(x1, y2, 0.1f);
			// right
			x1 = 1.0f - 1.0f/((float)dest.width*1.0f);
			x2 = 1.0f;
			y1 = 0.0f;
			y2 = 1.0f;
			GL.TexCoord2(0, u1); GL.Vertex3(x1, y1, 0.1f);
			GL.TexCoord2(1, u1); GL.Vertex3(x2, y1, 0.1f);
			GL.TexCoord2(1, u2); GL.Vertex3(x2, y2, 0.1f);
			GL.TexCoord2(0, u2); GL.Vertex3(x1, y2, 0.1f);
			x1 = 0.0f;
			x2 = 1.0f;
			y1 = 0.0f;
			// This strip is the bottom row; the next one is the top row. All four quads share one
			// GL.Begin/End batch.
			y2 = 0.0f + 1.0f/((float)dest.height*1.0f);
			GL.TexCoord2(0, u1); GL.Vertex3(x1, y1, 0.1f);
			GL.TexCoord2(1, u1); GL.Vertex3(x2, y1, 0.1f);
			GL.TexCoord2(1, u2); GL.Vertex3(x2, y2, 0.1f);
			GL.TexCoord2(0, u2); GL.Vertex3(x1, y2, 0.1f);
			x1 = 0.0f;
			x2 = 1.0f;
			y1 = 1.0f - 1.0f/((float)dest.height*1.0f);
			y2 = 1.0f;
			GL.TexCoord2(0, u1); GL.Vertex3(x1, y1, 0.1f);
			GL.TexCoord2(1, u1); GL.Vertex3(x2, y1, 0.1f);
			GL.TexCoord2(1, u2); GL.Vertex3(x2, y2, 0.1f);
			GL.TexCoord2(0, u2); GL.Vertex3(x1, y2, 0.1f);
			GL.End();
		}
		GL.PopMatrix();
		return;
	}
	/// <summary>
	/// Draws source through material into the rectangle x1..x2, y1..y2 of dest, where 0..1 covers
	/// the whole target in LoadOrtho space.
	/// </summary>
	public virtual void DrawLowLevelQuad(float x1, float x2, float y1, float y2, RenderTexture source, RenderTexture dest, Material material) {
		RenderTexture.active = dest;
		material.SetTexture("_MainTex", source);
		bool renderFlip = true;
		GL.PushMatrix();
		GL.LoadOrtho();
		for (int pass = 0; pass < material.passCount; pass++)
		{
			material.SetPass(pass);
			float u1 = default(float), u2 = default(float);
			if(renderFlip)
			{
				u1 = 1.0f;
				u2 = 0;
			}
			else
			{
				u1 = 0;
				u2 = 1.0f;
			}
			GL.Begin(GL.QUADS);
			GL.TexCoord2(0, u1); GL.Vertex3(x1, y1, 0.1f);
			GL.TexCoord2(1, u1); GL.Vertex3(x2, y1, 0.1f);
			GL.TexCoord2(1, u2); GL.Vertex3(x2, y2, 0.1f);
			GL.TexCoord2(0, u2); GL.Vertex3(x1, y2, 0.1f);
			GL.End();
		}
		GL.PopMatrix();
		return;
	}
	public virtual void Main() {
	}
}
