/*
 * Tests enemies and hazards in two ways. EnemyTests reads the shared generated level and resets
 * the robot before each test. EnemyRuleTests loads the Generator scene, deactivates every object
 * in it, and builds a kinematic Robot with a HurtRecorder plus tiles from Floor, so creatures
 * spawned from the level's enemySpawns prefabs act alone. Time passes only through Session.Do wait
 * commands, and assertions read positions, enabled flags, the gib list and printed lines.
 * HurtRecorder keeps every OnHurt argument array so damage values and sources can be checked.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Session;
using Array = UnityScript.Lang.Array;

// Enemies and hazards in the generated level, as the level runs them.
public class EnemyTests : IClassFixture<GeneratedLevel>
{
	readonly Session s;
	readonly Player robot;
	/// <summary>
	/// xUnit builds a new instance for each test, so this reset runs before every test; the level
	/// itself is shared and keeps whatever earlier tests changed.
	/// </summary>
	public EnemyTests(GeneratedLevel level)
	{
		s = level.Session;
		robot = GameObject.FindWithTag("Player").GetComponent<Player>();
		// Back at the landing point, whole and past the hurt blinking, with the creatures' range checks redone.
		robot.transform.position = robot.respawnPoint;
		robot.curHealth = robot.maxHealth;
		s.Do("wait 120");
	}

	/// <summary>
	/// Straight-line distance from the robot, used by every range filter below.
	/// </summary>
	float Distance(Component c) { return Vector3.Distance(c.transform.position, robot.transform.position); }

	[Fact]
	public void CreaturesWanderInRangeAndSleepBeyond()
	{
		var gelfis = All<GelfisScript>();
		Assert.Equal(new[] { "Gelfis", "Gelfizz", "Gelfoom", "Gigelfis", "BabyGelfis", "Mollume" }, Session.Find<CaveManager>().enemySpawns.Select(m => m.enemy.name));
		Assert.True(gelfis.Select(g => g.name).Distinct().Count() >= 3);
		// Creatures beyond 27 must be disabled and those within 23 enabled; the band from 23 to 27
		// is not checked.
		Assert.All(gelfis.Where(g => Distance(g) > 27), g => Assert.False(g.enabled));
		var near = gelfis.Where(g => Distance(g) < 23).ToList();
		Assert.All(near, g => Assert.True(g.enabled));
		var before = near.Select(g => g.transform.position).ToList();
		// The Mollumes in range walk too, their ledge probes finding the floor.
		var moles = All<MollumeScript>().Where(m => m.enabled).ToList();
		var spawned = moles.Select(m => m.transform.position).ToList();
		s.Do("wait 240");
		// The index of each creature in its list pairs it with its start position; at least one
		// must have moved more than 0.2 in x.
		Assert.Contains(near, g => Mathf.Abs(g.transform.position.x - before[near.IndexOf(g)].x) > 0.2f);
		Assert.Contains(moles, m => Mathf.Abs(m.transform.position.x - spawned[moles.IndexOf(m)].x) > 0.2f);
	}

	[Fact]
	public void ADugTileThatExplodesBreaksTheTilesAroundIt()
	{
		// The nearest buried breakable tile that is more than 8 from the robot.
		Tile tile = All<Tile>().Where(t => t.breakable && t.fullyObscured && Distance(t) > 8).OrderBy(Distance).First();
		// Within 1.5 lie the eight neighbours, at 1 and about 1.41; tiles at distance 2 form the
		// next ring, which must keep its colliders.
		var around = All<Tile>().Where(t => t != tile && Vector3.Distance(t.transform.position, tile.transform.position) < 1.5f).ToList();
		Assert.Contains(around, t => t.breakable);
		var further = All<Tile>().Where(t => t.collider && Mathf.Abs(Vector3.Distance(t.transform.position, tile.transform.position) - 2) < 0.1f).ToList();
		// Forces the dig to explode.
		tile.explosionChance = 1;
		tile.SendMessage("OnDigOut", CaveManager.DIR_RIGHT);
		s.Do("wait 30");
		Transform boom = All<ExplosionSystem>().Select(e => e.transform).Single(b => Vector3.Distance(b.position, tile.transform.position) < 0.01f);
		Assert.Equal("GasPocketExplosion(Clone)", boom.name);
		// Breakable neighbours lose their colliders and unbreakable ones keep theirs.
		Assert.All(around, t => Assert.Equal(!t.breakable, (bool)t.collider));
		Assert.All(further, t => Assert.True(t.collider));
		s.Do("wait 240");
		// Unity's bool conversion is false once the object is destroyed.
		Assert.False(boom);
	}

	[Fact]
	public void ExplosionBranchesSplitTheLightFadesAndOnlyItsFirstQuarterSecondBreaksTiles()
	{
		// Taken from the first tile and placed at y 60.
		Transform prefab = All<Tile>().First().explosion;
		var boom = ((Transform)Object.Instantiate(prefab, new Vector3(0, 60, 0), Quaternion.identity)).GetComponent<ExplosionSystem>();
		s.Do("wait 20");
		Assert.True(boom.explosionFire.particleEmitter.particles.Length > 0);
		Assert.True(boom.explosionSmoke.particleEmitter.particles.Length > 0);
		Assert.True(boom.explosionSparks.particleEmitter.particles.Length > 0);
		s.Do("wait 60");
		// Four of the five branches split, the fifth finds the shared count used up.
		Assert.Equal(0, boom.splits);
		Assert.InRange(boom.explosionLight.light.intensity, 0.5f, 1.6f);
		Assert.NotNull(boom.GetComponentInChildren(typeof(LightFadeWithTime)));

		// Moved onto a tile about 80 frames after it appeared, the explosion must leave that
		// tile's collider.
		Tile tile = All<Tile>().First(t => t.breakable && t.collider && Distance(t) > 8);
		boom.transform.position = tile.transform.position;
		s.Do("wait 5");
		Assert.True(tile.collider);
	}

	[Fact]
	public void GibsPastTheCapAreDestroyedOldestFirst()
	{
		// Digs up to 20 breakable tiles with explosions off, and each one adds gibs.
		foreach (Tile tile in All<Tile>().Where(t => t.breakable && t.collider && Distance(t) > 8).Take(20))
		{
			tile.explosionChance = 0;
			tile.SendMessage("OnDigOut", CaveManager.DIR_UP);
		}
		// Every gib in the order added, as the oldest may already be leaving the list.
		var gibs = new List<GameObject>();
		// Reads the static gib list each frame for 60 frames and appends only new entries, so gibs
		// keeps first-seen order.
		for (int f = 0; f < 60; f++, s.Do("wait 1"))
			gibs.AddRange(Listed().Except(gibs));
		// count - cap is how many of the oldest must be gone: for example, 50 gibs with a cap of
		// 30 leaves the 30 newest and destroys the first 20.
		int count = gibs.Count, cap = Session.Find<GibControl>().maxGibs;
		Assert.True(count >= 40);
		s.Do("wait " + (count + 60));
		// The destroyed ones leave the list, so it holds the newest up to the cap.
		Assert.Equal(gibs.Skip(count - cap), Listed());
		Assert.All(gibs.Take(count - cap), g => Assert.False(g));
		Assert.All(gibs.Skip(count - cap), g => Assert.True(g));
	}

	/// <summary>
	/// Copies GibControl's UnityScript Array into a List by index, keeping list order.
	/// </summary>
	static List<GameObject> Listed() { return Enumerable.Range(0, GibControl.gibs.length).Select(i => (GameObject)GibControl.gibs[i]).ToList(); }
}

// Records what hurts it, as the robot's OnHurt receives it.
public class HurtRecorder : MonoBehaviour
{
	/// <summary>
	/// Each entry is the Array passed to OnHurt; element 2 is the transform that caused the hurt.
	/// </summary>
	public readonly List<Array> hits = new List<Array>();
	void OnHurt(Array args) { hits.Add(args); }
}

// The rules the creatures and hazards rest on, in a small arena of tiles built from the level's prefabs.
public class EnemyRuleTests
{
	readonly Session s;
	readonly CaveManager caves;
	readonly Player player;
	readonly HurtRecorder robot;

	public EnemyRuleTests()
	{
		s = new Session("Generator");
		// Cleared before the scene's objects, the real player among them, are deactivated.
		CaveManager.playerObject = null;
		caves = Session.Find<CaveManager>();
		player = Session.Find<Player>();
		// Only what each test spawns stays active.
		foreach (GameObject go in Object.FindObjectsOfType(typeof(GameObject))) go.active = false;
		// Tagged Player so creatures target it, and kinematic so it stays wherever a test places
		// it.
		GameObject target = new GameObject("Robot", typeof(BoxCollider), typeof(Rigidbody), typeof(HurtRecorder));
		target.tag = "Player";
		target.rigidbody.isKinematic = true;
		target.GetComponent<BoxCollider>().size = new Vector3(0.7f, 0.7f, 0.8f);
		target.transform.position = new Vector3(0, 50, 0);
		robot = target.GetComponent<HurtRecorder>();
	}

	/// <summary>
	/// Finds an enemy prefab by name in the level's spawn table; First throws if no entry has that
	/// name.
	/// </summary>
	Transform Prefab(string name) { return caves.enemySpawns.First(m => m.enemy.name == name).enemy; }
	static T Spawn<T>(Transform prefab, float x, float y) where T : Component
	{
		return ((Transform)Object.Instantiate(prefab, new Vector3(x, y, 0), Quaternion.identity)).GetComponent<T>();
	}

	// Breakable tiles from x0 to x1 at height y (their tops at y + 0.5).
	static List<Tile> Floor(int x0, int x1, int y = 0)
	{
		var tiles = new List<Tile>();
		for (int x = x0; x <= x1; x++)
		{
			var go = new GameObject("Tile", typeof(BoxCollider), typeof(Tile));
			go.layer = 11;
			go.tag = "BreakableTile";
			go.transform.position = new Vector3(x, y, 0);
			tiles.Add(go.GetComponent<Tile>());
		}
		return tiles;
	}

	/// <summary>
	/// Stops early once done is true and never fails on timeout, so callers assert afterwards.
	/// </summary>
	void Until(System.Func<bool> done, int frames)
	{
		for (int i = 0; i < frames && !done(); i++) s.Do("wait 1");
	}

	[Fact]
	public void GelfisTurnFromTheWallTheyTouchAndStopAtLedges()
	{
		// Two short floors, each with a wall tile one unit up at one end: tiles 0 to 2 with a wall
		// at -1, and tiles 10 to 12 with a wall at 13.
		Floor(0, 2);
		Floor(-1, -1, 1);
		Floor(10, 12);
		Floor(13, 13, 1);
		// Each Gelfis starts against its wall, at -0.1 and at 12.1.
		Transform left = Spawn<GelfisScript>(Prefab("Gelfis"), -0.1f, 0.9f).transform, right = Spawn<GelfisScript>(Prefab("Gelfis"), 12.1f, 0.9f).transform;
		float minLeft = 9, maxLeft = -9, minRight = 99, maxRight = 0;
		// A Gigelfis at a tile's centre, its ledge probes on the seams, wanders off too.
		Floor(20, 26);
		Transform big = Spawn<GelfisScript>(Prefab("Gigelfis"), 23, 1).transform;
		for (int i = 0; i < 300; i++)
		{
			s.Do("wait 1");
			minLeft = Mathf.Min(minLeft, left.position.x); maxLeft = Mathf.Max(maxLeft, left.position.x);
			minRight = Mathf.Min(minRight, right.position.x); maxRight = Mathf.Max(maxRight, right.position.x);
			Assert.Equal(0.9f, left.position.y, 2);
			Assert.Equal(0.9f, right.position.y, 2);
		}
		// Left must stay between its wall and its ledge near 2, right between its ledge near 10
		// and its wall, and both keep height 0.9 throughout.
		Assert.InRange(minLeft, -0.11f, 0);
		Assert.InRange(maxLeft, 1.8f, 2.2f);
		Assert.InRange(maxRight, 12, 12.11f);
		Assert.InRange(minRight, 9.8f, 10.2f);
		Assert.NotEqual(23f, big.position.x, 1);
	}

	[Fact]
	public void GelfisHeadsSwellPerDamageAndPopWithTheirKindsStat()
	{
		GelfisScript gelfis = Spawn<GelfisScript>(Prefab("Gelfis"), 0, 10);
		Transform head = gelfis.transform.Find("Gelfis/Armature/Root/Body/Head");
		// One hit of 1 swells the head to about 1.41 and a second to about 1.75, with no kill
		// printed.
		gelfis.SendMessage("OnHurt", new Array(1, 0, robot.transform));
		s.Do("wait 180");
		Assert.InRange(head.localScale.x, 1.38f, 1.44f);
		gelfis.SendMessage("OnHurt", new Array(1, 0, robot.transform));
		s.Do("wait 180");
		Assert.InRange(head.localScale.x, 1.72f, 1.77f);
		Assert.False(s.Printed("MonstersKilled"));

		var kinds = new[] { "Gelfis", "Gelfizz", "Gelfoom", "Gigelfis", "BabyGelfis" };
		var all = kinds.Select((k, i) => Spawn<GelfisScript>(Prefab(k), i * 3 + 5, 10)).ToList();
		// Each kind takes damage equal to its own health; the first Gelfis takes a third hit, so
		// Gelfis is killed twice and there are six kills in all.
		foreach (GelfisScript g in all) g.SendMessage("OnHurt", new Array(g.health, 0, robot.transform));
		gelfis.SendMessage("OnHurt", new Array(1, 0, robot.transform));
		s.Do("wait 150");
		Assert.All(all.Append(gelfis), g => Assert.False(g));
		Assert.Equal(6, s.Matching("MonstersKilled 1").Count());
		foreach (string kind in kinds)
		{
			Assert.Equal(kind == "Gelfis" ? 2 : 1, s.Matching("submit " + kind + "Killed 1").Count());
			Assert.Contains(Object.FindObjectsOfType(typeof(Transform)), t => t.name == kind + "Corpse(Clone)");
		}
		Assert.Contains(Object.FindObjectsOfType(typeof(Transform)), t => t.name == "GelfizzAcid(Clone)");
		Assert.Contains(Object.FindObjectsOfType(typeof(Transform)), t => t.name == "Fireflies(Clone)");
	}

	[Fact]
	public void DamageZonesHurtAndFlingTellTheirParentAndEndAfterTheirLifetime()
	{
		Floor(-3, 3);
		GelfisScript gelfis = Spawn<GelfisScript>(Prefab("Gelfis"), 0, 0.9f);
		s.Do("wait 10");
		// 0.8 to the right of the Gelfis puts the robot in its damage zone; the first hit records
		// 1, 15 and the Gelfis transform.
		robot.transform.position = new Vector3(0.8f, 0.85f, 0);
		s.Do("wait 5");
		Assert.Equal(new object[] { 1, 15, gelfis.transform }, robot.hits[0].ToBuiltin(typeof(object)));
		// Flung clear (as the robot would be), it sees the Gelfis walk off the other way.
		robot.transform.position = new Vector3(1.5f, 0.85f, 0);
		s.Do("wait 40");
		Assert.True(gelfis.transform.position.x < -0.1f);

		// A Gelfizz pops into acid that hurts for its two seconds only.
		Floor(19, 21, 9);
		robot.transform.position = new Vector3(20, 9.85f, 0);
		GelfisScript gelfizz = Spawn<GelfisScript>(Prefab("Gelfizz"), 20, 9.9f);
		gelfizz.SendMessage("OnHurt", new Array(3, 0, robot.transform));
		// The Gelfizz is gone once it has popped, and hits are cleared so that only the acid's
		// hits count.
		Until(() => !gelfizz, 120);
		robot.hits.Clear();
		s.Do("wait 60");
		Assert.NotEmpty(robot.hits);
		Assert.StartsWith("GelfizzAcid", ((Transform)robot.hits[0][2]).name);
		// Beyond the acid's two seconds no further hits may arrive.
		s.Do("wait 90");
		robot.hits.Clear();
		s.Do("wait 10");
		Assert.Empty(robot.hits);
	}

	[Fact]
	public void MollumeDashesAtTheRobotAhead()
	{
		Floor(0, 10);
		// The robot is 5 units ahead on the same floor, and within 36 frames the Mollume must pass
		// x 2.5.
		robot.transform.position = new Vector3(6, 0.85f, 0);
		Transform mole = Spawn<MollumeScript>(Prefab("Mollume"), 1, 0.9f).transform;
		s.Do("wait 36");
		Assert.True(mole.position.x > 2.5f);
	}

	[Fact]
	public void MollumeHidesNearTheRobotPeeksAndJumpsOutOnSightOrASensedShot()
	{
		Floor(0, 2);
		Floor(6, 8);
		robot.transform.position = new Vector3(4, 4, 0);
		Transform a = Spawn<MollumeScript>(Prefab("Mollume"), 1, 0.9f).transform, b = Spawn<MollumeScript>(Prefab("Mollume"), 7, 0.9f).transform;
		// Hiding is y 0, inside the tile row; peeking is y 1; standing is 0.9.
		System.Func<Transform, bool> hidden = m => Mathf.Abs(m.position.y) < 0.01f || Mathf.Abs(m.position.y - 1) < 0.01f;
		Until(() => hidden(a) && hidden(b), 600);
		Assert.True(hidden(a) && hidden(b));
		bool peeked = false;
		for (int i = 0; i < 240; i++, s.Do("wait 1")) peeked |= Mathf.Abs(a.position.y - 1) < 0.01f;
		Assert.True(peeked);
		Until(() => Mathf.Abs(a.position.y) < 0.01f && Mathf.Abs(b.position.y) < 0.01f, 240);

		// The robot is placed straight above a, and a shot starts 3.6 to b's right heading left;
		// both Mollumes must be back at 0.9 within 90 frames.
		robot.transform.position = new Vector3(a.position.x, 2.2f, 0);
		Object.Instantiate(player.shot, b.position + new Vector3(3.6f, 0, 0), Quaternion.LookRotation(Vector3.left));
		s.Do("wait 90");
		Assert.Equal(0.9f, a.position.y, 2);
		Assert.Equal(0.9f, b.position.y, 2);
	}

	[Fact]
	public void MollumeSeeingTheRobotWhileGoingIntoHidingLeapsOutOnce()
	{
		Floor(0, 2);
		robot.transform.position = new Vector3(4, 4, 0);
		MollumeScript mole = Spawn<MollumeScript>(Prefab("Mollume"), 1, 0.9f);
		Until(() => mole.hideBlock, 600);
		s.Do("wait 10");
		robot.transform.position = new Vector3(mole.transform.position.x, 2.2f, 0);
		int leaps = 0;
		for (int i = 0; i < 120; i++)
		{
			// A leap counts on the frame curVel.y first passes jumpUpSpeed - 1, so a jump that
			// stays high over several frames counts once.
			bool rising = mole.curVel.y > mole.jumpUpSpeed - 1;
			s.Do("wait 1");
			if (!rising && mole.curVel.y > mole.jumpUpSpeed - 1) leaps++;
		}
		Assert.Equal(1, leaps);
	}

	[Fact]
	public void MollumeTurnsToAHitAndDiesIntoACorpsePushedAlongTheShot()
	{
		Floor(-2, 2);
		MollumeScript mole = Spawn<MollumeScript>(Prefab("Mollume"), 0, 0.9f);
		Transform shooter = new GameObject("Shot").transform;
		// The shooter sits to the left facing +x, so after the hit the model must face -x, toward
		// it.
		shooter.position = new Vector3(-2, 0.9f, 0);
		shooter.rotation = Quaternion.LookRotation(Vector3.right);
		s.Do("wait 2");
		mole.SendMessage("OnHurt", new Array(1, 0, shooter));
		s.Do("wait 40");
		Assert.Equal(-1f, mole.transform.Find("Mollume").forward.x, 2);
		mole.SendMessage("OnHurt", new Array(2, 0, shooter));
		s.Do("wait 2");
		Assert.False(mole);
		Assert.Equal(2, s.Matching("kongregate.stats.submit M").Count());
		// The corpse's two rigid pieces must both move along the shot's +x.
		var pieces = Object.FindObjectsOfType(typeof(Rigidbody)).Cast<Rigidbody>().Where(r => r.transform.parent && r.transform.parent.name == "MollumeCorpse(Clone)").ToList();
		Assert.Equal(2, pieces.Count);
		Assert.All(pieces, r => Assert.True(r.velocity.x > 1));
		// Pushed at the shooter's own position, beside them in the level's plane: they spin mostly about z.
		Assert.All(pieces, r => Assert.True(Mathf.Abs(r.angularVelocity.z) > 2 * ((Vector2)r.angularVelocity).magnitude));
	}

	[Fact]
	public void LaserBeamsToTheFirstTileAndHurtsThePlayerOrEnemyFirstInIt()
	{
		Floor(4, 4);
		var laser = ((Laser)caves.ruinsRooms[0].GetComponentInChildren(typeof(Laser)));
		laser = (Laser)Object.Instantiate(laser);
		laser.transform.position = Vector3.zero;
		laser.rotationSettings.toRotate = false;
		// With a tile at x 4, the beam ends at that tile rather than at the robot at x 2, yet
		// still hurts the robot with 1, 0 and the laser as source.
		robot.transform.position = new Vector3(2, 0, 0);
		s.Do("wait 3");
		Assert.Equal(3.75f / 2, laser.transform.Find("LaserEffect").localScale.y, 3);
		Assert.Equal(3.65f, laser.transform.Find("LaserImpact").localPosition.x, 3);
		Assert.Equal(new object[] { 1, 0, laser.transform }, robot.hits.Last().ToBuiltin(typeof(object)));

		// A plain collider between the laser and the robot stops the hits but leaves the beam
		// length unchanged.
		GameObject crate = new GameObject("Crate", typeof(BoxCollider));
		crate.transform.position = new Vector3(1, 0, 0);
		s.Do("wait 1");
		robot.hits.Clear();
		s.Do("wait 3");
		Assert.Empty(robot.hits);
		Assert.Equal(3.75f / 2, laser.transform.Find("LaserEffect").localScale.y, 3);

		// With the crate moved away, a stopped Gelfis in the beam must be killed within 90 frames.
		crate.transform.position = new Vector3(0, 9, 0);
		GelfisScript gelfis = Spawn<GelfisScript>(Prefab("Gelfis"), 1, 0);
		gelfis.toRun = false;
		s.Do("wait 90");
		Assert.False(gelfis);
	}
}
