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
			default: return false;
		}
	}

	// The first scene: start-up settings and the portal link.
	static void BuildLoader()
	{
		new GameObject("PersistentData", typeof(PersistentData));
		new GameObject("Kongregate", typeof(Kongregate));
	}
}
