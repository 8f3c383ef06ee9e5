/*
 * Shows the game-over screen, which starts fully black and fades in while the music volume rises
 * as the suit plays its Dead animation. After four seconds a press-any-key prompt fades in. The
 * first key press once the prompt has begun to appear fades back to black, submits the score,
 * resets score and lives, and loads the main menu.
 */
using System;
using UnityEngine;
using System.Collections;

[Serializable]
public class GameOverGUI : MonoBehaviour
{
	public GUISkin gSkin;

	private float blackoutAlpha;

	private float pressTextAlpha;

	private bool restarting;

	public Texture2D blackoutTexture;

	/// <summary>
	/// Music volume moves opposite to the overlay; at speed 0.5 a full fade takes about two
	/// seconds, and alpha may overshoot slightly past 1.
	/// </summary>
	public virtual IEnumerator EnableBlackout(float blackoutSpeed)
	{
		Transform music = GameObject.Find("Music").transform;
		while (blackoutAlpha < 1)
		{
			blackoutAlpha += Time.deltaTime * blackoutSpeed;
			music.audio.volume = 1 - blackoutAlpha;
			yield return null;
		}
	}

	public virtual IEnumerator DisableBlackout(float blackoutSpeed)
	{
		Transform music = GameObject.Find("Music").transform;
		while (blackoutAlpha > 0)
		{
			blackoutAlpha -= Time.deltaTime * blackoutSpeed;
			music.audio.volume = 1 - blackoutAlpha;
			yield return null;
		}
	}

	public virtual IEnumerator Start()
	{
		blackoutAlpha = 1;
		Animation suitAnim = GameObject.Find("SphereSuit").animation;
		// Layer 9 gives Dead priority over animations on lower layers.
		suitAnim["Dead"].layer = 9;
		suitAnim.Play("Dead");
		StartCoroutine_Auto(DisableBlackout(0.5f));
		yield return new WaitForSeconds(4);
		while (pressTextAlpha < 1)
		{
			pressTextAlpha += Time.deltaTime * 0.5f;
			yield return null;
		}
	}

	public virtual void OnGUI()
	{
		GUIStyle blackOut = new GUIStyle();
		if ((bool) gSkin)
		{
			GUI.skin = gSkin;
		}
		GUI.Label(new Rect(0, 20, 600, 80), "GAME OVER", "Game Over");
		GUI.Label(new Rect(0, 96, 600, 80), "FINAL SCORE:", "Final Score");
		GUI.Label(new Rect(0, 134, 600, 80), PersistentData.score.ToString(), "Final Score Numbers");
		float tempAlpha = pressTextAlpha;
		Color newColor = GUI.color;
		newColor.a = tempAlpha;
		GUI.color = newColor;
		GUI.Label(new Rect(0, 370, 600, 80), "Press any key to return to menu", "Press Any Key");
		newColor = GUI.color;
		newColor.a = 1;
		GUI.color = newColor;
		// Requiring pressTextAlpha above 0 ignores keys during the first four seconds.
		if (Input.anyKeyDown && !(pressTextAlpha <= 0) && !restarting)
		{
			// Only the first key press after that starts the restart coroutine.
			restarting = true;
			StartCoroutine_Auto(RestartGame());
		}
		// The overlay is drawn last so it covers all text while fading.
		tempAlpha = blackoutAlpha;
		newColor = GUI.color;
		newColor.a = tempAlpha;
		GUI.color = newColor;
		blackOut.normal.background = blackoutTexture;
		GUI.Label(new Rect(0, 0, Screen.width, Screen.height), string.Empty, blackOut);
		newColor = GUI.color;
		newColor.a = 1;
		GUI.color = newColor;
	}

	public virtual IEnumerator RestartGame()
	{
		StartCoroutine_Auto(EnableBlackout(0.5f));
		// Two seconds matches the duration of the 0.5-speed fade to black.
		yield return new WaitForSeconds(2);
		PersistentData.SubmitScore();
		PersistentData.score = 0;
		PersistentData.lives = 3;
		Application.LoadLevelAsync("MainMenu");
	}

	public virtual void Main()
	{
	}
}
