/*
 * Drives the level-select scene: the player spins a planet by dragging, clicks it to generate a
 * cave, and then clicks a panel to start. Clicking the planet layer places an arrow marker,
 * reseeds Random, runs the cell-map generator and stores the cave's size. Once a cave exists, a
 * short raycast highlights what is under the mouse. Clicking the object named "EmbarkPlane" locks
 * it as the selection, flashes it and starts a fade before loading the "Generator" scene. One
 * blackoutAlpha field drives the full-screen overlay and the music volume together.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class LevelSelect : MonoBehaviour {
        public GUISkin gSkin;
        public Transform planet;
        /// <summary>
        /// Not read anywhere in this class.
        /// </summary>
        public int colorXIntensity = 4;
        public int colorYIntensity = 4;
        public LayerMask planetLayer;
        /// <summary>
        /// Magnitude of the generator's furthestDistance after the last generation; OnGUI turns it
        /// into a size label.
        /// </summary>
        public float curLevelSize;
        private Transform myTransform;
        private Transform currentSelection;
        /// <summary>
        /// Set once the embark panel is clicked; after that, hover highlighting stops and only this
        /// panel flashes.
        /// </summary>
        private Transform selectedPanel;
        public Texture2D blackoutTexture;
        private float blackoutAlpha;
        private float flashTimer;
        private bool selected;
        public AudioClip highlightSound;
        public AudioClip selectSound;
        public cm generator;
        
        public void Start () {
                // The scene starts fully black and fades in over one second as the music rises.
                blackoutAlpha = 1;
                StartCoroutine(DisableBlackout (1));
                generator = GetComponent(typeof(cm)) as cm;
        }
        
        public void Update () {
                Vector2 mousePos = Input.mousePosition;
                if (Input.GetMouseButtonDown (0)) {
                        Ray ray = camera.ScreenPointToRay (mousePos);
                        
                        RaycastHit hit = new RaycastHit();
                        
                        // Only colliders on planetLayer count here, with no distance limit.
                        if ( Physics.Raycast( ray, out hit , float.PositiveInfinity, planetLayer) ) {
                                Transform arrow = planet.Find("Arrow");
                                // Places the arrow 10 units beyond the hit point, along the line
                                // from the planet centre, then turns it to face away from the
                                // planet.
                                arrow.position = hit.point+(hit.point - planet.position).normalized*10;
                                arrow.LookAt(planet);
                                arrow.Rotate(Vector3.up*180);
                                // Reseeds from the current generator, giving a seed from 0 up to
                                // 10000, so every click yields a different map.
                                Random.seed = (int)(Random.value*10000);
                                generator.GenerateCellMap();
                                // Clicking the planet again regenerates the map and replaces this
                                // size until the embark panel is chosen.
                                curLevelSize = generator.furthestDistance.magnitude;
                                selected = true;
                        }
                }
                
                if (Input.GetMouseButton(0)) {
                        // Holding the mouse spins the parent around world up in proportion to the
                        // horizontal mouse movement.
                        transform.parent.Rotate(-Vector3.up*Input.GetAxisRaw("Mouse X")*Time.deltaTime*100,Space.World);
                }
                if (selected) {
                        if (selectedPanel) {
                                // The added colour pulses between 0 and 0.3; abs(cos(4πt)) repeats
                                // every 0.25 s.
                                selectedPanel.renderer.material.SetVector("_AddColor",Vector4.one*0.3f*Mathf.Abs(Mathf.Cos(flashTimer*Mathf.PI*4)));
                                flashTimer += Time.deltaTime;
                        }
                        else {
                                Ray ray = camera.ScreenPointToRay (mousePos);
                                RaycastHit mouseHit = new RaycastHit();
                                // Hover picking is limited to 15 units and uses all layers.
                                if (Physics.Raycast(ray, out mouseHit, 15)) {
                                        Transform mouseObj = mouseHit.transform;
                                        
                                        bool newSelect = true;
                                        if (currentSelection) {
                                                if (mouseObj == currentSelection) {
                                                        newSelect = false;
                                                }
                                                else {
                                                        // The previous highlight is cleared before a
                                                        // different object takes it.
                                                        currentSelection.renderer.material.SetVector("_AddColor",Vector4.zero);
                                                }
                                        }
                                        if (newSelect) {
                                                mouseObj.renderer.material.SetVector("_AddColor",Vector4.one*0.15f);
                                                currentSelection = mouseObj;
                                                
                                                // The highlight sound plays only when the hovered
                                                // object changes, not on every frame over the same
                                                // object.
                                                audio.clip = highlightSound;
                                                audio.Play ();
                                        }
                                }
                                else if (currentSelection){
                                        currentSelection.renderer.material.SetVector("_AddColor",Vector4.zero);
                                        currentSelection = null;
                                }
                                
                                // The click that confirms must land on an object named
                                // "EmbarkPlane"; setting selectedPanel stops the hover logic from
                                // then on.
                                if (Input.GetMouseButtonDown (0) && currentSelection && currentSelection.name == "EmbarkPlane") {
                                        audio.clip = selectSound;
                                        audio.Play ();
                                        selectedPanel = currentSelection;
                                        StartCoroutine(StartGame());
                                }
                        }
                }
        }
        
        private static void SetGUIAlpha (float alpha) {
                Color guiColor = GUI.color;
                guiColor.a = alpha;
                GUI.color = guiColor;
        }
        
        public void OnGUI () {
                if (gSkin) {
                        GUI.skin = gSkin;
                }
                
                GUIStyle blackoutBG = new GUIStyle();
                
                if (selected) {
                        string levelSize = string.Empty;
                        
                        // Size bands: under 80 is Small, under 120 is Medium, under 160 is Large,
                        // and anything else is Gigantic; for example 100 gives Medium.
                        if (curLevelSize < 80) {
                                levelSize = "Small";
                        }
                        else if (curLevelSize < 120) {
                                levelSize = "Medium";
                        }
                        else if (curLevelSize < 160) {
                                levelSize = "Large";
                        }
                        else {
                                levelSize = "Gigantic";
                        }
                        GUI.Label (new Rect (10,30,250,64), "Cave Size:","Level Size A");
                        GUI.Label (new Rect (10,40,250,64), levelSize,"Level Size B");
                }
                GUI.Label (new Rect (270,30,300,64), "Click and drag\nto spin the planet!", "SpinMessage");
                
                
                // Drawn last, so the blackout covers every label at the current alpha.
                SetGUIAlpha(blackoutAlpha);
                blackoutBG.normal.background = blackoutTexture;
                GUI.Label (new Rect (0,0,Screen.width,Screen.height), string.Empty, blackoutBG);
                SetGUIAlpha(1);
        }
        
        public IEnumerator EnableBlackout (float blackoutSpeed) {
                Transform music = transform.Find("Music");
                while (blackoutAlpha < 1) {
                        blackoutAlpha += Time.deltaTime * blackoutSpeed;
                        // Music volume is the inverse of the overlay, so the music fades out as
                        // the screen goes black.
                        music.audio.volume = 1-blackoutAlpha;
                        yield return null;
                }
        }
        
        public IEnumerator DisableBlackout (float blackoutSpeed) {
                Transform music = transform.Find("Music");
                while (blackoutAlpha > 0) {
                        blackoutAlpha -= Time.deltaTime * blackoutSpeed;
                        music.audio.volume = 1-blackoutAlpha;
                        yield return null;
                }
        }
        
        public IEnumerator StartGame () {
                StartCoroutine(EnableBlackout(0.8f));
                // At speed 0.8 the blackout reaches full after about 1.25 s, so the 1.5 s wait
                // lets it finish before the scene loads.
                yield return new WaitForSeconds(1.5f);
                Application.LoadLevel("Generator");
        }
        
}
