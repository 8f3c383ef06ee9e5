// The scenes the scripts load by name, built in code with blank placeholder art (the engine's scene
// files are not part of the code).
using System;
using UnityEngine;

public static class Scenes
{
	public const string Loader = "Loader";

	public static bool Build(string name)
	{
		switch (name)
		{
			case Loader: BuildLoader(); return true;
			case "MainMenu": BuildMainMenu(); return true;
			case "LevelSelect": BuildLevelSelect(); return true;
			case "GameOver": BuildGameOver(); return true;
			case "Generator": BuildGenerator(); return true;
			case "Tutorial": BuildTutorial(); return true;
			default: return false;
		}
	}

	// The first scene: start-up settings and the portal link.
	static void BuildLoader()
	{
		new GameObject("PersistentData", typeof(PersistentData));
		new GameObject("Kongregate", typeof(Kongregate));
	}

	// The menu: a camera looking along +z at three panels 4 units ahead (screen x 154, 300 and 446 at y 225).
	static void BuildMainMenu()
	{
		GameObject cam = Obj("Camera", Vector3.zero, null, typeof(Camera), typeof(AudioSource), typeof(MainMenu), typeof(Options));
		var options = OptionsScreen(cam);
		options.enabled = false;
		var menu = cam.GetComponent<MainMenu>();
		menu.optionsScript = options;
		menu.gSkin = Skin("CreditsInfo", "Loading Tutorial", "Tutorial Message");
		menu.blackoutTexture = Blank();
		menu.tutorialMessageTexture = Blank();
		menu.highlightSound = Sound("highlight");
		menu.selectSound = Sound("select");
		Suit();
		Panel("PlayPlane", new Vector3(-1.5f, 0, 4));
		Panel("OptionsPlane", new Vector3(0, 0, 4));
		Panel("CreditsPlane", new Vector3(1.5f, 0, 4));
	}

	// The planet select: the camera 30 units out on a pivot; the planet (layer 8) fills the screen
	// centre 22 units away, Embark rides with the camera 10 units ahead at screen (417, 147).
	static void BuildLevelSelect()
	{
		GameObject pivot = Obj("Pivot", Vector3.zero, null);
		GameObject cam = Obj("Camera", new Vector3(0, 0, -30), pivot.transform, typeof(Camera), typeof(AudioSource), typeof(LevelSelect), typeof(CaveManager));
		Music(Obj("Music", cam.transform.position, cam.transform));
		GameObject planet = Obj("Planet", Vector3.zero, null, typeof(SphereCollider), typeof(MeshRenderer));
		planet.layer = PlanetLayer;
		planet.GetComponent<SphereCollider>().radius = 8;
		planet.renderer.sharedMaterial = Mat();
		Obj("Arrow", new Vector3(0, 10, 0), planet.transform, typeof(Spinner)).GetComponent<Spinner>().rotationVector = new Vector3(0, 0, 90);
		Panel("EmbarkPlane", new Vector3(3, -2, -20)).transform.parent = cam.transform;
		var select = cam.GetComponent<LevelSelect>();
		select.planet = planet.transform;
		select.planetLayer = 1 << PlanetLayer;
		select.gSkin = Skin("Level Size A", "Level Size B", "SpinMessage");
		select.blackoutTexture = Blank();
		select.highlightSound = Sound("highlight");
		select.selectSound = Sound("select");
		var caves = cam.GetComponent<CaveManager>();
		caves.toCreate = false;
		CaveParameters(caves);
		// The size labels' bounds (80, 120, 160 units) fit full-sized rooms, not the level's small ones.
		caves.roomSize = new Vector2(16, 16);
	}

	// Game over: the dead suit, the music and the screen's script.
	static void BuildGameOver()
	{
		Suit();
		Music(Obj("Music", Vector3.zero, null));
		var gui = Obj("GameOverGUI", Vector3.zero, null, typeof(GameOverGUI)).GetComponent<GameOverGUI>();
		gui.gSkin = Skin("Game Over", "Final Score", "Final Score Numbers", "Press Any Key");
		gui.blackoutTexture = Blank();
	}

	const int TileLayer = 11;
	const int DirAll = 15;

	// The level: the generator with its prefabs, the robot, the ship, the camera with the HUD and the light.
	static void BuildGenerator()
	{
		GameObject generator = Obj("Generator", Vector3.zero, null, typeof(CaveManager), typeof(GibControl));
		var caves = generator.GetComponent<CaveManager>();
		CaveParameters(caves);
		caves.minRuinsDepth = 0.4f;
		caves.maxRuinsDepth = 0.8f;
		caves.chunksPerYield = 40;
		caves.shipDelay = 0.5f;
		caves.beamSpawnDelay = 0.5f;
		caves.terrainParent = Obj("Terrain", Vector3.zero, null).transform;

		Transform tile = TilePrefab("Tile-Dirt", true);
		Transform rock = TilePrefab("Rock", false);
		Transform mole = MollumePrefab();
		caves.enemySpawns = new[] {
			new MonsterSpawn { enemy = GelfisPrefab("Gelfis", 0.8f, 3, null), rate = 2, sizeVariation = 0.2f },
			new MonsterSpawn { enemy = GelfisPrefab("Gelfizz", 0.8f, 3, Hazard("GelfizzAcid", 2, 1.5f)), rate = 1, sizeVariation = 0.2f },
			new MonsterSpawn { enemy = GelfisPrefab("Gelfoom", 0.8f, 3, Hazard("GelfoomBurst", 0.5f, 2.5f)), rate = 1, sizeVariation = 0.2f },
			new MonsterSpawn { enemy = GelfisPrefab("Gigelfis", 1f, 8, null), rate = 0.5f, sizeVariation = 0.1f },
			new MonsterSpawn { enemy = GelfisPrefab("BabyGelfis", 0.5f, 1, null), rate = 1, sizeVariation = 0.2f },
			new MonsterSpawn { enemy = mole, rate = 1, sizeVariation = 0.1f } };
		var rooms = new System.Collections.Generic.List<Transform>();
		var ruins = new System.Collections.Generic.List<Transform>();
		for (int dirs = 0; dirs <= DirAll; dirs++)
		{
			rooms.Add(Room("Room" + dirs, dirs, tile, rock, false, false));
			Transform ruin = Room("Ruins" + dirs, dirs, tile, rock, true, false);
			// Ruins rooms favour the Mollume.
			ruin.GetComponent<RoomInfo>().enemySpawns = new[] { new MonsterSpawn { enemy = mole, rate = 4, sizeVariation = 0.1f } };
			ruins.Add(ruin);
			Transform treasure = Room("TreasureRoom" + dirs, dirs, tile, rock, false, true);
			rooms.Add(treasure);
			ruins.Add(treasure);
		}
		caves.rooms = rooms.ToArray();
		caves.ruinsRooms = ruins.ToArray();
		caves.surfaceRooms = new[] { Clump("Surface", tile, 0), Clump("SurfaceBush", tile, 1) };
		caves.dirtClumps = new[] { Clump("Dirt", tile, 0) };
		caves.outerDirtClumps = new[] { Clump("OuterRock", rock, 0) };
		caves.entranceRooms = new[] { Clump("EntranceLeft", tile, 0), Room("EntranceShaft", 2 | 8, tile, rock, false, false) };
		caves.landingSite = Clump("LandingSite", rock, 0);
		caves.leftCliff = Cliff("LeftCliff", rock, RoomTiles - 1);
		caves.rightCliff = Cliff("RightCliff", rock, 0);
		BeamEffects(out caves.beamEffectA, out caves.beamEffectB);
		generator.GetComponent<GibControl>().maxGibs = 30;

		GameObject player = PlayerObject(new Vector3(0, 10, 0));
		GameObject ship = Ship();
		caves.shipObject = ship.transform;
		GameObject cam = LevelCamera(caves, player, ship);
		caves.cameraScript = cam.GetComponent<SideCamera>();
		caves.guiScript = cam.GetComponent<InGameGUI>();
		ship.GetComponent<Spaceship>().cameraScript = caves.cameraScript;
		PlayerLight(player, caves);
		Sky(player);
	}

	// The beam-down: sparks that stay where the beam appeared, then a second beam that flashes the screen white as the robot arrives.
	static void BeamEffects(out Transform a, out Transform b)
	{
		a = Effect("BeamEffectA", 1, beam => Obj("BeamSparks", Vector3.zero, beam, typeof(ParticleEmitter), typeof(DetachFromParent), typeof(DestroySelf)).GetComponent<DestroySelf>().lifetime = 2);
		b = Effect("BeamEffectB", 1, beam => beam.gameObject.AddComponent<BlindPlayer>());
	}

	// Clouds over the surface: a sky emitter that follows the robot across, and a volumetric cloud.
	static void Sky(GameObject player)
	{
		GameObject sky = Obj("Sky", new Vector3(0, 20, 30), null, typeof(ParticleEmitter), typeof(SkyParticleSystem), typeof(FollowTargetScript));
		ParticleEmitter emitter = Emitter(sky, 0);
		emitter.emit = emitter.useWorldSpace = false;
		var clouds = sky.GetComponent<SkyParticleSystem>();
		clouds.cloudPosStart = new Vector3(-40, 0, 0);
		clouds.cloudPosEnd = new Vector3(40, 10, 10);
		clouds.cloudNumber = 3;
		clouds.cloudParticles = 10;
		clouds.cloudTopColour = Color.white;
		clouds.cloudBottomColour = Color.grey;
		var follow = sky.GetComponent<FollowTargetScript>();
		follow.target = player.transform;
		follow.followX = true;
		follow.offset = new Vector3(0, 20, 30);
		GameObject cloud = Obj("Cloud", new Vector3(0, 40, 40), null, typeof(EllipsoidParticleEmitter), typeof(VolumetriccloudScript));
		var volume = cloud.GetComponent<VolumetriccloudScript>();
		// Its particles live on around the cloud, spread over the CloudHeight that its colours are shaded across.
		var puffs = (EllipsoidParticleEmitter)Emitter(cloud, 20);
		puffs.emit = puffs.useWorldSpace = false;
		puffs.minEnergy = puffs.maxEnergy = 100000;
		puffs.ellipsoid = new Vector3(2, 1, 1) * volume.CloudHeight;
		volume.CloudColor = Color.grey;
		volume.CloudHighlight = Color.white;
	}

	// The tutorial: a fixed strip of ground over two rooms (the second holds a fuel cell that cannot
	// explode), walled with rock; its map for the HUD's minimap (cells of RoomTiles, two columns left
	// of x 0); the robot, the ship, the camera with the HUD and hint boxes in sets.
	static void BuildTutorial()
	{
		var caves = Obj("Caves", Vector3.zero, null, typeof(CaveManager), typeof(GibControl)).GetComponent<CaveManager>();
		caves.toCreate = false;
		caves.roomSize = new Vector2(RoomTiles, RoomTiles);
		caves.entryPos = new Vector3(4, 0, 0);
		caves.furthestDistance = new Vector2(8, -4);
		caves.croppedRoomsSize = new Vector2(6, 3);
		caves.croppedRooms = new bool[18];
		caves.croppedDirs = new int[18];
		caves.croppedRooms[9] = caves.croppedRooms[10] = true;
		caves.croppedDirs[9] = 2 | 1;
		caves.croppedDirs[10] = 4;
		GameObject terrain = Obj("Terrain", Vector3.zero, null);
		Transform tile = TilePrefab("Tile-Dirt", true), rock = TilePrefab("Rock", false);
		for (int c = -8; c < 16; c++)
			for (int r = -4; r < 5; r++)
				if (r == -1 || (r >= 0 && (c < 4 || c > 11 || r == 4)) || c == -8 || c == 15) Place(r == -1 && c > -8 && c < 15 ? tile : rock, terrain, c, r);
		Transform start = (Transform)UnityEngine.Object.Instantiate(Room("Start", 2 | 1, tile, rock, false, false), new Vector3(4, 0, 0), Quaternion.identity);
		Transform end = (Transform)UnityEngine.Object.Instantiate(Room("FuelRoom", 4, tile, rock, false, true), new Vector3(8, 0, 0), Quaternion.identity);
		start.parent = end.parent = terrain.transform;
		((FuelCell)end.GetComponentInChildren(typeof(FuelCell))).canExplode = false;

		GameObject player = PlayerObject(new Vector3(0, 4, 0));
		GameObject ship = Ship();
		GameObject cam = LevelCamera(caves, player, ship);
		var tutorial = Obj("Tutorial", Vector3.zero, null, typeof(Tutorial)).GetComponent<Tutorial>();
		tutorial.shipObject = ship.transform;
		tutorial.cameraScript = ship.GetComponent<Spaceship>().cameraScript = cam.GetComponent<SideCamera>();
		tutorial.guiScript = cam.GetComponent<InGameGUI>();
		tutorial.guiScript.minimapOffset = new Vector2(2, 0);
		tutorial.landingPos = player.transform.position;
		tutorial.terrainParent = terrain.transform;
		BeamEffects(out tutorial.beamEffectA, out tutorial.beamEffectB);
		tutorial.beamSpawnDelay = tutorial.shipDelay = 0.5f;
		PlayerLight(player, caves);
		Hint(tutorial.guiScript, "Walk with the arrow keys", 0, new Vector3(3, 2.5f, 0)).toIncrement = true;
		Hint(tutorial.guiScript, "Hold down and Fire2 to drill", 1, new Vector3(6, 2.5f, 0));
		Hint(tutorial.guiScript, "Carry the fuel cell back to the ship", 1, new Vector3(10, -2, 0));
	}

	static HintBox Hint(InGameGUI gui, string text, int set, Vector3 position)
	{
		var hint = TriggerBox<HintBox>("HintBox", position, new Vector3(2, 3, 1), null);
		hint.guiScript = gui;
		hint.hint = text;
		hint.hintSet = set;
		return hint;
	}

	// A breakable (or solid) tile: collider, quad mesh, shading, dig and gib art, foliage (dirt only), contents and effects.
	static Transform TilePrefab(string name, bool breakable)
	{
		GameObject go = Obj(name, Vector3.zero, null, typeof(BoxCollider), typeof(MeshFilter), typeof(MeshRenderer), typeof(Tile), typeof(DestroyEffect));
		go.layer = TileLayer;
		if (breakable) go.tag = "BreakableTile";
		go.GetComponent<MeshFilter>().sharedMesh = Quad();
		var t = go.GetComponent<Tile>();
		t.breakable = breakable;
		if (breakable) t.surfaceFoliage = Prefab(Obj("Foliage", Vector3.zero, null, typeof(MeshRenderer))).transform;
		t.layerMask = 1 << TileLayer;
		t.tileMeshDataArray = new[] {
			new TileMeshData { tileMesh = Quad(), chance = 3 },
			new TileMeshData { tileMesh = Quad(), chance = 1, meshEffect = Mushrooms(), tileContents = Prefab(TreasureObject(Vector3.zero, null)).transform, tileContentCount = 1 } };
		t.surfaceMeshes = new[] { Quad() };
		t.digTileMeshes = new[] { Quad() };
		t.destroyedTileMeshes = new[] { Quad() };
		t.gibs = new[] { new TileGibs { prefab = Gib(), count = 2 } };
		t.explosionChance = 0.05f;
		t.explosion = ExplosionPrefab();
		var effect = go.GetComponent<DestroyEffect>();
		effect.explosionEffect = Effect("BreakEffect", 1);
		effect.breakSound = Sound("break");
		return Prefab(go).transform;
	}

	// Glowing mushrooms on a tile: an emitter that runs only near the robot, with a flickering light.
	static Transform Mushrooms()
	{
		return Effect("Mushrooms", 0, effect =>
		{
			effect.gameObject.AddComponent<TurnOffWhenOffscreen>();
			Obj("Glow", Vector3.zero, effect, typeof(Light), typeof(LightRandomPulse));
		});
	}

	// The gas pocket a dug tile may set off: branching fire, smoke and sparks, a fading light, shrapnel and a
	// short-lived blast trigger (with a kinematic body, as tiles have none) that breaks tiles and hurts the robot.
	static Transform ExplosionPrefab()
	{
		GameObject boom = Obj("GasPocketExplosion", Vector3.zero, null, typeof(ExplosionSystem));
		var script = boom.GetComponent<ExplosionSystem>();
		Transform[] parts = Array.ConvertAll(new[] { "ExplosionFire", "ExplosionSmoke", "ExplosionSparks" }, n =>
		{
			GameObject part = Obj(n, Vector3.zero, boom.transform, typeof(ParticleEmitter), typeof(ParticleAnimator));
			Emitter(part, 0).emit = false;
			return part.transform;
		});
		script.explosionFire = parts[0];
		script.explosionSmoke = parts[1];
		script.explosionSparks = parts[2];
		GameObject light = Obj("ExplosionLight", Vector3.zero, boom.transform, typeof(Light), typeof(LightFadeWithTime));
		light.light.intensity = 2;
		light.GetComponent<LightFadeWithTime>().lifetime = 3;
		script.explosionLight = light.transform;
		GameObject shrapnel = Obj("Shrapnel", Vector3.zero, null, typeof(BoxCollider), typeof(Rigidbody), typeof(MeshRenderer), typeof(DestroySelf));
		shrapnel.layer = IgnoreRaycast;
		shrapnel.transform.localScale = Vector3.one * 0.1f;
		shrapnel.GetComponent<DestroySelf>().lifetime = 3;
		script.explosionShrapnel = Prefab(shrapnel).transform;
		DamageTrigger blast = DamageZone(boom.transform, new Vector3(2.4f, 2.4f, 3));
		blast.name = "ExplodeRadius";
		blast.lifetime = 0.25f;
		blast.damage = 2;
		blast.gameObject.AddComponent<ExplodeRadius>();
		blast.gameObject.AddComponent<Rigidbody>().isKinematic = true;
		return Prefab(boom).transform;
	}

	static Transform Gib()
	{
		GameObject gib = Obj("Gib", Vector3.zero, null, typeof(BoxCollider), typeof(Rigidbody), typeof(MeshRenderer), typeof(NoZPhysics));
		gib.layer = IgnoreRaycast;
		gib.transform.localScale = Vector3.one * 0.2f;
		return Prefab(gib).transform;
	}

	// A room of RoomTiles x RoomTiles tiles: a border of tiles with two-tile gaps on its open sides,
	// an open middle, the variation markers and a background that lightens near the walls.
	static Transform Room(string name, int dirs, Transform tile, Transform rock, bool ruins, bool treasure)
	{
		GameObject room = Obj(name, Vector3.zero, null, typeof(RoomInfo));
		var info = room.GetComponent<RoomInfo>();
		info.dirs = dirs;
		info.noEntryDirs = DirAll & ~dirs;
		info.isTreasureRoom = treasure;
		for (int r = 0; r < RoomTiles; r++)
			for (int c = 0; c < RoomTiles; c++)
			{
				bool middleRow = r > 0 && r < RoomTiles - 1, middleColumn = c > 0 && c < RoomTiles - 1;
				if (middleRow && middleColumn) continue;
				if ((r == 0 && middleColumn && (dirs & 2) != 0) || (r == RoomTiles - 1 && middleColumn && (dirs & 8) != 0)
					|| (c == 0 && middleRow && (dirs & 4) != 0) || (c == RoomTiles - 1 && middleRow && (dirs & 1) != 0)) continue;
				Transform placed = Place(tile, room, c, r);
				if (r == 0 && c == 0) placed.gameObject.AddComponent<RandomErase>().chanceToErase = 0.3f;
				if (ruins && r == RoomTiles - 1 && c == 0)
				{
					var replace = placed.gameObject.AddComponent<RandomReplace>();
					replace.chanceToReplace = 0.5f;
					replace.replacement = rock;
				}
			}
		// An inner tile that goes where the room opens up or left; a chance of one more at the bottom right.
		Place(tile, room, 1, 1).gameObject.AddComponent<EraseOnDir>().eraseDirection = 2 | 4;
		var random = Marker<PlaceRandomObject>(room, RoomTiles - 2, RoomTiles - 2);
		random.chanceToPlace = 0.3f;
		random.objects = new[] { new RandomObjectInfo { @object = tile, chance = 2 }, new RandomObjectInfo { @object = rock, chance = 1 } };
		Marker<PlaceEnemy>(room, 1, 2);
		if (ruins) LaserObject(room.transform, new Vector3(1.05f, -1.5f, 0), (dirs & 1) == 0);
		else if (!treasure && (dirs & 8) == 0)
		{
			var spikes = Marker<PlaceRandomObject>(room, 1.5f, 2.35f);
			spikes.chanceToPlace = 0.3f;
			spikes.objects = new[] { new RandomObjectInfo { @object = Hazard("Spikes", 0, 1) } };
		}
		GameObject bg = Obj("Background", room.transform.position + new Vector3(RoomTiles / 2f, -RoomTiles / 2f, 1), room.transform, typeof(MeshFilter), typeof(MeshRenderer), typeof(LightenBG));
		bg.GetComponent<MeshFilter>().sharedMesh = Backdrop();
		// Treasure rooms hold the fuel cell, rooms open downward a treasure, other dead ends are secret rooms.
		Vector3 middle = new Vector3(RoomTiles / 2f, -RoomTiles / 2f, 0);
		if (treasure) FuelCellObject(middle + Vector3.left * 0.5f, room.transform);
		if ((dirs & 8) != 0) TreasureObject(middle + Vector3.down * 0.5f, room.transform);
		if (!treasure && dirs != 0 && (dirs & (dirs - 1)) == 0) TriggerBox<SecretRoom>("SecretRoom", middle, new Vector3(2, 2, 1), room.transform);
		return Prefab(room).transform;
	}

	// A treasure to pick up: in rooms that open downward, and what some dug tiles leave.
	static GameObject TreasureObject(Vector3 position, Transform parent)
	{
		var pickup = TriggerBox<Treasure>("Treasure", position, Vector3.one * 0.6f, parent);
		pickup.scoreValue = 100;
		pickup.collectSound = Sound("collect");
		return pickup.gameObject;
	}

	// The fuel cell: hovers on its own rigidbody; its light and emitters grow while it is carried, with rumble and quake sounds.
	static void FuelCellObject(Vector3 position, Transform parent)
	{
		GameObject cell = Obj("FuelCell", position, parent, typeof(Rigidbody), typeof(SphereCollider), typeof(FuelCell));
		cell.tag = "Fuel";
		cell.transform.localScale = Vector3.one * 0.2f;
		cell.GetComponent<SphereCollider>().radius = 1.5f;
		cell.GetComponent<FuelCell>().floatLayer = 1 << TileLayer;
		foreach (string name in new[] { "rumble", "lightQuake", "heavyQuake" })
		{
			AudioSource source = cell.AddComponent<AudioSource>();
			source.clip = Sound(name);
			source.loop = true;
			source.playOnAwake = false;
		}
		Obj("Intense Light", position, cell.transform, typeof(Light));
		Emitter(Obj("Beams", position, cell.transform, typeof(ParticleEmitter)), 10);
		Emitter(Obj("Centre Glow", position, cell.transform, typeof(ParticleEmitter)), 5);
	}

	// A trigger box on layer 2 (left out of raycasts) with its script: treasure, secret rooms, hint boxes, damage zones.
	static T TriggerBox<T>(string name, Vector3 position, Vector3 size, Transform parent) where T : Component
	{
		GameObject go = Obj(name, position, parent, typeof(BoxCollider), typeof(T));
		go.layer = IgnoreRaycast;
		var box = go.GetComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = size;
		return go.GetComponent<T>();
	}

	// A laser on a room wall aiming right: its beam, impact and muzzle emitters; it sweeps, or slides and pulses.
	static void LaserObject(Transform room, Vector3 offset, bool sweep)
	{
		GameObject laser = Obj("Laser", room.position + offset, room, typeof(Laser));
		Obj("LaserEffect", laser.transform.position, laser.transform, typeof(MeshRenderer)).renderer.sharedMaterial = Mat();
		foreach (string part in new[] { "LaserImpact", "LaserFire" })
			Emitter(Obj(part, laser.transform.position, laser.transform, typeof(ParticleEmitter)), 10);
		var script = laser.GetComponent<Laser>();
		script.laserStopLayer = 1 << TileLayer;
		script.rotationSettings = new LaserRotateSettings { toRotate = sweep, minimumAngle = -30, maximumAngle = 30, speed = 0.8f };
		script.slideSettings = new LaserSlideSettings { toSlide = !sweep, slideOffset = 0.4f, speed = 1.5f };
		script.pulseSpeed = sweep ? 0 : 2;
	}

	// A hurting hazard (spikes, acid, a burst): its emitter and a damage zone under it, gone after lifetime when one is given.
	static Transform Hazard(string name, float lifetime, float size)
	{
		GameObject hazard = Obj(name, Vector3.zero, null, typeof(ParticleEmitter));
		Emitter(hazard, 5);
		if (lifetime > 0) hazard.AddComponent<DestroySelf>().lifetime = (int)Mathf.Ceil(lifetime + 1);
		DamageZone(hazard.transform, lifetime > 0 ? new Vector3(size, size, 3) : new Vector3(2, 0.3f, 1)).lifetime = lifetime;
		return Prefab(hazard).transform;
	}

	// A damage zone under its parent (on the Ignore Raycast layer, so no mask the scripts cast with meets it).
	static DamageTrigger DamageZone(Transform parent, Vector3 size) { return TriggerBox<DamageTrigger>("DamageZone", parent.position, size, parent); }

	const int IgnoreRaycast = 2;

	// A solid block of tiles (surface pieces, dirt and rock clumps) with a pair of which variant 1
	// erases one, and places its corner tile through a marker.
	static Transform Clump(string name, Transform tile, int variant)
	{
		GameObject clump = Obj(name, Vector3.zero, null, typeof(RoomInfo));
		clump.GetComponent<RoomInfo>().canSpawnEnemies = false;
		GameObject pair = Obj("Pair", clump.transform.position, clump.transform, typeof(EraseXChildren));
		pair.GetComponent<EraseXChildren>().maxCount = variant;
		for (int r = 0; r < RoomTiles; r++)
			for (int c = 0; c < RoomTiles; c++)
				if (r == 0 && c == 0 && variant == 1) Marker<PlaceObject>(clump, c, r).tileToPlace = tile;
				else Place(tile, r == 1 && c < 2 ? pair : clump, c, r);
		return Prefab(clump).transform;
	}

	static Transform Place(Transform prefab, GameObject parent, float column, float row)
	{
		Vector3 corner = parent.transform.root.position;
		var t = (Transform)UnityEngine.Object.Instantiate(prefab, corner + new Vector3(column + 0.5f, -row - 0.5f, 0), prefab.rotation);
		t.name = prefab.name;
		t.parent = parent.transform;
		return t;
	}

	static T Marker<T>(GameObject parent, float column, float row) where T : Component
	{
		return Obj(typeof(T).Name, parent.transform.root.position + new Vector3(column + 0.5f, -row - 0.5f, 0), parent.transform, typeof(T)).GetComponent<T>();
	}

	// A wall at an end of the surface: a column of rock tiles on the surface's side of the end cell, from two
	// rooms above the ground down to the cave.
	static Transform Cliff(string name, Transform rock, int column)
	{
		GameObject cliff = Obj(name, Vector3.zero, null);
		for (int r = -RoomTiles; r < RoomTiles * 2; r++) Place(rock, cliff, column, r);
		return Prefab(cliff).transform;
	}

	// A short-lived effect: an emitter that stops after lifetime seconds and an object that goes a second later;
	// parts adds what else it carries before it is made a prefab.
	static Transform Effect(string name, float lifetime, Action<Transform> parts = null)
	{
		GameObject effect = Obj(name, Vector3.zero, null, typeof(ParticleEmitter));
		Emitter(effect, 5);
		if (lifetime > 0)
		{
			effect.AddComponent<TimedStopEmitting>().lifetime = (int)lifetime;
			effect.AddComponent<DestroySelf>().lifetime = (int)lifetime + 1;
		}
		parts?.Invoke(effect.transform);
		return Prefab(effect).transform;
	}

	static ParticleEmitter Emitter(GameObject go, float rate)
	{
		ParticleEmitter emitter = go.GetComponent<ParticleEmitter>();
		emitter.minEmission = emitter.maxEmission = rate;
		emitter.minEnergy = emitter.maxEnergy = 1;
		return emitter;
	}

	// The robot: its body, suit armature (claw and drill), jet, drilling and footstep emitters, shots and effects.
	static GameObject PlayerObject(Vector3 position)
	{
		GameObject player = Obj("Player", position, null, typeof(Rigidbody), typeof(BoxCollider), typeof(AudioSource), typeof(Player), typeof(AnimatePlayer));
		player.tag = "Player";
		player.rigidbody.isKinematic = true;
		player.GetComponent<BoxCollider>().size = new Vector3(0.8f, 0.7f, 0.8f);
		// The suit holds the clips, so their events come to it.
		GameObject suit = Obj("SphereSuit", position, player.transform, typeof(PlayerAnimationEvents));
		suit.transform.rotation = Quaternion.Euler(0, 90, 0);
		Animation anim = Anim(suit, "Jump", "Land", "RunLoop", "RunStart", "RunStop");
		anim["RunLoop"].clip.wrapMode = WrapMode.Loop;
		Events(anim, "RunLoop", "LeftStep", "RightStep");
		Events(anim, "RunStart", "ServoSound");
		Events(anim, "RunStop", "ServoSound");
		Events(anim, "Jump", "JumpSound");
		Events(anim, "Land", "BothStep");
		GameObject root = Obj("Root", position, Obj("Armature", position, suit.transform).transform, typeof(MeshRenderer));
		// The suit faces right; the claw's -right points ahead of it, where shots and carried objects go.
		Obj("ClawBase", position + new Vector3(0.3f, 0, 0), Obj("UpperShield_L", position, root.transform).transform).transform.rotation = Quaternion.Euler(0, 180, 0);
		Obj("Drill", position + new Vector3(0.4f, 0, 0), Obj("DrillBase", position, Obj("UpperShield_R", position, root.transform).transform).transform);
		GameObject jet = Obj("PlayerJet", position + new Vector3(0, -0.3f, 0), player.transform, typeof(ParticleEmitter));
		Emitter(jet, 20);
		Obj("JetLight", jet.transform.position, jet.transform, typeof(Light), typeof(AudioSource)).audio.clip = Sound("jet");
		Emitter(Obj("DrillingEffect", position, player.transform, typeof(ParticleEmitter)), 20);
		GameObject steps = Obj("FootStepEffect", position + new Vector3(0, -0.35f, 0), player.transform, typeof(ParticleEmitter));
		Emitter(steps, 5).emit = false;
		var script = player.GetComponent<Player>();
		script.collideLayer = 1 << TileLayer;
		script.physicMaterial = new PhysicMaterial("RobotBall");
		script.chargeEffect = Effect("ChargeEffect", 0);
		script.fullyChargedEffect = Effect("FullyChargedEffect", 1);
		script.respawnEffectA = Effect("RespawnEffectA", 1);
		script.respawnEffectB = Effect("RespawnEffectB", 1);
		script.explosionEffect = Effect("RobotExplosion", 2);
		script.explosionSound = Sound("explosion");
		script.drillStartSound = Sound("drillStart");
		script.drillLoopSound = Sound("drillLoop");
		script.drillEndSound = Sound("drillEnd");
		script.digStartSound = Sound("digStart");
		script.shot = Shot("Shot", 1);
		script.chargedShot = Shot("ChargedShot", 3);
		var events = suit.GetComponent<PlayerAnimationEvents>();
		events.mask = 1 << TileLayer;
		events.effect = steps.transform;
		events.leftFoot = Obj("Foot_L", position + new Vector3(-0.2f, -0.3f, 0), root.transform).transform;
		events.rightFoot = Obj("Foot_R", position + new Vector3(0.2f, -0.3f, 0), root.transform).transform;
		events.stepSound = Sound("step");
		events.servoSound = Sound("servo");
		events.landSound = Sound("land");
		events.jumpSound = Sound("jump");
		return player;
	}

	// A shot: flies by its rigidbody, a trigger that hurts what it touches, with its impact effect and sounds.
	static GameObject Shot(string name, float damage)
	{
		GameObject shot = Obj(name, Vector3.zero, null, typeof(Rigidbody), typeof(SphereCollider), typeof(ShotScript));
		shot.tag = "Shot";
		shot.rigidbody.useGravity = false;
		var trigger = shot.GetComponent<SphereCollider>();
		trigger.isTrigger = true;
		trigger.radius = 0.15f;
		var script = shot.GetComponent<ShotScript>();
		script.damage = damage;
		script.impactEffect = Effect(name + "Impact", 1);
		script.spawnSound = Sound("shot");
		script.hitSound = Sound("hit");
		return Prefab(shot);
	}

	// The ship: entry, exit and wait clips, a landing trigger, its armature, engines and trail.
	static GameObject Ship()
	{
		GameObject ship = Obj("Ship", new Vector3(0, 20, 12), null, typeof(Animation), typeof(BoxCollider), typeof(AudioSource), typeof(Spaceship));
		Animation anim = Anim(ship, "Entry", "Exit");
		Events(anim, "Entry", "PassSound", "MainEnginesOn", "LandingSound", "ShakeCamera", "MainEnginesOff");
		Events(anim, "Exit", "MainEnginesOn");
		var trigger = ship.GetComponent<BoxCollider>();
		trigger.isTrigger = true;
		// The ship waits 12 units back; its landing trigger is where the robot beams down, 3 below it.
		trigger.size = new Vector3(2, 3, 2);
		trigger.center = new Vector3(0, -2, -12);
		var script = ship.GetComponent<Spaceship>();
		script.shipArmature = Obj("ShipArmature", ship.transform.position, ship.transform).transform;
		script.engines = new[] { ShipEngine(ship, -1), ShipEngine(ship, 1) };
		script.engineTrailParticles = Obj("EngineTrail", ship.transform.position, ship.transform, typeof(ParticleEmitter)).transform;
		// The trail is emitted by the script while the engines run.
		Emitter(script.engineTrailParticles.gameObject, 0).emit = false;
		script.flyBySound = Sound("flyBy");
		script.landingSound = Sound("landing");
		script.exitEffect = Effect("ExitEffect", 1);
		script.ColourTop = Color.white;
		script.ColourBottom = Color.grey;
		return ship;
	}

	static Transform ShipEngine(GameObject ship, float side)
	{
		GameObject engine = Obj("Engine", ship.transform.position + new Vector3(side, -0.5f, 0), ship.transform, typeof(ParticleEmitter));
		Emitter(engine, 10).emit = false;
		return engine.transform;
	}

	// The camera: follow and music, the HUD with its minimap cells, the pause options, listener and reverb.
	static GameObject LevelCamera(CaveManager caves, GameObject player, GameObject ship)
	{
		GameObject cam = Obj("Camera", new Vector3(0, 5, -10), null, typeof(Camera), typeof(SideCamera), typeof(InGameGUI), typeof(Options), typeof(AudioListener), typeof(AudioReverbFilter), typeof(LevelData));
		OptionsScreen(cam).enabled = false;
		var follow = cam.GetComponent<SideCamera>();
		follow.generator = caves;
		follow.surfaceMusic = new[] { Sound("surface") };
		follow.depthAMusic = new[] { Sound("depthA") };
		follow.depthBMusic = new[] { Sound("depthB") };
		follow.escapeMusicA = Sound("escapeA");
		follow.escapeMusicB = Sound("escapeB");
		follow.escapeMusicC = Sound("escapeC");
		follow.escapeMusicD = Sound("escapeD");
		var hud = cam.GetComponent<InGameGUI>();
		hud.generator = caves;
		hud.gSkin = Skin("Countdown", "Message", "Score", "Lives");
		hud.loadingBG = hud.loadingBar = hud.loadingBarBG = hud.loadingBarBorder = Blank();
		hud.healthBarBorder = hud.livesBorder = hud.scoreBorder = hud.healthBar = Blank();
		hud.minimapBG = hud.whiteoutTexture = hud.blackoutTexture = hud.entranceArrow = Blank();
		hud.minimapCells = new Texture2D[19];
		for (int i = 0; i < hud.minimapCells.Length; i++) hud.minimapCells[i] = Blank();
		hud.minimapCellSize = new Vector2(4, 4);
		hud.playerObj = player.transform;
		hud.ship = ship.transform;
		cam.GetComponent<LevelData>().gui = hud;
		return cam;
	}

	// The robot's light, following it, with the sky light above the level.
	static void PlayerLight(GameObject player, CaveManager caves)
	{
		GameObject sky = Obj("SkyLight", new Vector3(0, 30, 0), null, typeof(Light));
		GameObject light = Obj("PlayerLight", player.transform.position, null, typeof(Light), typeof(PlayerLights));
		var lights = light.GetComponent<PlayerLights>();
		lights.target = player.transform;
		lights.generator = caves;
		lights.skyLight = sky.transform;
		lights.warmColour = new Color(1f, 0.9f, 0.75f);
		lights.coldColour = new Color(0.6f, 0.75f, 1f);
	}

	// A Gelfis kind: a walking jelly of the given size with its model, head bone, pain clip, sounds, corpse,
	// pop (a hazard of its own for some kinds) and fireflies effects, and a damage zone.
	static Transform GelfisPrefab(string name, float size, int health, Transform pop)
	{
		GameObject gelfis = Obj(name, Vector3.zero, null, typeof(BoxCollider), typeof(GelfisScript));
		gelfis.tag = "Enemy";
		gelfis.GetComponent<BoxCollider>().size = Vector3.one * size;
		GameObject model = Obj("Gelfis", Vector3.zero, gelfis.transform, typeof(SkinnedMeshRenderer));
		model.transform.localScale = Vector3.one * size;
		model.renderer.sharedMaterial = Mat();
		Anim(model);
		Obj("Head", new Vector3(0, 0.3f * size, 0), Obj("Body", Vector3.zero, Obj("Root", Vector3.zero, Obj("Armature", Vector3.zero, model.transform).transform).transform).transform);
		DamageZone(gelfis.transform, Vector3.one * (size + 0.2f));
		var script = gelfis.GetComponent<GelfisScript>();
		script.isHuge = size >= 1;
		script.health = health;
		script.colliderSize = Vector3.one * size;
		script.collideLayer = 1 << TileLayer;
		script.corpse = Corpse(name + "Corpse");
		script.popEffect = pop ?? Effect("PopEffect", 1);
		script.firefliesEffect = Effect("Fireflies", 3);
		script.sounds.idleSounds = new[] { Sound("idle") };
		script.sounds.painSounds = new[] { Sound("pain") };
		return Prefab(gelfis).transform;
	}

	// A corpse that lies a while: its pieces (named as the model's, so they take its pose) with rigidbodies.
	static Transform Corpse(string name, params string[] pieces)
	{
		GameObject corpse = Obj(name, Vector3.zero, null, typeof(MeshRenderer), typeof(DestroySelf));
		corpse.GetComponent<DestroySelf>().lifetime = 5;
		foreach (string piece in pieces)
		{
			GameObject part = Obj(piece, Vector3.zero, corpse.transform, typeof(BoxCollider), typeof(Rigidbody));
			part.layer = IgnoreRaycast;
			part.GetComponent<BoxCollider>().size = Vector3.one * 0.4f;
		}
		return Prefab(corpse).transform;
	}

	// Mollume: a burrowing mole with its model and clips, its corpse, the dirt it throws, the triggers that
	// sense shots sideways and upwards, and a damage zone.
	static Transform MollumePrefab()
	{
		GameObject mole = Obj("Mollume", Vector3.zero, null, typeof(BoxCollider), typeof(MollumeScript));
		mole.tag = "Enemy";
		mole.GetComponent<BoxCollider>().size = new Vector3(0.8f, 0.8f, 0.8f);
		GameObject model = Obj("Mollume", Vector3.zero, mole.transform, typeof(SkinnedMeshRenderer));
		Anim(model);
		Obj("Body", Vector3.zero, model.transform);
		Obj("Head", new Vector3(0.2f, 0.2f, 0), model.transform);
		for (int vertical = 0; vertical < 2; vertical++)
		{
			GameObject sense = Obj("MoleSense", Vector3.zero, mole.transform, typeof(BoxCollider), typeof(MoleSenseBullet));
			sense.layer = IgnoreRaycast;
			sense.GetComponent<BoxCollider>().isTrigger = true;
			sense.GetComponent<BoxCollider>().size = vertical == 1 ? new Vector3(1, 6, 2) : new Vector3(6, 1, 2);
			sense.GetComponent<MoleSenseBullet>().isVertical = vertical == 1;
		}
		DamageZone(mole.transform, Vector3.one * 0.9f);
		var script = mole.GetComponent<MollumeScript>();
		script.colliderSize = mole.GetComponent<BoxCollider>().size;
		script.collideLayer = script.hideLayer = 1 << TileLayer;
		script.corpse = Corpse("MollumeCorpse", "Body", "Head");
		script.exitEffect = Effect("MoleExitEffect", 1);
		script.attackSound = script.painSound = script.deathSound = script.hideSound = script.revealSound = Sound("mole");
		return Prefab(mole).transform;
	}

	static GameObject Prefab(GameObject go) { return Engine.MakePrefab(go); }

	const int PlanetLayer = 8;

	// The cave parameters that the level select and the level share.
	static void CaveParameters(CaveManager caves)
	{
		caves.gridSize = new Vector2(40, 40);
		caves.roomSize = new Vector2(RoomTiles, RoomTiles);
		caves.minimumCellCount = 12;
		caves.maximumCellCount = 24;
		caves.maxSteps = 20;
		caves.surfaceTunnelLength = 1;
		caves.edgePadding = 2;
		caves.entranceRooms = new Transform[2];
	}

	const int RoomTiles = 4;

	static Options OptionsScreen(GameObject cam)
	{
		var options = cam.GetComponent<Options>();
		options.background = Blank();
		options.gSkin = Skin("Options Info");
		return options;
	}

	static void Suit()
	{
		Anim(Obj("SphereSuit", new Vector3(0, -1, 6), null));
	}

	static void Music(GameObject go)
	{
		AudioSource music = go.AddComponent<AudioSource>();
		music.clip = Sound("music");
		music.loop = true;
	}

	// A flat panel the pointer can pick: a thin box collider and a renderer with its own material.
	static GameObject Panel(string name, Vector3 position)
	{
		GameObject panel = Obj(name, position, null, typeof(BoxCollider), typeof(MeshRenderer));
		panel.GetComponent<BoxCollider>().size = new Vector3(1.2f, 0.8f, 0.1f);
		panel.renderer.sharedMaterial = Mat();
		return panel;
	}

	// Helpers for objects and placeholder art.
	static GameObject Obj(string name, Vector3 position, Transform parent, params Type[] components)
	{
		var go = new GameObject(name, components);
		go.transform.position = position;
		if (parent) go.transform.parent = parent;
		return go;
	}

	static Animation Anim(GameObject go, params string[] clips)
	{
		Animation anim = go.GetComponent<Animation>() ?? go.AddComponent<Animation>();
		foreach (string name in clips) anim.AddClip(new AnimationClip(name, 1f), name);
		return anim;
	}

	// Events spread evenly over the clip from its start, in the order given.
	static void Events(Animation anim, string clip, params string[] functions)
	{
		AnimationClip c = anim[clip].clip;
		for (int i = 0; i < functions.Length; i++) c.AddEvent(new AnimationEvent { time = c.length * i / functions.Length, functionName = functions[i] });
	}

	static AudioClip Sound(string name) { return new AudioClip(name, 1f); }
	static Texture2D Blank() { return new Texture2D(4, 4); }
	static Material Mat() { return new Material(Shader.Find("Diffuse")); }

	// A unit quad facing the camera, with white vertex colours.
	static Mesh Quad()
	{
		var mesh = new Mesh { name = "Quad" };
		mesh.vertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(0.5f, 0.5f, 0), new Vector3(-0.5f, 0.5f, 0) };
		mesh.colors = new[] { Color.white, Color.white, Color.white, Color.white };
		return mesh;
	}

	// A room's background: dark vertices a tile apart across the room, centred on it.
	static Mesh Backdrop()
	{
		var vertices = new Vector3[(RoomTiles + 1) * (RoomTiles + 1)];
		for (int i = 0; i < vertices.Length; i++) vertices[i] = new Vector3(i % (RoomTiles + 1) - RoomTiles / 2f, i / (RoomTiles + 1) - RoomTiles / 2f, 0);
		return new Mesh { name = "Backdrop", vertices = vertices, colors = Array.ConvertAll(vertices, v => new Color(0.2f, 0.2f, 0.2f)) };
	}

	static GUISkin Skin(params string[] styles)
	{
		var skin = new GUISkin { name = "Skin" };
		skin.customStyles = Array.ConvertAll(styles, n => new GUIStyle { name = n });
		return skin;
	}
}
