/*
 * Drives a side-on player character with two movement modes: a kinematic walker that integrates
 * curVel itself and resolves collisions with paired raycasts, and a ball that hands motion to the
 * Rigidbody. Update reads input each frame and picks the ball branch, the walking branch or the
 * drilling branch (active while drillBlock is set). The walking and drilling branches end by
 * calling Move, which snaps against geometry and records touched sides in cFlags, which IsGrounded
 * reads on the next frame. LateUpdate pins held objects and the charge effect to the claw
 * transform. OnHurt applies damage and starts the Die coroutine, which either respawns the player
 * or loads the game-over scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Player : MonoBehaviour
{
	public PhysicMaterial physicMaterial;
	
	public Transform chargeEffect;
	public Transform fullyChargedEffect;
	public Transform respawnEffectA;
	public Transform respawnEffectB;
	public float respawnEffectTime = 1.5f;
	public Transform explosionEffect;
	public AudioClip explosionSound;
	public AudioClip drillStartSound;
	public AudioClip drillLoopSound;
	public AudioClip drillEndSound;
	public AudioClip digStartSound;
	
	public float chargeGrowSpeed = 2.0f;
	
	/// <summary>
	/// -1 sets every bit of the mask, so by default the collision and drill raycasts hit all
	/// layers.
	/// </summary>
	public LayerMask collideLayer = -1;
	
	public GameObject shot;
	public GameObject chargedShot;
	
	public int maxHealth = 6;
	public int curHealth = 6;
	public float temporaryInvincibilityTime = 2.0f;
	
	public float walkSpeed = 3.0f;
	public float walkAcceleration = 15.0f;
	public float groundDeceleration = 10.0f;
	public float airAcceleration = 15.0f;
	public float airDeceleration = 15.0f;
	public float jumpSpeed = 5.0f;
	public float gravity = 5.0f;
	public float jumpHeldGravity = 4.0f;
	
	public float blockExplodeTimeOffset = 0.05f;
	
	public float shotInterval = 0.5f;
	/// <summary>
	/// Distance the ray origins are pulled inside the collider edge along the ray direction; Move
	/// subtracts it from each hit distance so the gap is measured from the real edge.
	/// </summary>
	public float leeway = 0.1f;
	/// <summary>
	/// Inset of the ray origins from the corners across the ray direction, so a side ray does not
	/// catch a surface the player is only grazing along a perpendicular face.
	/// </summary>
	public float sideLeeway = 0.05f;
	public float ballGrowSpeed = 0.45f;
	public float ballGrowAirSpeed = 1.0f;
	public float ballShrinkSpeed = 1.0f;
	/// <summary>
	/// Ball mode ends once the growing sphere radius passes this value, and ballEnterSize is the
	/// radius the sphere starts at, so exiting takes a grow from at most 0.5 to past 0.6 by
	/// default.
	/// </summary>
	public float ballExitSize = 0.6f;
	public float ballEnterSize = 0.5f;
	
	public float jetAcceleration = 12.0f;
	public float jetInitialBurst = 5.0f;
	public float maxSpeed = 7.0f;
	public float maxJetpackFallSpeed = 1.0f;
	
	public float drillSpeedModifier = 1.0f;
	public float drillDistance = 0.5f;
	public float drillInterval = 0.5f;
	public float pickUpInterval = 0.5f;
	public Vector2 throwVelocity = new Vector2(4, 0);
	
	
	public bool isRight = true;
	/// <summary>
	/// Velocity of the walker, integrated by Update and applied by Move; it is unused while the
	/// Rigidbody drives the ball and is reloaded from it in ExitBall.
	/// </summary>
	public Vector3 curVel = Vector3.zero;
	public bool ballMode = false;
	/// <summary>
	/// Direction of the most recent dig, compared against cm direction constants; it persists after
	/// the dig ends and is passed to the block in OnDigOut.
	/// </summary>
	public int lastDrillDir = cm.DIR_NONE;
	/// <summary>
	/// Non-null while a dig is in progress; Update then lerps the player into the block instead of
	/// running normal movement and input.
	/// </summary>
	public GameObject drillBlock = null;
	
	public bool isJetting = false;
	public bool isCharging = false;
	public bool canControl = true;
	
	/// <summary>
	/// While set, shooting is blocked, collisions between player and object are ignored, and
	/// LateUpdate keeps the object at the claw.
	/// </summary>
	public Transform heldObject = null;
	
	public Vector3 respawnPoint;
	
	private Rigidbody rigid;
	private bool growBall = false;
	/// <summary>
	/// Lets the jetpack give its one upward burst per airtime; reset only while grounded.
	/// </summary>
	private bool jetCanBurst = true;
	/// <summary>
	/// Seconds since the last shot; charging and firing both need it above shotInterval.
	/// </summary>
	private float shotTime = 0;
	/// <summary>
	/// Bit set of cm direction flags touched during the last Move; cleared to DIR_NONE at the start
	/// of each colliding Move.
	/// </summary>
	private int cFlags = 0;
	
	/// <summary>
	/// Every ParticleEmitter under the player, found once in Start; Update and Die look them up by
	/// name each time.
	/// </summary>
	private Component[] emitters;
	
	private Vector3 drillStartPos = Vector3.zero;
	private float drillTime = 0;
	/// <summary>
	/// Becomes true once horizontal input is given in the air; until then air deceleration is
	/// skipped so a jump keeps its ground momentum.
	/// </summary>
	private bool hasMovedInAir = false;
	/// <summary>
	/// Chooses the ball growth rate: ballGrowAirSpeed when the ball was left in the air,
	/// ballGrowSpeed when on the ground.
	/// </summary>
	private bool exitedBallInAir = false;
	/// <summary>
	/// Seconds since the last dig finished; Drill refuses to start a new dig until it reaches
	/// drillInterval, and it only counts up while not digging.
	/// </summary>
	private float drillTimer;
	private float pickUpTimer = 0;
	/// <summary>
	/// Seconds since the last damage; while below temporaryInvincibilityTime the player blinks and
	/// OnHurt ignores hits.
	/// </summary>
	private float hurtTimer;
	
	private Transform curCharge;
	private Transform myTransform;
	private Renderer myRenderer;
	
	private Transform hand;
	
	private bool hasExploded = false;
	private bool isPlayingDrillSounds = false;
	/// <summary>
	/// Set in LateUpdate once the charge effect is near full size; Update reads it on the release
	/// frame to pick chargedShot over shot.
	/// </summary>
	private bool fullyCharged = false;
	
	public Player()
	{
		// Starting both timers at their thresholds means a dig is allowed at once and the player
		// begins without invincibility or blinking.
		drillTimer = drillInterval;
		hurtTimer = temporaryInvincibilityTime;
	}
	
	public virtual void PlaySound(AudioClip clip, float pitch, float volume, int priority)
	{
		// Each call adds its own AudioSource, so sounds may overlap; the source is destroyed after
		// the clip's playing time, e.g. a 1 s clip at pitch 0.8 gives 1 / 0.8 + 0.1 = 1.35 s.
		AudioSource audio = gameObject.AddComponent(typeof(AudioSource)) as AudioSource;
		audio.volume = volume;
		audio.clip = clip;
		audio.pitch = pitch;
		audio.rolloffMode = AudioRolloffMode.Linear;
		audio.priority = priority;
		audio.Play();
		Destroy(audio, clip.length / pitch + 0.1f);
	}
	
	public virtual void Start()
	{
		rigid = GetComponent(typeof(Rigidbody)) as Rigidbody;
		myTransform = transform;
		// Claw transform that shots, the charge effect and held objects are placed against.
		hand = myTransform.Find("SphereSuit/Armature/Root/UpperShield_L/ClawBase");
		// The blinking in Update toggles only the child renderer named Root, so that renderer
		// alone is cached.
		foreach (Renderer it in GetComponentsInChildren(typeof(Renderer)))
		{
			if (it.name == "Root")
			{
				myRenderer = it;
			}
		}
		
		// All emitters start switched off; Update turns the jet and drilling ones on by name as
		// needed.
		emitters = GetComponentsInChildren(typeof(ParticleEmitter));
		foreach (ParticleEmitter particleEmitter in emitters)
		{
		    particleEmitter.emit = false;
		}
	}
	
	public virtual void Move(bool toCollide)
	{
		// vel stays zero when toCollide is false, so Move(false) leaves the position alone; during
		// a dig Update places the player directly instead.
		Vector3 vel = Vector3.zero;
		if (toCollide)
		{
			vel = curVel;
			// Grounded state from the previous Move, taken before cFlags is cleared, so OnLand
			// fires only on the frame contact starts.
			int wasGrounded = IsGrounded();
			cFlags = cm.DIR_NONE;
			Collider collider = this.collider as Collider;
			Vector3 extents = collider.bounds.extents;
			Ray downRay;
			Ray upRay;
			RaycastHit hitDown;
			RaycastHit hitDown2;
			bool hitDown1Bool = false;
			bool hitDown2Bool = false;
			// Ray length is one and a half frames of travel but never under 1, e.g. speed 7 at dt
			// 0.02 gives 0.21, raised to 1.
			float distance = Mathf.Clamp(vel.magnitude * Time.deltaTime * 1.5f, 1, float.PositiveInfinity);
			
			//  DOWN CONTACT
			if (!(vel.y > 0))
			{
				// Two parallel rays from the bottom corners, inset by sideLeeway and raised by
				// leeway, so a ledge under either corner counts as floor.
				downRay = new Ray(myTransform.position + new Vector3(extents.x - sideLeeway, -extents.y + leeway, 0), -myTransform.up);
				upRay = new Ray(myTransform.position + new Vector3(-extents.x + sideLeeway, -extents.y + leeway, 0), -myTransform.up);
				hitDown1Bool = Physics.Raycast(downRay, out hitDown, distance, collideLayer);
				hitDown2Bool = Physics.Raycast(upRay, out hitDown2, distance, collideLayer);
				
				if (hitDown1Bool || hitDown2Bool)
				{
					// When only one ray hits, the other hit carries no distance, so the two checks
					// below replace the minimum with the single real hit.
					float actualDistance = Mathf.Min(hitDown.distance, hitDown2.distance);
					if (hitDown1Bool == true && hitDown2Bool == false)
						actualDistance = hitDown.distance;
					if (hitDown1Bool == false)
						if (hitDown2Bool == true)
							actualDistance = hitDown2.distance;
					// Removes the inset of the ray origin, leaving the true gap; e.g. hit at 0.12
					// with leeway 0.1 leaves 0.02.
					actualDistance -= leeway;
					
					// Snaps only when the gap is within this frame's travel; e.g. gap 0.02 against
					// vel.y -5 at dt 0.02 (0.1 of travel) snaps down 0.02 and stops the fall.
					if (!(actualDistance > Mathf.Abs(vel.y * Time.deltaTime)))
					{
						float newY = myTransform.position.y - actualDistance;
						{
							// Position changes at once, so the later direction checks cast from
							// the snapped position.
							Vector3 _pos = myTransform.position;
							_pos.y = newY;
							myTransform.position = _pos;
						}
						
						curVel.y = 0;
						vel.y = 0;
						if (wasGrounded == 0)
							SendMessage("OnLand", null, SendMessageOptions.DontRequireReceiver);
						cFlags |= cm.DIR_DOWN;
					}
				}
			}
			
			//  UP CONTACT
			if (!(vel.y < 0))
			{
				// Same two-ray test as the floor, mirrored to the top edge; no OnLand is sent for
				// ceilings.
				downRay = new Ray(myTransform.position + new Vector3(extents.x - sideLeeway, extents.y - leeway, 0), myTransform.up);
				upRay = new Ray(myTransform.position + new Vector3(-extents.x + sideLeeway, extents.y - leeway, 0), myTransform.up);
				hitDown1Bool = Physics.Raycast(downRay, out hitDown, distance, collideLayer);
				hitDown2Bool = Physics.Raycast(upRay, out hitDown2, distance, collideLayer);
				
				if (hitDown1Bool || hitDown2Bool)
				{
					float actualDistance = Mathf.Min(hitDown.distance, hitDown2.distance);
					if (hitDown1Bool == true && hitDown2Bool == false)
						actualDistance = hitDown.distance;
					if (hitDown1Bool == false)
						if (hitDown2Bool == true)
							actualDistance = hitDown2.distance;
					actualDistance -= leeway;
					
					if (!(actualDistance > Mathf.Abs(vel.y * Time.deltaTime)))
					{
						float newY = myTransform.position.y + actualDistance;
						{
							Vector3 _pos = myTransform.position;
							_pos.y = newY;
							myTransform.position = _pos;
						}
						
						curVel.y = 0;
						vel.y = 0;
						cFlags |= cm.DIR_UP;
					}
				}
			}
			
			//  LEFT CONTACT
			if (!(vel.x > 0))
			{
				// Side tests cast from the top and bottom of the left edge, with the leeway roles
				// swapped since the ray now runs along x.
				downRay = new Ray(myTransform.position + new Vector3(-extents.x + leeway, extents.y - sideLeeway, 0), -myTransform.right);
				upRay = new Ray(myTransform.position + new Vector3(-extents.x + leeway, -extents.y + sideLeeway, 0), -myTransform.right);
				hitDown1Bool = Physics.Raycast(downRay, out hitDown, distance, collideLayer);
				hitDown2Bool = Physics.Raycast(upRay, out hitDown2, distance, collideLayer);
				
				if (hitDown1Bool || hitDown2Bool)
				{
					float actualDistance = Mathf.Min(hitDown.distance, hitDown2.distance);
					if (hitDown1Bool == true && hitDown2Bool == false)
						actualDistance = hitDown.distance;
					if (hitDown1Bool == false)
						if (hitDown2Bool == true)
							actualDistance = hitDown2.distance;
					actualDistance -= leeway;
					
					if (!(actualDistance > Mathf.Abs(vel.x * Time.deltaTime)))
					{
						float newX = myTransform.position.x - actualDistance;
						{
							Vector3 _pos = myTransform.position;
							_pos.x = newX;
							myTransform.position = _pos;
						}
						
						curVel.x = 0;
						vel.x = 0;
						cFlags |= cm.DIR_LEFT;
					}
				}
			}
			
			//  RIGHT CONTACT
			if (!(vel.x < 0))
			{
				downRay = new Ray(myTransform.position + new Vector3(extents.x - leeway, extents.y - sideLeeway, 0), myTransform.right);
				upRay = new Ray(myTransform.position + new Vector3(extents.x - leeway, -extents.y + sideLeeway, 0), myTransform.right);
				hitDown1Bool = Physics.Raycast(downRay, out hitDown, distance, collideLayer);
				hitDown2Bool = Physics.Raycast(upRay, out hitDown2, distance, collideLayer);
				
				if (hitDown1Bool || hitDown2Bool)
				{
					float actualDistance = Mathf.Min(hitDown.distance, hitDown2.distance);
					if (hitDown1Bool == true && hitDown2Bool == false)
						actualDistance = hitDown.distance;
					if (hitDown1Bool == false)
						if (hitDown2Bool == true)
							actualDistance = hitDown2.distance;
					actualDistance -= leeway;
					
					if (!(actualDistance > Mathf.Abs(vel.x * Time.deltaTime)))
					{
						float newX = myTransform.position.x + actualDistance;
						{
							Vector3 _pos = myTransform.position;
							_pos.x = newX;
							myTransform.position = _pos;
						}
						
						curVel.x = 0;
						vel.x = 0;
						cFlags |= cm.DIR_RIGHT;
					}
				}
			}
			
			//  UP RIGHT CONTACT
			if (!(vel.x <= 0 || vel.y <= 0))
			{
				// Corner tests run only when both velocity parts are still nonzero after the axis
				// tests, and cast from the corner along the velocity to catch a block met exactly
				// at a corner.
				downRay = new Ray(myTransform.position + new Vector3(extents.x - leeway, extents.y - leeway, 0), vel);
				hitDown1Bool = Physics.Raycast(downRay, out hitDown, distance, collideLayer);
				
				if (hitDown1Bool)
				{
					float actualDistance = hitDown.distance - leeway;
						
					if (!(actualDistance > Mathf.Abs(vel.magnitude * Time.deltaTime)))
					{
						// The corner snap moves the full gap on both axes, then stops all motion.
						float newX = myTransform.position.x + actualDistance;
						{
							Vector3 _pos = myTransform.position;
							_pos.x = newX;
							myTransform.position = _pos;
						}
						
						float newY = myTransform.position.y + actualDistance;
						{
							Vector3 _pos = myTransform.position;
							_pos.y = newY;
							myTransform.position = _pos;
						}
						
						curVel.x = 0;
						vel.x = 0;
						curVel.y = 0;
						vel.y = 0;
						cFlags |= cm.DIR_UP | cm.DIR_RIGHT;
					}
				}
			}
			
			//  UP LEFT CONTACT
			if (!(vel.x >= 0 || vel.y <= 0))
			{
				downRay = new Ray(myTransform.position + new Vector3(-extents.x + leeway, extents.y - leeway, 0), vel);
				hitDown1Bool = Physics.Raycast(downRay, out hitDown, distance, collideLayer);
				
				if (hitDown1Bool)
				{
					float actualDistance = hitDown.distance - leeway;
						
					if (!(actualDistance > Mathf.Abs(vel.magnitude * Time.deltaTime)))
					{
						float newX = myTransform.position.x - actualDistance;
						{
							Vector3 _pos = myTransform.position;
							_pos.x = newX;
							myTransform.position = _pos;
						}
						
						float newY = myTransform.position.y + actualDistance;
						{
							Vector3 _pos = myTransform.position;
							_pos.y = newY;
							myTransform.position = _pos;
						}
						
						curVel.x = 0;
						vel.x = 0;
						curVel.y = 0;
						vel.y = 0;
						cFlags |= cm.DIR_UP | cm.DIR_LEFT;
					}
				}
			}
			
			//  DOWN RIGHT CONTACT
			if (!(vel.x <= 0 || vel.y >= 0))
			{
				downRay = new Ray(myTransform.position + new Vector3(extents.x - leeway, -extents.y + leeway, 0), vel);
				hitDown1Bool = Physics.Raycast(downRay, out hitDown, distance, collideLayer);
				
				if (hitDown1Bool)
				{
					float actualDistance = hitDown.distance - leeway;
						
					if (!(actualDistance > Mathf.Abs(vel.magnitude * Time.deltaTime)))
					{
						float newX = myTransform.position.x + actualDistance;
						{
							Vector3 _pos = myTransform.position;
							_pos.x = newX;
							myTransform.position = _pos;
						}
						
						float newY = myTransform.position.y - actualDistance;
						{
							Vector3 _pos = myTransform.position;
							_pos.y = newY;
							myTransform.position = _pos;
						}
						
						curVel.x = 0;
						vel.x = 0;
						curVel.y = 0;
						vel.y = 0;
						cFlags |= cm.DIR_DOWN | cm.DIR_RIGHT;
						// Landing on a corner counts as landing, so OnLand is sent here as in the
						// floor test.
						if (wasGrounded == 0)
							SendMessage("OnLand", null, SendMessageOptions.DontRequireReceiver);
					}
				}
			}
			
			//  DOWN LEFT CONTACT
			if (!(vel.x >= 0 || vel.y >= 0))
			{
				downRay = new Ray(myTransform.position + new Vector3(-extents.x + leeway, -extents.y + leeway, 0), vel);
				hitDown1Bool = Physics.Raycast(downRay, out hitDown, distance, collideLayer);
				
				if (hitDown1Bool)
				{
					float actualDistance = hitDown.distance - leeway;
					
					if (!(actualDistance > Mathf.Abs(vel.magnitude * Time.deltaTime)))
					{
						float newX = myTransform.position.x - actualDistance;	
						{
							Vector3 _pos = myTransform.position;
							_pos.x = newX;
							myTransform.position = _pos;
						}
						
						float newY = myTransform.position.y - actualDistance;
						{
							Vector3 _pos = myTransform.position;
							_pos.y = newY;
							myTransform.position = _pos;
						}
						
						curVel.x = 0;
						vel.x = 0;
						curVel.y = 0;
						vel.y = 0;
						cFlags |= cm.DIR_DOWN | cm.DIR_LEFT;
						if (wasGrounded == 0)
							SendMessage("OnLand", null, SendMessageOptions.DontRequireReceiver);
					}
				}
			}
		}
		
		// Whatever velocity parts survived the contact tests are applied here; blocked axes were
		// zeroed above.
		myTransform.position += vel * Time.deltaTime;
	}
	
	public virtual int IsGrounded()
	{
		// Nonzero when the last Move touched a floor; callers compare the int against 0.
		return cFlags & cm.DIR_DOWN;
	}
	
	/// <summary>
	/// Runs as a coroutine so the footstep puff can wait until the end of the frame before being
	/// placed.
	/// </summary>
	public virtual IEnumerator OnCollisionEnter(Collision collision)
	{
		// Footsteps
		if (rigid.velocity.magnitude > 1)
		{
			IEnumerator enumerator = emitters.GetEnumerator();
			ParticleEmitter ps;
			while (enumerator.MoveNext())
			{
				if (((ParticleEmitter)enumerator.Current).name == "FootStepEffect")
				{
					yield return new WaitForEndOfFrame();
					Vector3 pos = collision.contacts[0].point;
					ps = ((ParticleEmitter)enumerator.Current);
					ps.transform.position = pos;
					Vector3 angles = ps.transform.eulerAngles;
					// Yaw comes from the angle between the contact point and player position taken
					// as vectors, plus 90 degrees.
					angles.y = Vector2.Angle(pos, transform.position) + 90;
					ps.transform.eulerAngles = angles;
					ps.Emit();
				}
			}
		}
	}
	
	public virtual void EnterBall()
	{
		ballMode = true;
		isJetting = false;
		hasMovedInAir = false;
		drillBlock = null;
		// Entering the ball cancels any charge in progress and removes its effect.
		if (isCharging)
		{
			Destroy (curCharge.gameObject);
			isCharging = false;
		}
		
		// Destroy takes effect at the end of the frame, so the box and the new sphere both exist
		// until then.
		Destroy(GetComponent("BoxCollider"));
		SphereCollider ball = gameObject.AddComponent("SphereCollider") as SphereCollider;
		// A copy of the material is given to each new sphere.
		ball.material = Instantiate(physicMaterial, Vector3.zero, Quaternion.identity) as PhysicMaterial;
		ball.radius = ballEnterSize;
		ball.center = new Vector3(0, 0.2f, 0);
		// Keeps the ball from colliding with the object it is carrying.
		if (heldObject)
			Physics.IgnoreCollision(ball, heldObject.collider, true);
		rigid = GetComponent(typeof(Rigidbody)) as Rigidbody;
		rigid.useGravity = true;
		rigid.isKinematic = false;
		rigid.velocity = curVel;
		{
			Vector3 _vel = rigid.velocity;
			// The ball leaves with 20% more horizontal speed than the walker had.
			_vel.x = rigid.velocity.x * 1.2f;
			rigid.velocity = _vel;
		}
		// On the ground the vertical speed is dropped so the ball starts rolling rather than
		// bouncing.
		if (IsGrounded() != 0)
		{
			Vector3 _vel = rigid.velocity;
			_vel.y = 0;
			rigid.velocity = _vel;
		}
		// Spin matches the roll direction and scales with speed, e.g. facing right at curVel.x 3
		// with walkSpeed 3 gives -20 around z.
		rigid.angularVelocity = new Vector3(0, 0, (isRight ? -1 : 1) * 20 * (Mathf.Abs(curVel.x) / walkSpeed));
	}
	
	public virtual void ExitBall ()
	{
		ballMode = false;
		growBall = false;
		
		// Hands the ball's momentum back to the walker, but never upward, so leaving the ball
		// cannot launch the player.
		curVel = rigid.velocity;
		if (curVel.y > 0)
			curVel.y = 0;
		Destroy(GetComponent(typeof(SphereCollider)));
		BoxCollider box = gameObject.AddComponent("BoxCollider") as BoxCollider;
		if (heldObject)
			Physics.IgnoreCollision(box, heldObject.collider, true);
		box.size = new Vector3(0.8f, 0.7f, 0.8f);
		box.center = Vector3.zero;
		
		// Kinematic again so Move's direct position changes are not fought by the physics engine.
		rigid.useGravity = false;
		rigid.isKinematic = true;
	}
	
	public virtual void Drill()
	{
		// Blocks a new dig until drillInterval seconds have passed since the last one finished.
		if (drillTimer < drillInterval)
			return;
		
		float horiz = Input.GetAxisRaw("Horizontal");
		float vert = Input.GetAxisRaw("Vertical");
		
		Ray ray = new Ray();
		RaycastHit hit = new RaycastHit();
		int dir = 0;
		
		// Direction priority is up, then down, then right, then left; with no input dir stays 0.
		if (vert > 0) // UP
		{
			ray = new Ray(myTransform.position, new Vector3(0, 1, 0));
			dir = cm.DIR_UP;
		}
		else if (vert < 0) // DOWN
		{
			ray = new Ray(myTransform.position, new Vector3(0, -1, 0));
			dir = cm.DIR_DOWN;
		}
		else if (horiz > 0) // RIGHT
		{
			ray = new Ray(myTransform.position, new Vector3(1, 0, 0));
			dir = cm.DIR_RIGHT;
		}
		else if (horiz < 0) // LEFT
		{
			ray = new Ray(myTransform.position, new Vector3(-1, 0, 0));
			dir = cm.DIR_LEFT;
		}
		
		// The ray starts at the player's centre, so drillDistance is measured from the centre.
		if (Physics.Raycast(ray, out hit, drillDistance, collideLayer))
		{
			if (hit.collider)
			{
				GameObject other = hit.collider.gameObject;
				Tile tile = other.GetComponent(typeof(Tile)) as Tile;
				if (tile.breakable)
				{
					PlaySound(digStartSound, Random.Range(0.8f, 1.2f), 1.0f, 128);
					drillBlock = other;
					// Setting drillBlock hands control to the dig branch of Update, which moves
					// from drillStartPos into the block over time.
					curVel = Vector3.zero;
					drillStartPos = myTransform.position;
					drillTime = 0;
					isJetting = false;
					lastDrillDir = dir;
					
					if (dir == cm.DIR_UP)
						SendMessage("OnDrillUp", null, SendMessageOptions.DontRequireReceiver);
					else if (dir == cm.DIR_DOWN)
						SendMessage("OnDrillDown", null, SendMessageOptions.DontRequireReceiver);
					else if (dir == cm.DIR_RIGHT)
						SendMessage("OnDrillForward", null, SendMessageOptions.DontRequireReceiver);
					else if (dir == cm.DIR_LEFT)
						SendMessage("OnDrillForward", null, SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}
	
	public virtual void Update()
	{
		float horiz = Input.GetAxisRaw ("Horizontal");
		float vert = Input.GetAxisRaw ("Vertical");
		
		// With control off, the input axes are zeroed but gravity and momentum still act.
		if (!canControl)
		{
			horiz = 0;
			vert = 0;
		}
		
		if (ballMode)
		{
			SphereCollider collider = GetComponent(typeof(SphereCollider)) as SphereCollider;
			// Growing happens after the exit button; ExitBall runs on the first frame the radius
			// passes ballExitSize, e.g. 0.5 growing at 0.45 per second takes about a quarter
			// second to pass 0.6.
			if (growBall)
			{
				rigid.WakeUp();
				collider.radius += (exitedBallInAir==false ? ballGrowSpeed : ballGrowAirSpeed) * Time.deltaTime;
				// Stops the ball's spin showing while it unfolds.
				myTransform.eulerAngles = Vector3.zero;
				if (collider.radius > ballExitSize)
					ExitBall();
			}
			else
			{
				// The sphere shrinks toward a floor of 0.3 radius after entry.
				if (collider.radius > 0.3f)
				{
					collider.radius -= ballShrinkSpeed * Time.deltaTime;
					if (collider.radius < 0.3f)
						collider.radius = 0.3f;
				}
				if (Input.GetButtonDown("Fire3") && canControl)
				{
					growBall = true;
					Ray downRay = new Ray(myTransform.position + 
								transform.rotation * collider.center, 
								new Vector3(0, -10, 0));
					RaycastHit hitDown;
					// Ground check from the sphere centre down to just below its rim; it picks the
					// ground or air exit message and growth rate.
					if (Physics.Raycast(downRay, out hitDown, collider.radius + 0.3f, collideLayer))
					{
						SendMessage("OnExitBall", null, SendMessageOptions.DontRequireReceiver);
						exitedBallInAir = false;
						rigid.velocity = Vector3.zero;
					}
					else
					{
						SendMessage("OnExitBallAir", null, SendMessageOptions.DontRequireReceiver);
						exitedBallInAir = true;
					}
				}
			}
		}
		else
		{
			if (!drillBlock)
			{
				// Variable jump height: while rising faster than 0.5 with Jump held (and not
				// jetting), gravity drops from 5 to 4 by default.
				if (Input.GetButton("Jump") && canControl && !isJetting && !(curVel.y <= 0.5f))
					curVel.y -= jumpHeldGravity * Time.deltaTime;
				else
					curVel.y -= gravity * Time.deltaTime;
				if (Input.GetButton("Fire2") && canControl)
					Drill();
				// Sound starts on the press even if no block is hit; DrillSounds guards against
				// running twice.
				if (Input.GetButtonDown("Fire2"))
					StartCoroutine(DrillSounds());
				
				if (IsGrounded() != 0)
				{
					// Touching ground refuels the jetpack burst and ends jetting.
					isJetting = false;
					jetCanBurst = true;
					// Skipped while time is stopped, so a jump cannot be queued during a pause.
					if (Input.GetButtonDown ("Jump") && canControl && Time.timeScale != 0)
					{
						curVel.y = jumpSpeed;
						SendMessage("OnJump", null, SendMessageOptions.DontRequireReceiver);
					}
					
					curVel.x += horiz * walkAcceleration * Time.deltaTime;
					// Friction only applies with no input and is clamped so it stops at zero
					// instead of reversing.
					if (horiz == 0)
						if (curVel.x > 0)
						{
							curVel.x -= groundDeceleration * Time.deltaTime;
							if (curVel.x < 0)
								curVel.x = 0;
						}
						else if (curVel.x < 0)
						{
							curVel.x += groundDeceleration * Time.deltaTime;
							if (curVel.x > 0)
								curVel.x = 0;
						}
						
					hasMovedInAir = false;
				}
				else
				{
					curVel.x += horiz * airAcceleration * Time.deltaTime;
					if (horiz == 0)
					{
						// Air drag is withheld until the player has steered in the air, keeping
						// the launch speed of a plain jump.
						if (hasMovedInAir)
							if (curVel.x > 0)
							{
								curVel.x -= airDeceleration * Time.deltaTime;
								if (curVel.x < 0)
									curVel.x = 0;
							}
							else if (curVel.x < 0)
							{
								curVel.x += airDeceleration * Time.deltaTime;
								if (curVel.x > 0)
									curVel.x = 0;
							}
					}
					else
						hasMovedInAir = true;
					
					if (isJetting)
					{
						if (Input.GetButton("Jump") && canControl)
						{
							curVel.y += jetAcceleration * Time.deltaTime;
							// Holding the jet caps falling speed at maxJetpackFallSpeed, so a jet
							// started while falling turns a fall into a slow descent.
							if (curVel.y < -maxJetpackFallSpeed)
								curVel.y = -maxJetpackFallSpeed;
						}
						else
						{
							isJetting = false;
						}	
						
					}
					else
					{
						if (Input.GetButtonDown ("Jump") && canControl)
						{
							isJetting = true;
							// The burst sets rather than adds to the vertical speed, and only the
							// first jet of each airtime gets it.
							if (jetCanBurst)
							{
								curVel.y = jetInitialBurst;
								jetCanBurst = false;
							}
						}
					}
				}
				
				//  Shooting
				if (Input.GetButton ("Fire1") && canControl && !heldObject && !(shotTime <= shotInterval) && !isCharging)
				{
					// Charge starts on holding Fire1 once the shot cooldown has passed; the effect
					// starts at zero scale and LateUpdate grows it.
					isCharging = true;
					curCharge = Instantiate (chargeEffect) as Transform;
					curCharge.transform.localScale = Vector3.zero;
				}
				
				// Firing happens on the first frame Fire1 is no longer held while a charge exists.
				if (!Input.GetButton("Fire1") && isCharging && canControl && !heldObject && !(shotTime <= shotInterval) && Time.timeScale != 0)
				{
					SendMessage("OnFire", null, SendMessageOptions.DontRequireReceiver);
					// Spawned at the same claw offset LateUpdate uses for the charge, then
					// flattened to z 0.
					GameObject shotClone = Instantiate(fullyCharged ? chargedShot : shot, hand.position - hand.right * 0.3f, Quaternion.identity) as GameObject;
					{
						Vector3 _pos = shotClone.transform.position;
						_pos.z = 0;
						shotClone.transform.position = _pos;
					}
					// Stops the new shot from hitting the player who fired it.
					Physics.IgnoreCollision(shotClone.collider, collider);
					// Aim is facing direction plus a 45 degree tilt from vertical input, e.g.
					// facing left holding up looks along (-1, 1, 0).
					if (vert > 0)
						shotClone.transform.LookAt(shotClone.transform.position + new Vector3(isRight ? 1 : -1, 1, 0));
					else if (vert < 0)
						shotClone.transform.LookAt(shotClone.transform.position + new Vector3(isRight ? 1 : -1, -1, 0));
					else
						shotClone.transform.LookAt(shotClone.transform.position + new Vector3(isRight ? 1 : -1, 0, 0));
					isCharging = false;
					Destroy(curCharge.gameObject);
					shotTime = 0;
				}
				if (Input.GetButtonDown("Fire3") && canControl)
				{	
					EnterBall();
					SendMessage("OnEnterBall", null, SendMessageOptions.DontRequireReceiver);
				}
			}
			else
			{
				// drillTime runs 0 to 1 as the lerp factor, ending slightly below the block
				// centre.
				myTransform.position = Vector3.Lerp(drillStartPos, drillBlock.transform.position + new Vector3(0, -0.12f, 0), drillTime);
				drillTime += Time.deltaTime * drillSpeedModifier;
				// The block is told to explode shortly before the dig ends, and on every frame
				// after; e.g. offset 0.05 and modifier 1 means from drillTime 0.95 on.
				if (drillTime >= 1 - blockExplodeTimeOffset / drillSpeedModifier)
					drillBlock.SendMessage("OnExplode", null, SendMessageOptions.DontRequireReceiver);
				if (drillTime > 1)
				{
					curVel = Vector3.zero;
					// drillTimer goes back to 0 here, starting the cooldown Drill checks.
					drillBlock.SendMessage("OnDigOut", lastDrillDir, SendMessageOptions.DontRequireReceiver);
					Kongregate.SubmitStat("BlocksDrilled", 1);
					drillBlock = null;
					drillTimer = 0;
				}
				// An upward dig keeps vertical speed at jumpSpeed, including on the frame it ends,
				// so the player pops out of the hole.
				if (lastDrillDir == cm.DIR_UP)
					curVel.y = jumpSpeed;
			}
			
			//  Speed limits
			if (curVel.magnitude > maxSpeed)
				curVel *= maxSpeed/curVel.magnitude;
			// Total speed is first capped at maxSpeed, then horizontal speed alone at walkSpeed,
			// e.g. (6, 5) scales to about (4.48, 3.73) then clamps x to 3.
			curVel.x = Mathf.Clamp(curVel.x, -walkSpeed, walkSpeed);
			
			shotTime += Time.deltaTime;
			
			// Collision runs only when not digging; the dig lerp sets the position itself.
			Move(!drillBlock);
		}
	
		if (heldObject)
		{
			// Carrying an object cancels any charge, which is why shooting also requires no held
			// object.
			if (isCharging)
				Destroy(curCharge.gameObject);
			isCharging = false;
			if (Input.GetButtonUp("Fire1") && !ballMode)
			{
				{
					Vector3 _pos = heldObject.position;
					_pos.z = 0;
					heldObject.position = _pos;
				}
				// Throw velocity is the player's own velocity plus throwVelocity mirrored to the
				// facing side; e.g. facing left at rest gives (-4, 0).
				heldObject.rigidbody.isKinematic = false;
				Vector2 throwVel = throwVelocity;
				throwVel.x *= isRight ? 1 : -1;
				heldObject.rigidbody.velocity = curVel + (Vector3)throwVel;
				Physics.IgnoreCollision(this.collider, heldObject.collider, false);
				heldObject = null;
				// pickUpTimer restarts, so OnPickUp refuses to grab anything for pickUpInterval
				// seconds, which keeps the thrown object from being caught again at once.
				pickUpTimer = 0;
			}
		}
		
		int i = 0;
		while (i < emitters.Length)
		{
			// The jet emitter and its lights run both while jetting and while digging; the lights
			// fade in at rate 4 and fade out at rate 5, turning off below 0.2.
			if (((ParticleEmitter)emitters[i]).name == "PlayerJet" && (isJetting || drillBlock))
			{
				((ParticleEmitter)emitters[i]).emit = true;
				foreach (Light light in ((ParticleEmitter)emitters[i]).GetComponentsInChildren(typeof(Light)))
				{
					light.enabled = true;
					light.intensity = Mathf.Lerp(light.intensity, 2.0f, Time.deltaTime * 4);
					if (!light.audio.isPlaying)
						light.audio.Play();
				}
			}
			else if (((ParticleEmitter)emitters[i]).name == "PlayerJet")
			{
				((ParticleEmitter)emitters[i]).emit = false;
				foreach (Light light in ((ParticleEmitter)emitters[i]).GetComponentsInChildren(typeof(Light)))
				{
					light.intensity = Mathf.Lerp(light.intensity, 0, Time.deltaTime * 5);
					if (light.intensity < 0.2f)
						light.enabled = false;
					light.audio.Stop();
				}
			}
			
			if (((ParticleEmitter)emitters[i]).name == "DrillingEffect")
			{
				((ParticleEmitter)emitters[i]).emit = drillBlock != null ? true : false;
			}
			
			i++;
		}
		
		if (!drillBlock)
			drillTimer += Time.deltaTime;
		
		{
			// Keeps the player on the z = 0 plane.
			Vector3 _pos = myTransform.position;
			_pos.z = 0;
			myTransform.position = _pos;
		}
		pickUpTimer += Time.deltaTime;
		hurtTimer += Time.deltaTime;
		
		if (hurtTimer < temporaryInvincibilityTime)
		{
			// Blink: |sin(10t)| repeats about every 0.31 s and the renderer is hidden while it
			// exceeds 0.75.
			if (Mathf.Abs(Mathf.Sin(hurtTimer * 10)) > 0.75f)
				myRenderer.enabled = false;
			else
				myRenderer.enabled = true;
		}
		else if (!hasExploded)
			myRenderer.enabled = true;
	}
	
	public virtual void LateUpdate()
	{	
		if (heldObject)
		{
			// The claw is looked up again each frame while carrying; LateUpdate runs after the
			// frame's animation has posed it.
			hand = myTransform.Find("SphereSuit/Armature/Root/UpperShield_L/ClawBase");
			heldObject.position = hand.position - hand.right * 0.3f;
			heldObject.rigidbody.isKinematic = true;
		}
		
		if (isCharging)
		{
			curCharge.position = hand.position - hand.right * 0.3f;
			// Scale eases toward one at chargeGrowSpeed, so it nears but never quite reaches full
			// size.
			curCharge.localScale = Vector3.Lerp(curCharge.localScale, Vector3.one, Time.deltaTime * chargeGrowSpeed);
			// Full charge is when the scale vector's length is within 0.1 of one's (about 1.632 of
			// 1.732); the flag makes the burst effect spawn once per charge.
			if (curCharge.localScale.magnitude >= Vector3.one.magnitude - 0.1f && !fullyCharged)
			{
				Instantiate (fullyChargedEffect, curCharge.transform.position, fullyChargedEffect.rotation);
				fullyCharged = true;
			}
		}
		else
			fullyCharged = false;
	}
	
	public virtual void OnPickUp(Transform @object)
	{
		// Pick-ups are refused in ball mode, while already carrying, and during the cooldown after
		// a throw or death.
		if (pickUpTimer > pickUpInterval && !ballMode && !heldObject)
		{
			heldObject = @object;
			@object.SendMessage("OnPickedUp", null, SendMessageOptions.DontRequireReceiver);
			Physics.IgnoreCollision(this.collider, heldObject.collider, true);
		}
	}
	
	public virtual void OnHurt(UnityScript.Lang.Array args)
	{	
		// Args are damage, knockback strength and the source Transform in that order; hits during
		// invincibility or after death do nothing.
		if (!(hurtTimer < temporaryInvincibilityTime) && !hasExploded)
		{
			curHealth -= System.Convert.ToInt32(args[0]);
			// Knockback pushes directly away from the source and only affects the walker, since
			// the ball's motion comes from the Rigidbody.
			if (!ballMode)
				curVel += (myTransform.position - (args[2] as Transform).position).normalized * System.Convert.ToSingle(args[1]);
			if (curHealth <= 0)
				StartCoroutine(Die(args[2] as Transform));
			else
				hurtTimer = 0;
		}
	}
	
	public virtual IEnumerator DrillSounds()
	{
		if (!isPlayingDrillSounds)
		{
			isPlayingDrillSounds = true;
			PlaySound(drillStartSound, 0.7f, 0.25f, 0);
			// The loop starts 0.05 s before the start clip ends (its length divided by the 0.7
			// pitch).
			yield return new WaitForSeconds(drillStartSound.length / 0.7f - 0.05f);
			// The loop uses the component's own AudioSource rather than the temporary ones
			// PlaySound creates.
			this.audio.clip = drillLoopSound;
			this.audio.loop = true;
			this.audio.pitch = 0.7f;
			this.audio.volume = 0.25f;
			this.audio.Play();
			// The loop keeps playing while the button is held or a dig is still running, whichever
			// ends later.
			while (Input.GetButton("Fire2") || drillBlock)
			{
				yield return null;
			}
			this.audio.Stop();
			PlaySound(drillEndSound, 0.7f, 0.25f, 0);
			isPlayingDrillSounds = false;
		}
	}
	
	public virtual IEnumerator Die(Transform killer)
	{
		myRenderer.enabled = false;
		canControl = false;
		drillBlock = null;
		isCharging = false;
		isJetting = false;
		// Clears the walker's velocity before the possible ExitBall below, which then reloads it
		// from the Rigidbody.
		curVel = Vector2.zero;
		if (heldObject)
		{
			heldObject.rigidbody.isKinematic = false;
			Physics.IgnoreCollision(this.collider, heldObject.collider, false);
			// A held object is dropped at the player's position with collisions restored.
			heldObject.position = myTransform.position;
			heldObject = null;
			pickUpTimer = 0;
		}
		if (curCharge)
			Destroy (curCharge.gameObject);
		myTransform.eulerAngles = Vector3.zero;
		
		SendMessage("OnExitBall", null);
		if (ballMode)
			ExitBall ();
		
		int i = 0;
		while (i < emitters.Length)
		{
			if (((ParticleEmitter)emitters[i]).name == "PlayerJet")
			{
				((ParticleEmitter)emitters[i]).emit = false;
				foreach (Light light in ((ParticleEmitter)emitters[i]).GetComponentsInChildren(typeof(Light)))
				{
					light.enabled = false;
					light.intensity = Mathf.Lerp(light.intensity, 2.0f, Time.deltaTime * 4);
					light.audio.Stop();
				}
			}
			if (((ParticleEmitter)emitters[i]).name == "DrillingEffect")
				((ParticleEmitter)emitters[i]).emit = false;
			i++;
		}
		
		Instantiate(explosionEffect, myTransform.position, explosionEffect.rotation);
		PlaySound(explosionSound, 1, 1, 0);
		
		// From here OnHurt ignores hits and Update keeps the renderer hidden until the flag is
		// cleared after respawn.
		hasExploded = true;
		Kongregate.SubmitStat("Deaths", 1);
		// Checks run in order and only the first match is counted: name prefixes first, then
		// substrings.
		if (killer.name.StartsWith("Gelfis"))
			Kongregate.SubmitStat("GelfisDeaths", 1);
		else if (killer.name.StartsWith("Gelfizz") || killer.name.StartsWith("GelfizzAcid"))
			Kongregate.SubmitStat("GelfizzDeaths", 1);
		else if (killer.name.StartsWith("Gelfoom") || killer.name.StartsWith("GelfoomBurst"))
			Kongregate.SubmitStat("GelfoomDeaths", 1);
		else if (killer.name.StartsWith("Gigelfis"))
			Kongregate.SubmitStat("GigelfisDeaths", 1);
		else if (killer.name.StartsWith("BabyGelfis"))
			Kongregate.SubmitStat("BabyGelfisDeaths", 1);
		else if (killer.name.Contains("Mollume"))
			Kongregate.SubmitStat("MollumeDeaths", 1);
		else if (killer.name.Contains("Laser"))
			Kongregate.SubmitStat("LaserDeaths", 1);
		else if (killer.name.Contains("GasPocketExplosion"))
			Kongregate.SubmitStat("GasPocketDeaths", 1);
		else if (killer.name.Contains("Fuel"))
			Kongregate.SubmitStat("OrbDeaths", 1);
		
		// Disabling the component stops Update and LateUpdate, but this coroutine keeps running.
		enabled = false;
		PersistentData.lives--;
		
		if (PersistentData.lives > 0)
		{
			yield return new WaitForSeconds(4);
			
			myTransform.position = respawnPoint;
			Instantiate(respawnEffectA, myTransform.position, respawnEffectA.rotation);
			yield return new WaitForSeconds(respawnEffectTime);
			Instantiate(respawnEffectB, myTransform.position, respawnEffectB.rotation);
			canControl = true;
			myRenderer.enabled = true;
			enabled = true;
			curHealth = maxHealth;
			// hurtTimer at the limit means no blinking after respawn, while hasExploded stays true
			// one more second, so hits are ignored for that second.
			hurtTimer = temporaryInvincibilityTime;
			yield return new WaitForSeconds(1);
			hasExploded = false;
		}
		else
		{
			InGameGUI guiScript = GameObject.Find("Camera").GetComponent(typeof(InGameGUI)) as InGameGUI;
			// The blackout runs as a coroutine on the HUD, fading in at 0.5 a second.
			guiScript.StartCoroutine(guiScript.EnableBlackout(0.5f));
			// The wait lets the blackout fade run before the game-over scene loads.
			yield return new WaitForSeconds(2.5f);
			Application.LoadLevelAsync("GameOver");
		}
	}
}
