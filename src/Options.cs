/*
 * Draws a full-screen options panel with sliders for master volume, a static ambient brightness
 * and the quality level, saving each to PlayerPrefs. Start turns the current QualityLevel into an
 * index from 0 to 5 that the quality slider edits, and a new rounded index sets QualitySettings.
 * The Return button disables the component, which ends its OnGUI and lets MainMenu resume input.
 */
using UnityEngine;

[System.Serializable]
public class Options : MonoBehaviour
{
	
	public Texture2D background;
	
	public GUISkin gSkin;
	
	private int curQualityLevel;
	
	/// <summary>
	/// Static, so it is shared by every instance and readable without a reference to this
	/// component.
	/// </summary>
	public static float ambientBrightness;
	
	void Start ()
	{
		// Levels outside the six named ones fall back to index 3, Good.
		switch (QualitySettings.currentLevel)
		{
			case QualityLevel.Fastest:
				curQualityLevel = 0;
				break;
			case QualityLevel.Fast:
				curQualityLevel = 1;
				break;
			case QualityLevel.Simple:
				curQualityLevel = 2;
				break;
			case QualityLevel.Good:
				curQualityLevel = 3;
				break;
			case QualityLevel.Beautiful:
				curQualityLevel = 4;
				break;
			case QualityLevel.Fantastic:
				curQualityLevel = 5;
				break;
			default:
				curQualityLevel = 3;
				break;
		}
	}
		
		
	
	void OnGUI()
	{
		// A lower depth draws on top, so the panel covers the main menu's GUI.
		GUI.depth = -10;
				
		if (gSkin) {
			GUI.skin = gSkin;
		}
		
		// Make a background box
		GUIStyle style = new GUIStyle();
		style.normal.background = background;
		GUI.Label (new Rect (0,0,Screen.width,Screen.height), "", style);
		
		GUI.Label (new Rect (0,30,Screen.width,64), "Volume", "Options Info");
		// Volume is capped at 0.5 and shown doubled: 0.5 reads 100%, 0.25 reads 50%.
		AudioListener.volume = GUI.HorizontalSlider (new Rect(50,75,Screen.width-100,24), AudioListener.volume, 0f, 0.5f);
		GUI.Label (new Rect (0,90,Screen.width,64), Mathf.Floor (AudioListener.volume * 200) + "%", "Options Info");
		// Saved on every GUI event, even when unchanged.
		PlayerPrefs.SetFloat("Volume", AudioListener.volume);
		
		GUI.Label (new Rect (0,130,Screen.width,64), "Ambient Light", "Options Info");
		ambientBrightness = GUI.HorizontalSlider (new Rect(50,175,Screen.width-100,24), ambientBrightness, 0f, 1f);
		GUI.Label (new Rect (0,190,Screen.width,64), Mathf.Floor (ambientBrightness*100) + "%", "Options Info");
		PlayerPrefs.SetFloat("AmbientBrightness", ambientBrightness);

		
		GUI.Label (new Rect (0,230,Screen.width,64), "Quality", "Options Info");
		
		float QualityLevelFloat = curQualityLevel;
		QualityLevelFloat = GUI.HorizontalSlider (new Rect(50,275,Screen.width-100,24), QualityLevelFloat, 0f, 5f);
		
		// The slider is continuous; rounding snaps it, so 2.6 becomes 3 (Good), and the level and
		// preference change only when the rounded index does.
		if (Mathf.Round(QualityLevelFloat) != curQualityLevel) {
			curQualityLevel = (int)Mathf.Round(QualityLevelFloat);
			PlayerPrefs.SetInt("Quality", curQualityLevel);
			switch (curQualityLevel) {
				case 0:
					QualitySettings.currentLevel = QualityLevel.Fastest;
					break;
				case 1:
					QualitySettings.currentLevel = QualityLevel.Fast;
					break;
				case 2:
					QualitySettings.currentLevel = QualityLevel.Simple;
					break;
				case 3:
					QualitySettings.currentLevel = QualityLevel.Good;
					break;
				case 4:
					QualitySettings.currentLevel = QualityLevel.Beautiful;
					break;
				case 5:
					QualitySettings.currentLevel = QualityLevel.Fantastic;
					break;
				default:
					break;
			}	
		}
		
		string qualityText = "";
		switch (curQualityLevel) {
			case 0:
				qualityText = "Fastest";
				break;
			case 1:
				qualityText = "Fast";
				break;
			case 2:
				qualityText = "Simple";
				break;
			case 3:
				qualityText = "Good";
				break;
			case 4:
				qualityText = "Beautiful";
				break;
			case 5:
				qualityText = "Fantastic";
				break;
			default:
				break;
		}
		
		GUI.Label (new Rect (0,290,Screen.width,64), qualityText, "Options Info");
		
		if(GUI.Button(new Rect(175, 350, 250, 48), "Return"))
		{
			// Disabling stops OnGUI, which closes the panel; MainMenu sees enabled turn false and
			// clears optionsEnabled.
			this.enabled = false;
		}
		
		GUI.depth = 0;
	}
}
