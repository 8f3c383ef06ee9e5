/*
 * Drives the main menu, its options screen, the credits link, the level select and the game-over
 * screen with scripted mouse and key input on a Session. It then checks the printed lines, the
 * saved prefs and live scene objects. Each test opens its own Session, and Click and Tint build
 * input scripts and read hover highlights.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests
{
	/// <summary>
	/// Reads the x of the panel material's _AddColor vector; a hovered panel reads 0.15 and an
	/// unhovered one 0.
	/// </summary>
	static Vector4 Tint(string panel) { return GameObject.Find(panel).renderer.material.GetVector("_AddColor"); }

	/// <summary>
	/// Builds one multi-line script: Click(154, 225) moves to 154 225, presses mouse0, waits a
	/// frame, releases and waits again, so every click costs two frames.
	/// </summary>
	static string Click(float x, float y) { return "mouse " + x + " " + y + "\ndown mouse0\nwait 1\nup mouse0\nwait 1"; }

	/// <summary>
	/// Every call starts a fresh MainMenu session and lets 100 frames pass before any input.
	/// </summary>
	static Session Menu() { return new Session("MainMenu").Do("wait 100"); }

	[Fact]
	public void HoverTintsAPanelAndPlayAsksAboutTheTutorial()
	{
		var s = Menu().Do("mouse 154 225", "wait 2");
		Assert.Equal(0.15f, Tint("PlayPlane").x, 3);
		Assert.True(GameObject.Find("Camera").audio.isPlaying);
		s.Do("mouse 300 225", "wait 2");
		Assert.Equal(0f, Tint("PlayPlane").x);
		Assert.Equal(0.15f, Tint("OptionsPlane").x, 3);
		// The pointer rests on the play panel for a frame before the click, and the tutorial
		// question is then the newest printed line.
		s.Do("mouse 154 225", "wait 1", Click(154, 225));
		Assert.Contains("gui: Would you like to play the tutorial? | Yes | No", s.Lines.Last());
		// The button at x 395 leads to the level select and the one at 205 to the tutorial; the
		// scene change lands between 60 and 100 frames after the click.
		s.Do(Click(395, 170), "wait 60");
		Assert.False(s.Printed("scene LevelSelect"));
		s.Do("wait 40");
		Assert.True(s.Printed("scene LevelSelect"));

		s = Menu().Do("mouse 154 225", "wait 1", Click(154, 225), Click(205, 170), "wait 100");
		Assert.True(s.Printed("scene Tutorial"));
	}

	[Fact]
	public void OptionsSlidersSaveAndApplyAndReturnCloses()
	{
		var s = Menu().Do("mouse 300 225", "wait 1", Click(300, 225));
		var options = Session.Find<Options>();
		Assert.True(options.enabled);
		// Drags the volume handle from x 300 to 175, then the label, the listener volume and the
		// saved pref are checked.
		s.Do("mouse 300 363", "down mouse0", "wait 1", "mouse 175 363", "wait 1", "up mouse0");
		Assert.Equal(0.125f, AudioListener.volume, 3);
		Assert.Contains("Volume | 25% | Ambient Light", s.Lines.Last());
		Assert.Contains("Volume\tfloat\t0.125", s.Prefs);
		// Ambient light follows its slider to the far right.
		s.Do("mouse 300 263", "down mouse0", "wait 1", "mouse 550 263", "wait 1", "up mouse0");
		Assert.Equal(1f, Options.ambientBrightness);
		Assert.Contains("AmbientBrightness\tfloat\t1", s.Prefs);
		// Quality snaps to the nearest level: 2.6 of 0..5 is 260 px along the 500 px track that starts at x 50.
		s.Do("mouse 310 163", "down mouse0", "wait 1", "up mouse0");
		Assert.Equal(QualityLevel.Good, QualitySettings.currentLevel);
		Assert.Contains("Quality\tint\t3", s.Prefs);
		Assert.Contains("| Good |", s.Lines.Last());
		// The button at y 76 is Return; once the options close, the newest gui line has nothing
		// after its prefix, because Split removes only the leading field.
		s.Do(Click(300, 76));
		Assert.False(options.enabled);
		Assert.Equal("gui:", s.Lines.Last().Split(' ', 2)[1]);
	}

	[Fact]
	public void CreditsHoverShowsTheNoticeAndAClickOpensTheUrl()
	{
		var s = Menu().Do("mouse 446 225", "wait 2");
		Assert.Contains("This will open in a new window.", s.Lines.Last());
		s.Do(Click(446, 225));
		Assert.Single(s.Matching("url javascript:void(window.open('http://www.studio.example/drillboid/credits/'))"));
	}

	[Fact]
	public void LevelSelectDrawsACaveSpinsThePlanetAndEmbarks()
	{
		// A click on Embark before any pick chooses no cave.
		var s = new Session("LevelSelect").Do("wait 70", Click(417, 147), "wait 100");
		Assert.False(s.Printed("Cave Size"));
		Assert.False(s.Printed("scene Generator"));
		s.Do("mouse 300 225", "down mouse0", "wait 1");
		Transform arrow = GameObject.Find("Arrow").transform;
		Assert.Equal(-18f, arrow.position.z, 2);
		Assert.Matches("gui: Cave Size: \\| (Small|Medium|Large|Gigantic) \\|", s.Lines.Last());
		Assert.True(Session.Find<CaveManager>().furthestDistance.magnitude > 0);
		// Further picks label more than one size.
		var sizes = new HashSet<string> { s.Lines.Last() };
		for (int i = 0; i < 20; i++) { s.Do("up mouse0", "wait 1", "down mouse0", "wait 1"); sizes.Add(s.Lines.Last()); }
		Assert.True(sizes.Count > 1);
		Transform pivot = GameObject.Find("Pivot").transform;
		// With Mouse X held at 1 for 10 frames of dragging, the pivot turns past 10 degrees.
		s.Do("axis Mouse X 1", "wait 10", "up mouse0", "axis Mouse X 0");
		Assert.True(pivot.eulerAngles.y > 10);
		// The cave map is kept to show that embarking uses the picked cave rather than making a
		// new one.
		var map = Session.Find<CaveManager>().furthestDistance;
		s.Do("mouse 417 147", "wait 2", Click(417, 147), "wait 80");
		Assert.False(s.Printed("scene Generator"));
		Assert.Equal(map, Session.Find<CaveManager>().furthestDistance);
		s.Do("wait 20");
		Assert.True(s.Printed("scene Generator"));
	}

	[Fact]
	public void GameOverWaitsForThePromptThenSubmitsAndResets()
	{
		var s = new Session("GameOver");
		// Score and lives are set after the scene loads but before its first frame, so the screen
		// shows 250.
		PersistentData.score = 250;
		PersistentData.lives = 0;
		s.Do("wait 2");
		Assert.Contains("gui: GAME OVER | FINAL SCORE: | 250", s.Lines.Last());
		// A key before the prompt fades in does nothing.
		s.Do("down Jump", "wait 1", "up Jump", "wait 200");
		Assert.False(s.Printed("call kongregate.stats.submit"));
		s.Do("wait 50");
		Assert.Contains("Press any key to return to menu", s.Lines.Last());
		// A second key starts no second restart: the music fades out once, over two seconds.
		s.Do("down Jump", "wait 1", "up Jump", "down Fire1", "wait 1", "up Fire1", "wait 58");
		Assert.InRange(GameObject.Find("Music").audio.volume, 0.4f, 0.6f);
		s.Do("wait 72");
		Assert.True(s.Printed("call kongregate.stats.submit HighScore 250"));
		Assert.True(s.Printed("scene MainMenu"));
		Assert.Equal(0, PersistentData.score);
		Assert.Equal(3, PersistentData.lives);
	}
}
