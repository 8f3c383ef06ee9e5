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
		cam.tag = "MainCamera";
		cam.audio.playOnAwake = false;
		var options = OptionsScreen(cam);
		options.enabled = false;
		var menu = cam.GetComponent<MainMenu>();
		menu.optionsScript = options;
		menu.gSkin = Skin("CreditsInfo", "Loading Tutorial", "Tutorial Message");
		menu.blackoutTexture = Blank();
		menu.tutorialMessageTexture = Blank();
		menu.highlightSound = Sound("highlight");
		menu.selectSound = Sound("select");
		Suit("IdleBase");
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
		cam.tag = "MainCamera";
		cam.audio.playOnAwake = false;
		Music(Obj("Music", cam.transform.position, cam.transform));
		GameObject planet = Obj("Planet", Vector3.zero, null, typeof(SphereCollider), typeof(MeshRenderer));
		planet.layer = PlanetLayer;
		planet.GetComponent<SphereCollider>().radius = 8;
		planet.renderer.sharedMaterial = Mat();
		Obj("Arrow", new Vector3(0, 10, 0), planet.transform);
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
	}

	// Game over: the dead suit, the music and the screen's script.
	static void BuildGameOver()
	{
		Suit("Dead");
		Music(Obj("Music", Vector3.zero, null));
		var gui = Obj("GameOverGUI", Vector3.zero, null, typeof(GameOverGUI)).GetComponent<GameOverGUI>();
		gui.gSkin = Skin("Game Over", "Final Score", "Final Score Numbers", "Press Any Key");
		gui.blackoutTexture = Blank();
	}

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

	static void Suit(string clip)
	{
		Anim(Obj("SphereSuit", new Vector3(0, -1, 6), null), clip);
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

	static AudioClip Sound(string name) { return new AudioClip(name, 1f); }
	static Texture2D Blank() { return new Texture2D(4, 4); }
	static Material Mat() { return new Material(Shader.Find("Diffuse")); }

	static GUISkin Skin(params string[] styles)
	{
		var skin = new GUISkin { name = "Skin" };
		skin.customStyles = Array.ConvertAll(styles, n => new GUIStyle { name = n });
		return skin;
	}
}
