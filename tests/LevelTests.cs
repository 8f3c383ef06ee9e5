/*
 * Checks a generated level and the CaveManager rules behind it. GeneratedLevel builds one seeded
 * Generator session and waits 900 frames. xUnit creates the fixture once for each test class that
 * uses it, so tests in a class read the same level and see changes earlier tests made, such as a
 * dug tile or new gibs. CaveRuleTests instead calls GetEligibleRooms, ChooseEligibleRoom and
 * RoomInfo.Start directly on objects built by hand in a Loader session.
 */
using System.Linq;
using UnityEngine;
using UnityScript.Lang;
using Xunit;
using static Session;

// One generated level, shared by the tests that read it (generating takes a few seconds).
public class GeneratedLevel
{
	/// <summary>
	/// Seed 32 fixes the layout, so the counts and kinds asserted below repeat on every run.
	/// </summary>
	public readonly Session Session = new Session("Generator", seed: 32).Do("wait 900");
}

public class LevelTests : IClassFixture<GeneratedLevel>
{
	readonly Session s;
	public LevelTests(GeneratedLevel level) { s = level.Session; }

	[Fact]
	public void GenerationPlacesRoomsForTheirOpeningsAndBringsThePlayerIn()
	{
		var caves = Session.Find<CaveManager>();
		Assert.True(CaveManager.doneLoading);
		Assert.Equal(1f, caves.guiScript.percentLoaded);
		Assert.Contains(s.Lines, l => l.EndsWith("gui: 0 | 2"));
		var rooms = All<RoomInfo>().Where(r => r.name.StartsWith("Room") || r.name.StartsWith("Ruins") || r.name.StartsWith("Treasure")).ToList();
		Assert.Contains(rooms, r => r.dirs != 0);
		// A room's own openings are the cell's, which were written into dirs.
		Assert.All(rooms, r => Assert.Equal(r.name.Substring(r.name.IndexOfAny("0123456789".ToCharArray())).Replace("(Clone)", ""), r.dirs.ToString()));
		var treasure = Assert.Single(rooms, r => r.isTreasureRoom);
		// Turns the endRoom index into grid x and y, then into world coordinates, where the
		// treasure room must sit.
		Vector2 end = caves.GridToReal(new Vector2(caves.GetXFromIndex(caves.endRoom, caves.gridSize), caves.GetYFromIndex(caves.endRoom, caves.gridSize)));
		Assert.Equal(end.x, treasure.transform.position.x, 3);
		Assert.Equal(end.y, treasure.transform.position.y, 3);
		Assert.Contains(rooms, r => r.name.StartsWith("Ruins"));
		Assert.Contains(All<Transform>(), t => t.name.StartsWith("LeftCliff"));
		GameObject player = GameObject.FindWithTag("Player");
		Assert.True(player.active);
		Assert.True(caves.shipObject.gameObject.active);
		Assert.Equal(player.GetComponent<Player>().respawnPoint.x, player.transform.position.x, 3);
		Assert.True(player.transform.position.y > 0);
		Assert.Same(player.GetComponent<Player>(), caves.cameraScript.target);
		Assert.Equal(20, GameObject.Find("Cloud").particleEmitter.particles.Length);
	}

	[Fact]
	public void TilesAreShadedAndSurfaceTilesFound()
	{
		var tiles = All<Tile>();
		Assert.Contains(tiles, t => t.isSurface);
		Assert.DoesNotContain(tiles, t => t.isSurface && t.transform.position.y < 0);
		// Dirt on the surface grows its foliage just above it.
		Tile top = tiles.First(t => t.isSurface && t.breakable);
		Assert.Contains(All<Transform>(), f => f.name == "Foliage(Clone)" && Mathf.Abs(f.position.x - top.transform.position.x) < 0.01f && f.position.y > top.transform.position.y + 0.8f);
		// A buried tile with a collider has alpha 0 on every vertex, while an open tile has some
		// vertex above 0.5.
		Tile buried = tiles.First(t => t.fullyObscured && t.collider);
		Assert.All(buried.GetComponent<MeshFilter>().mesh.colors, c => Assert.Equal(0f, c.a, 3));
		Tile open = tiles.First(t => t.obscuredDirections == 0 || (!t.fullyObscured && !t.isSurface));
		Assert.Contains(open.GetComponent<MeshFilter>().mesh.colors, c => c.a > 0.5f);
	}

	[Fact]
	public void EnemiesStandOnTilesWithSpaceAbove()
	{
		var enemies = All<GelfisScript>().Cast<Component>().Concat(All<MollumeScript>()).ToList();
		Assert.True(enemies.Count > 0);
		// Every creature's scale must lie within about 10 percent of 1.
		Assert.All(enemies, e => Assert.InRange(e.transform.localScale.x, 0.89f, 1.11f));
		Assert.Contains(All<RoomInfo>(), r => r.enemyCount > 0);
		// The level's table stays cumulative from its raw rates up to 1; ruins rooms merge in their own Mollume
		// rate (4 of 9.5) and spawn it; every kind spawns.
		float[] table = CaveManager.processedEnemySpawns.Select(m => m.rate).ToArray();
		// 2 / 6.5 is the first kind's raw rate of 2 over a raw total of 6.5.
		Assert.Equal(2 / 6.5f, table[0], 3);
		Assert.Equal(table.OrderBy(r => r), table);
		Assert.Equal(1f, table.Last(), 3);
		var ruins = All<RoomInfo>().Where(r => r.name.StartsWith("Ruins")).ToList();
		// In a ruins room, entries 4 and 5 differ by the Mollume's share.
		Assert.All(ruins, r => Assert.Equal(4 / 9.5f, r.enemySpawns[5].rate - r.enemySpawns[4].rate, 3));
		// A Mollume within 2 of the point 2 right of and 2 below a ruins room's origin counts as
		// spawned by that room.
		Assert.Contains(All<MollumeScript>(), m => ruins.Any(r => Mathf.Abs(m.transform.position.x - r.transform.position.x - 2) < 2 && Mathf.Abs(m.transform.position.y - r.transform.position.y + 2) < 2));
		Assert.Equal(6, enemies.Select(e => e.name).Distinct().Count());
	}

	[Fact]
	public void VariationMarkersAreResolved()
	{
		Assert.Empty(All<RandomErase>());
		Assert.Empty(All<RandomReplace>());
		Assert.Empty(All<EraseOnDir>());
		Assert.Empty(All<EraseXChildren>());
		Assert.Empty(All<PlaceObject>());
		Assert.Empty(All<PlaceRandomObject>());
		// EraseOnDir kept its tile only in rooms that open neither up nor left.
		foreach (RoomInfo room in All<RoomInfo>().Where(r => r.name.StartsWith("Room")))
		{
			bool inner = room.GetComponentsInChildren(typeof(Tile)).Any(t => Vector3.Distance(t.transform.position, room.transform.position + new Vector3(1.5f, -1.5f, 0)) < 0.1f);
			// dirs & 6 keeps bits 2 and 4: dirs 9 gives 0, so the inner tile stays, while dirs 12
			// gives 4, so it is erased.
			Assert.Equal((room.dirs & 6) == 0, inner);
		}
	}

	[Fact]
	public void BackgroundsLightenNearWalls()
	{
		var tiles = All<Tile>().Where(t => t.collider).Select(t => t.transform.position).ToList();
		var backgrounds = All<LightenBG>();
		foreach (LightenBG bg in backgrounds)
		{
			// The top right vertex lies on the room's corner tile; the middle one is white only with a tile beside it.
			Color[] colors = bg.GetComponent<MeshFilter>().mesh.colors;
			Vector3 middle = bg.transform.position;
			Assert.Equal(1f, colors[24].r);
			Assert.Equal(tiles.Any(p => Mathf.Abs(p.x - middle.x) < 0.9f && Mathf.Abs(p.y - middle.y) < 0.9f), colors[12].r == 1);
		}
		Assert.Contains(backgrounds, b => b.GetComponent<MeshFilter>().mesh.colors[12].r < 0.5f);
	}

	[Fact]
	public void DiggingOutATileSwapsItsMeshAndSpawnsGibsAndContents()
	{
		// A tile with the mushroom mesh, which holds a treasure.
		Tile tile = All<Tile>().Last(t => t.breakable && t.fullyObscured && t.meshEffect);
		Mesh before = tile.GetComponent<MeshFilter>().sharedMesh;
		int gibs = GibControl.gibs.length;
		tile.SendMessage("OnDigOut", CaveManager.DIR_RIGHT);
		// Long enough for the neighbours to finish reshading, so the other tests read a settled level.
		s.Do("wait 120");
		Assert.NotSame(before, tile.GetComponent<MeshFilter>().sharedMesh);
		// The dig appends exactly two gibs after those already listed.
		Assert.Equal(gibs + 2, GibControl.gibs.length);
		Assert.All(Enumerable.Range(gibs, 2), i => Assert.IsType<GameObject>(GibControl.gibs[i]));
		Assert.Contains(All<Treasure>(), c => Vector3.Distance(c.transform.position, tile.transform.position) < 0.01f);
	}
}

public class CaveRuleTests
{
	/// <summary>
	/// noEntryDirs is the complement of dirs in four bits: dirs 3 gives 12.
	/// </summary>
	static RoomInfo Info(int dirs, bool treasure = false, float weight = 1)
	{
		var go = new GameObject("Room" + dirs, typeof(RoomInfo));
		var info = go.GetComponent<RoomInfo>();
		info.dirs = dirs;
		info.noEntryDirs = 15 & ~dirs;
		info.isTreasureRoom = treasure;
		info.spawnWeighting = weight;
		return info;
	}

	[Fact]
	public void RoomsFitOnlyTheirOwnOpeningsAndTreasureKind()
	{
		new Session("Loader");
		var caves = new GameObject("Caves", typeof(CaveManager)).GetComponent<CaveManager>();
		var rooms = new[] { Info(1).transform, Info(1 | 2).transform, Info(1 | 2, true).transform, Info(0).transform };
		// Only the non-treasure room whose openings are exactly 1|2 fits; with -1 every
		// non-treasure room fits, three of the four.
		Array fits = caves.GetEligibleRooms(rooms, 1 | 2, false);
		Assert.Equal(new object[] { rooms[1] }, fits.ToBuiltin(typeof(object)));
		Assert.Equal(new object[] { rooms[2] }, caves.GetEligibleRooms(rooms, 1 | 2, true).ToBuiltin(typeof(object)));
		Assert.Equal(3, caves.GetEligibleRooms(rooms, -1, false).length);
	}

	[Fact]
	public void WeightedPickFollowsCumulativeBounds()
	{
		var s = new Session("Loader", seed: 3);
		var caves = new GameObject("Caves", typeof(CaveManager)).GetComponent<CaveManager>();
		var pool = new Array(Info(1, weight: 1).transform, Info(2, weight: 3).transform);
		// Weights 1 and 3 give the second room 3/4 of picks, about 300 of 400, and seed 3 makes
		// the count repeat.
		int heavy = Enumerable.Range(0, 400).Count(_ => caves.ChooseEligibleRoom(pool) == pool[1]);
		Assert.InRange(heavy, 260, 340);
	}

	[Fact]
	public void RoomSpawnsReplaceSharedOnesByNameAndNormalise()
	{
		new Session("Loader");
		Transform gelfis = new GameObject("Gelfis").transform, mole = new GameObject("Mollume").transform, other = new GameObject("Other").transform;
		CaveManager.unprocessedEnemySpawns = new[] { new MonsterSpawn { enemy = gelfis, rate = 1 }, new MonsterSpawn { enemy = mole, rate = 1 } };
		var room = new GameObject("Room", typeof(RoomInfo)).GetComponent<RoomInfo>();
		room.enemySpawns = new[] { new MonsterSpawn { enemy = mole, rate = 2 }, new MonsterSpawn { enemy = other, rate = 1 } };
		room.Start();
		Assert.Equal(new[] { gelfis, mole, other }, room.enemySpawns.Select(m => m.enemy));
		// The room's Mollume rate 2 replaces the shared rate 1 by name and Other is appended; over
		// the total of 4 the cumulative rates are 1/4, 3/4 and 4/4.
		Assert.Equal(new[] { 0.25f, 0.75f, 1f }, room.enemySpawns.Select(m => m.rate));
	}
}
