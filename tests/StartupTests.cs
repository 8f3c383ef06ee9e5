/*
 * Checks the loader scene at startup: without a prefs file it writes and applies default volume,
 * brightness and quality, then opens the main menu; with a saved file it applies those values; it
 * repeats the portal init eval until the page answers.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StartupTests
{
	[Fact]
	public void FirstStartWritesAndAppliesDefaultsThenLoadsMenu()
	{
		var s = new Session(Scenes.Loader).Do("wait 5");
		Assert.Contains("Volume\tfloat\t0.5", s.Prefs);
		Assert.Contains("AmbientBrightness\tfloat\t0", s.Prefs);
		Assert.Contains("Quality\tint\t5", s.Prefs);
		Assert.Equal(0.5f, AudioListener.volume);
		Assert.Equal(QualityLevel.Fantastic, QualitySettings.currentLevel);
		Assert.True(s.Printed("scene MainMenu"));
	}

	[Fact]
	public void LaterStartAppliesSavedValues()
	{
		// Each prefs line is name, type and value separated by tabs.
		new Session(Scenes.Loader, "Volume\tfloat\t0.2\nAmbientBrightness\tfloat\t0.4\nQuality\tint\t1\n").Do("wait 2");
		Assert.Equal(0.2f, AudioListener.volume);
		Assert.Equal(0.4f, Options.ambientBrightness);
		Assert.Equal(QualityLevel.Fast, QualitySettings.currentLevel);
	}

	[Fact]
	public void PortalInitRetriesEverySecondUntilThePageAnswers()
	{
		var s = new Session(Scenes.Loader).Do("wait 70");
		var evals = s.Matching("eval ").ToList();
		Assert.Equal(2, evals.Count);
		Assert.Contains("initAPI('Kongregate', 'OnKongregateAPILoaded')", evals[0]);
		s.Do("send Kongregate OnKongregateAPILoaded user", "wait 120");
		// The count stays at two, so no eval is repeated once the page has answered.
		Assert.Equal(2, s.Matching("eval ").Count());
	}
}
