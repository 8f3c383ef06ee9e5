/*
 * Drives an enemy that wanders on platforms, dashes at the player and can burrow into breakable
 * tiles to ambush from them. Update runs one of two modes chosen by inStandardMode. In standard
 * mode it runs walking or dash logic, adds gravity, then calls Move, which resolves contacts with
 * paired raycasts and records blocked sides in cFlags. In hidden mode it watches out of the tile's
 * open sides and leaves through JumpOut. Hide, LookAround and Turn carry timed steps across frames
 * and share the timers and the isRight facing with Update, while DistanceCheck switches the
 * component on and off by distance to the player.
 */
using UnityEngine;
using System.Collections;
using Boo.Lang.Runtime;
using UnityScript.Lang;

public class MollumeScript : MonoBehaviour
{
	/// <summary>
	/// DistanceCheck assigns this to enabled whenever the player is within activeDistance, so false
	/// keeps the component disabled in that case.
	/// </summary>
	public bool toRun = true;
	public AudioClip attackSound;
	public AudioClip painSound;
	public AudioClip deathSound;
	public AudioClip hideSound;
	public AudioClip revealSound;
	public float    activeDistance = 25;
	/// <summary>
	/// When hideTimer passes hideTime, the player must be closer than this for the creature to
	/// burrow.
	/// </summary>
	public float    hideDistance = 6;
	/// <summary>
	/// Length of the rays cast from each unobscured side of the hiding tile; a Player hit on any of
	/// them calls JumpOut.
	/// </summary>
	public float    seeDistance = 3;
	/// <summary>
	/// Length of the forward ray that starts a dash when its first hit is tagged Player.
	/// </summary>
	public float    dashDistance = 6;
	/// <summary>
	/// Length of the forward ray during a dash that cross-fades to Attack when it hits the player.
	/// </summary>
	public float    attackDistance = 0.5F;
	public float    jumpUpSpeed = 8.0F;
	public float    gravity = 15;
	public Transform  hideBlock;
	public LayerMask hideLayer;
	public Transform  exitEffect;
	public int      health = 3;
	public LayerMask collideLayer = -1;
	public float    walkSpeed = 2;
	public float    runSpeed = 5;
	public float    dashTime = 3;
	/// <summary>
	/// Move starts each ray this far inside the collider bounds along the ray's direction and
	/// subtracts it again from the hit distance, so gaps are measured from the collider surface.
	/// </summary>
	public float    leeway = 0.1F;
	/// <summary>
	/// Inset of each paired ray from the collider corner, across the ray direction, so a ray along
	/// one side does not start on the perpendicular face.
	/// </summary>
	public float    sideLeeway = 0.05F;
	public float    maxSpeed = 10;
	public bool        isRight = true;
	/// <summary>
	/// Units per second; Update adds gravity and clamps it, and Move applies it and zeroes the axes
	/// that hit something.
	/// </summary>
	public Vector3       curVel = Vector3.zero;
	/// <summary>
	/// Only half of x is read, to place the edge-of-platform rays in Update.
	/// </summary>
	public Vector3       colliderSize = new Vector3(1, 1, 1);
	Component[]      effects;
	bool               inStandardMode = true;
	/// <summary>
	/// Movement multiplier of -1, 0 or 1 applied to walkSpeed or runSpeed.
	/// </summary>
	int                curDir = 0;
	public float minDirectionChangeTime = 1;
	public float maxDirectionChangeTime = 2.5F;
	float              changeDirTimer = 0;
	float              changeDirTime;
	Transform            myTransform;
	/// <summary>
	/// Each Move(true) clears this and ORs in a direction bit for every side whose contact stopped
	/// motion; IsGrounded tests the down bit.
	/// </summary>
	int cFlags;
	Collider           coll;
	Animation          anim;
	public float minLookTime = 1;
	public float maxLookTime = 3;
	float              lookTimer = 0;
	float              lookTime;
	public float minHideTime = 6;
	public float maxHideTime = 8;
	float              hideTimer = 0;
	float              hideTime;
	float              dashTimer;
	bool               dashing = false;
	/// <summary>
	/// Child named "Mollume"; Turn rotates it and the corpse copies its pose.
	/// </summary>
	Transform            model;
	public Transform    corpse;
	public float    turnSpeed = 2;
	/// <summary>
	/// Chance, at each switch from walking to standing, that Idle1 is cross-faded in.
	/// </summary>
	public float idleChance = 0.1F;

	/// <summary>
	/// When newObject is true the AudioSource goes on a fresh object at this position, so the sound
	/// outlives this object; otherwise it is added to this object and only the source is removed
	/// afterwards.
	/// </summary>
	public virtual  void PlaySound ( AudioClip clip , float pitch , float volume , int priority , bool newObject  )
	{
		GameObject newObj = gameObject;
		AudioSource source;
		if ( newObject )
		{
			newObj = new GameObject () as GameObject;
			newObj.transform.position = myTransform.position;
		}
		source = newObj.AddComponent ( typeof ( AudioSource ) ) as AudioSource;
		source.volume = volume;
		source.clip = clip;
		source.pitch = pitch;
		source.rolloffMode = AudioRolloffMode.Linear;
		source.priority = priority;
		source.Play ();
		// Lifetime covers the clip stretched by pitch plus a margin, e.g. a 1.2 s clip at pitch
		// 0.8 lasts 1.5 s, so it is destroyed after 1.6 s.
		if ( newObject )  Destroy ( newObj , ( clip.length / pitch ) + 0.1F  );
		else Destroy ( source , ( clip.length / pitch ) + 0.1F  );
	}

	public virtual  void Start (   )
	{
		myTransform = transform;
		StartCoroutine_Auto ( DistanceCheck () );
		coll = collider as Collider;
		model = myTransform.Find ( "Mollume" );
		// Random.value picks a point in each range, e.g. 0.4 between 1 and 2.5 gives 1.6 s.
		changeDirTime = Mathf.Lerp ( minDirectionChangeTime , maxDirectionChangeTime , Random.value );
		hideTime = Mathf.Lerp ( minHideTime , maxHideTime , Random.value );
		anim = GetComponentInChildren ( typeof ( Animation ) ) as Animation;
		// In Unity's Animation component higher layers take precedence, giving Pain over Hide over
		// Attack, Reveal and Check over Run and Walk over the idles; Pain is additive so it plays
		// on top of whatever runs.
		anim[ "Pain" ].layer = 9;
		anim[ "Pain" ].blendMode = AnimationBlendMode.Additive;
		anim[ "Hide" ].layer = 6;
		anim[ "Attack" ].layer = 5;
		anim[ "Reveal" ].layer = 5;
		anim[ "Check" ].layer = 5;
		anim[ "Run" ].layer = 4;
		anim[ "Walk" ].speed = 2;
		anim[ "Walk" ].layer = 4;
		anim[ "Idle1" ].layer = 1;
		anim[ "IdleBase" ].layer = 0;
		anim.Play ( "IdleBase" );
	}

	/// <summary>
	/// Returns the masked bit rather than a bool, nonzero when the last Move(true) stopped a
	/// downward move, so callers compare against 0.
	/// </summary>
	public virtual  int IsGrounded (   )
	{
		return cFlags & cm.DIR_DOWN;
	}

	/// <summary>
	/// With toCollide false, curVelLocal stays zero and the position is not changed at all.
	/// </summary>
	public virtual  void Move ( bool toCollide  )
	{
		Vector3 curVelLocal = Vector3.zero;
		if ( toCollide )
		{
			curVelLocal = curVel;
			// Read before cFlags is cleared, so OnLand is sent only when the previous frame was
			// airborne.
			int isGrnd = IsGrounded (  );
			cFlags = cm.DIR_NONE;
			Collider coll = collider as Collider;
			Vector3 extents = coll.bounds.extents;
			Ray r1, r2;
			RaycastHit hit, hit2;
			bool test1 = false , test2 = false;
			// Ray length is 1.5 times this frame's travel but never below 1, e.g. speed 5 at dt
			// 0.02 gives 0.15, clamped to 1.
			float backUpDist = Mathf.Clamp ( ( curVelLocal.magnitude * Time.deltaTime ) * 1.5f , 1 , float.PositiveInfinity );
			// A zero component runs both opposite checks on that axis, so a still body keeps
			// probing floor and ceiling.
			if ( curVelLocal.y <= 0 )
			{
				r1 = new Ray ( myTransform.position + new Vector3 ( extents.x - sideLeeway , ( - extents.y ) + leeway , 0 ) , -myTransform.up  );
				r2 = new Ray ( myTransform.position + new Vector3 ( ( - extents.x ) + sideLeeway , ( - extents.y ) + leeway , 0 ) , -myTransform.up  );
				test1 = Physics.Raycast ( r1 , out hit , backUpDist , collideLayer  );
				test2 = Physics.Raycast ( r2 , out hit2 , backUpDist , collideLayer  );
				if ( test1 || test2 )
				{
					// An unhit RaycastHit is left at its default with distance 0, which would win
					// Mathf.Min, so the next lines take the single hit's distance when only one
					// ray connects.
					float dist = Mathf.Min ( hit.distance , hit2.distance );
					if ( test1 && ( !test2 )  )  dist = hit.distance;
					if ( ( !test1 )  )
					{
						if ( test2 )  dist = hit2.distance;
					}
					dist -= leeway;
					// Snap only when the gap is within this frame's travel, e.g. vy -10 at dt 0.02
					// travels 0.2; a hit at 0.25 less leeway 0.1 gives 0.15, so y drops by 0.15
					// and vy becomes 0.
					if ( dist <= Mathf.Abs ( ( curVelLocal.y * Time.deltaTime )  )  )
					{
						float newPos = myTransform.position.y - dist;
						Vector3 newPoss = myTransform.position;
						newPoss.y = newPos;
						myTransform.position = newPoss;
						curVel.y = 0;
						curVelLocal.y = 0;
						if ( isGrnd == 0 )  SendMessage ( "OnLand" , null , SendMessageOptions.DontRequireReceiver  );
						cFlags = cFlags | cm.DIR_DOWN;
					}
				}
			}
			if ( curVelLocal.y >= 0 )
			{
				r1 = new Ray ( myTransform.position + new Vector3 ( extents.x - sideLeeway , extents.y - leeway , 0 ) , myTransform.up  );
				r2 = new Ray ( myTransform.position + new Vector3 ( ( - extents.x ) + sideLeeway , extents.y - leeway , 0 ) , myTransform.up  );
				test1 = Physics.Raycast ( r1 , out hit , backUpDist , collideLayer  );
				test2 = Physics.Raycast ( r2 , out hit2 , backUpDist , collideLayer  );
				if ( test1 || test2 )
				{
					float dist = Mathf.Min ( hit.distance , hit2.distance );
					if ( test1 && ( !test2 )  )  dist = hit.distance;
					if ( ( !test1 )  )
					{
						if ( test2 )  dist = hit2.distance;
					}
					dist -= leeway;
					if ( dist <= Mathf.Abs ( ( curVelLocal.y * Time.deltaTime )  )  )
					{
						float newPos = myTransform.position.y + dist;
						Vector3 newPoss = myTransform.position;
						newPoss.y = newPos;
						myTransform.position = newPoss;
						curVel.y = 0;
						curVelLocal.y = 0;
						cFlags = cFlags | cm.DIR_UP;
					}
				}
			}
			if ( curVelLocal.x <= 0 )
			{
				r1 = new Ray ( myTransform.position + new Vector3 ( ( - extents.x ) + leeway , extents.y - sideLeeway , 0 ) , -myTransform.right  );
				r2 = new Ray ( myTransform.position + new Vector3 ( ( - extents.x ) + leeway , ( - extents.y ) + sideLeeway , 0 ) , -myTransform.right  );
				test1 = Physics.Raycast ( r1 , out hit , backUpDist , collideLayer  );
				test2 = Physics.Raycast ( r2 , out hit2 , backUpDist , collideLayer  );
				if ( test1 || test2 )
				{
					float dist = Mathf.Min ( hit.distance , hit2.distance );
					if ( test1 && ( !test2 )  )  dist = hit.distance;
					if ( ( !test1 )  )
					{
						if ( test2 )  dist = hit2.distance;
					}
					dist -= leeway;
					if ( dist <= Mathf.Abs ( ( curVelLocal.x * Time.deltaTime )  )  )
					{
						float newPos = myTransform.position.x - dist;
						Vector3 newPoss = myTransform.position;
						newPoss.x = newPos;
						myTransform.position = newPoss;
						// A wall hit while moving left ends any dash and stops walking; a dash
						// facing left also turns the creature to face right.
						if ( curVel.x < 0 )
						{
							if ( ( dashing && ( !isRight )  )  )
							{
								isRight = true;
								StartCoroutine_Auto ( Turn () );
							}
							dashing = false;
							curDir = 0;
						}
						curVel.x = 0;
						curVelLocal.x = 0;
						// Resetting the timer makes the creature wait a full changeDirTime before
						// picking a new direction after touching a wall.
						changeDirTimer = 0;
						cFlags = cFlags | cm.DIR_LEFT;
					}
				}
			}
			if ( curVelLocal.x >= 0 )
			{
				r1 = new Ray ( myTransform.position + new Vector3 ( extents.x - leeway , extents.y - sideLeeway , 0 ) , myTransform.right  );
				r2 = new Ray ( myTransform.position + new Vector3 ( extents.x - leeway , ( - extents.y ) + sideLeeway , 0 ) , myTransform.right  );
				test1 = Physics.Raycast ( r1 , out hit , backUpDist , collideLayer  );
				test2 = Physics.Raycast ( r2 , out hit2 , backUpDist , collideLayer  );
				if ( test1 || test2 )
				{
					float dist = Mathf.Min ( hit.distance , hit2.distance );
					if ( test1 && ( !test2 )  )  dist = hit.distance;
					if ( ( !test1 )  )
					{
						if ( test2 )  dist = hit2.distance;
					}
					dist -= leeway;
					if ( dist <= Mathf.Abs ( ( curVelLocal.x * Time.deltaTime )  )  )
					{
						float newPos = myTransform.position.x + dist;
						Vector3 newPoss = myTransform.position;
						newPoss.x = newPos;
						myTransform.position = newPoss;
						if ( curVel.x > 0 )
						{
							if ( ( dashing && isRight )  )
							{
								isRight = false;
								StartCoroutine_Auto ( Turn () );
							}
							dashing = false;
							curDir = 0;
						}
						curVel.x = 0;
						curVelLocal.x = 0;
						changeDirTimer = 0;
						cFlags = cFlags | cm.DIR_RIGHT;
					}
				}
			}
			// The four corner checks run after the axis checks and only while both components are
			// still nonzero; the ray leaves the leading corner along the velocity, and a hit moves
			// the body dist along both x and y and zeroes both.
			if ( ( curVelLocal.x > 0 )  && ( curVelLocal.y > 0 )  )
			{
				r1 = new Ray ( myTransform.position + new Vector3 ( extents.x - leeway , extents.y - leeway , 0 ) , curVelLocal  );
				test1 = Physics.Raycast ( r1 , out hit , backUpDist , collideLayer  );
				if ( test1 )
				{
					float dist = hit.distance - leeway;
					if ( dist <= Mathf.Abs ( ( curVelLocal.magnitude * Time.deltaTime )  )  )
					{
						float newX = myTransform.position.x + dist;
						Vector3 newPosX = myTransform.position;
						newPosX.x = newX;
						myTransform.position = newPosX;
						float newY = myTransform.position.y + dist;
						Vector3 newPosY = myTransform.position;
						newPosY.y = newY;
						myTransform.position = newPosY;
						curVel.x = 0;
						curVelLocal.x = 0;
						curVel.y = 0;
						curVelLocal.y = 0;
						cFlags = cFlags | cm.DIR_RIGHT | cm.DIR_UP;
					}
				}
			}
			if ( ( curVelLocal.x < 0 )  && ( curVelLocal.y > 0 )  )
			{
				r1 = new Ray ( myTransform.position + new Vector3 ( ( - extents.x ) + leeway , extents.y - leeway , 0 ) , curVelLocal  );
				test1 = Physics.Raycast ( r1 , out hit , backUpDist , collideLayer  );
				if ( test1 )
				{
					float dist = hit.distance - leeway;
					if ( dist <= Mathf.Abs ( ( curVelLocal.magnitude * Time.deltaTime )  )  )
					{
						float newX = myTransform.position.x - dist;
						Vector3 newPosX = myTransform.position;
						newPosX.x = newX;
						myTransform.position = newPosX;
						float newY = myTransform.position.y + dist;
						Vector3 newPosY = myTransform.position;
						newPosY.y = newY;
						myTransform.position = newPosY;
						curVel.x = 0;
						curVelLocal.x = 0;
						curVel.y = 0;
						curVelLocal.y = 0;
						cFlags = cFlags | cm.DIR_LEFT | cm.DIR_UP;
					}
				}
			}
			if ( ( curVelLocal.x > 0 )  && ( curVelLocal.y < 0 )  )
			{
				r1 = new Ray ( myTransform.position + new Vector3 ( extents.x - leeway , ( - extents.y ) + leeway , 0 ) , curVelLocal  );
				test1 = Physics.Raycast ( r1 , out hit , backUpDist , collideLayer  );
				if ( test1 )
				{
					float dist = hit.distance - leeway;
					if ( dist <= Mathf.Abs ( ( curVelLocal.magnitude * Time.deltaTime )  )  )
					{
						float newX = myTransform.position.x + dist;
						Vector3 newPosX = myTransform.position;
						newPosX.x = newX;
						myTransform.position = newPosX;
						float newY = myTransform.position.y - dist;
						Vector3 newPosY = myTransform.position;
						newPosY.y = newY;
						myTransform.position = newPosY;
						curVel.x = 0;
						curVelLocal.x = 0;
						curVel.y = 0;
						curVelLocal.y = 0;
						cFlags = cFlags | cm.DIR_RIGHT | cm.DIR_DOWN;
						if ( isGrnd == 0 )  SendMessage ( "OnLand" , null , SendMessageOptions.DontRequireReceiver  );
					}
				}
			}
			if ( ( curVelLocal.x < 0 )  && ( curVelLocal.y < 0 )  )
			{
				r1 = new Ray ( myTransform.position + new Vector3 ( ( - extents.x ) + leeway , ( - extents.y ) + leeway , 0 ) , curVelLocal  );
				test1 = Physics.Raycast ( r1 , out hit , backUpDist , collideLayer  );
				if ( test1 )
				{
					float dist = hit.distance - leeway;
					if ( dist <= Mathf.Abs ( ( curVelLocal.magnitude * Time.deltaTime )  )  )
					{
						float newX = myTransform.position.x - dist;
						Vector3 newPosX = myTransform.position;
						newPosX.x = newX;
						myTransform.position = newPosX;
						float newY = myTransform.position.y - dist;
						Vector3 newPosY = myTransform.position;
						newPosY.y = newY;
						myTransform.position = newPosY;
						curVel.x = 0;
						curVelLocal.x = 0;
						curVel.y = 0;
						curVelLocal.y = 0;
						cFlags = cFlags | cm.DIR_LEFT | cm.DIR_DOWN;
						if ( isGrnd == 0 )  SendMessage ( "OnLand" , null , SendMessageOptions.DontRequireReceiver  );
					}
				}
			}
		}
		// Components zeroed by a contact contribute nothing here, since the snap above already
		// placed the body.
		myTransform.position = myTransform.position + ( curVelLocal * Time.deltaTime );
	}

	/// <summary>
	/// Checks every 0.5 to 1.5 s; the component is disabled first and re-enabled only when close.
	/// Disabling stops Update but not this coroutine, which keeps running on a disabled
	/// MonoBehaviour; with no player object, enabled is left unchanged.
	/// </summary>
	public virtual  IEnumerator DistanceCheck (   )
	{
		while ( true )
		{
			if ( cm.playerObject )
			{
				enabled = false;
				if ( Vector3.Distance ( cm.playerObject.transform.position , transform.position  ) < activeDistance )  enabled = toRun ? true : false;
			}
			yield return new WaitForSeconds ( Random.value + 0.5F );
		}
	}

	public virtual  void Update (   )
	{
		if ( inStandardMode )
		{
			if ( dashing )
			{
				// Dash speed is set only on the ground, so in the air the last horizontal velocity
				// carries on.
				if ( IsGrounded (  ) != 0 )
				{
					curVel.x = ( curDir * runSpeed );
					if ( Mathf.Abs ( curVel.x ) > 0 )
					{
						if ( ( !anim.IsPlaying ( "Run" )  ) || ( anim[ "Run" ].weight < 1 )  )  anim.CrossFade ( "Run" , 0.25F  );
					}
					int dirInt;
					Ray r;
					RaycastHit hit;
					bool inFrontOfPlayer;
					if ( isRight )  dirInt = 1; else dirInt = -1;
					r = new Ray ( myTransform.position , new Vector3 ( dirInt , 0 , 0 )  );
					inFrontOfPlayer = Physics.Raycast ( r , out hit , attackDistance  );
					if ( inFrontOfPlayer && hit.collider.CompareTag ( "Player" )  )  anim.CrossFade ( "Attack" , 0.1F  );
					// Ending a dash also resets the direction and hide timers, so the creature
					// stands a full changeDirTime before walking and waits a full hideTime before
					// it can burrow.
					if ( dashTimer > dashTime )
					{
						curDir = 0;
						changeDirTimer = 0;
						hideTimer = 0;
						dashing = false;
					}
				}
				// The dash clock runs in the air too, so a long fall can use up the dash.
				dashTimer += Time.deltaTime;
			}
			else
			{
				if ( IsGrounded (  ) != 0 )
				{
					curVel.x = curDir * walkSpeed;
					if ( anim.IsPlaying ( "Run" )  )
					{
						anim.Blend ( "Run" , 0 , 0.25F  );
						// Blend only lowers the target weight; Stop runs on a later frame once the
						// weight has reached 0.
						if ( anim[ "Run" ].weight == 0 )  anim.Stop ( "Run" );
					}
					if ( Mathf.Abs ( curVel.x ) > 0 )
					{
						if ( !anim.IsPlaying ( "Walk" )  )  anim.CrossFade ( "Walk" , 0.25F  );
					}
					else if ( anim.IsPlaying ( "Walk" )  )
					{
						anim.Blend ( "Walk" , 0 , 0.25F  );
						if ( anim[ "Walk" ].weight == 0 )  anim.Stop ( "Walk" );
					}
					changeDirTimer += Time.deltaTime;
					// Alternates walking and standing: a moving creature stops, and a standing one
					// picks a random direction.
					if ( changeDirTimer >= changeDirTime )
					{
						if ( curDir != 0 )
						{
							curDir = 0;
							if ( Random.value <= idleChance )  anim.CrossFade ( "Idle1" , 0.1F  );
						}
						else
						{
							// Find direction
							if ( Random.value < 0.5f )  curDir = -1; else curDir = 1;
							// Check wall
							Ray r;
							RaycastHit hit;
							bool wallHit;
							r = new Ray ( myTransform.position , new Vector3 ( curDir , 0 , 0 )  );
							// Any collider within 1 unit in the chosen direction flips it once,
							// without checking the other side.
							wallHit = Physics.Raycast ( r , out hit , 1  );
							if ( wallHit )  curDir *= -1;
							// Turn
							if ( ( curDir == 1 )  && ( !isRight )  )
							{
								isRight = true;
								StartCoroutine_Auto ( Turn () );
							}
							else if ( ( curDir == -1 )  && isRight )
							{
								isRight = false;
								StartCoroutine_Auto ( Turn () );
							}
						}
						changeDirTime = Mathf.Lerp ( minDirectionChangeTime , maxDirectionChangeTime , Random.value );
						changeDirTimer = 0;
					}
					// Check boundaries
					if ( curDir > 0 )
					{
						// Edge check: a 1-unit ray down on collideLayer from the leading edge,
						// e.g. x 4 with colliderSize.x 1 casts from 4.5; no ground stops the
						// creature.
						float boundaryX = myTransform.position.x + ( colliderSize.x / 2 );
						float boundaryY = myTransform.position.y;
						Ray r = new Ray ( new Vector3 ( boundaryX , boundaryY , 0 ) , new Vector3 ( 0 , -1 , 0 )  );
						RaycastHit hit;
						bool groundHit;
						groundHit = Physics.Raycast ( r , out hit , 1 , collideLayer  );
						if ( !groundHit )
						{
							curDir = 0;
							curVel.x = 0;
						}
					}
					else if ( curDir < 0 )
					{
						float boundaryX = myTransform.position.x - ( colliderSize.x / 2 );
						float boundaryY = myTransform.position.y;
						Ray r = new Ray ( new Vector3 ( boundaryX , boundaryY , 0 ) , new Vector3 ( 0 , -1 , 0 )  );
						RaycastHit hit;
						bool groundHit;
						groundHit = Physics.Raycast ( r , out hit , 1 , collideLayer  );
						if ( !groundHit )
						{
							curDir = 0;
							curVel.x = 0;
						}
					}
					// Check dash
					int dashDirInt;
					Ray dashRay;
					RaycastHit dashHit;
					bool playerHit;
					// Uses the facing rather than curDir, so a standing creature still dashes; the
					// ray reports the first collider, so anything in front of the player blocks
					// it.
					if ( isRight )  dashDirInt = 1; else dashDirInt = -1;
					dashRay = new Ray ( myTransform.position , new Vector3 ( dashDirInt , 0 , 0 )  );
					playerHit = Physics.Raycast ( dashRay , out dashHit , dashDistance  );
					if ( playerHit && dashHit.collider.CompareTag ( "Player" )  )
					{
						curDir = ! ( isRight ) ? -1 : 1;
						dashTimer = 0;
						dashing = true;
						// Priority 0 is the highest AudioSource priority.
						PlaySound ( attackSound , Random.Range ( 0.8f, 1.2f ) , 1 , 0 , false  );
					}
				}
				// Counts whenever the creature is not dashing, grounded or not.
				hideTimer += Time.deltaTime;
				if ( hideTimer > hideTime )
				{
					Transform plrTransform = GameObject.FindWithTag ( "Player" ).transform;
					// A far player restarts the timer; a near player with no breakable tile below
					// leaves it past hideTime, so the check repeats every frame.
					if ( Vector3.Distance ( plrTransform.transform.position , transform.position  ) < hideDistance )
					{
						Ray down = new Ray ( myTransform.position , new Vector3 ( 0 , -1 , 0 )  );
						RaycastHit downHit;
						bool hideBlockBool;
						// Only a BreakableTile hit on hideLayer within 1 unit below becomes the
						// hiding block.
						hideBlockBool = Physics.Raycast ( down , out downHit , 1 , hideLayer  );
						if ( hideBlockBool && downHit.collider.CompareTag ( "BreakableTile" )  )
						{
							hideBlock = downHit.transform;
							StartCoroutine_Auto ( Hide () );
						}
					}
					else hideTimer = 0;
				}
			}
			curVel.y -= gravity * Time.deltaTime;
			Move ( true );
			// Clamp applies after the move, so it limits next frame's speed, e.g. (6,-10) with
			// maxSpeed 10 is scaled by about 0.857 to about (5.14,-8.57).
			if ( curVel.magnitude > maxSpeed )  curVel *= ( maxSpeed / curVel.magnitude );
		}
		else if ( hideBlock )
			if ( hideBlock.collider )
			{
				// Reached only while hidden with hideBlock and its collider present; if either is
				// gone the else branches call JumpOut, so a destroyed tile forces the creature
				// out.
				Tile hideTile = hideBlock.GetComponent ( typeof ( Tile ) ) as Tile;
				// A set direction bit in the tile's mask skips looking that way.
				if ( !( ( hideTile.absoluteObscuredDirections & cm.DIR_RIGHT ) != 0 )  )
				{
					Ray r = new Ray ( myTransform.position , new Vector3 ( 1 , 0 , 0 )  );
					RaycastHit hit;
					bool seeHit;
					seeHit = Physics.Raycast ( r , out hit , seeDistance  );
					if ( seeHit && hit.transform.gameObject.CompareTag ( "Player" )  )  JumpOut (  );
				}
				if ( !( ( hideTile.absoluteObscuredDirections & cm.DIR_UP ) != 0 )  )
				{
					Ray r = new Ray ( myTransform.position , new Vector3 ( 0 , 1 , 0 )  );
					RaycastHit hit;
					bool seeHit;
					seeHit = Physics.Raycast ( r , out hit , seeDistance  );
					if ( seeHit && hit.transform.gameObject.CompareTag ( "Player" )  )  JumpOut (  );
				}
				if ( !( ( hideTile.absoluteObscuredDirections & cm.DIR_LEFT ) != 0 )  )
				{
					Ray r = new Ray ( myTransform.position , new Vector3 ( -1 , 0 , 0 )  );
					RaycastHit hit;
					bool seeHit;
					seeHit = Physics.Raycast ( r , out hit , seeDistance  );
					if ( seeHit && hit.transform.gameObject.CompareTag ( "Player" )  )  JumpOut (  );
				}
				if ( !( ( hideTile.absoluteObscuredDirections & cm.DIR_DOWN ) != 0 )  )
				{
					Ray r = new Ray ( myTransform.position , new Vector3 ( 0 , -1 , 0 )  );
					RaycastHit hit;
					bool seeHit;
					seeHit = Physics.Raycast ( r , out hit , seeDistance  );
					if ( seeHit && hit.transform.gameObject.CompareTag ( "Player" )  )  JumpOut (  );
				}
				lookTimer += Time.deltaTime;
				// Hide and LookAround set lookTime very high while they run, so this fires only
				// once a real lookTime is set.
				if ( lookTimer > lookTime )  StartCoroutine_Auto ( LookAround () );
			}
			else JumpOut (  );
		else JumpOut (  );
	}

	public virtual  void JumpOut (   )
	{
		// Faces right exactly when the player's x is greater than its own, i.e. toward the player.
		isRight = ( GameObject.FindWithTag ( "Player" ).transform.position.x <= myTransform.position.x ) ? false : true;
		changeDirTime = Mathf.Lerp ( minDirectionChangeTime , maxDirectionChangeTime , Random.value );
		changeDirTimer = 0;
		StartCoroutine_Auto ( Turn () );
		PlaySound ( revealSound , Random.Range ( 0.8f, 1.2f ) , 1 , 128 , false  );
		anim.CrossFade ( "Reveal" , 0.1F  );
		// Replaces the velocity with a straight upward jump; curDir is left as it was, so walking
		// resumes in the old direction on landing.
		curVel = new Vector3 ( 0 , jumpUpSpeed , 0 );
		// DirtEffect runs before hideBlock is cleared so the effect spawns above the tile.
		if ( hideBlock )
		{
			DirtEffect ();
			hideBlock = null;
		}
		inStandardMode = true;
		hideTime = Mathf.Lerp ( minHideTime , maxHideTime , Random.value );
		hideTimer = 0;
	}

	public virtual  void DirtEffect (   )
	{
		// With no hideBlock the effect appears 0.5 below the creature, otherwise 0.5 above the
		// block.
		Instantiate ( exitEffect , ( !hideBlock ? myTransform.position + new Vector3 ( 0 , -0.5f, 0 ) : hideBlock.position + new Vector3 ( 0 , 0.5f, 0 ) ) , exitEffect.transform.rotation  );
	}

	/// <summary>
	/// inStandardMode turns false at once, so during the animation Update runs the hidden branch
	/// and can already call JumpOut.
	/// </summary>
	public virtual  IEnumerator Hide (   )
	{
		PlaySound ( hideSound , Random.Range ( 0.8f, 1.2f ) , 1 , 128 , false  );
		inStandardMode = false;
		curVel = Vector3.zero;
		DirtEffect ();
		// Keeps LookAround from starting while the burrow animation plays.
		lookTime = 9999999;
		anim.Play ( "Hide" );
		yield return new WaitForSeconds ( anim[ "Hide" ].length );
		// If JumpOut cleared the block during the animation, the creature stays in standard mode
		// instead of snapping into the tile.
		if ( hideBlock )
		{
			lookTimer = 0;
			lookTime = Mathf.Lerp ( minLookTime , maxLookTime , Random.value );
			myTransform.position = hideBlock.position;
		}
		else inStandardMode = true;
	}

	/// <summary>
	/// Progress grows by dt times turnSpeed, e.g. turnSpeed 2 finishes in 0.5 s; isRight is read
	/// every frame, so a change mid-turn retargets it.
	/// </summary>
	public virtual  IEnumerator Turn (   )
	{
		float turnTimer = 0;
		Quaternion startTurnQuat = model.rotation;
		while ( turnTimer < 1 )
		{
			turnTimer += Time.deltaTime * turnSpeed;
			turnTimer = Mathf.Clamp ( turnTimer , 0 , 1  );
			if ( isRight )  model.rotation = Quaternion.Slerp ( startTurnQuat , Quaternion.Euler ( 0 , 90 , 0 ) , turnTimer  );
			else model.rotation = Quaternion.Slerp ( startTurnQuat , Quaternion.Euler ( 0 , 270 , 0 ) , turnTimer  );
			yield return null;
		}
	}

	/// <summary>
	/// Peeks by rising 1 unit, faces a random side and sinks back after the Check animation.
	/// </summary>
	public virtual  IEnumerator LookAround (   )
	{
		float raisedY = myTransform.position.y + 1;
		Vector3 raisedPos = myTransform.position;
		raisedPos.y = raisedY;
		myTransform.position = raisedPos;
		anim.Play ( "Check" );
		// Blocks Update from starting another peek while this one runs.
		lookTime = 999999;
		isRight = Random.value <= 0.5f ? false : true;
		StartCoroutine_Auto ( Turn () );
		yield return new WaitForSeconds ( anim[ "Check" ].length );
		// If JumpOut ran during the peek, the position is not lowered.
		if ( !inStandardMode )
		{
			float loweredY = myTransform.position.y - 1;
			Vector3 loweredPos = myTransform.position;
			loweredPos.y = loweredY;
			myTransform.position = loweredPos;
			lookTimer = 0;
			lookTime = Mathf.Lerp ( minLookTime , maxLookTime , Random.value );
		}
	}

	public virtual void  OnSensedBullet ( UnityScript.Lang.Array args  )
	{
		if ( ! inStandardMode )
		{
			// Reads the collider property of args[0] through runtime lookup and ignores its
			// collisions with this collider before jumping out; it acts only while hidden.
			Physics.IgnoreCollision ( RuntimeServices.Coerce ( UnityRuntimeServices.GetProperty ( args[0] , "collider" ) , typeof ( Collider )  )  as Collider , RuntimeServices.Coerce ( collider , typeof ( Collider )  )  as Collider  );
			JumpOut (  );
		}
	}

	/// <summary>
	/// args[0] is subtracted from health and args[2] is read for position and forward. Hits are
	/// ignored while the component is disabled.
	/// </summary>
	public virtual  void OnHurt ( UnityScript.Lang.Array args  )
	{
		if ( enabled )
		{
			// Pain sits on additive layer 9, set in Start, so it plays over the current motion.
			anim.Play ( "Pain" );
			PlaySound ( painSound , Random.Range ( 0.8f, 1.2f ) , 1 , 128 , false  );
			// Outside a dash, a hit from behind (args[2].position.x on the side opposite the
			// facing) turns the creature around and stops its walk.
			if ( !dashing )
			{
				if ( isRight )
				{
					if ( RuntimeServices.ToBool ( RuntimeServices.InvokeBinaryOperator ( "op_LessThan" , UnityRuntimeServices.GetProperty ( UnityRuntimeServices.GetProperty ( args[2] , "position" ) , "x" ), myTransform.position.x  )  )  )
					{
						isRight = false;
						curDir = 0;
						StartCoroutine_Auto ( Turn () );
					}
				}
				else if ( !isRight )
				{
					if ( RuntimeServices.ToBool ( RuntimeServices.InvokeBinaryOperator ( "op_GreaterThan" , UnityRuntimeServices.GetProperty ( UnityRuntimeServices.GetProperty ( args[2] , "position" ) , "x" ), myTransform.position.x  )  )  )
					{
						isRight = true;
						curDir = 0;
						StartCoroutine_Auto ( Turn () );
					}
				}
			}
			hideTimer = 0;
			// Subtraction goes through a runtime operator call, e.g. health 3 minus args[0] of 1
			// leaves 2.
			health = RuntimeServices.UnboxInt32 ( RuntimeServices.InvokeBinaryOperator ( "op_Subtraction" , health , args[0]  )  );
			if ( health <= 0 )
			{
				if ( corpse )
				{
					// The corpse takes the model's pose and this object's scale before its bodies
					// are pushed.
					Transform corpseIns = Instantiate ( corpse , model.transform.position , model.transform.rotation  ) as Transform;
					corpseIns.localScale = transform.localScale;
					CopyTransformsRecurse ( model , corpseIns  );
					IEnumerator rigidbodies = UnityRuntimeServices.GetEnumerator ( corpseIns.GetComponentsInChildren ( typeof ( Rigidbody )  )  );
					while ( rigidbodies.MoveNext () )
					{
						Rigidbody p = RuntimeServices.Coerce ( rigidbodies.Current , typeof ( Rigidbody )  ) as Rigidbody;
						// Force is args[2].forward times 400 plus up times 200, applied at
						// args[2].position, e.g. forward (1,0,0) gives (400,200,0).
						p.AddForceAtPosition ( ( Vector3 ) RuntimeServices.InvokeBinaryOperator ( "op_Addition" , RuntimeServices.InvokeBinaryOperator ( "op_Multiply" , UnityRuntimeServices.GetProperty ( args[2] , "forward" ), 400  ) , Vector3.up * 200  ), ( Vector3 ) UnityRuntimeServices.GetProperty ( args[2] , "position" ) );
						UnityRuntimeServices.Update ( rigidbodies, p );
					}
				}
				// Plays on a new object because this object is destroyed right after.
				PlaySound ( deathSound , Random.Range ( 0.8f, 1.2f ) , 1 , 0 , true  );
				Kongregate.SubmitStat ( "MonstersKilled" , 1  );
				Kongregate.SubmitStat ( "MollumeKilled" , 1  );
				// Destroy takes effect later in the frame; setting enabled false makes any further
				// OnHurt in the same frame return early.
				Destroy ( gameObject );
				enabled = false;
			}
		}
	}

	/// <summary>
	/// Copies world position and rotation from src onto dst, then pairs each child of dst with the
	/// child of src of the same name and recurses.
	/// </summary>
	public virtual  void CopyTransformsRecurse ( Transform src , Transform dst  )
	{
		dst.position = src.position;
		dst.rotation = src.rotation;
		IEnumerator children = UnityRuntimeServices.GetEnumerator ( dst  );
		while ( children.MoveNext () )
		{
			Transform child = RuntimeServices.Coerce ( children.Current , typeof ( Transform )  ) as Transform;
			// Children with no match keep their pose, and their descendants are not visited.
			Transform curSrc = src.Find ( child.name  );
			UnityRuntimeServices.Update ( children, child );
			if ( curSrc )
			{
				CopyTransformsRecurse ( curSrc , child  );
				UnityRuntimeServices.Update ( children, child );
			}
		}
	}
}
