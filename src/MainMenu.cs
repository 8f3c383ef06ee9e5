/*
 * Runs the main menu. Each frame it raycasts from the mouse through this camera, tints the hit
 * panel through its material's _AddColor, and acts on a click by panel name. Play opens a tutorial
 * prompt drawn in OnGUI, Options enables the Options component and waits for it to turn itself
 * off, and Credits opens a browser window. A shared blackoutAlpha fades a full-screen texture: it
 * fades out at start, sits at 0.75 behind overlays, and returns to black before a scene loads
 * asynchronously.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class MainMenu : MonoBehaviour {
	
	private Transform myTransform;
	
	private Transform currentSelection;
	/// <summary>
	/// Set once Play is clicked and never cleared here; it flashes that panel and stops all further
	/// picking.
	/// </summary>
	private Transform selectedPanel;
	
	private float blackoutAlpha;
	private float flashTimer;
	
	private bool optionsEnabled;
	private bool tutorialMessageOpen;
	private bool loadingTutorial;
	
	public Texture2D blackoutTexture;
	public Texture2D tutorialMessageTexture;
	
	public GUISkin gSkin;
	public Options optionsScript;
	
	public AudioClip highlightSound;
	public AudioClip selectSound;
	
	void Start () {
		myTransform = transform;
		
		Animation sphereSuit = GameObject.Find("SphereSuit").animation;
		sphereSuit["IdleBase"].layer = (9);
		sphereSuit.Play("IdleBase");
		// Starts fully black; DisableBlackout at 0.7 per second clears it in about 1.4 seconds.
		blackoutAlpha = 1;
		StartCoroutine(DisableBlackout(0.7f));
	}
	
	
	void Update () {
		if (selectedPanel && flashTimer < 1.125f) {
			// abs(cos(4πt)) pulses every 0.25 seconds; stopping at 1.125 seconds gives four and a
			// half pulses and ends near cos(4.5π) = 0, so the panel settles unlit.
			selectedPanel.renderer.material.SetVector("_AddColor", Vector4.one * 0.3f * Mathf.Abs(Mathf.Cos(flashTimer * Mathf.PI * 4)));
			flashTimer += Time.deltaTime;
		}
		
		if (!optionsEnabled && !tutorialMessageOpen) {
			if (!selectedPanel) {
				
				Vector2 mousePos = (Vector2)Input.mousePosition;
				
				Ray ray = this.camera.ScreenPointToRay((Vector3)mousePos);
				
				RaycastHit hit;
		  		// Only hits within 5 units count; anything farther behaves like pointing at
		  		// nothing.
		  		if(Physics.Raycast(ray, out hit, 5f)) {
					
					Transform selection = hit.transform;
					bool selectChanged = true;
					
					if (currentSelection) {
						if (selection == currentSelection) {
							selectChanged = false;
						}
						else {
							currentSelection.renderer.material.SetVector("_AddColor", Vector4.zero);
						}
					}
					
					// Highlight and sound fire only when the target changes, not on every frame
					// the pointer rests on it.
					if (selectChanged) {
						selection.renderer.material.SetVector("_AddColor", Vector4.one * 0.15f);
						currentSelection = selection;
						this.audio.clip = highlightSound;
						this.audio.Play();
					}
				}
				else {
					
					if (currentSelection) {
						
						currentSelection.renderer.material.SetVector("_AddColor", Vector4.zero);
						
						currentSelection = null;
					}
					
				}
				
				
				if (Input.GetMouseButtonDown(0) && currentSelection) {
					
					
					if (currentSelection.name == "PlayPlane") {
						this.audio.clip = selectSound;
						this.audio.Play();
						selectedPanel = currentSelection;
						tutorialMessageOpen = true;
					}
					else if (currentSelection.name == "OptionsPlane") {
						
						// Options turns itself off from its Return button; the else branch below
						// notices that and clears optionsEnabled.
						optionsScript.enabled = true;
						
						currentSelection.renderer.material.SetVector("_AddColor", Vector4.zero);
						
						optionsEnabled = true;
					}
					else if (currentSelection.name == "CreditsPlane") {
						Application.OpenURL("javascript:void(window.open('http://www.studio.example/drillboid/credits/'))");
					}
				}
			}
		}
		else {
			if (!optionsScript.enabled) {
				optionsEnabled = false;
			}
		}
	}
	
	
	void OnGUI () {
		if (gSkin) {
			GUI.skin = gSkin;
		}
		
		GUIStyle style = new GUIStyle();
		
		if (currentSelection && currentSelection.name == "CreditsPlane") {
			GUI.Label(new Rect(Screen.width/2, Screen.height - 100, Screen.width/2, 80), "This will open in a new window.", "CreditsInfo");
		}
		
		
		
		// blackoutAlpha tints everything drawn until the reset below, so the full-screen texture
		// and loading text fade with it.
		Color guiColor = GUI.color;
		guiColor.a = blackoutAlpha; // Always apply the blackout
		GUI.color = guiColor;
		
		if (optionsEnabled || tutorialMessageOpen) { // If the options menu is active we want the blackout
			guiColor = GUI.color;
			guiColor.a = 0.75f;
			GUI.color = guiColor;
		}
		style.normal.background = blackoutTexture;
		GUI.Label (new Rect (0,0,Screen.width,Screen.height), "", style);
		
		if (loadingTutorial) {
			GUI.Label (new Rect (0,0,Screen.width,Screen.height), "Loading! This may take a while.", "Loading Tutorial");
		}
		// Reset to opaque so the tutorial prompt and its buttons are never dimmed.
		guiColor = GUI.color;
		guiColor.a = 1;
		GUI.color = guiColor;
		if (tutorialMessageOpen) {
			
			style.normal.background = tutorialMessageTexture;
			GUI.Label (new Rect (0,0,Screen.width,Screen.height), "", style);
			GUI.Label (new Rect (0,0,Screen.width,Screen.height*0.75f), "Would you like to play the tutorial?", "Tutorial Message");
			
			if(GUI.Button(new Rect(130, 240, 150, 80), "Yes"))
			{
				// Starting from 0.75 lets the fade continue from the overlay level: at 0.8 per
				// second it reaches black in about 0.31 seconds.
				blackoutAlpha = 0.75f;
				StartCoroutine(StartTutorial());
			}
			if(GUI.Button(new Rect(320, 240, 150, 80), "No"))
			{
				blackoutAlpha = 0.75f;
				StartCoroutine(StartGame());
			}
			
		}
		
		
	}
	
	/// <summary>
	/// Raises alpha each frame until it reaches 1; the last step can overshoot slightly past 1.
	/// </summary>
	IEnumerator EnableBlackout(float blackoutSpeed) {
		while (blackoutAlpha < 1) {
			blackoutAlpha += Time.deltaTime * blackoutSpeed;
			yield return null;
		}
	}
	
	IEnumerator DisableBlackout (float blackoutSpeed) {
		while (blackoutAlpha > 0) {
			blackoutAlpha -= Time.deltaTime * blackoutSpeed;
			yield return null;
		}
	}
	
	IEnumerator StartTutorial () {
		tutorialMessageOpen = false;
		loadingTutorial = true;
		StartCoroutine(EnableBlackout(0.8f));
		// The 1.5 second wait outlasts the fade, so loading starts on a black screen with the
		// loading text shown.
		yield return new WaitForSeconds(1.5f);
		Application.LoadLevelAsync("Tutorial");
	}
	
	/// <summary>
	/// Same as StartTutorial but without the loading text, and it loads LevelSelect.
	/// </summary>
	IEnumerator StartGame () {
		tutorialMessageOpen = false;
		StartCoroutine(EnableBlackout(0.8f));
		yield return new WaitForSeconds(1.5f);
		Application.LoadLevelAsync("LevelSelect");
	}
} // @MainMenu
