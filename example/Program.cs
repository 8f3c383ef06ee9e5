// The host's part: runs the engine stand-in's loop one 1/60 s frame at a time, loads the scenes that
// Scenes builds, reads the player's commands from standard input and prints what a player would see.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public static class Host
{
	public const float FrameTime = 1f / 60f;

	// Starts the game afresh in the named scene; every printed line goes to output, prefixed with the frame number.
	public static void Start(string scene, Action<string> output, int? seed = null)
	{
		Engine.Reset();
		UnityEngine.Random.seed = seed ?? Environment.TickCount;
		Engine.SceneBuilder = Scenes.Build;
		// The robot's animation reads its state before the robot moves this frame (it turns from a standstill).
		Engine.ExecutionOrder[typeof(AnimatePlayer)] = -1;
		Engine.Output = line => output(Time.frameCount + " " + line);
		Engine.LoadScene(scene);
	}

	// One command line: wait N, down NAME, up NAME, axis NAME V, mouse X Y, send OBJECT METHOD ARG (as the page's reply).
	public static void Command(string line)
	{
		string[] p = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		if (p.Length == 0) return;
		switch (p[0])
		{
			case "wait":
				for (int i = int.Parse(p[1], CultureInfo.InvariantCulture); i > 0; i--) Engine.Frame(FrameTime);
				break;
			case "down": Input.Press(p[1]); break;
			case "up": Input.Release(p[1]); break;
			case "axis": Input.SetAxis(string.Join(" ", p, 1, p.Length - 2), Number(p[p.Length - 1])); break;
			case "mouse": Input.SetMouse(Number(p[1]), Number(p[2])); break;
			case "send": GameObject.Find(p[1]).SendMessage(p[2], string.Join(" ", p, 3, p.Length - 3)); break;
			default: Console.Error.WriteLine("unknown command: " + line); break;
		}
	}

	static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }
}

public static class Program
{
	public static void Main(string[] args)
	{
		Host.Start(args.Length > 0 ? args[0] : Scenes.Loader, Console.WriteLine);
		string line;
		while ((line = Console.ReadLine()) != null) Host.Command(line);
	}
}
