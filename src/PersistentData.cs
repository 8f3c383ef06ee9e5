/*
 * Loads saved options at startup, first writing defaults for missing keys (volume 0.5, ambient
 * brightness 0, quality 5), applies them, then starts loading MainMenu asynchronously. The static
 * score and lives outlive scene changes, and SubmitScore sends the score as the HighScore stat.
 */
using System;
using UnityEngine;

[Serializable]
public class PersistentData : MonoBehaviour
{
	public static int score;

	public static int lives = 3;

	public virtual void Start()
	{
		if (!PlayerPrefs.HasKey("Volume"))
		{
			PlayerPrefs.SetFloat("Volume", 0.5f);
		}
		AudioListener.volume = PlayerPrefs.GetFloat("Volume");
		if (!PlayerPrefs.HasKey("AmbientBrightness"))
		{
			PlayerPrefs.SetFloat("AmbientBrightness", 0f);
		}
		Options.ambientBrightness = PlayerPrefs.GetFloat("AmbientBrightness");
		if (!PlayerPrefs.HasKey("Quality"))
		{
			PlayerPrefs.SetInt("Quality", 5);
		}
		// Saved quality values 0 to 5 map in order from Fastest to Fantastic; any other value
		// leaves the current level unchanged.
		int @int = PlayerPrefs.GetInt("Quality");
		if (@int == 0)
		{
			QualitySettings.currentLevel = QualityLevel.Fastest;
		}
		else if (@int == 1)
		{
			QualitySettings.currentLevel = QualityLevel.Fast;
		}
		else if (@int == 2)
		{
			QualitySettings.currentLevel = QualityLevel.Simple;
		}
		else if (@int == 3)
		{
			QualitySettings.currentLevel = QualityLevel.Good;
		}
		else if (@int == 4)
		{
			QualitySettings.currentLevel = QualityLevel.Beautiful;
		}
		else if (@int == 5)
		{
			QualitySettings.currentLevel = QualityLevel.Fantastic;
		}
		Application.LoadLevelAsync("MainMenu");
	}

	public static void AddScore(int scoreToAdd)
	{
		// checked makes an overflowing score throw instead of wrapping.
		score = checked(score + scoreToAdd);
	}

	public static void SubmitScore()
	{
		Kongregate.SubmitStat("HighScore", score);
	}

	public virtual void Main()
	{
	}
}
