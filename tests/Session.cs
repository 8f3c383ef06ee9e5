// Drives the example host as the program does: starts a scene, feeds commands, keeps the printed lines.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Session
{
	public readonly List<string> Lines = new List<string>();
	public readonly string PrefsPath;

	// A fresh start in the scene, with its own prefs file (optionally written first) and a fixed seed.
	public Session(string scene, string prefs = null, int seed = 1)
	{
		PrefsPath = Path.Combine(Path.GetTempPath(), "cave-tests", Guid.NewGuid() + ".txt");
		Directory.CreateDirectory(Path.GetDirectoryName(PrefsPath));
		if (prefs != null) File.WriteAllText(PrefsPath, prefs);
		Environment.SetEnvironmentVariable("GAME_PREFS", PrefsPath);
		// The game's own statics, as a new run of the program has them (a level left while loading keeps tiles counted).
		CaveManager.tilesToLoad = 0;
		CaveManager.doneLoading = false;
		CaveManager.playerObject = null;
		PersistentData.score = 0;
		PersistentData.lives = 3;
		Host.Start(scene, Lines.Add, seed);
	}

	public Session Do(params string[] commands)
	{
		foreach (string c in commands)
			foreach (string line in c.Split('\n')) Host.Command(line);
		return this;
	}

	public string Prefs { get { return File.Exists(PrefsPath) ? File.ReadAllText(PrefsPath) : ""; } }
	public bool Printed(string text) { return Lines.Any(l => l.Contains(text)); }
	public IEnumerable<string> Matching(string text) { return Lines.Where(l => l.Contains(text)); }
	public static T Find<T>() where T : UnityEngine.Object { return (T)UnityEngine.Object.FindObjectOfType(typeof(T)); }
	public static T[] All<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
}
