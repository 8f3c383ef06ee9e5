using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static Session;

// One generated level, shared by the tests that visit its treasure, secret rooms, HUD and ship.
public class ObjectiveTests : IClassFixture<GeneratedLevel>
{
	readonly Session s;
	public ObjectiveTests(GeneratedLevel level) { s = level.Session; }

	internal static Transform Robot { get { return GameObject.FindWithTag("Player").transform; } }
	internal static string Gui(Session s) { return s.Matching("gui").Last().Split(' ', 2)[1]; }

	[Fact]
	public void TreasureAddsItsScoreAndPlaysTheCollectSound()
	{
		int score = PersistentData.score;
		Treasure treasure = All<Treasure>().First(t => !t.transform.parent.GetComponent<RoomInfo>().isTreasureRoom);
		Robot.position = treasure.transform.position;
		s.Do("wait 3");
		Assert.False(treasure);
		Assert.Equal(score + 100, PersistentData.score);
		Assert.Equal("gui: " + (score + 100) + " | 2", Gui(s));
		Assert.Contains(All<AudioSource>(), a => a.clip && a.clip.name == "collect" && a.isPlaying);
	}

	[Fact]
	public void EnteringASecretRoomSubmitsFoundSecretRoomEachTime()
	{
		SecretRoom room = All<SecretRoom>().First();
		int before = s.Matching("FoundSecretRoom").Count();
		Robot.position = room.transform.position;
		s.Do("wait 3");
		Robot.position = room.transform.position + new Vector3(0, 40, 0);
		s.Do("wait 3");
		Robot.position = room.transform.position;
		s.Do("wait 3");
		Assert.Equal(before + 2, s.Matching("call kongregate.stats.submit FoundSecretRoom 1").Count());
	}

	static bool[] Visited() { return (bool[])typeof(InGameGUI).GetField("visitedCells", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Session.Find<InGameGUI>()); }

	static int Cell(Vector3 position)
	{
		var caves = Session.Find<CaveManager>();
		Vector2 cell = caves.RealToGrid(position);
		return (int)caves.GetIndexFromCoords((int)cell.x, (int)cell.y, caves.croppedRoomsSize);
	}

	[Fact]
	public void HudShowsScoreAndLivesAndHoldingMinimapDrawsTheVisitedMap()
	{
		Assert.Contains(s.Lines, l => l.EndsWith(" gui: 0 | 2"));
		int errors = s.Matching("error").Count();
		s.Do("down Minimap", "wait 3", "up Minimap", "wait 1");
		Assert.Equal(errors, s.Matching("error").Count());
		var caves = Session.Find<CaveManager>();
		bool[] visited = Visited();
		Assert.Equal(caves.croppedRooms.Length, visited.Length);
		Assert.All(Enumerable.Range(0, (int)caves.croppedRoomsSize.x), i => Assert.True(visited[i]));
		Assert.True(visited[Cell(caves.entryPos)]);
		// A far room's cell is marked once the robot is in it.
		Vector3 far = All<RoomInfo>().Where(r => r.name.StartsWith("Room")).OrderBy(r => -Vector3.Distance(r.transform.position, Robot.position)).First().transform.position + new Vector3(2, -2, 0);
		Assert.False(visited[Cell(far)]);
		Robot.position = far;
		s.Do("wait 2");
		Assert.True(Visited()[Cell(far)]);
	}

	[Fact]
	public void PauseStopsTimeAndShowsTheOptionsUntilPauseOrReturn()
	{
		s.Do("down Pause", "wait 1", "up Pause", "wait 1");
		Assert.Equal(0f, Time.timeScale);
		Assert.True(AudioListener.pause);
		Assert.StartsWith("gui: Volume", Gui(s));
		float time = Time.time;
		s.Do("wait 10");
		Assert.Equal(time, Time.time);
		s.Do("down Pause", "wait 1", "up Pause", "wait 1");
		Assert.Equal(1f, Time.timeScale);
		Assert.False(AudioListener.pause);
		Assert.EndsWith("| 2", Gui(s));
		// Return on the options screen closes it, and the game goes on the next frame.
		s.Do("down Pause", "wait 1", "up Pause", "mouse 300 76", "down mouse0", "wait 1", "up mouse0", "wait 1");
		Assert.Equal(1f, Time.timeScale);
	}
}

public class FuelCellTests
{
	[Fact]
	public void CarriedFuelCellCountsDownFromTheLevelsDistancesQuakesAndKillsTheRobotAtZero()
	{
		var s = new Session("Generator", seed: 8);
		var caves = Session.Find<CaveManager>();
		// A short escape: the cells' own time scale, set on the treasure rooms before they are placed.
		foreach (Transform room in caves.rooms)
			foreach (FuelCell f in room.GetComponentsInChildren(typeof(FuelCell))) f.escapeTimeScale = 0.15f;
		s.Do("wait 900");
		FuelCell cell = Session.Find<FuelCell>();
		Vector3 spawn = cell.transform.position;
		ObjectiveTests.Robot.position = cell.transform.position;
		s.Do("wait 3");
		Assert.Same(cell.transform, ObjectiveTests.Robot.GetComponent<Player>().heldObject);
		Assert.True(LevelData.escaping);
		float escape = (Mathf.Abs(caves.furthestDistance.x) + Mathf.Abs(caves.furthestDistance.y) + caves.shipDistance.magnitude) * 0.15f;
		Assert.Equal(escape, LevelData.escapeTime, 3);
		s.Do("wait 60");
		var shown = s.Lines.Select(l => l.Split(' ')).Where(p => p.Length == 7 && p[1] == "gui:").Select(p => float.Parse(p[2])).ToList();
		Assert.True(shown.Count > 5);
		Assert.Equal(shown.OrderByDescending(t => t), shown);
		Assert.InRange(shown.First(), escape - 0.2f, escape);

		// Each quake comes in past its third of the time, its volume rising with progress up to its cap.
		var sounds = cell.GetComponents(typeof(AudioSource)).Cast<AudioSource>().ToArray();
		float progress = 0;
		foreach (float until in new[] { 0.5f, 0.8f })
		{
			while ((progress = 1 - LevelData.timeLeft / escape) < until) s.Do("wait 1");
			Assert.True(sounds[0].isPlaying);
			Assert.True(sounds[1].isPlaying);
			Assert.Equal(Mathf.Min(progress - 1 / 3f, 0.4f), sounds[1].volume, 3);
			Assert.Equal(Mathf.Max(progress - 2 / 3f, 0), sounds[2].volume, 3);
			Assert.Equal(until > 0.67f, sounds[2].isPlaying);
			Assert.Equal(0.1f * progress, Session.Find<SideCamera>().shakeAmount, 3);
		}

		// At zero the robot, carried off elsewhere, dies with a whiteout that silences the game for a while.
		ObjectiveTests.Robot.position = All<RoomInfo>().First(r => r.name.StartsWith("Room") && !r.GetComponentInChildren(typeof(SecretRoom))).transform.position + new Vector3(2, -2, 0);
		float volume = AudioListener.volume;
		while (LevelData.timeLeft > 0) s.Do("wait 1");
		s.Do("wait 90");
		Assert.Equal(2, PersistentData.lives);
		Assert.Equal(-1f, LevelData.timeLeft);
		Assert.Equal(0f, AudioListener.volume, 2);
		s.Do("wait 400");
		Assert.False(LevelData.escaping);
		Assert.True(AudioListener.volume > volume * 0.5f);

		// The robot respawns empty-handed, the cell is back where it lay, and a new pick-up starts a new countdown.
		Player robot = ObjectiveTests.Robot.GetComponent<Player>();
		Assert.Null(robot.heldObject);
		Assert.InRange(Vector3.Distance(spawn, cell.transform.position), 0, 0.5f);
		robot.transform.position = cell.transform.position;
		s.Do("wait 30");
		Assert.Same(cell.transform, robot.heldObject);
		Assert.InRange(LevelData.timeLeft, 0, escape - 0.3f);
		// Killed by a creature while carrying it on the surface off a tile's centre, the robot drops it where it
		// died, to be carried again once it has respawned (the countdown held off once it has dropped).
		robot.transform.position = robot.respawnPoint + new Vector3(-2.25f, 0, 0);
		s.Do("wait 60");
		Vector3 died = robot.transform.position;
		robot.StartCoroutine(robot.Die(All<GelfisScript>().First().transform));
		s.Do("wait 120");
		cell.canExplode = false;
		s.Do("wait 230");
		Assert.True(robot.enabled);
		Assert.Null(robot.heldObject);
		Assert.EndsWith("scene Generator", s.Matching("scene").Last());
		Vector3 at = cell.transform.position;
		Assert.InRange(at.z, -0.5f, 0.5f);
		Assert.InRange(Vector3.Distance(died, at), 0, 0.5f);
		s.Do("axis Horizontal -1", "wait 60", "axis Horizontal 0");
		Assert.Same(cell.transform, robot.heldObject);
	}
}

public class TutorialTests
{
	static Session Tutorial()
	{
		HintBox.currentSet = 0;
		return new Session("Tutorial").Do("wait 600");
	}

	[Fact]
	public void TutorialLoadsLandsTheShipAndBeamsTheRobotDown()
	{
		var s = Tutorial();
		Assert.Equal("0 scene Tutorial", s.Lines[0]);
		var tutorial = Session.Find<Tutorial>();
		Assert.Equal(0f, CaveManager.tilesToLoad);
		Assert.Contains(All<Tile>(), t => t.isSurface);
		Assert.Equal(tutorial.landingPos + new Vector3(0, 0, 12), tutorial.shipObject.position);
		Assert.Equal(1f, tutorial.shipObject.animation["Entry"].normalizedTime);
		Transform robot = ObjectiveTests.Robot;
		Assert.Equal(tutorial.landingPos, robot.GetComponent<Player>().respawnPoint);
		Assert.Equal(0f, robot.position.x, 2);
		Assert.Same(robot.GetComponent<Player>(), tutorial.cameraScript.target);
		// The beam-down whitened the screen (the whiteout silences the listener while it lasts).
		Assert.Equal(0f, AudioListener.volume);
		Assert.Equal("gui: 0 | 2", ObjectiveTests.Gui(s));
		// Drilling down a few steps on breaks the dirt into its two gibs, with no error.
		s.Do("axis Horizontal 1", "wait 60", "axis Horizontal 0", "axis Vertical -1", "down Fire2", "wait 90", "up Fire2");
		Assert.True(s.Printed("BlocksDrilled 1"));
		Assert.Equal(2, GibControl.gibs.length);
		Assert.False(s.Printed("error"));
	}

	// The Entry clip's events run the engines and trail, the fly-by and landing sounds and the shake, then stop the engines.
	[Fact]
	public void TheShipsEntryRunsItsEnginesSoundsAndShake()
	{
		var s = new Session("Tutorial");
		var ship = Session.Find<Spaceship>();
		var sounds = new System.Collections.Generic.List<string>();
		bool emitted = false;
		float shake = 0;
		while (ship.animation["Entry"].normalizedTime < 1)
		{
			s.Do("wait 1");
			sounds.AddRange(ship.GetComponents(typeof(AudioSource)).Cast<AudioSource>().Where(a => a.isPlaying && !sounds.Contains(a.clip.name)).Select(a => a.clip.name));
			emitted |= ship.engines.All(e => e.particleEmitter.emit);
			shake = Mathf.Max(shake, ship.cameraScript.shakeAmount);
		}
		Assert.Equal(new[] { "flyBy", "landing" }, sounds);
		Assert.True(emitted);
		Assert.InRange(shake, 0.06f, 0.075f);
		Assert.All(ship.engines, e => Assert.False(e.particleEmitter.emit));
		int trail = ship.engineTrailParticles.particleEmitter.particles.Length;
		Assert.True(trail > 0);
		s.Do("wait 10");
		Assert.Equal(trail, ship.engineTrailParticles.particleEmitter.particles.Length);
	}

	[Fact]
	public void BringingTheFuelCellIntoTheShipEndsTheLevel()
	{
		var s = Tutorial();
		FuelCell cell = Session.Find<FuelCell>();
		// It hovers over the floor until carried.
		Assert.True(Physics.Raycast(new Ray(cell.transform.position, Vector3.down), out RaycastHit ground, 2, 1 << 11));
		Assert.InRange(ground.distance, 0.39f, 0.61f);
		ObjectiveTests.Robot.position = cell.transform.position;
		s.Do("wait 3");
		Assert.Same(cell.transform, ObjectiveTests.Robot.GetComponent<Player>().heldObject);
		ObjectiveTests.Robot.position = Session.Find<Tutorial>().landingPos + Vector3.down * 2.5f;
		s.Do("wait 3");
		Assert.False(cell.enabled);
		Assert.True(cell.transform.position.y > 99);
		Assert.Null(GameObject.FindWithTag("Player"));
		Assert.True(Session.Find<Spaceship>().animation.IsPlaying("Exit"));
		Assert.Equal(new[] { "OrbsRetrieved 1", "CompletedLevel 1", "HighScore 0" }, s.Matching("call").Select(l => l.Split(' ', 4)[3]));
		s.Do("wait 70");
		Assert.EndsWith("scene LevelSelect", s.Matching("scene").Last());
	}

	[Fact]
	public void HintsShowSetBySet()
	{
		var s = Tutorial();
		Vector3 walkBox = new Vector3(3, 1.4f, 0), drillBox = new Vector3(6, 1.4f, 0), outside = new Vector3(0, 1.4f, 0);
		ObjectiveTests.Robot.position = drillBox;
		s.Do("wait 30");
		Assert.Equal("gui: 0 | 2", ObjectiveTests.Gui(s));
		ObjectiveTests.Robot.position = walkBox;
		s.Do("wait 30");
		Assert.Equal("gui: Walk with the arrow keys | 0 | 2", ObjectiveTests.Gui(s));
		// Leaving the box that increments moves on to the next set and fades its hint.
		ObjectiveTests.Robot.position = outside;
		s.Do("wait 90");
		Assert.Equal(1, HintBox.currentSet);
		Assert.Equal("gui: 0 | 2", ObjectiveTests.Gui(s));
		// Walking back through it moves on no further.
		ObjectiveTests.Robot.position = walkBox;
		s.Do("wait 30");
		ObjectiveTests.Robot.position = outside;
		s.Do("wait 30");
		Assert.Equal(1, HintBox.currentSet);
		ObjectiveTests.Robot.position = drillBox;
		s.Do("wait 30");
		Assert.Equal("gui: Hold down and Fire2 to drill | 0 | 2", ObjectiveTests.Gui(s));
		ObjectiveTests.Robot.position = outside;
		s.Do("wait 90");
		Assert.Equal(1, HintBox.currentSet);
		Assert.Equal("gui: 0 | 2", ObjectiveTests.Gui(s));
		// Going straight on into the set's other box fades the shown hint out before the next comes in.
		ObjectiveTests.Robot.position = drillBox;
		s.Do("wait 30");
		ObjectiveTests.Robot.position = new Vector3(10, -2, 0);
		s.Do("wait 2");
		Assert.Equal("gui: Hold down and Fire2 to drill | 0 | 2", ObjectiveTests.Gui(s));
		s.Do("wait 60");
		Assert.Equal("gui: Carry the fuel cell back to the ship | 0 | 2", ObjectiveTests.Gui(s));
	}
}
