/*
 * Resets the static escape state on Start, then each frame shows the GUI countdown only while
 * timeLeft is non-negative, clamping it to the range 0 to 99999.
 */
using System;
using UnityEngine;

[Serializable]
public class LevelData : MonoBehaviour
{
	public static bool escaping;

	/// <summary>
	/// A value of -1 marks that no countdown is running.
	/// </summary>
	public static float timeLeft = -1f;

	public static float escapeTime = -1f;

	public InGameGUI gui;

	public virtual void Start()
	{
		timeLeft = -1f;
		escaping = false;
		escapeTime = -1f;
	}

	public virtual void Update()
	{
		if (!(timeLeft < 0))
		{
			timeLeft = Mathf.Clamp(timeLeft, 0f, 99999f);
			gui.displayCountdown = true;
		}
		else
		{
			gui.displayCountdown = false;
		}
	}

	public virtual void Main()
	{
	}
}
