/// <summary>
/// Drives a walking enemy in the XY plane. Each frame Update sets a wandering horizontal speed and
/// adds gravity to curVel, then Move checks that motion against collideLayer with paired raycasts
/// from each side and single rays from the corners, moves the body up to any contact and zeroes the
/// blocked velocity axes. The cFlags contact bits that Move leaves behind are read in the next
/// Update through IsGrounded and the wall checks. OnHurt raises headScaleTarget, and LateUpdate
/// eases the head bone toward it; once the scale reaches headPopSize it spawns effects and a
/// corpse, submits kill stats and destroys the object. Start launches the DistanceCheck and
/// AmbientSounds coroutines.
/// </summary>
[System.Serializable]
public class GelfisScript : UnityEngine.MonoBehaviour
{
    public bool toRun = true;
    public bool isHuge = false;
    /// <summary>
    /// DistanceCheck disables this component while the player is at least this many units away.
    /// </summary>
    public int activeDistance = 25;
    /// <summary>
    /// As a mask, -1 has every bit set, so the raycasts test all layers.
    /// </summary>
    public UnityEngine.LayerMask collideLayer = -1;
    public float walkSpeed = 2;
    public float gravity = 15;
    public int health = 3;
    public UnityEngine.Transform corpse;
    /// <summary>
    /// Rays start this far inside the collider's edge, and the same amount is subtracted from hit
    /// distances. A body resting exactly on a surface therefore still registers the hit.
    /// </summary>
    public float leeway = 0.1f;
    /// <summary>
    /// Moves each pair of side rays inward from the corners of that side.
    /// </summary>
    public float sideLeeway = 0.05f;
    /// <summary>
    /// Update rescales curVel after Move so that its magnitude is capped at this value.
    /// </summary>
    public float maxSpeed = 10;
    public bool isRight = true;
    public UnityEngine.Vector3 curVel = UnityEngine.Vector3.zero;
    /// <summary>
    /// Only x is read, by Update's ledge probes at half this width on either side of the centre.
    /// </summary>
    public UnityEngine.Vector3 colliderSize = new UnityEngine.Vector3(1, 1, 1);
    /// <summary>
    /// Together with maxDirectionChangeTime, sets the random range for the length of each walking
    /// or pausing phase.
    /// </summary>
    public float minDirectionChangeTime = 1;
    public float maxDirectionChangeTime = 2.5f;
    public float headGrowSpeed = 2;
    /// <summary>
    /// This is the head scale at which the creature pops. OnHurt also uses it to size each hit's
    /// growth.
    /// </summary>
    public float headPopSize = 2;
    public UnityEngine.Transform popEffect;
    public bool burstOffset = true;
    public UnityEngine.Transform firefliesEffect;
    public GelfisSounds sounds;
    /// <summary>
    /// Holds -1, 0 or 1. A value of 0 means standing still.
    /// </summary>
    private int curDir;
    /// <summary>
    /// Advances at PI/2 per second and drives both the sine speed pulse and the end of the current
    /// phase.
    /// </summary>
    private float changeDirTimer;
    private float changeDirTime;
    private UnityEngine.Transform myTransform;
    /// <summary>
    /// Holds the contact bits set by Move. They are cleared at the start of each Move(true), so
    /// between calls they describe the last frame's contacts.
    /// </summary>
    private int cFlags;
    private UnityEngine.Collider coll;
    private UnityEngine.Transform headBone;
    private float headScaleFactor = 1;
    private float headScaleTarget = 1;
    private UnityEngine.Animation anim;
    private UnityEngine.Material mat;

    public virtual void Start()
    {
        // Reading .material gives this renderer its own material instance, so the colour and
        // _Power changes below affect only this creature.
        mat = ((UnityEngine.SkinnedMeshRenderer) (this.GetComponentInChildren(typeof(UnityEngine.SkinnedMeshRenderer)) as UnityEngine.SkinnedMeshRenderer)).material;
        anim = (this.GetComponentInChildren(typeof(UnityEngine.Animation)) as UnityEngine.Animation);
        // Pain1 runs on a higher layer and blends additively, so it plays over the current
        // animation instead of replacing it.
        anim["Pain1"].layer = 2;
        anim["Pain1"].blendMode = UnityEngine.AnimationBlendMode.Additive;
        myTransform = this.transform;
        coll = this.collider as UnityEngine.Collider;
        // This first phase length is not rounded to a multiple of PI, unlike the lengths Update
        // picks later.
        changeDirTime = UnityEngine.Mathf.Lerp(minDirectionChangeTime, maxDirectionChangeTime, UnityEngine.Random.value);
        // LateUpdate uses headBone every frame, so the model must contain this path.
        headBone = myTransform.Find("Gelfis/Armature/Root/Body/Head");
        StartCoroutine(AmbientSounds());
        StartCoroutine(DistanceCheck());
    }

    /// <summary>
    /// Returns the DIR_DOWN bit of cFlags. It is nonzero after Move found ground below the body or
    /// at a lower corner.
    /// </summary>
    public virtual int IsGrounded()
    {
        return cFlags & cm.DIR_DOWN;
    }

    /// <summary>
    /// With toCollide false, v stays zero and the position does not change. With it true, each
    /// blocked axis of v is zeroed before the final move.
    /// </summary>
    public virtual void Move(bool toCollide)
    {
        UnityEngine.Vector3 v = UnityEngine.Vector3.zero;
        if (toCollide)
        {
            v = curVel;
            // Grounded state is captured before cFlags is reset, so OnLand fires only on the frame
            // contact begins.
            var isGrounded = IsGrounded();
            cFlags = cm.DIR_NONE;
            UnityEngine.Collider e = this.collider as UnityEngine.Collider;
            UnityEngine.Vector3 size = e.bounds.extents;
            var r1 = new UnityEngine.Ray();
            var r2 = new UnityEngine.Ray();
            var ray = new UnityEngine.RaycastHit();
            var o = new UnityEngine.RaycastHit();
            var hit1 = false;
            var hit2 = false;
            // Ray length is 1.5 times this frame's travel, with a minimum of 1. At speed 10 and dt
            // 0.02 that is 0.3, raised to 1; at speed 100 it is 3.
            var distance = UnityEngine.Mathf.Clamp(v.magnitude*UnityEngine.Time.deltaTime*1.5f, 1, float.PositiveInfinity);
            // Ground is probed unless the body is rising, including when v.y is 0, so resting
            // bodies keep their contact.
            if (!(v.y > 0))
            {
                r1 = new UnityEngine.Ray(myTransform.position + new UnityEngine.Vector3(size.x-sideLeeway, -size.y + leeway, 0), -myTransform.up);
                r2 = new UnityEngine.Ray(myTransform.position + new UnityEngine.Vector3(- size.x+sideLeeway,-size.y + leeway, 0), -myTransform.up);
                hit1 =  UnityEngine.Physics.Raycast(r1, out ray, distance, collideLayer);
                hit2 =  UnityEngine.Physics.Raycast(r2, out o, distance, collideLayer);
                if (hit1 || hit2)
                {
                    // When both rays hit, the nearer one is used. The next two lines switch to the
                    // single ray that hit when only one did.
                    var dst =  UnityEngine.Mathf.Min(ray.distance, o.distance);
                    if (hit1 && !hit2) dst = ray.distance;
                    if (!hit1) 
                        if (hit2) dst = o.distance;
                    // dst is now the gap between the bottom edge and the surface.
                    dst -= leeway;
                    // The body snaps only if the gap is within this frame's vertical travel. For
                    // v.y -5 and dt 0.02 (0.1), a gap of 0.08 snaps down 0.08, while a gap of 0.5
                    // lets it keep falling. A negative gap, meaning overlap, lifts the body out.
                    if (!(dst > UnityEngine.Mathf.Abs(v.y*UnityEngine.Time.deltaTime)))
                    {
                        var newposy = myTransform.position.y - dst;
                        var newpos = myTransform.position;
                        newpos.y = newposy;
                        myTransform.position = newpos;
                        curVel.y = 0;
                        v.y = 0;
                        if (isGrounded == 0) this.SendMessage("OnLand", null, UnityEngine.SendMessageOptions.DontRequireReceiver);


                        cFlags = cFlags | cm.DIR_DOWN;
                    }
                }
            }
            // Ceiling check, mirroring the ground check. It runs unless the body is falling.
            if (!(v.y < 0))
            {
                r1 = new UnityEngine.Ray(myTransform.position + new UnityEngine.Vector3(size.x-sideLeeway, size.y-leeway, 0), myTransform.up);
                r2 = new UnityEngine.Ray(myTransform.position + new UnityEngine.Vector3(- size.x+sideLeeway,size.y-leeway, 0), myTransform.up);
                hit1 =  UnityEngine.Physics.Raycast(r1, out ray, distance, collideLayer);
                hit2 =  UnityEngine.Physics.Raycast(r2, out o, distance, collideLayer);
                if (hit1 || hit2)
                {
                    var dst =  UnityEngine.Mathf.Min(ray.distance, o.distance);
                    if (hit1 && !hit2) dst = ray.distance;
                    if (!hit1) 
                        if (hit2) dst = o.distance;
                    dst -= leeway;
                    if (!(dst > UnityEngine.Mathf.Abs(v.y*UnityEngine.Time.deltaTime)))
                    {
                        var newposy = myTransform.position.y + dst;
                        var newpos = myTransform.position;
                        newpos.y = newposy;
                        myTransform.position = newpos;
                        curVel.y = 0;
                        v.y = 0;

                        cFlags = cFlags | cm.DIR_UP;
                    }
                }
            }
            // Left wall check. It runs unless the body moves right, and the contact bit lets
            // Update turn away from the wall.
            if (!(v.x > 0))
            {
                r1 = new UnityEngine.Ray(myTransform.position + new UnityEngine.Vector3(-size.x + leeway, size.y-sideLeeway, 0), -myTransform.right);
                r2 = new UnityEngine.Ray(myTransform.position + new UnityEngine.Vector3(-size.x + leeway,-size.y + sideLeeway, 0), -myTransform.right);
                hit1 =  UnityEngine.Physics.Raycast(r1, out ray, distance, collideLayer);
                hit2 =  UnityEngine.Physics.Raycast(r2, out o, distance, collideLayer);
                if (hit1 || hit2)
                {
                    var dst =  UnityEngine.Mathf.Min(ray.distance, o.distance);
                    if (hit1 && !hit2) dst = ray.distance;
                    if (!hit1) 
                        if (hit2) dst = o.distance;
                    dst -= leeway;
                    if (!(dst > UnityEngine.Mathf.Abs(v.x*UnityEngine.Time.deltaTime)))
                    {
                        var newposx = myTransform.position.x - dst;
                        var newpos = myTransform.position;
                        newpos.x = newposx;
                        myTransform.position = newpos;
                        curVel.x = 0;
                        v.x = 0;

                        cFlags = cFlags | cm.DIR_LEFT;
                    }
                }
            }
            // Right wall check. It runs unless the body moves left.
            if (!(v.x < 0))
            {
                r1 = new UnityEngine.Ray(myTransform.position + new UnityEngine.Vector3(size.x - leeway, size.y-sideLeeway, 0), myTransform.right);
                r2 = new UnityEngine.Ray(myTransform.position + new UnityEngine.Vector3(size.x - leeway,-size.y + sideLeeway, 0), myTransform.right);
                hit1 =  UnityEngine.Physics.Raycast(r1, out ray, distance, collideLayer);
                hit2 =  UnityEngine.Physics.Raycast(r2, out o, distance, collideLayer);
                if (hit1 || hit2)
                {
                    var dst =  UnityEngine.Mathf.Min(ray.distance, o.distance);
                    if (hit1 && !hit2) dst = ray.distance;
                    if (!hit1) 
                        if (hit2) dst = o.distance;
                    dst -= leeway;
                    if (!(dst > UnityEngine.Mathf.Abs(v.x*UnityEngine.Time.deltaTime)))
                    {
                        var newposx = myTransform.position.x + dst;
                        var newpos = myTransform.position;
                        newpos.x = newposx;
                        myTransform.position = newpos;
                        curVel.x = 0;
                        v.x = 0;

                        cFlags = cFlags | cm.DIR_RIGHT;
                    }
                }
            }
            // The corner rays run along v itself and only when both axes are still nonzero after
            // the side checks. They catch obstacles that diagonal motion would hit between the
            // side rays.
            if (!(v.x <= 0) && !(v.y <= 0))
            {
                r1 = new UnityEngine.Ray(myTransform.position + new UnityEngine.Vector3(size.x - leeway, size.y - leeway, 0), v);
                hit1 =  UnityEngine.Physics.Raycast(r1, out ray, distance, collideLayer);
                if (hit1)
                {
                    var dst = ray.distance - leeway;
                    // On a hit within this frame's travel, the body shifts dst along each axis
                    // toward the corner and both velocity axes are zeroed.
                    if (!(dst > UnityEngine.Mathf.Abs(v.magnitude*UnityEngine.Time.deltaTime)))
                    {
                        var newposx = myTransform.position.x + dst;
                        var newpos = myTransform.position;
                        newpos.x = newposx;
                        myTransform.position = newpos;
                        var newposy = myTransform.position.y + dst;
                        newpos = myTransform.position;
                        newpos.y = newposy;
                        myTransform.position = newpos;
                        curVel.x = 0;
                        v.x = 0;
                        curVel.y = 0;
                        v.y = 0;
                        cFlags = cFlags | cm.DIR_RIGHT | cm.DIR_UP;
                    }
                }
            }
            if (!(v.x >= 0) && !(v.y <= 0))
            {
                r1 = new UnityEngine.Ray(myTransform.position + new UnityEngine.Vector3(-size.x + leeway, size.y - leeway, 0), v);
                hit1 =  UnityEngine.Physics.Raycast(r1, out ray, distance, collideLayer);
                if (hit1)
                {
                    var dst = ray.distance - leeway;
                    if (!(dst > UnityEngine.Mathf.Abs(v.magnitude*UnityEngine.Time.deltaTime)))
                    {
                        var newposx = myTransform.position.x - dst;
                        var newpos = myTransform.position;
                        newpos.x = newposx;
                        myTransform.position = newpos;
                        var newposy = myTransform.position.y + dst;
                        newpos = myTransform.position;
                        newpos.y = newposy;
                        myTransform.position = newpos;
                        curVel.x = 0;
                        v.x = 0;
                        curVel.y = 0;
                        v.y = 0;
                        cFlags = cFlags | cm.DIR_LEFT | cm.DIR_UP;
                    }
                }
            }
            if (!(v.x <= 0) && !(v.y >= 0))
            {
                r1 = new UnityEngine.Ray(myTransform.position + new UnityEngine.Vector3(size.x - leeway, -size.y + leeway, 0), v);
                hit1 =  UnityEngine.Physics.Raycast(r1, out ray, distance, collideLayer);
                if (hit1)
                {
                    var dst = ray.distance - leeway;
                    if (!(dst > UnityEngine.Mathf.Abs(v.magnitude*UnityEngine.Time.deltaTime)))
                    {
                        var newposx = myTransform.position.x + dst;
                        var newpos = myTransform.position;
                        newpos.x = newposx;
                        myTransform.position = newpos;
                        var newposy = myTransform.position.y - dst;
                        newpos = myTransform.position;
                        newpos.y = newposy;
                        myTransform.position = newpos;
                        curVel.x = 0;
                        v.x = 0;
                        curVel.y = 0;
                        v.y = 0;
                        cFlags = cFlags | cm.DIR_RIGHT | cm.DIR_DOWN;
                        // A landing on a lower corner also counts as touching ground for OnLand.
                        if (isGrounded == 0) this.SendMessage("OnLand", null, UnityEngine.SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
            if (!(v.x >= 0) && !(v.y >= 0))
            {
                r1 = new UnityEngine.Ray(myTransform.position + new UnityEngine.Vector3(-size.x + leeway, -size.y + leeway, 0), v);
                hit1 =  UnityEngine.Physics.Raycast(r1, out ray, distance, collideLayer);
                if (hit1)
                {
                    var dst = ray.distance - leeway;
                    if (!(dst > UnityEngine.Mathf.Abs(v.magnitude*UnityEngine.Time.deltaTime)))
                    {
                        var newposx = myTransform.position.x - dst;
                        var newpos = myTransform.position;
                        newpos.x = newposx;
                        myTransform.position = newpos;
                        var newposy = myTransform.position.y - dst;
                        newpos = myTransform.position;
                        newpos.y = newposy;
                        myTransform.position = newpos;
                        curVel.x = 0;
                        v.x = 0;
                        curVel.y = 0;
                        v.y = 0;
                        cFlags = cFlags | cm.DIR_LEFT | cm.DIR_DOWN;
                        if (isGrounded == 0) this.SendMessage("OnLand", null, UnityEngine.SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
        }
        // Whatever velocity remains is applied, so zeroed axes stay where they were snapped.
        myTransform.position = myTransform.position + v*UnityEngine.Time.deltaTime;
    }

    public virtual System.Collections.IEnumerator DistanceCheck()
    {
        while(true)
        {
            if (cm.playerObject)
            {
                // The component is disabled first and re-enabled only when the player is within
                // range and toRun is set. With no player object, enabled is left unchanged.
                // Disabling stops Update and LateUpdate but not this coroutine.
                this.enabled = false;
                if (!( UnityEngine.Vector3.Distance(cm.playerObject.transform.position, this.transform.position) >= activeDistance)) this.enabled = toRun ? true : false;
            }
            // A random 0.5 to 1.5 second wait spreads these checks across creatures.
            yield return new UnityEngine.WaitForSeconds(UnityEngine.Random.value + 0.5f);
        }
    }

    public virtual void Update()
    {
        if (toRun)
        {
            // Walking logic runs only on the ground. In the air, the horizontal velocity is kept
            // as it was.
            if (IsGrounded() != 0)
            {
                // |sin| pulses the speed, which is 0 at multiples of PI and walkSpeed at PI/2.
                // With the timer advancing PI/2 per second, each step lasts 2 seconds.
                curVel.x = UnityEngine.Mathf.Abs(UnityEngine.Mathf.Sin(changeDirTimer))*curDir*walkSpeed;
                changeDirTimer = changeDirTimer + UnityEngine.Time.deltaTime*UnityEngine.Mathf.PI/2;
                if (!(changeDirTimer < changeDirTime))
                {
                    // Phases alternate: a walk is followed by a pause, and a pause by a walk in a
                    // random direction.
                    if (curDir != 0) curDir = 0;
                    else
                    {
                        curDir =  UnityEngine.Random.value <= 0.5f ? -1 : 1;
                        // A wall contact overrides the random choice and heads away from that
                        // wall.
                        if ((cFlags & cm.DIR_LEFT) != 0) curDir = 1;
                        else if ((cFlags & cm.DIR_RIGHT) != 0) curDir = -1;
                    }
                    // The length is rounded up to a multiple of PI, so a phase ends when the speed
                    // pulse is 0. With the defaults, Lerp gives 1 to 2.5, and ceil(x/PI) is 1, so
                    // every phase is PI, which is 2 seconds.
                    changeDirTime =  UnityEngine.Mathf.Ceil(UnityEngine.Mathf.Lerp(minDirectionChangeTime, maxDirectionChangeTime, UnityEngine.Random.value)/UnityEngine.Mathf.PI)*UnityEngine.Mathf.PI;
                    changeDirTimer = 0;
                }
                // Ledge probe: a ray 1 unit down from half the width ahead, at centre height. If
                // it finds no ground, the creature stops instead of walking off the edge.
                if (curDir > 0)
                {
                    var r = new UnityEngine.Ray(new UnityEngine.Vector3(myTransform.position.x + colliderSize.x/2, myTransform.position.y, 0), new UnityEngine.Vector3(0, -1, 0));
                    var hit = new UnityEngine.RaycastHit();
                    if (!(UnityEngine.Physics.Raycast(r, out hit, 1, collideLayer)))
                    {
                        curDir = 0;
                        curVel.x = 0;
                    }
                }
                else if (curDir < 0)
                {
                    var r = new UnityEngine.Ray(new UnityEngine.Vector3(myTransform.position.x - colliderSize.x/2, myTransform.position.y, 0), new UnityEngine.Vector3(0, -1, 0));
                    var hit = new UnityEngine.RaycastHit();
                    if (!(UnityEngine.Physics.Raycast(r, out hit, 1, collideLayer)))
                    {
                        curDir = 0;
                        curVel.x = 0;
                    }
                }

            }
            curVel.y = curVel.y - gravity*UnityEngine.Time.deltaTime;
            Move(true);
            // The cap applies after Move, so it takes effect next frame. For example, (8,-8) with
            // magnitude 11.3 scales to about (7.07,-7.07).
            if (!(curVel.magnitude <= maxSpeed)) curVel = curVel*maxSpeed/curVel.magnitude;
        }
    }

    public virtual void LateUpdate()
    {
        // Eases toward target + 0.1 so the factor can pass the target; a plain Lerp would only
        // approach it. With headPopSize 2 and health 3, three unit hits raise the target to 2, the
        // factor heads for 2.1 and crosses 2.
        headScaleFactor =  UnityEngine.Mathf.Lerp(headScaleFactor, headScaleTarget+0.1f, UnityEngine.Time.deltaTime*headGrowSpeed);
        headBone.localScale = new UnityEngine.Vector3(1, 1, 1)*headScaleFactor;
        mat.SetFloat("_Power", headScaleFactor);
        if (!(headScaleFactor < headPopSize))
        {
             // The pop effect spawns 0.3 units (scaled by height) above the head, and 1 unit
             // toward -z when burstOffset is set.
             UnityEngine.Object.Instantiate(popEffect, headBone.position + new UnityEngine.Vector3(0, 0.3f*myTransform.localScale.y, burstOffset ? -1 : 0), UnityEngine.Quaternion.identity);
            if (firefliesEffect)  UnityEngine.Object.Instantiate(firefliesEffect, headBone.position, firefliesEffect.rotation);
            // The corpse is spawned slightly lower, with this creature's rotation and scale.
            var c = UnityEngine.Object.Instantiate(corpse, myTransform.position + new UnityEngine.Vector3(0, -0.3f, 0), myTransform.rotation) as UnityEngine.Transform;
            c.localScale = myTransform.localScale;
            // Every pop counts toward MonstersKilled. A per-kind stat is added only when the
            // object's name starts with one of these prefixes.
            Kongregate.SubmitStat("MonstersKilled", 1);
                    if (myTransform.name.StartsWith("Gelfis")) Kongregate.SubmitStat("GelfisKilled", 1);
                    else if (myTransform.name.StartsWith("Gelfizz")) Kongregate.SubmitStat("GelfizzKilled", 1);
                    else if (myTransform.name.StartsWith("Gelfoom")) Kongregate.SubmitStat("GelfoomKilled", 1);
                    else if (myTransform.name.StartsWith("Gigelfis")) Kongregate.SubmitStat("GigelfisKilled", 1);
                    else if (myTransform.name.StartsWith("BabyGelfis")) Kongregate.SubmitStat("BabyGelfisKilled", 1);
             // Destroying the object ends LateUpdate and both coroutines.
             UnityEngine.Object.Destroy(this.gameObject);
        }
    }

    public virtual System.Collections.IEnumerator OnHurt(UnityScript.Lang.Array args)
    {
        // args[0] is the damage. Each unit adds (headPopSize - 1) / health, so health units of
        // damage take the target from 1 to headPopSize. With 2 and 3, that is 1/3 per unit.
        headScaleTarget = headScaleTarget + (headPopSize - 1)/health* System.Convert.ToSingle(args[0]);
        PlaySound(sounds.painSounds[UnityEngine.Random.Range(0, sounds.painSounds.Length)], UnityEngine.Random.Range(0.9f, 1.1f) * (isHuge ? 0.6f : 1), 1);
        // Calling Stop before Play restarts Pain1 from the start on repeated hits.
        anim.Stop("Pain1");
        anim.Play("Pain1");
        // The grey flash lasts 0.1 seconds when this runs as a coroutine, then the colour resets
        // to black.
        mat.SetColor("_AddColor", UnityEngine.Color.grey);
        yield return new UnityEngine.WaitForSeconds(0.1f);
        mat.SetColor("_AddColor", UnityEngine.Color.black);
    }

    public virtual void OnHitPlayer(UnityEngine.Transform player)
    {
        // Mathf.Sign gives 1 at 0, so this faces away from the player, or right when the two are
        // aligned.
        curDir = (int) UnityEngine.Mathf.Sign(myTransform.position.x - player.position.x);
        // A short phase follows. The timer reaches 0.5 after about 0.32 seconds, then the nonzero
        // curDir switches to a pause.
        changeDirTime = 0.5f;
        changeDirTimer = 0;
    }

    public virtual System.Collections.IEnumerator AmbientSounds()
    {
        while(true)
        {
            // The integer overload of Random.Range excludes the maximum, so the wait is 3 to 6
            // whole seconds.
            yield return new UnityEngine.WaitForSeconds(UnityEngine.Random.Range(3, 7));
            // Idle sounds play only while DistanceCheck keeps the component enabled.
            if (this.enabled) PlaySound(sounds.idleSounds[UnityEngine.Random.Range(0, sounds.idleSounds.Length)], UnityEngine.Random.Range(0.9f, 1.1f) * (isHuge ? 0.6f : 1), 0.7f);
        }
    }

    /// <summary>
    /// Each call adds its own AudioSource, so sounds can overlap. The source is removed after
    /// clip.length / pitch, the playback time at that pitch; at pitch 0.6 a 1-second clip lasts
    /// about 1.67 seconds.
    /// </summary>
    public virtual void PlaySound(UnityEngine.AudioClip clip, float pitch, float volume)
    {
        var audioObj = this.gameObject.AddComponent(typeof(UnityEngine.AudioSource)) as UnityEngine.AudioSource;
        audioObj.volume = volume;
        audioObj.clip = clip;
        audioObj.pitch = pitch;
        audioObj.rolloffMode = UnityEngine.AudioRolloffMode.Linear;
        audioObj.maxDistance = 25;
        audioObj.Play();
        UnityEngine.Object.Destroy(audioObj, clip.length/pitch);
    }

    public virtual void Main()
    {
    }
}
