/*
 * Exercises the player robot on one seed-7 generated level that RobotLevel builds once and clears
 * of creatures, hazards and fuel cells. xUnit makes a new RobotTests for each test, so its
 * constructor releases input, leaves ball mode, restores health and stands the robot on the
 * landing site each time. Helpers place the robot, wait on conditions, build solid blocks and fuel
 * cells and send hurt messages. Tests that change static state set it back at their end, and
 * RobotLastLifeTests opens its own session because it ends the game.
 */
using System;
using System.Linq;
using System.Reflection;
using Array = UnityScript.Lang.Array;
using UnityEngine;
using Xunit;

// One generated level for the robot's tests; each test starts with the robot standing still on the landing site.
public class RobotLevel
{
	/// <summary>
	/// Built once and shared by every RobotTests test; the constructor below edits the level only
	/// after these 330 frames.
	/// </summary>
	public readonly Session Session = new Session("Generator", seed: 7).Do("wait 330");

	// A calm level: no creatures, hazards or fuel cell about, and the ship (whose trigger takes in
	// a carried fuel cell) lifted away.
	public RobotLevel()
	{
		// A DamageTrigger that has a parent takes its parent object with it; every other found
		// component takes only its own object.
		foreach (System.Type kind in new[] { typeof(GelfisScript), typeof(MollumeScript), typeof(Laser), typeof(DamageTrigger), typeof(FuelCell) })
			foreach (Component c in UnityEngine.Object.FindObjectsOfType(kind)) UnityEngine.Object.Destroy(c.transform.root == c.transform.parent?.root && c is DamageTrigger ? c.transform.parent.gameObject : c.gameObject);
		Session.Find<Spaceship>().transform.position += new Vector3(0, 50, 0);
		// Destroy takes effect at the end of a frame, so one frame passes before any test runs.
		Session.Do("wait 1");
	}
}

public class RobotTests : IClassFixture<RobotLevel>
{
	/// <summary>
	/// Layer mask for layer 11, the layer Block also puts its walls on; casts with it see only that
	/// layer.
	/// </summary>
	const int Tiles = 1 << 11;
	readonly Session s;
	readonly Player p;
	readonly Transform t;

	public RobotTests(RobotLevel level)
	{
		s = level.Session;
		p = Session.Find<Player>();
		t = p.transform;
		// Input left held by an earlier test in the shared session is released first, with a frame
		// for the release to apply.
		s.Do("up Jump", "up Fire1", "up Fire2", "up Fire3", "axis Horizontal 0", "axis Vertical 0", "wait 1");
		if (p.ballMode) Unball();
		p.curHealth = p.maxHealth;
		Stand(0);
	}

	void Unball()
	{
		p.ExitBall();
		t.eulerAngles = Vector3.zero;
	}

	// The robot on the ground dx columns from the landing point.
	void Stand(float dx)
	{
		// Casts down up to 20 units from the respawn point shifted dx columns, seeing only the
		// Tiles layer.
		Physics.Raycast(new Ray(p.respawnPoint + new Vector3(dx, 0, 0), Vector3.down), out RaycastHit ground, 20, Tiles);
		p.curVel = Vector3.zero;
		// The centre goes 0.36 above the hit point, just over half the robot box's 0.7 height;
		// curVel is zeroed first so leftover speed cannot carry the robot off.
		t.position = ground.point + new Vector3(0, 0.36f, 0);
		s.Do("wait 5");
	}

	// Runs frames until the condition holds (at most max); returns how many it took.
	int Until(Func<bool> done, int max = 600)
	{
		int n = 0;
		while (!done() && n++ < max) s.Do("wait 1");
		return n;
	}

	// A wall on the tiles' layer, solid to the robot (not a tile: nothing drills at it).
	static GameObject Block(Vector3 at, Vector3 size)
	{
		var block = new GameObject("Block", typeof(BoxCollider)) { layer = 11 };
		block.transform.position = at;
		block.GetComponent<BoxCollider>().size = size;
		return block;
	}

	// Stands the robot over an untouched column of two breakable tiles right of the landing site; returns the top one.
	Tile OverBreakable()
	{
		// Tries columns 3 to 15 right of the landing point, nearest first.
		for (int dx = 3; dx < 16; dx++)
		{
			Vector3 top = new Vector3(p.respawnPoint.x + dx, t.position.y, 0);
			// Both one-unit casts, from the robot's height and one unit lower, must hit
			// BreakableTile colliders, and the top hit must lie within 0.4 below the robot's
			// centre, near foot level, which rules out a column already dug down.
			if (Physics.Raycast(new Ray(top, Vector3.down), out RaycastHit a, 1, Tiles) && Physics.Raycast(new Ray(top + Vector3.down, Vector3.down), out RaycastHit b, 1, Tiles)
				&& a.collider.CompareTag("BreakableTile") && b.collider.CompareTag("BreakableTile") && a.point.y > t.position.y - 0.4f)
			{
				// Long enough for the interval after an earlier dig to pass.
				Stand(dx);
				s.Do("wait 30");
				return a.collider.GetComponent<Tile>();
			}
		}
		throw new InvalidOperationException("no breakable column near the landing site");
	}

	// A designer-style fuel cell that does not count down.
	static GameObject Cell(Vector3 at)
	{
		var cell = new GameObject("FuelCell", typeof(Rigidbody), typeof(SphereCollider), typeof(AudioSource), typeof(AudioSource), typeof(AudioSource), typeof(FuelCell)) { tag = "Fuel" };
		cell.transform.position = at;
		cell.transform.localScale = Vector3.one * 0.4f;
		cell.GetComponent<FuelCell>().canExplode = false;
		return cell;
	}

	void Hurt(int damage, string by = "Gelfis(Clone)", float knockBack = 0)
	{
		var source = new GameObject(by).transform;
		source.position = t.position + Vector3.right;
		// The payload is damage, knock-back and source in that order; the source stands one unit
		// right of the robot, so knock-back pushes it left.
		p.SendMessage("OnHurt", new Array(damage, knockBack, source));
	}

	AudioSource[] Sounds { get { return p.GetComponents(typeof(AudioSource)).Cast<AudioSource>().ToArray(); } }
	Animation Anim { get { return t.Find("SphereSuit").animation; } }
	Renderer Body { get { return t.Find("SphereSuit/Armature/Root").renderer; } }

	// Walking, jumping, jetting and contacts.
	[Fact]
	public void TheRobotWalksToACliffDrillsAtItInVainJumpsAndJets()
	{
		// The left cliff's rock column stands at the surface's left end, one tile wide.
		float cliff = Session.All<Transform>().Single(c => c.name == "LeftCliff(Clone)").position.x + 3.5f;
		Stand(cliff + 3 - p.respawnPoint.x);
		s.Do("axis Horizontal -1", "wait 90");
		// The column's face lies 0.5 right of cliff and the robot's half-width is 0.4, so the
		// robot stops flush at cliff + 0.9.
		Assert.Equal(cliff + 0.9f, t.position.x, 3);
		Assert.Equal(0f, p.curVel.x);
		int errors = s.Matching("error").Count();
		// Drilling into the rock makes no drill block, no movement and no new error lines.
		s.Do("down Fire2", "wait 30", "up Fire2");
		Assert.Null(p.drillBlock);
		Assert.Equal(cliff + 0.9f, t.position.x, 3);
		Assert.Equal(errors, s.Matching("error").Count());
		float ground = t.position.y;
		s.Do("axis Horizontal 0", "down Jump", "wait 10");
		Assert.True(t.position.y > ground + 0.5f);
		Assert.False(p.isJetting);
		// The first press only jumped; releasing and pressing Jump again in the air starts the
		// jet.
		s.Do("up Jump", "wait 1", "down Jump", "wait 20");
		Assert.True(p.isJetting);
		Assert.True(p.curVel.y > 0);
		s.Do("up Jump");
		Until(() => p.IsGrounded() != 0);
		Assert.Equal(ground, t.position.y, 3);
	}

	// A block just off a side or a corner of the robot's box (0.8 x 0.7) in the sky, or a little further; the robot moves at it at walking speed.
	[Theory]
	[InlineData(1, 0, 0.01f)]
	[InlineData(-1, -1, 0.01f)]
	[InlineData(0, -1, 0.2f)]
	public void ContactsSnapWithinAFramesTravelOnASideOrCorner(int dx, int dy, float gap)
	{
		var at = new Vector3(t.position.x, 40, 0);
		// 0.9 and 0.85 are the robot box's half-sizes 0.4 and 0.35 plus the unit block's half-size
		// 0.5, so gap is the clear space between their faces.
		GameObject block = Block(at + new Vector3(dx * (0.9f + gap), dy * (0.85f + gap), 0), Vector3.one);
		t.position = at;
		p.curVel = new Vector3(dx * 3, dy * 3, 0);
		s.Do("wait 1");
		// At speed 3 and 60 steps a second, one frame covers 0.05, so the 0.01 gaps snap and the
		// 0.2 gap does not.
		bool snaps = gap < 0.05f;
		if (dx != 0) Assert.Equal(snaps, p.curVel.x == 0);
		if (dy != 0) Assert.Equal(snaps, p.curVel.y == 0);
		// Only a snap from below grounds the robot.
		Assert.Equal(snaps && dy < 0, p.IsGrounded() != 0);
		// A side contact leaves the robot flush with the face; a corner moves it along both axes by the diagonal probe's gap.
		if (snaps && (dx == 0 || dy == 0)) Assert.Equal(gap, Vector3.Dot(t.position - at, new Vector3(dx, dy, 0)), 2);
		UnityEngine.Object.Destroy(block);
	}

	[Fact]
	public void TheJetBurstsOncePerAirtime()
	{
		for (int landing = 0; landing < 2; landing++)
		{
			// Jump, release, wait five frames, press again: the second press in the air jets with
			// jetInitialBurst as its vertical speed.
			s.Do("down Jump", "wait 1", "up Jump", "wait 5", "down Jump", "wait 1");
			Assert.True(p.isJetting);
			Assert.Equal(p.jetInitialBurst, p.curVel.y, 3);
			s.Do("up Jump", "wait 30");
			float vy = p.curVel.y;
			// A further press in the same airtime adds no burst; the speed only drops by one step
			// of jumpHeldGravity at 60 steps a second.
			s.Do("down Jump", "wait 1", "up Jump");
			Assert.Equal(vy - p.jumpHeldGravity / 60, p.curVel.y, 3);
			// Landing arms the burst again.
			Stand(0);
		}
	}

	// Drilling.
	[Fact]
	public void Fire2WithDownDigsTheTileBelow()
	{
		Tile tile = OverBreakable();
		int stats = s.Matching("BlocksDrilled").Count();
		// Tiles within 1.1 are the neighbours one unit away, not the diagonals at about 1.41;
		// their obscured directions and vertex colours are recorded before the dig.
		var sides = Session.All<Tile>().Where(n => n != tile && Vector3.Distance(n.transform.position, tile.transform.position) < 1.1f)
			.Select(n => (n, n.obscuredDirections, n.GetComponent<MeshFilter>().mesh.colors)).ToList();
		// Down wins over a side held with it.
		s.Do("axis Horizontal 1", "axis Vertical -1", "down Fire2", "wait 2");
		Assert.Same(tile.gameObject, p.drillBlock);
		Assert.Equal(CaveManager.DIR_DOWN, p.lastDrillDir);
		Assert.Contains(Sounds, a => a.clip && a.clip.name == "digStart");
		Until(() => !p.drillBlock);
		Assert.Null(tile.collider);
		// The robot has dropped into the hole the tile left.
		Assert.True(t.position.y < tile.transform.position.y + 0.5f);
		Assert.Equal(stats + 1, s.Matching("BlocksDrilled 1").Count());
		// Held on, the next dig, into the tile below, waits out the interval.
		Assert.InRange(Until(() => p.drillBlock), 29, 31);
		Assert.True(p.drillBlock.transform.position.y < tile.transform.position.y - 0.5f);
		Until(() => !p.drillBlock);
		// The side neighbours no longer count the dug side as obscured; those it shaded change colour.
		Assert.NotEmpty(sides);
		Assert.All(sides, x => Assert.NotEqual(x.obscuredDirections, x.n.obscuredDirections));
		Assert.Contains(sides, x => !x.colors.SequenceEqual(x.n.GetComponent<MeshFilter>().mesh.colors));
	}

	// Shooting.
	[Fact]
	public void ReleasingFire1FiresAShotThatHurtsWhatItHits()
	{
		p.isRight = true;
		// A target four units ahead on the Tiles layer, recording each hurt it receives.
		var target = Block(t.position + new Vector3(4, 0, 0), Vector3.one).AddComponent<HurtRecorder>();
		s.Do("down Fire1", "wait 10");
		Assert.True(p.isCharging);
		// Released after 10 frames, the charge fires the plain Shot, unlike the 100-frame hold
		// further down that fires ChargedShot.
		s.Do("up Fire1", "wait 1");
		var shot = Session.Find<ShotScript>();
		Transform st = shot.transform;
		Assert.Equal("Shot(Clone)", shot.name);
		// Its first fixed step comes after Start, within the next three frames.
		s.Do("wait 3");
		Assert.Equal(shot.shotSpeed, shot.rigidbody.velocity.x, 3);
		s.Do("wait 20");
		Assert.False(shot);
		// The recorded payload is damage 1, knock-back 0 and the shot's transform, kept in st
		// because the shot is destroyed on impact.
		Assert.Equal(new object[] { 1f, 0, st }, target.hits.Single().ToBuiltin(typeof(object)));
		Assert.NotNull(GameObject.Find("ShotImpact(Clone)"));
		UnityEngine.Object.Destroy(target.gameObject);
	}

	[Fact]
	public void AShotSteppingOverAThinTargetStillHurtsIt()
	{
		// Spawned from the player's shot prefab three units above the robot, facing right, with
		// its speed raised before any frame passes.
		var shot = ((GameObject)UnityEngine.Object.Instantiate(p.shot, t.position + new Vector3(0, 3, 0), Quaternion.LookRotation(Vector3.right))).GetComponent<ShotScript>();
		shot.shotSpeed = 60;
		s.Do("wait 3");
		// Midway between two of its steps, 1.2 apart: the sweep back along the step finds it.
		var target = Block(shot.transform.position + new Vector3(1.8f, 0, 0), new Vector3(0.05f, 1, 1)).AddComponent<HurtRecorder>();
		Transform st = shot.transform;
		s.Do("wait 10");
		Assert.False(shot);
		Assert.Equal(new object[] { 1f, 0, st }, target.hits.Single().ToBuiltin(typeof(object)));
		UnityEngine.Object.Destroy(target.gameObject);
	}

	[Fact]
	public void AFullChargeFiresTheChargedShotAimedByVerticalInput()
	{
		s.Do("down Fire1", "axis Vertical 1", "wait 100");
		Assert.NotNull(GameObject.Find("FullyChargedEffect(Clone)"));
		s.Do("up Fire1", "wait 1");
		var shot = Session.Find<ShotScript>();
		Assert.Equal("ChargedShot(Clone)", shot.name);
		// A unit (1, 1, 0) aim has a y of about 0.707.
		Assert.Equal(new Vector3(1, 1, 0).normalized.y, shot.transform.forward.y, 3);
		// Into the open sky: gone after its two-second lifetime.
		s.Do("wait 100");
		// Still alive after 101 frames and gone by 126, bracketing a two-second lifetime at 60
		// steps a second.
		Assert.True(shot);
		s.Do("wait 25");
		Assert.False(shot);
	}

	// Ball mode.
	[Fact]
	public void Fire3RollsIntoABallAndBack()
	{
		// Starts 1.5 left of the landing point to leave room to roll right.
		Stand(-1.5f);
		s.Do("axis Horizontal 1", "wait 20", "down Fire3", "wait 1", "up Fire3", "axis Horizontal 0");
		Assert.True(p.ballMode);
		Assert.False(p.rigidbody.isKinematic);
		// The ball is now a physics body and keeps more than walking speed from the run.
		Assert.True(p.rigidbody.velocity.x > p.walkSpeed);
		var ball = p.GetComponent<SphereCollider>();
		s.Do("wait 20");
		Assert.Equal(0.3f, ball.radius, 3);
		s.Do("down Fire3", "wait 1", "up Fire3");
		Assert.True(Anim.IsPlaying("BallToRobot"));
		s.Do("wait 60");
		Assert.False(p.ballMode);
		Assert.False(ball);
		Assert.True(p.rigidbody.isKinematic);
		// The ball's sphere collider is gone and the standing 0.8 x 0.7 box is back.
		Assert.Equal(new Vector3(0.8f, 0.7f, 0.8f), p.GetComponent<BoxCollider>().size);
		Assert.NotEqual(0, p.IsGrounded());
	}

	[Fact]
	public void TheBallStandsUpInTheAirWhenNothingIsBelow()
	{
		// Balls up 20 frames into a jump, then asks to stand 2 frames after letting go of Jump,
		// still in the air.
		s.Do("down Jump", "wait 20", "down Fire3", "wait 1", "up Fire3", "up Jump", "wait 2", "down Fire3", "wait 1", "up Fire3");
		Assert.True(Anim.IsPlaying("BallToRobotAir"));
		s.Do("wait 12");
		Assert.False(p.ballMode);
		Assert.Equal(0, p.IsGrounded());
		Assert.True(p.curVel.y <= 0);
	}

	// Carrying.
	[Fact]
	public void TouchingAFuelCellPutsItInTheClawAndReleasingFire1ThrowsIt()
	{
		GameObject cell = Cell(t.position + new Vector3(1.5f, 0.3f, 0));
		s.Do("wait 10", "axis Horizontal 1", "wait 30", "axis Horizontal 0", "wait 5");
		Assert.Same(cell.transform, p.heldObject);
		Assert.True(cell.rigidbody.isKinematic);
		// The claw holds the cell 0.6 ahead of the robot's centre.
		Assert.Equal(t.position.x + 0.6f, cell.transform.position.x, 3);
		s.Do("down Fire1", "wait 2", "up Fire1", "wait 1");
		Assert.Null(p.heldObject);
		Assert.False(cell.rigidbody.isKinematic);
		// Releasing Fire1 while holding throws the cell faster than throwVelocity.x and fires no
		// shot.
		Assert.True(cell.rigidbody.velocity.x > p.throwVelocity.x);
		Assert.Null(Session.Find<ShotScript>());
		UnityEngine.Object.Destroy(cell);
		// A pick-up sets the escape flag in the shared session, so it is cleared here.
		LevelData.escaping = false;
	}

	[Fact]
	public void PickUpsWaitOutTheCooldownAndNeverGoIntoTheBall()
	{
		GameObject cell = Cell(t.position + new Vector3(0, 3, 0));
		s.Do("wait 30");
		// OnPickUp is sent directly; the 30 frames let any cooldown from an earlier test run out.
		p.SendMessage("OnPickUp", cell.transform);
		Assert.Same(cell.transform, p.heldObject);
		s.Do("down Fire1", "wait 1", "up Fire1", "wait 1");
		// Straight after a throw the pick-up is refused.
		p.SendMessage("OnPickUp", cell.transform);
		Assert.Null(p.heldObject);
		s.Do("wait 30", "down Fire3", "wait 1", "up Fire3");
		// After the cooldown but in ball mode it is still refused; out of the ball it succeeds.
		p.SendMessage("OnPickUp", cell.transform);
		Assert.Null(p.heldObject);
		p.ExitBall();
		p.SendMessage("OnPickUp", cell.transform);
		Assert.Same(cell.transform, p.heldObject);
		UnityEngine.Object.Destroy(cell);
		LevelData.escaping = false;
	}

	// Damage, lives and respawn.
	[Fact]
	public void AHitCostsHealthKnocksBackAndBlinks()
	{
		// Two damage with knock-back 5 from a source to the right.
		Hurt(2, knockBack: 5);
		Assert.Equal(p.maxHealth - 2, p.curHealth);
		Assert.True(p.curVel.x < 0);
		int hidden = 0;
		// Counts the frames with the body hidden over 110 frames; the blink hides it for only part
		// of them.
		for (int i = 0; i < 110; i++) { s.Do("wait 1"); hidden += Body.enabled ? 0 : 1; }
		Assert.InRange(hidden, 20, 80);
		s.Do("wait 15");
		Assert.True(Body.enabled);
	}

	[Fact]
	public void HitsWithinTwoSecondsOfTheLastAreIgnored()
	{
		Hurt(1);
		Hurt(1);
		Assert.Equal(p.maxHealth - 1, p.curHealth);
		// 110 frames after the first hit is still inside the two-second window, and 125 frames is
		// past it.
		s.Do("wait 110");
		Hurt(1);
		Assert.Equal(p.maxHealth - 1, p.curHealth);
		s.Do("wait 15");
		Hurt(1);
		Assert.Equal(p.maxHealth - 2, p.curHealth);
		// Waits out the window opened by the last hit, since the constructor restores only health.
		s.Do("wait 125");
	}

	[Fact]
	public void ALostLifeRespawnsTheRobotAtTheLandingPointAndDropsTheCellItHeld()
	{
		// The robot stands against the right cliff, carrying a cell.
		float cliff = Session.All<Transform>().Single(c => c.name == "RightCliff(Clone)").position.x + 0.5f;
		Stand(cliff - 0.9f - p.respawnPoint.x);
		// Ground height under the feet, 0.36 below the robot's centre.
		float ground = t.position.y - 0.36f;
		GameObject cell = Cell(t.position + new Vector3(0, 3, 0));
		s.Do("wait 30");
		p.SendMessage("OnPickUp", cell.transform);
		Assert.Same(cell.transform, p.heldObject);
		// Three lives, so the death leaves 2.
		PersistentData.lives = 3;
		s.Do("wait 1");
		// Only lines printed after this point are searched for the HUD update.
		int lines = s.Lines.Count;
		Hurt(p.maxHealth);
		s.Do("wait 2");
		Assert.Equal(2, PersistentData.lives);
		Assert.False(p.enabled);
		Assert.False(Body.enabled);
		Assert.Contains(s.Lines.Skip(lines), l => l.EndsWith("gui: 0 | 1"));
		s.Do("wait 335");
		Assert.True(p.enabled);
		Assert.Equal(p.maxHealth, p.curHealth);
		Assert.Equal(p.respawnPoint.x, t.position.x, 3);
		Assert.NotNull(GameObject.Find("RespawnEffectB(Clone)"));
		// The dropped cell lies on the ground within the tiles' depth and is picked up again.
		Vector3 at = cell.transform.position;
		Assert.InRange(at.z, -0.5f, 0.5f);
		// A default sphere collider of radius 0.5 at the cell's 0.4 scale has a radius of 0.2, so
		// at rest on the ground its centre sits 0.2 up.
		Assert.Equal(ground + 0.2f, at.y, 1);
		s.Do("wait 60");
		p.SendMessage("OnPickUp", cell.transform);
		Assert.Same(cell.transform, p.heldObject);
		UnityEngine.Object.Destroy(cell);
		LevelData.escaping = false;
	}

	[Fact]
	public void DeathStatsGoByTheKillersName()
	{
		// Ten lives, so four deaths leave six without ending the game.
		PersistentData.lives = 10;
		// Deaths that overlap, so that one respawn wait serves them all.
		foreach (var (killer, stat) in new[] { ("GelfizzAcid(Clone)", "GelfizzDeaths"), ("BabyGelfis", "BabyGelfisDeaths"), ("LaserBeam", "LaserDeaths"), ("Spikes", null) })
		{
			int lines = s.Lines.Count;
			// The stat lines are read with no frame passing, so Die submits them before its first
			// yield.
			p.StartCoroutine(p.Die(new GameObject(killer).transform));
			// Skips past "submit" and the space after it, 7 characters, to the stat name and
			// value.
			var stats = s.Lines.Skip(lines).Select(l => l.Substring(l.IndexOf("submit") + 7));
			// A killer named Spikes counts only toward Deaths.
			Assert.Equal(stat == null ? new[] { "Deaths 1" } : new[] { "Deaths 1", stat + " 1" }, stats);
		}
		Assert.Equal(6, PersistentData.lives);
		s.Do("wait 400");
		Assert.True(p.enabled);
		// Restores three lives for later tests.
		PersistentData.lives = 3;
	}

	// Animation and its events.
	[Fact]
	public void TheRobotsClipsFollowItsStateAndItsEventsMakeSoundAndDust()
	{
		var events = Anim.GetComponent<PlayerAnimationEvents>();
		var dust = events.effect.particleEmitter;
		Func<string, bool> playing = clip => Anim.GetComponents(typeof(AudioSource)).Cast<AudioSource>().Any(a => a.isPlaying && a.clip.name == clip);
		// After 40 frames running left the robot is still in RunStart, turned to yaw 270.
		s.Do("axis Horizontal -1", "wait 40");
		Assert.True(Anim.IsPlaying("RunStart"));
		Assert.Equal(270f, Anim.transform.eulerAngles.y, 1);
		Assert.True(playing("servo"));
		Assert.False(playing("step"));
		s.Do("wait 60");
		Assert.True(Anim.IsPlaying("RunLoop"));
		Assert.True(playing("step"));
		Assert.NotEmpty(dust.particles);
		// Every dust particle lies at the left foot's height.
		Assert.All(dust.particles, q => Assert.Equal(events.leftFoot.position.y, q.position.y, 3));
		// The servo sound of the start has ended; stopping plays it again.
		s.Do("axis Horizontal 0", "wait 5");
		Assert.True(playing("servo"));
		s.Do("down Jump", "wait 3", "up Jump");
		Assert.True(Anim.IsPlaying("Jump"));
		Assert.True(playing("jump"));
		Until(() => p.IsGrounded() != 0);
		Assert.True(Anim.IsPlaying("Land"));
		s.Do("wait 1");
		Assert.True(playing("land"));
		// Landing moves the dust effect to the right foot.
		Assert.Equal(events.rightFoot.position, events.effect.position);
	}

	// The player light.
	[Fact]
	public void ThePlayerLightFollowsAndDimsAndCoolsWithDepth()
	{
		var lights = Session.Find<PlayerLights>();
		Light light = lights.light, sky = lights.skyLight.light;
		CaveManager caves = lights.generator;
		float ambient = Options.ambientBrightness;
		// With ambient brightness 0 the light depends on depth alone; it is restored after the
		// last frame, before the final checks.
		Options.ambientBrightness = 0;
		s.Do("wait 1");
		Assert.Equal(t.position.x, lights.transform.position.x, 3);
		Assert.Equal(-10f, lights.transform.position.z, 3);
		// Sky intensity is half of clamp01(y * 0.2): at y 3 it is 0.3, and from y 5 up it stays
		// 0.5.
		Assert.Equal(0.5f * Mathf.Clamp01(lights.transform.position.y * 0.2f), sky.intensity, 3);
		// Just below the entry the light is bright and not cold, and the sky light is off.
		t.position = new Vector3(caves.entryPos.x, -1, 0);
		s.Do("wait 1");
		Assert.True(light.intensity > 0.5f);
		Assert.NotEqual(lights.coldColour, light.color);
		Assert.Equal(0f, sky.intensity);
		Options.ambientBrightness = 0.2f;
		// At the furthest point from the entry the light is at its minimum and cold, and the sky
		// light equals the ambient brightness of 0.2.
		t.position = (Vector2)caves.entryPos - caves.furthestDistance;
		s.Do("wait 1");
		Options.ambientBrightness = ambient;
		Assert.Equal(lights.minIntensity, light.intensity, 2);
		Assert.Equal(lights.coldColour, light.color);
		Assert.Equal(0.2f, sky.intensity, 3);
	}

	// Camera and music.
	[Fact]
	public void TheCameraFollowsBlendsIntoTheBallZoomsAndShakes()
	{
		var cam = Session.Find<SideCamera>();
		Transform ct = cam.transform;
		var reverb = cam.GetComponent<AudioReverbFilter>();
		// After walking right and settling for 40 frames, the camera is level with the robot and
		// cam.distance back along z.
		s.Do("axis Horizontal 1", "wait 20", "axis Horizontal 0", "wait 40");
		Assert.Equal(t.position.x, ct.position.x, 2);
		Assert.Equal(t.position.z - cam.distance, ct.position.z, 3);
		Assert.False(reverb.enabled);
		float surface = cam.camera.orthographicSize;
		// Twelve frames into ball mode the camera centres on the ball collider's bounds.
		s.Do("down Fire3", "wait 1", "up Fire3", "wait 12");
		Vector3 centre = p.collider.bounds.center;
		Assert.Equal(centre.x, ct.position.x, 3);
		Assert.Equal(centre.y, ct.position.y, 3);
		Unball();
		// A shake of 0.5 moves the camera between frames, but by less than 1.5.
		cam.shakeAmount = 0.5f;
		s.Do("wait 1");
		Vector3 shaken = ct.position;
		s.Do("wait 1");
		cam.shakeAmount = 0;
		Assert.NotEqual(shaken, ct.position);
		Assert.True(Vector3.Distance(shaken, ct.position) < 1.5f);
		// Deep in the cave and among the ruins.
		Transform ruins = UnityEngine.Object.FindObjectsOfType(typeof(RoomInfo)).Cast<RoomInfo>().First(r => r.name.StartsWith("Ruins")).transform;
		t.position = ruins.position + new Vector3(2, -2, 0);
		s.Do("wait 30");
		Assert.True(reverb.enabled);
		Assert.Equal(AudioReverbPreset.StoneCorridor, reverb.reverbPreset);
		Assert.True(cam.camera.orthographicSize < surface);
	}

	[Fact]
	public void MusicGoesByDepthAndByTheEscape()
	{
		var cam = Session.Find<SideCamera>();
		Func<string[]> playing = () => cam.GetComponentsInChildren(typeof(AudioSource)).Cast<AudioSource>().Where(a => a.isPlaying).Select(a => a.clip.name).ToArray();
		CaveManager caves = cam.generator;
		// PlayMusic is restarted at each spot so it picks a clip right away; StartCoroutine runs
		// it to its first yield before returning, so no frame has to pass.
		foreach (var (at, clip) in new[] { (t.position, "surface"), (new Vector3(caves.entryPos.x, -1, 0), "depthA"), ((Vector3)((Vector2)caves.entryPos - caves.furthestDistance), "depthB") })
		{
			t.position = at;
			cam.StopCoroutine("PlayMusic");
			cam.StartCoroutine("PlayMusic");
			Assert.Contains(clip, playing());
		}
		LevelData.escaping = true;
		// 10 of 40 seconds left, a quarter.
		LevelData.escapeTime = 40;
		LevelData.timeLeft = 10;
		s.Do("wait 1");
		Assert.Equal(new[] { "escapeA" }, playing());
		// A later pass (the coroutine restarted, as at the end of a clip) picks by the fraction left.
		foreach (var (left, clip) in new[] { (10f, "escapeB"), (20f, "escapeC"), (35f, "escapeD") })
		{
			LevelData.timeLeft = left;
			cam.StopCoroutine("PlayMusic");
			cam.StartCoroutine("PlayMusic");
			Assert.Equal(clip, playing().Last());
		}
		// Resets the escape state the other tests share.
		LevelData.escaping = false;
		LevelData.timeLeft = -1;
	}
}

/// <summary>
/// Uses its own seed-7 session because reaching the game-over scene ends the level the shared
/// fixture relies on.
/// </summary>
public class RobotLastLifeTests
{
	[Fact]
	public void TheLastLifeBlacksOutAndEndsTheGame()
	{
		var s = new Session("Generator", seed: 7).Do("wait 330");
		PersistentData.lives = 1;
		var hud = Session.Find<InGameGUI>();
		// Six damage on the last life.
		Session.Find<Player>().SendMessage("OnHurt", new Array(6, 0, new GameObject("Mollume(Clone)").transform));
		// blackoutAlpha is private, so it is read through reflection.
		FieldInfo blackout = typeof(InGameGUI).GetField("blackoutAlpha", BindingFlags.NonPublic | BindingFlags.Instance);
		s.Do("wait 60");
		// Sixty frames in, the blackout is about halfway and the scene has not changed yet.
		Assert.Equal(0.5f, (float)blackout.GetValue(hud), 1);
		Assert.False(s.Printed("scene GameOver"));
		s.Do("wait 100");
		Assert.EndsWith("scene GameOver", s.Lines.First(l => l.Contains("scene GameOver")));
		Assert.Equal(0, PersistentData.lives);
	}
}
