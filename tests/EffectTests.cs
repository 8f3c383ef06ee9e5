/*
 * Checks effect components, small behaviours and editor tools against the Generator scene with
 * cave generation switched off. Each test spawns prefabs taken from the CaveManager, advances
 * frames through Host wait commands, and then asserts on lights, particles, transforms, meshes and
 * recorded GL draws. Level has to run first in any test that uses caves, because it opens the
 * session that Session.Find and Frames act on. The last test opens the EffectTest scene and never
 * calls Level.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Effects, small behaviours and tools, in the level's scene with generation held back, so the
// scene's prefabs are at hand as a designer has them.
public class EffectTests
{
	/// <summary>
	/// Opens the Generator scene and clears toCreate before any frame runs. The scene's prefabs can
	/// then be reached while no level is built, and the returned CaveManager supplies every prefab
	/// the tests spawn.
	/// </summary>
	static CaveManager Level()
	{
		new Session("Generator");
		var caves = Session.Find<CaveManager>();
		caves.toCreate = false;
		return caves;
	}

	/// <summary>
	/// The cast holds because every prefab passed in is a Transform.
	/// </summary>
	static Transform Spawn(Transform prefab, Vector3 at) { return (Transform)Object.Instantiate(prefab, at, Quaternion.identity); }
	/// <summary>
	/// Takes the first Tile under the first dirt clump prefab; its mesh data and effects are reused
	/// by several tests.
	/// </summary>
	static Tile TilePrefab(CaveManager caves) { return (Tile)caves.dirtClumps[0].GetComponentsInChildren(typeof(Tile))[0]; }
	/// <summary>
	/// Assertions after this call see the state after n frames.
	/// </summary>
	static void Frames(int n) { Host.Command("wait " + n); }

	[Fact]
	public void LightsFadeFlickerAndFlashTheScreen()
	{
		CaveManager caves = Level();
		var fading = new GameObject("ExplosionLight", typeof(Light), typeof(LightFadeWithTime));
		fading.GetComponent<LightFadeWithTime>().lifetime = 1;
		// Entry 1 of the tile's mesh data carries the mushroom effect, and its child light is
		// expected to be the only one named Glow.
		Transform mushrooms = Spawn(TilePrefab(caves).tileMeshDataArray[1].meshEffect, Vector3.zero);
		Light glow = mushrooms.GetComponentInChildren(typeof(Light)) as Light;
		Assert.Single(Session.All<Light>(), l => l.name == "Glow");
		// Sets a known volume so the whiteout from beamEffectB can be seen dropping it to zero and
		// later restoring exactly 0.5.
		AudioListener.volume = 0.5f;
		Spawn(caves.beamEffectB, Vector3.zero);
		// Thirty frames is about halfway through the one second lifetime, so the fading light
		// should be near 0.5, while the glow keeps intensity 1 and range 10.
		Frames(30);
		Assert.InRange(fading.light.intensity, 0.4f, 0.6f);
		Assert.InRange(glow.intensity, 0.9f, 1.1f);
		Assert.InRange(glow.range, 9.9f, 10.1f);
		// Whiteout at speed 4 silences the listener within a quarter second, and fades back after 1.2 s.
		Assert.Equal(0f, AudioListener.volume, 3);
		// Fifty more frames is past the one second lifetime.
		Frames(50);
		Assert.True(fading.light.intensity <= 0);
		// A further 90 frames, 170 in all, is past the whiteout's 1.2 s.
		Frames(90);
		Assert.Equal(0.5f, AudioListener.volume, 2);
	}

	[Fact]
	public void SkyCloudsLiveOnAndEffectsStopThenGo()
	{
		CaveManager caves = Level();
		Frames(2);
		var sky = GameObject.Find("Sky").particleEmitter;
		Assert.Equal(30, sky.particles.Length);
		// Its particles are placed in the Sky's own space, so they move with it.
		Assert.False(sky.useWorldSpace);
		var cloud = GameObject.Find("Cloud");
		Assert.Equal(20, cloud.particleEmitter.particles.Length);
		Assert.InRange(cloud.transform.position.y, 20, 100);
		Assert.Equal(40f, cloud.transform.position.z);
		// Spawned away from the origin, so the spot where the sparks were left can be told apart
		// from the world origin.
		Transform beam = Spawn(caves.beamEffectA, new Vector3(3, 4, 0));
		Frames(1);
		// Its sparks came with it and were left where it appeared.
		Assert.Null(beam.Find("BeamSparks"));
		Assert.Equal(beam.position, GameObject.Find("BeamSparks").transform.position);
		// After 66 frames the beam has stopped emitting but still exists; 60 frames later it is
		// destroyed, and the sky still holds its 30 particles.
		Frames(65);
		Assert.False(beam.particleEmitter.emit);
		Assert.True(beam);
		Frames(60);
		Assert.False(beam);
		Assert.Equal(30, sky.particles.Length);
	}

	[Fact]
	public void TileEffectsRunOnlyNearTheRobot()
	{
		CaveManager caves = Level();
		// Placed 100 units along x, far from the player, so its emitter should stay off.
		Transform mushrooms = Spawn(TilePrefab(caves).tileMeshDataArray[1].meshEffect, new Vector3(100, 0, 0));
		CaveManager.playerObject = GameObject.FindWithTag("Player").transform;
		Frames(100);
		Assert.False(mushrooms.particleEmitter.emit);
		// Moving it onto the player must turn emission on within 100 frames.
		mushrooms.position = CaveManager.playerObject.position;
		Frames(100);
		Assert.True(mushrooms.particleEmitter.emit);
	}

	[Fact]
	public void PropsFollowSpinAndStayInTheirPlane()
	{
		Level();
		GameObject player = GameObject.FindWithTag("Player");
		player.transform.position = new Vector3(12, 3, 0);
		Frames(1);
		// With the player at (12, 3, 0) the Sky follows the player's x only and keeps y 20 and z
		// 30.
		Assert.Equal(new Vector3(12, 20, 30), GameObject.Find("Sky").transform.position);
		var spinner = new GameObject("Prop", typeof(Spinner)).GetComponent<Spinner>();
		// At 90 degrees per second about z, 60 frames should give about 90 degrees.
		spinner.rotationVector = new Vector3(0, 0, 90);
		var gib = new GameObject("Gib", typeof(BoxCollider), typeof(NoZPhysics));
		gib.rigidbody.velocity = new Vector3(1, 0, 3);
		gib.rigidbody.angularVelocity = new Vector3(2, 2, 2);
		Frames(60);
		Assert.InRange(spinner.transform.eulerAngles.z, 88, 92);
		Assert.Equal(0f, gib.rigidbody.velocity.z);
		Assert.Equal(new Vector3(0, 0, gib.rigidbody.angularVelocity.z), gib.rigidbody.angularVelocity);
	}

	[Fact]
	public void TestSceneSpawnsOnAnyKeyAndTestTerrainShadesItsTiles()
	{
		CaveManager caves = Level();
		var spawner = new GameObject("Spawner", typeof(SpawnOnAnyKey)).GetComponent<SpawnOnAnyKey>();
		spawner.prefab = caves.beamEffectA;
		var terrain = new GameObject("TestTerrain");
		// A 3 by 3 block with centres on half units, so the middle tile at (1.5, -1.5) is enclosed
		// on every side.
		for (int x = 0; x < 3; x++)
			for (int y = 0; y < 3; y++) Spawn(TilePrefab(caves).transform, new Vector3(x + 0.5f, -y - 0.5f, 0)).parent = terrain.transform;
		terrain.AddComponent<TileTestTerrain>();
		// A Fire1 press and release followed by a Jump press should give two spawns, one per
		// press, counted by clone name.
		Host.Command("down Fire1");
		Frames(1);
		Host.Command("up Fire1");
		Frames(1);
		Host.Command("down Jump");
		Frames(1);
		Assert.Equal(2, Object.FindObjectsOfType(typeof(Transform)).Count(t => t.name == "BeamEffectA(Clone)"));
		Frames(200);
		Tile middle = terrain.transform.Cast<Transform>().Select(t => t.GetComponent<Tile>()).Single(t => Vector3.Distance(t.transform.position, new Vector3(1.5f, -1.5f, 0)) < 0.01f);
		Assert.True(middle.fullyObscured);
		Assert.Equal(0f, middle.GetComponent<MeshFilter>().mesh.colors[0].a, 3);
	}

	[Fact]
	public void EditorToolsSetSoundsReplaceTilesAndLayOutRooms()
	{
		CaveManager caves = Level();
		Tile prefab = TilePrefab(caves);
		// This tile sits apart from the room at x 9, showing that AddScriptToTiles reaches loose
		// tiles too.
		Transform room = Spawn(caves.rooms[0], Vector3.zero), other = Spawn(prefab.transform, Vector3.right * 9);
		var sound = new AudioClip("newBreak", 1);
		var tools = new GameObject("Tools", typeof(AddScriptToTiles), typeof(ReplaceTiles));
		tools.GetComponent<AddScriptToTiles>().sound = sound;
		tools.GetComponent<AddScriptToTiles>().toPerform = true;
		tools.GetComponent<ReplaceTiles>().replaceWith = caves.outerDirtClumps[0].GetComponentsInChildren(typeof(Tile))[0].transform;
		tools.GetComponent<ReplaceTiles>().toPerform = true;
		Frames(1);
		Assert.Same(sound, other.GetComponent<DestroyEffect>().breakSound);
		// The room's dirt tiles are rock now, in their places, the corner one keeping its chance to be erased.
		var tiles = room.GetComponentsInChildren(typeof(Tile));
		Assert.All(tiles, t => Assert.Equal("Rock(Clone)", t.name));
		Assert.Equal(0.3f, tiles.Single(t => Vector3.Distance(t.transform.position, new Vector3(0.5f, -0.5f, 0)) < 0.01f).GetComponent<RandomErase>().chanceToErase);

		// One child per room prefab from each list, laid in a row spaced by roomSize.x, so the
		// last child sits at (count - 1) times that width.
		var rooms = new GameObject("DebugRooms", typeof(DebugRooms)).transform;
		Frames(1);
		int expected = caves.rooms.Length + caves.dirtClumps.Length + caves.surfaceRooms.Length + caves.entranceRooms.Length;
		Assert.Equal(expected, rooms.Cast<Transform>().Count());
		Assert.Equal((expected - 1) * caves.roomSize.x, rooms.Cast<Transform>().Last().position.x);
	}

	[Fact]
	public void ImageEffectBaseTurnsOffAndDrawsItsPlaneBorderAndQuad()
	{
		// This scene reports image effects as unsupported, so after one frame the effect disables
		// itself and logs the error.
		var s = new Session("EffectTest");
		var cam = new GameObject("Camera", typeof(PostEffectsBase));
		var effect = cam.GetComponent<PostEffectsBase>();
		Assert.NotNull(cam.camera);
		Host.Command("wait 1");
		Assert.False(effect.enabled);
		Assert.True(s.Printed("error Image effects or render textures are not supported."));
		Assert.False(effect.CheckShader(Shader.Find("Hidden/Blur")));
		// Cleared so that each following Single or Last reads only the draws made here.
		GL.Drawn.Clear();
		var material = new Material(Shader.Find("Hidden/Blur"));
		var target = new RenderTexture(640, 480, 0);
		effect.DrawLowLevelPlaneAlignedWithCamera(2, new RenderTexture(640, 480, 0), target, material, cam.camera);
		GL.Primitive plane = GL.Drawn.Single();
		Assert.Same(target, plane.target);
		// For the camera's 60 degree field of view, the half height at distance 2 is 2 · tan 30°,
		// about 1.155; the half width is that times the aspect.
		float half = 2 * Mathf.Tan(30 * Mathf.Deg2Rad);
		Assert.Equal(-half * cam.camera.aspect, plane.vertices[0].x, 3);
		Assert.Equal(half, plane.vertices[2].y, 3);
		Assert.Equal(-2f, plane.vertices[0].z);
		Assert.Equal(new Vector3(0, 1, 0), plane.texCoords[0]);
		effect.DrawBorder(target, material);
		Assert.Equal(16, GL.Drawn.Last().vertices.Count);
		// One pixel of the 640 wide target is 1/640 in the coordinates drawn.
		Assert.Equal(1f / 640, GL.Drawn.Last().vertices[1].x, 6);
		effect.DrawLowLevelQuad(0.25f, 0.75f, 0.25f, 0.75f, target, target, material);
		Assert.Equal(new[] { 0.25f, 0.75f }, GL.Drawn.Last().vertices.Select(v => v.x).Distinct().OrderBy(x => x));
	}
}
