/*
 * Drives the player model's legacy Animation component from raw input and from state on the
 * sibling Player component. Start assigns layers so that ball transitions, gun, aim, drilling,
 * movement and idle clips override one another in a fixed order, then leaves only IdleBase
 * running. Each frame, Update chooses the aim blends, the run, idle or flight clips and a timed
 * slerp turn. The On* methods start one-off clips and set the isMove, isJump and isDrilling flags
 * that Update reads. LateUpdate spins the drill bone.
 */
using UnityEngine;
using System.Collections;
using System;

[RequireComponent (typeof (Player))]
public class AnimatePlayer : MonoBehaviour {

	Animation anim;

	Transform model;
	bool isMove;
	bool isJump;
	bool isRight = true;

	Player pScript;
	/// <summary>
	/// idleTime counts seconds spent standing still, and a random idle may start only once it
	/// exceeds idleTimer.
	/// </summary>
	float idleTime;
	float idleTimer;
	public float drillSlowRate = 2;
	public float drillSpinupRate = 5;
	public float fullDrillSpinSpeed = 1440;

	bool isDrilling = false;
	Quaternion startTurnQuat;
	bool midTurn = false;
	float turnTimer = 0;

	/// <summary>
	/// Set to 1 while vertical input is up, -1 while it is down and 0 while it is level.
	/// </summary>
	int aimDir = 0;
	bool aimGun = false;

	float drillSpinSpeed;
	float drillRelativeRotation;
	Transform drillHand;

	/// <summary>
	/// While set, the turn in Update runs three times as fast.
	/// </summary>
	bool firedWhileTurning = false;

	public float idleChance = 0.01f;

	public float turnSpeed = 2;

	public float minimumIdleWaitTime = 1;

	// Use this for initialization
	void Start () {
		pScript = GetComponent<Player>();
		model = transform.Find("SphereSuit");
		drillHand = transform.Find("SphereSuit/Armature/Root/UpperShield_R/DrillBase/Drill");
		Transform shield = transform.Find("SphereSuit/Armature/Root/UpperShield_L");
		anim = model.animation;
		// Higher layers take precedence in legacy Animation, so the ball transitions on layer 10
		// override every other clip.
		anim["RobotToBall"].layer = 10;
		anim["BallToRobot"].layer = 10;
		anim["RobotToBallAir"].layer = 10;
		anim["BallToRobotAir"].layer = 10;
		anim["GunFire"].layer = 7; 
		anim["GunFire"].blendMode = AnimationBlendMode.Additive ;
		anim["GunAim"].layer = 7; 
		anim["GunAim"].blendMode = AnimationBlendMode.Additive ;
		// AimUp90 affects only the shield bone and has zero speed, so it works as a pose set
		// through normalizedTime rather than played.
		anim["AimUp90"].layer = 6; 
		anim["AimUp90"].AddMixingTransform(shield);
		anim["AimUp90"].normalizedSpeed = 0;
		anim["AimDown90"].layer = 6; 
		anim["AimDown90"].AddMixingTransform(shield);
		anim["AimDown90"].normalizedSpeed = 0;
		anim["FlyUp"].layer = 3;
		anim["FlyForward"].layer = 3;
		anim["FlyBackward"].layer = 3;
		anim["DrillDownStart"].layer = 5;
		anim["DrillDownLoop"].layer = 5;
		anim["DrillDownEnd"].layer = 3;
		anim["DrillUpStart"].layer = 5;
		anim["DrillUpLoop"].layer = 5;
		anim["DrillUpEnd"].layer = 4;
		anim["DrillForwardStart"].layer = 5;
		anim["DrillForwardLoop"].layer = 5;
		anim["DrillForwardEnd"].layer = 3;
		anim["Land"].layer = 2;
		anim["Jump"].layer = 3;
		anim["FallLoop"].layer = 3;
		anim["RunStart"].layer = 3;
		anim["RunLoop"].layer = 3;
		anim["RunStop"].layer = 3;
		anim["Idle1"].layer = 1;
		anim["Idle2"].layer = 1;
		anim["Idle3"].layer = 1;
		anim["Idle4"].layer = 1;
		anim["IdleBase"].layer = 0;
		// Stopping first leaves IdleBase on layer 0 as the only running clip.
		anim.Stop();
		anim.Play("IdleBase");
	}

	// Update is called once per frame
	void Update () {

		float horizontal = Input.GetAxisRaw("Horizontal");
		float vertical = Input.GetAxisRaw("Vertical");

		// Once drillBlock clears, this plays the end clip that matches the last drill direction
		// and ends the drilling state.
		if(isDrilling && !pScript.drillBlock) {
			int drilldir = pScript.lastDrillDir;
			if(drilldir == cm.DIR_RIGHT) {
				anim.Stop("DrillForwardLoop");
				anim.Play("DrillForwardEnd");
			} else if(drilldir == cm.DIR_LEFT) {
				anim.Stop("DrillForwardLoop");
				anim.Play("DrillForwardEnd");
			} else if(drilldir == cm.DIR_UP) {
				anim.Stop("DrillUpLoop");
				anim.Play("DrillUpEnd");
			} else if(drilldir == cm.DIR_DOWN) {
				anim.Stop("DrillDownLoop");
				anim.Play("DrillDownEnd");
			}
			isDrilling = false;
			isMove = false;
		}

		if(pScript.drillBlock || pScript.ballMode) {
			anim.Blend("AimUp90", 0, 0.2f);
			anim.Blend("AimDown90", 0, 0.2f);
			anim.Blend("GunAim", 0, 0.1f);

			aimDir = 0;
		} else {
			if(pScript.isCharging) {
				anim.Blend("GunAim", 1, 0.1f);
				if(!aimGun) {
					// With no vertical input when charging begins, both aim poses are held at
					// their 0.5 point.
					if(vertical == 0) {
					anim.Blend("AimUp90", 1, 0.2f);
					anim.Blend("AimDown90", 1, 0.2f);
					anim["AimDown90"].normalizedTime = 0.5f;
					anim["AimUp90"].normalizedTime = 0.5f;
					}

					aimGun = true;
				}
			} else if(aimGun) {
				aimGun = false;
				anim.Blend("GunAim", 0, 0.1f);
				anim.Blend("AimUp90", 0, 0.2f);
				anim.Blend("AimDown90", 0, 0.2f);
			}

			// The aimDir checks make each branch run once per change of input rather than every
			// frame.
			if(vertical > 0 && aimDir != 1) {
				anim["AimUp90"].normalizedTime = 0.35f;
				anim.Blend("AimUp90", 1, 0.2f);
				anim.Blend("AimDown90", 0, 0.2f);
				aimDir = 1;
				aimGun = false;
			} else if(vertical < 0 && aimDir != -1) {
				anim["AimDown90"].normalizedTime = 0.5f;
				anim.Blend("AimUp90", 0, 0.2f);
				anim.Blend("AimDown90", 1, 0.2f);
				aimDir = -1;
				aimGun = false;
			} else if(vertical == 0 && aimDir != 0) {
				if(!pScript.isCharging) {
					anim.Blend("AimUp90", 0, 0.2f);
					anim.Blend("AimDown90", 0, 0.2f);
				}
				aimDir = 0;
			}
		}

		if(!pScript.ballMode) {
			if(pScript.IsGrounded() != 0 && !isDrilling) {
				if(Mathf.Abs(horizontal) > 0 && pScript.canControl) {
					// When coming out of a drill end clip while input is held, this fades straight
					// into RunLoop and skips RunStart.
					if(!isMove && (anim.IsPlaying("DrillForwardEnd")
					              || anim.IsPlaying("DrillDownEnd")
					              || anim.IsPlaying("DrillUpEnd"))) {
						anim.CrossFade("RunLoop", 0.4f);
						isMove = true;
					}
					// Restarts RunStart only if the run clips have finished or been replaced.
					if(!isMove || (!anim.IsPlaying("RunLoop") && !anim.IsPlaying("RunStart"))) {
						anim.Play("RunStart");
						anim.PlayQueued("RunLoop");
						if(anim.IsPlaying("BallToRobot"))				
							anim.Blend("BallToRobot", 0, 0.1f);
						if(anim.IsPlaying("BallToRobotAir"))				
							anim.Blend("BallToRobotAir", 0, 0.1f);
						isMove = true;
					}

					idleTimer = minimumIdleWaitTime;
				} else {
					if(isMove) {
						anim.CrossFade("RunStop", 0.1f);
						isMove = false;
					}

					if(pScript.curVel.x == 0 && horizontal == 0 && vertical == 0 && !pScript.isCharging) {
						// idleTimer is the idle clip's length plus the minimum wait, so with a 3 s
						// clip and a minimum of 1, another idle cannot start until 4 s of standing
						// have passed.
						if(idleTime > idleTimer && UnityEngine.Random.value < idleChance) {
							idleTime = 0;
							// Random.value lies in [0,1], so this gives Idle1 to Idle4; a value of
							// exactly 1 is kept at Idle4.
							string anname = "Idle" + Mathf.Min(Mathf.Floor(UnityEngine.Random.value*4+1), 4);
							anim.CrossFade(anname, 0.2f);
							idleTimer = anim[anname].length + minimumIdleWaitTime;
						}
						idleTime += Time.deltaTime;
					}
				}
			} else {
				isMove = false;
				idleTimer = minimumIdleWaitTime;
				// Input opposite to the current velocity picks FlyForward. For example, horizontal
				// > 0 with curVel.x < 0 gives FlyForward, and with curVel.x >= 0 it gives
				// FlyBackward.
				if(pScript.isJetting) {
					if(horizontal == 0)
						anim.CrossFade("FlyUp", 0.2f);
					else if(horizontal > 0)
						if(pScript.curVel.x < 0)
							anim.CrossFade("FlyForward", 0.2f);
						else
							anim.CrossFade("FlyBackward", 0.2f);
					else if(horizontal < 0)
						if(pScript.curVel.x > 0)
							anim.CrossFade("FlyForward", 0.2f);
						else
							anim.CrossFade("FlyBackward", 0.2f);

					isJump = false;
				} else if (!isJump && !isDrilling)
					anim.CrossFade("FallLoop", anim.IsPlaying("DrillDownEnd") ? 0.5f : 0.2f);
			}

			// A turn starts only when input points against the facing and velocity does not
			// already point that way.
			if(((pScript.curVel.x >= 0 && isRight && horizontal < 0) ||
			    (pScript.curVel.x <= 0 && !isRight && horizontal > 0))) {

				midTurn = true;
				turnTimer = 0;
				startTurnQuat = model.transform.rotation;
				firedWhileTurning = false;
				isRight = horizontal > 0;
				pScript.isRight = isRight;
			}

			if(midTurn) {
				// turnTimer goes from 0 to 1 in 1/turnSpeed seconds. With turnSpeed 2 that is 0.5
				// s, or about 0.17 s after a shot.
				turnTimer += Time.deltaTime * turnSpeed * (!firedWhileTurning ? 1 : 3);
				if(isRight) {
					// A yaw of 90 faces right and 270 faces left.
					model.transform.rotation = Quaternion.Slerp(startTurnQuat, Quaternion.Euler(0, 90, 0), turnTimer);
				} else {
					model.transform.rotation = Quaternion.Slerp(startTurnQuat, Quaternion.Euler(0, 270, 0), turnTimer);
				}

				if(turnTimer > 1) {
					midTurn = false;
				}
			}
		}
	}

	void LateUpdate() {
		if(isDrilling) {
			// This runs after animation has been applied for the frame, so the drill rotation
			// lands on top of the animated pose.
			drillSpinSpeed = fullDrillSpinSpeed;
		} else {
			if(Input.GetButton("Fire2"))
				drillSpinSpeed = Mathf.Lerp(drillSpinSpeed, fullDrillSpinSpeed, Time.deltaTime * drillSpinupRate);
			else 
				drillSpinSpeed = Mathf.Lerp(drillSpinSpeed, 0, Time.deltaTime * drillSlowRate);
		}
		
		drillHand.Rotate(new Vector3(1f,0,0), drillRelativeRotation);
		drillRelativeRotation += Time.deltaTime * drillSpinSpeed;
	}

	void OnEnterBall() {
		anim.Stop("RunLoop");
		// A nonzero IsGrounded result selects the ground version of the clip.
		if(pScript.IsGrounded() != 0)
			anim.CrossFade("RobotToBall", 0.2f);
		else
			anim.CrossFade("RobotToBallAir", 0.2f);

		isMove = false;
		isJump = false;
	}

	void OnExitBall() {
		anim.CrossFade("BallToRobot", 0.2f);
	}

	void OnExitBallAir() {
		anim.CrossFade("BallToRobotAir", 0.2f);
	}

	IEnumerator OnJump() {
		isMove = false;
		isJump = true;

		anim.CrossFade("Jump", 0.1f);
		
		// isJump clears halfway through the clip, which lets Update's FallLoop crossfade take
		// over.
		yield return new WaitForSeconds(anim["Jump"].length*0.5f);

		isJump = false;
	}

	void OnLand() {
		anim.Stop("FlyUp");
		anim.Stop("FlyForward");
		anim.Stop("FlyBackward");
		anim.Blend("FallLoop", 0, 0.1f);
		anim.Stop("Jump");
		// Stopping Land first makes a repeated landing restart the clip from its beginning.
		anim.Stop("Land");
		anim.CrossFade("Land", 0.1f);
		isJump = false;
	}

	/// <summary>
	/// Fades out any ball-to-robot transition so that it does not override the drill clips on their
	/// lower layer.
	/// </summary>
	void OnDrill() {
		if(anim.IsPlaying("BallToRobot"))
			anim.Blend("BallToRobot", 0, 0.2f);
		if(anim.IsPlaying("BallToRobotAir"))
		   anim.Blend("BallToRobotAir", 0, 0.1f);
	}

	IEnumerator OnDrillForward() {
		OnDrill();
		// isDrilling is set before the wait here, so Update's run, idle and fall logic stays off
		// during the start clip. The up and down variants set it only after the wait.
		isDrilling = true;

		// Flips the facing to match the drill direction with the same slerp that Update uses, but
		// leaves firedWhileTurning unchanged.
		if(pScript.lastDrillDir == cm.DIR_LEFT && isRight) {
			isRight = false;
			midTurn = true;
			turnTimer = 0;
			startTurnQuat = model.transform.rotation;
		} else if(pScript.lastDrillDir == cm.DIR_RIGHT && !isRight) {
			isRight = true;
			midTurn = true;
			turnTimer = 0;
			startTurnQuat = model.transform.rotation;
		}
		// The fade lasts 20% of the clip's length, and the loop replaces the clip at 80%.
		anim.CrossFade("DrillForwardStart", anim["DrillForwardStart"].length*0.2f);

		yield return new WaitForSeconds(anim["DrillForwardStart"].length*0.8f);
		anim.Stop("RunLoop");
		anim.Play("DrillForwardLoop");
	}

	IEnumerator OnDrillDown() {
		OnDrill();
		
		anim.CrossFade("DrillDownStart", anim["DrillDownStart"].length*0.2f);

		yield return new WaitForSeconds(anim["DrillDownStart"].length*0.8f);
		anim.Stop("RunLoop");
		anim.Play("DrillDownLoop");
		isDrilling = true;
	}

	IEnumerator OnDrillUp() {
		OnDrill();
		
		anim.CrossFade("DrillUpStart", anim["DrillUpStart"].length*0.2f);

		yield return new WaitForSeconds(anim["DrillUpStart"].length*0.8f);
		anim.Stop("RunLoop");
		anim.Play("DrillUpLoop");
		isDrilling = true;
	}

	void OnFire() {
		// Rewinding makes a shot fired during GunFire restart the clip.
		anim.Rewind("GunFire");
		anim.Play("GunFire");
		firedWhileTurning = true;
	}
}
