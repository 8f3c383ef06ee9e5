/*
 * Drives a hazard beam. A coroutine marks it in range when the player is within activeDistance,
 * and while it is in range Update advances a timer that sways its angle, slides it along its up
 * axis and pulses it on and off. When the beam is on, it raycasts along its right axis, sizes the
 * beam and impact effects to the hit distance, sends OnHurt to a Player or Enemy it touches, and
 * enables its emitters and renderer; otherwise it hides them.
 */
using System;
using System.Collections;
using UnityEngine;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class LaserRotateSettings
{
	public bool toRotate;

	public float minimumAngle;

	public float maximumAngle;

	public float speed = 1f;

	public float waveOffset;
}

[Serializable]
public class LaserSlideSettings
{
	public bool toSlide;

	public float slideOffset;

	public float speed = 1f;

	public float waveOffset;
}

[Serializable]
public class Laser : MonoBehaviour
{
	private Transform laserEffect;

	private Transform laserImpact;

	private ParticleEmitter laserImpactEmitter;

	private ParticleEmitter laserFireEmitter;

	private object myTransform;

	/// <summary>
	/// Advances only while in range, so the sway, slide and pulse waves all freeze when the player
	/// is far away.
	/// </summary>
	private float moveTimer;

	/// <summary>
	/// The slide oscillates around this position captured in Start.
	/// </summary>
	private Vector3 startPos;

	private bool inRange;

	public LayerMask laserStopLayer;

	public float activeDistance;

	public float maxLaserLength;

	public int damage;

	public LaserRotateSettings rotationSettings;

	public LaserSlideSettings slideSettings;

	public float pulseSpeed;

	public float pulseWaveOffset;

	public virtual void Start()
	{
		myTransform = this.transform;
		// Start expects child objects named LaserEffect, LaserImpact and LaserFire.
		laserEffect = (Transform)RuntimeServices.Coerce(UnityRuntimeServices.Invoke(myTransform, "Find", new object[1] { "LaserEffect" }, typeof(MonoBehaviour)), typeof(Transform));
		laserImpact = (Transform)RuntimeServices.Coerce(UnityRuntimeServices.Invoke(myTransform, "Find", new object[1] { "LaserImpact" }, typeof(MonoBehaviour)), typeof(Transform));
		laserImpactEmitter = laserImpact.GetComponent(typeof(ParticleEmitter)) as ParticleEmitter;
		laserFireEmitter = RuntimeServices.Invoke(RuntimeServices.Invoke(myTransform, "Find", new object[1] { "LaserFire" }), "GetComponent", new object[1] { typeof(ParticleEmitter) }) as ParticleEmitter;
		startPos = (Vector3)UnityRuntimeServices.GetProperty(myTransform, "position");
		StartCoroutine(DisableOutOfRange());
	}

	public virtual IEnumerator DisableOutOfRange()
	{
		while (true)
		{
			if ((bool)cm.playerObject)
			{
				inRange = false;
				// Rechecks at random intervals of 0.5 to 1.5 seconds; when cm.playerObject is
				// unset, the laser counts as in range.
				if (!(Vector3.Distance(cm.playerObject.transform.position, this.transform.position) >= activeDistance))
				{
					inRange = true;
				}
			}
			else
			{
				inRange = true;
			}
			yield return (object)new WaitForSeconds(UnityEngine.Random.value + 0.5f);
		}
	}

	public virtual void Update()
	{
		checked
		{
			if (inRange)
			{
				moveTimer += Time.deltaTime;
				float num;
				if (rotationSettings.toRotate)
				{
					// The sine is mapped from -1..1 to 0..1, so a sine of 0 gives the angle
					// halfway between minimumAngle and maximumAngle.
					num = Mathf.LerpAngle(rotationSettings.minimumAngle, rotationSettings.maximumAngle, (Mathf.Sin((rotationSettings.waveOffset + moveTimer) * rotationSettings.speed) + 1) / 2);
					RuntimeServices.SetProperty(myTransform, "eulerAngles", Vector3.forward * num);
				}
				if (slideSettings.toSlide)
				{
					num = Mathf.Lerp(-slideSettings.slideOffset, slideSettings.slideOffset, (Mathf.Sin((slideSettings.waveOffset + moveTimer) * slideSettings.speed) + 1) / 2);
					RuntimeServices.SetProperty(myTransform, "position", RuntimeServices.InvokeBinaryOperator("op_Addition", startPos, RuntimeServices.InvokeBinaryOperator("op_Multiply", UnityRuntimeServices.GetProperty(myTransform, "up"), num)));
				}
			}
			// The beam is off whenever the sine is negative, which is half of each cycle; with
			// pulseSpeed 0 the sine stays 0, so the beam stays on.
			if (Mathf.Sin((pulseWaveOffset + moveTimer) * pulseSpeed) < 0 || !inRange)
			{
				laserImpactEmitter.emit = false;
				laserFireEmitter.emit = false;
				laserEffect.renderer.enabled = false;
				return;
			}
			Ray ray = new Ray((Vector3)UnityRuntimeServices.GetProperty(myTransform, "position"), (Vector3)UnityRuntimeServices.GetProperty(myTransform, "right"));
			RaycastHit hitInfo = default(RaycastHit);
			float num2 = 0;
			// Only laserStopLayer limits the length; with no hit, the full maxLaserLength is used.
			if (Physics.Raycast(ray, out hitInfo, maxLaserLength, (int)laserStopLayer))
			{
				num2 = hitInfo.distance;
			}
			else
			{
				num2 = maxLaserLength;
			}
			// Worked example: a hit at 4 gives a length of 4.25, a beam y-scale of 2.125, a beam
			// centre at x 2.25 and the impact at x 4.15.
			num2 += 0.25f;
			laserEffect.localScale = laserEffect.localScale with
			{
				y = num2 / 2
			};
			laserEffect.localPosition = laserEffect.localPosition with
			{
				x = num2 / 2 + 0.125f
			};
			// The texture repeats once per unit of length, so the beam does not stretch.
			laserEffect.renderer.material.mainTextureScale = new Vector2(num2, 1f);
			laserImpact.localPosition = laserImpact.localPosition with
			{
				x = num2 - 0.1f
			};
			// The second cast checks all layers up to the beam length, so a target in front of the
			// stopping surface is hurt.
			if (!(num2 <= 0) && Physics.Raycast(ray, out hitInfo, num2))
			{
				Transform transform = hitInfo.transform;
				if (transform.CompareTag("Player") || transform.CompareTag("Enemy"))
				{
					// The payload is the damage, 0 and the laser's transform.
					UnityScript.Lang.Array array = new UnityScript.Lang.Array(new object[3] { damage, 0, myTransform });
					transform.SendMessage("OnHurt", array);
				}
			}
			laserImpactEmitter.emit = true;
			laserFireEmitter.emit = true;
			laserEffect.renderer.enabled = true;
		}
	}

	public virtual void Main()
	{
	}

	public Laser()
	{
		activeDistance = 25f;
		maxLaserLength = 16f;
		damage = 1;
	}
}
