/*
 * Draws the in-game HUD with Unity's immediate-mode GUI and runs the pause state. Each OnGUI pass
 * draws, in order, the countdown, the fading message, then either the loading screen or the
 * health, score, lives, guide arrow and minimap. Full-screen whiteout and blackout overlays come
 * last, so they cover everything. The Enable and Disable coroutines only step the alpha fields
 * over time, and OnGUI reads those fields on every pass. Update toggles pause with the Pause
 * button, and it unpauses when the Options component has been disabled while the game is paused.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class InGameGUI : MonoBehaviour {
        public cm generator;
        public GUISkin gSkin;
        public Texture2D loadingBG;
        public Texture2D loadingBar;
        public Texture2D loadingBarBG;
        public Texture2D loadingBarBorder;
        public Texture2D healthBarBorder;
        public Texture2D livesBorder;
        public Texture2D scoreBorder;
        public Texture2D healthBar;
        public bool isLoading;
        public float percentLoaded;
        public Vector2 minimapOffset;
        public Texture2D minimapBG;
        public Texture2D[] minimapCells;
        public Vector2 minimapCellSize;
        public Transform playerObj;
        public Transform ship;
        public bool displayCountdown;
        public string message = string.Empty;
        public float messageFadeSpeed = 1;
        public Texture2D whiteoutTexture;
        public Texture2D blackoutTexture; 
        public Texture2D entranceArrow;
        public Options optionsScript;
        /// <summary>
        /// Opacity of the message label, raised toward 1 and lowered toward 0 by the message
        /// coroutines.
        /// </summary>
        private float messageAlpha;
        private float whiteoutAlpha;
        private float blackoutAlpha;
        /// <summary>
        /// Lazily sized to croppedRooms.Length the first time the rooms exist; an entry is set to
        /// true once the player's grid cell lands on it and is never cleared.
        /// </summary>
        private bool [] visitedCells;
        private Player playerScript;
        /// <summary>
        /// Audio volume captured by EnableWhiteout so that both whiteout coroutines can fade from
        /// it toward silence; it stays 1 until EnableWhiteout runs.
        /// </summary>
        private float startVolume = 1f;
        private bool paused;
        
        public void Start () {
                // Needs playerObj assigned and carrying a Player, because the health bar reads
                // curHealth from this reference.
                playerScript = (Player)playerObj.GetComponent(typeof(Player));
                optionsScript = GetComponent(typeof(Options)) as Options;
        }
        
        /// <summary>
        /// A different message still showing fades out first; then the text changes and fades in
        /// at messageFadeSpeed per second.
        /// </summary>
        public IEnumerator EnableMessage (string newMessage) {
                if (messageAlpha > 0 && newMessage != message)
                        while (messageAlpha > 0) {
                                // At messageFadeSpeed 1, a message at full alpha fades out in
                                // about one second of frames.
                                messageAlpha -= Time.deltaTime * messageFadeSpeed;
                                yield return null;
                        }
                
                // The text changes only after any old message has faded, so new text never appears
                // at the old alpha.
                message = newMessage;
                while (messageAlpha < 1) {
                        messageAlpha += Time.deltaTime * messageFadeSpeed;
                        yield return null;
                }
        }
        
        public IEnumerator DisableMessage () {
                while (messageAlpha > 0) {
                        messageAlpha -= Time.deltaTime * messageFadeSpeed;
                        yield return null;
                }
        }
        
        /// <summary>
        /// Raises whiteoutAlpha toward 1 and lowers the listener volume in step with it. For
        /// example, with startVolume 0.8 and alpha 0.5, Lerp gives 0.4.
        /// </summary>
        public IEnumerator EnableWhiteout (float whiteoutSpeed) {
                startVolume = AudioListener.volume;
                while (whiteoutAlpha < 1) {
                        whiteoutAlpha += Time.deltaTime * whiteoutSpeed;
                        AudioListener.volume = Mathf.Lerp(startVolume,0, whiteoutAlpha);
                        yield return null;
                }
        }
        
        /// <summary>
        /// Uses the startVolume saved by EnableWhiteout, so volume returns to its pre-whiteout
        /// level as alpha falls back to 0.
        /// </summary>
        public IEnumerator DisableWhiteout (float whiteoutSpeed) {
                while (whiteoutAlpha > 0) {
                        whiteoutAlpha -= Time.deltaTime * whiteoutSpeed;
                        AudioListener.volume = Mathf.Lerp(startVolume,0, whiteoutAlpha);
                        yield return null;
                }
        }
        
        public IEnumerator EnableBlackout (float blackoutSpeed) {
                while (blackoutAlpha < 1) {
                        blackoutAlpha += Time.deltaTime * blackoutSpeed;
                        yield return null;
                }
        }
        
        public IEnumerator DisableBlackout (float blackoutSpeed) {
                while (blackoutAlpha > 0) {
                        blackoutAlpha -= Time.deltaTime * blackoutSpeed;
                        yield return null;
                }
        }
        
        /// <summary>
        /// Changes only the alpha of GUI.color, keeping the tint, and applies to every GUI call
        /// after it until it is set again.
        /// </summary>
        private static void SetGUIAlpha (float alpha) {
                Color guiColor = GUI.color;
                guiColor.a = alpha;
                GUI.color = guiColor;
        }
        
        public void OnGUI () {
                // One style object is reused for every textured label, with its background swapped
                // before each draw.
                GUIStyle bg = new GUIStyle();
                
                if (paused == false) {
                        if (gSkin) {
                                GUI.skin = gSkin;
                        }
                        if (displayCountdown) {
                                // Shows the time to one decimal, truncated: 12.37 becomes 123
                                // after Floor(x*10), then 12.3.
                                GUI.Label (new Rect (0,10,Screen.width,64), (Mathf.Floor(LevelData.timeLeft*10)/10).ToString (), "Countdown");
                        }
                        SetGUIAlpha(messageAlpha);
                        // The message is drawn at messageAlpha, and alpha is then reset to 1 so
                        // the later elements are fully opaque.
                        GUI.Label (new Rect (0,0,Screen.width,Screen.height-48), message, "Message");
                        SetGUIAlpha(1);
                        if (isLoading) {
                                bg.normal.background = loadingBG;
                                GUI.Label (new Rect (0,0,Screen.width,Screen.height), string.Empty, bg);
                                
                                // Centres the bar horizontally and places its vertical centre at
                                // 82% of the screen height.
                                Vector2 barPos = new Vector2((Screen.width-loadingBar.width)/2,-loadingBar.height/2+Screen.height*0.82f);
                                if (loadingBarBG) {
                                        bg.normal.background = loadingBarBG;
                                        GUI.Label (new Rect (barPos.x,barPos.y,loadingBarBG.width,loadingBarBG.height), string.Empty, bg);
                                }
                                // The group clips the full-size bar texture to percentLoaded of
                                // its width. With a 400 px bar at 0.5, only the left 200 px show.
                                GUI.BeginGroup(new Rect(barPos.x,barPos.y,loadingBar.width*percentLoaded,loadingBar.height));
                                bg.normal.background = loadingBar;
                                GUI.Label (new Rect (0,0,loadingBar.width,loadingBar.height), string.Empty, bg);
                                GUI.EndGroup();
                                if (loadingBarBorder) {
                                        bg.normal.background = loadingBarBorder;
                                        GUI.Label (new Rect (barPos.x,barPos.y,loadingBarBorder.width,loadingBarBorder.height), string.Empty, bg);
                                }
                        }
                        else {
                                if (playerObj && playerObj.gameObject.active) {
                                        bg.normal.background = healthBarBorder;
                                        GUI.Label (new Rect (0,0,healthBarBorder.width,healthBarBorder.height),string.Empty, bg);
                                        bg.normal.background = scoreBorder;
                                        GUI.Label (new Rect (Screen.width-healthBarBorder.width,0,healthBarBorder.width,healthBarBorder.height), string.Empty, bg);
                                        GUI.Label (new Rect (Screen.width-240,26,200,64), PersistentData.score.ToString(), "Score");
                                
                                        // Health is shown by clipping, at 16 px per health point:
                                        // curHealth 5 exposes 80 px of the bar.
                                        GUI.BeginGroup( new Rect(144,14,playerScript.curHealth*16,48));
                                        bg.normal.background = healthBar;
                                        GUI.Label (new Rect (0,0,healthBar.width,healthBar.height), string.Empty, bg);
                                        GUI.EndGroup();
                                        
                                        bg.normal.background = livesBorder;
                                        GUI.Label (new Rect (Screen.width-livesBorder.width,Screen.height-livesBorder.height,livesBorder.width,livesBorder.height), string.Empty, bg);
                                        // Shows lives minus one, kept within 0 to 99: 3 lives
                                        // shows 2, and 0 lives shows 0.
                                        GUI.Label (new Rect (Screen.width-70,Screen.height-51,50,40), Mathf.Clamp(PersistentData.lives-1,0,99).ToString(), "Lives");
                                        
                                        // The arrow's default target is the entry position raised
                                        // by half a room height.
                                        Vector2 entrancePos = generator.entryPos+(Vector3)new Vector2(0,generator.roomSize.y*0.5f);
                                        
                                        // While escaping, the arrow points to the ship instead of
                                        // the entrance.
                                        if (LevelData.escaping) {
                                                entrancePos = ship.position;
                                        }
                                        
                                        // The offset is measured from this component's own
                                        // transform, not from the player object.
                                        Vector2 diff = entrancePos - (Vector2)transform.position;
                                        
                                        // The arrow appears only when the target is more than 5
                                        // units away, and only when this transform is above y = 2
                                        // or the player is escaping.
                                        if (diff.magnitude > 5) {
                                                if (transform.position.y > 2 || LevelData.escaping) {
                                                        Vector2 arrowPos = diff;
                                                        // The Y offset is flipped because GUI Y grows
                                                        // downward, and halved to flatten the direction.
                                                        arrowPos.y = arrowPos.y*-0.5f;
                                                        // Pushes the point one full larger-screen-dimension
                                                        // away from the screen centre, so it falls
                                                        // off-screen before the clamp pulls it back to a 24
                                                        // px margin.
                                                        arrowPos = arrowPos.normalized*(((Screen.width > Screen.height) ? Screen.width : Screen.height))+new Vector2(Screen.width, Screen.height)/2;
                                                        arrowPos.x = Mathf.Clamp(arrowPos.x, 24,Screen.width-24);
                                                        arrowPos.y = Mathf.Clamp(arrowPos.y, 24,Screen.height-24);
                                                        
                                                        var oldMat = GUI.matrix;
                                                        // Rotates the GUI matrix about arrowPos by the
                                                        // on-screen angle of the offset; the old matrix is
                                                        // restored right after the label so nothing else is
                                                        // rotated.
                                                        GUIUtility.RotateAroundPivot(Mathf.Atan2(diff.y*-1,diff.x)*Mathf.Rad2Deg,arrowPos);
                                                        bg.normal.background = entranceArrow;
                                                        // The rect lies to the left of arrowPos and is
                                                        // centred on it vertically, so the arrow's right end
                                                        // sits at the pivot.
                                                        GUI.Label (new Rect (arrowPos.x-entranceArrow.width,arrowPos.y-(entranceArrow.height/2),entranceArrow.width,entranceArrow.height), string.Empty, bg);
                                                        GUI.matrix = oldMat;
                                                }
                                        }
                                        
                                }
                                // The minimap waits until the generator has produced croppedRooms;
                                // until then none of it is built or drawn.
                                if (generator.croppedRooms != null) {
                                        if (visitedCells == null) {
                                                visitedCells = new bool[generator.croppedRooms.Length];
                                                // Marks the whole first grid row as visited; the
                                                // drawing loop below starts after this row.
                                                for (int i = 0; i < generator.croppedRoomsSize.x; i++) {
                                                        visitedCells[i] = true;
                                                }
                                                // The entry cell is marked visited so the starting
                                                // room always shows on the map.
                                                Vector2 entryCell = generator.RealToGrid(generator.entryPos)+minimapOffset;
                                                visitedCells[(int)generator.GetIndexFromCoords((int)entryCell.x,(int)entryCell.y,generator.croppedRoomsSize)] = true;
                                        }
                                        
                                        Vector2 playerCell = Vector2.zero;
                                        if (playerObj) {
                                                playerCell = generator.RealToGrid(playerObj.transform.position)+minimapOffset;
                                                // Y is clamped to 0 through size.y, but the check
                                                // below rejects y == size.y, so a player below the
                                                // grid marks no cell while still being drawn at that
                                                // row.
                                                playerCell.y = Mathf.Clamp (playerCell.y,0,generator.croppedRoomsSize.y);
                                                if (playerCell.x >= 0 && playerCell.y >= 0 && playerCell.x < generator.croppedRoomsSize.x && playerCell.y < generator.croppedRoomsSize.y)
                                                        visitedCells[(int)generator.GetIndexFromCoords((int)playerCell.x,(int)playerCell.y,generator.croppedRoomsSize)] = true;
                                        }
                                        
                                        // The minimap is drawn only while the Minimap button is
                                        // held, but visited cells keep being recorded every pass.
                                        if (Input.GetButton ("Minimap")) {
                                                bg.normal.background = minimapBG;
                                                GUI.Label (new Rect (0,0,Screen.width,Screen.height), string.Empty, bg);
                                                
                                                Vector2 mapPos = new Vector2((Screen.width-generator.croppedRoomsSize.x*minimapCellSize.x)/2,(Screen.height-generator.croppedRoomsSize.y*minimapCellSize.y)/2);
                                                for (int i = (int)generator.croppedRoomsSize.x; i < generator.croppedRooms.Length; i++) {
                                                        // Unvisited cells use texture 17, visited empty
                                                        // cells use texture 0, and visited rooms use the
                                                        // texture indexed by croppedDirs for that cell.
                                                        bg.normal.background = visitedCells[i] ? generator.croppedRooms[i] ? minimapCells[generator.croppedDirs[i]] : minimapCells[0] : minimapCells[17];
                                                        // Converts the flat index to a grid position: with a
                                                        // width of 5, index 13 is column 3, row 2.
                                                        float x = (i%generator.croppedRoomsSize.x)*minimapCellSize.x;
                                                        float y = Mathf.Floor(i/generator.croppedRoomsSize.x)*minimapCellSize.y;
                                                        GUI.Label (new Rect (x+mapPos.x,y+mapPos.y,minimapCellSize.x,minimapCellSize.y), string.Empty, bg);
                                                }
                                                
                                                if (playerObj && playerObj.gameObject.active) {
                                                        // Texture 16 marks the player cell and texture 18
                                                        // marks the ship cell, each drawn over the room
                                                        // cells.
                                                        bg.normal.background = minimapCells[16];
                                                        GUI.Label (new Rect (playerCell.x*minimapCellSize.x+mapPos.x,playerCell.y*minimapCellSize.y+mapPos.y,minimapCellSize.x,minimapCellSize.y), string.Empty, bg);
                                                }
                                                
                                                if (ship) {
                                                        bg.normal.background = minimapCells[18];
                                                        Vector2 shipCell = generator.RealToGrid(ship.transform.position)+minimapOffset;
                                                        GUI.Label (new Rect (shipCell.x*minimapCellSize.x+mapPos.x,shipCell.y*minimapCellSize.y+mapPos.y,minimapCellSize.x,minimapCellSize.y), string.Empty, bg);
                                                }
                                        }
                                }
                        }
                }
                
                // The overlays are drawn whether or not the game is paused, so fades still show
                // over the pause view.
                SetGUIAlpha(whiteoutAlpha);
                bg.normal.background = whiteoutTexture;
                GUI.Label (new Rect (0,0,Screen.width,Screen.height), string.Empty, bg);
                
                SetGUIAlpha(1);
                SetGUIAlpha(blackoutAlpha);
                // While paused, the blackout is forced to 75% opacity whatever blackoutAlpha is.
                if (paused == true)
                        SetGUIAlpha(0.75f);
                bg.normal.background = blackoutTexture;
                GUI.Label (new Rect (0,0,Screen.width,Screen.height), string.Empty, bg);
                SetGUIAlpha(1);
        }
        
         
        public void Update () {
                // Options disabling itself while paused ends the pause from here.
                if (paused == true && !optionsScript.enabled) {
                                UnpauseGame ();
                        }
                // Pause is ignored while the loading screen is up.
                if (Input.GetButtonDown("Pause") && !isLoading) {
                        if (paused == false) {
                                PauseGame ();
                        }
                        else {
                                UnpauseGame ();
                        }
                }
        }
        
        public void PauseGame () {
                // A time scale of 0 freezes Time.deltaTime-driven updates; AudioListener.pause
                // silences audio, and enabling Options shows its menu.
                Time.timeScale = 0;
                AudioListener audio = GetComponent(typeof(AudioListener)) as AudioListener;
                AudioListener.pause = true;
                paused = true;
                optionsScript.enabled = true;
                
        }
        
        public void UnpauseGame () {
                Time.timeScale = 1;
                AudioListener audio = GetComponent(typeof(AudioListener)) as AudioListener;
                AudioListener.pause = false;
                paused = false;
                optionsScript.enabled = false;
        }
}
