/*
 * Builds a random cave level at start-up and then runs the level's loading and intro sequence.
 * Start turns the inspector enemy spawn rates into cumulative fractions and, when toCreate is set,
 * calls Generate, which fills flat grid arrays with a random-walk dig and then starts the
 * SpawnRooms coroutine. That coroutine reads the bounds, dirs and dirt and rock marks that
 * GenerateCellMap left in fields. It instantiates room, ground and clump prefabs under
 * terrainParent, shares out enemies, waits for tiles to finish, and finally flies in the ship and
 * places the player. Grid cells are indexed row by row with y growing downward, and GridToReal
 * maps them to world space with y flipped.
 */
using UnityEngine;
using UnityScript.Lang;
using System.Collections;

[System.Serializable]
public class CaveManager : MonoBehaviour {
	/// <summary>
	/// Bit flags for a cell's open sides; a cell's dirs value ORs them, so 9 means open to the
	/// right and downward, and DIR_ALL is 15.
	/// </summary>
	public static int DIR_NONE = 0;
	public static int DIR_RIGHT = 1;
	public static int DIR_UP = 2;
	public static int DIR_LEFT = 4;
	public static int DIR_DOWN = 8;
	public static int DIR_ALL = DIR_RIGHT | DIR_UP | DIR_LEFT | DIR_DOWN;

	// Public variables

	public static Transform playerObject;

	/// <summary>
	/// Bounds, as fractions of the cave's height from its top row, for the row below which ruins
	/// rooms replace normal rooms.
	/// </summary>
	public float minRuinsDepth = 0.4f;
	public float maxRuinsDepth = 0.8f;
	/// <summary>
	/// Limits how many columns away from the cave entrance the ship's landing column may be chosen;
	/// see the entry point search in GenerateCellMap.
	/// </summary>
	public int maxStartDistance = 3;
	public float ruinsChance = 1.0f;

	/// <summary>
	/// Copies of the inspector spawns whose rate holds a running total of normalised rates built in
	/// Start, while unprocessedEnemySpawns refers to the inspector array itself.
	/// </summary>
	public static MonsterSpawn[] processedEnemySpawns;
	public static MonsterSpawn[] unprocessedEnemySpawns;
	public MonsterSpawn[] enemySpawns;

	public bool toCreate = true;
	public Vector2 levelSize;

	public InGameGUI guiScript;
	public SideCamera cameraScript;

	/// <summary>
	/// Size in cells of the dig grid; every per-cell array in GenerateCellMap has
	/// gridSize.x*gridSize.y entries.
	/// </summary>
	public Vector2 gridSize = new Vector2(40, 40);
	/// <summary>
	/// World size of one cell, used by GridToReal and RealToGrid to scale grid positions.
	/// </summary>
	public Vector2 roomSize;

	// The number of times the cave can choose a new direction to dig. One step can make more than one room
	public int maxSteps = 30;

	// The padding between the outermost rooms and the edges of the whole grid
	public int edgePadding = 2;

	/// <summary>
	/// Per-cell, per-step probabilities compared against Random.value while digging.
	/// </summary>
	public float changeDirectionChance = 0.4f;
	public float stopDiggingChance = 0.2f;
	public float horizontalOverrideChance = 0.25f;

	/// <summary>
	/// Once numCells reaches maximumCellCount-1 cells stop digging; attempts with fewer than
	/// minimumCellCount dug cells are thrown away and redone.
	/// </summary>
	public int maximumCellCount = 40;
	public int minimumCellCount = 20;

	/// <summary>
	/// Number of cells in the vertical shaft cut from the topmost cave cell up toward the surface.
	/// </summary>
	public int surfaceTunnelLength;

	public Transform terrainParent;
	public Transform shipObject;

	// The pool of room prefabs that will be selected from
	public Transform[] rooms;
	public Transform[] ruinsRooms;
	public Transform[] surfaceRooms;

	public Transform[] dirtClumps;
	public Transform[] outerDirtClumps;
	public Transform[] entranceRooms;

	public Transform leftCliff;
	public Transform rightCliff;

	public Transform landingSite;

	/// <summary>
	/// How many terrain positions SpawnRooms handles before yielding a frame.
	/// </summary>
	public int chunksPerYield = 10;

	public static bool doneLoading;

	public Vector3 entryPos;

	/// <summary>
	/// Grid index of the cell farthest from the cave top, which asks for a treasure room; -1 until
	/// GenerateCellMap sets it.
	/// </summary>
	public int endRoom = -1;

	/// <summary>
	/// After generation, furthestDistance holds the world-space offset from the end room to the
	/// entrance and shipDistance the offset from the entrance to the ship's landing spot.
	/// </summary>
	public Vector2 furthestDistance;
	public Vector2 shipDistance;

	/// <summary>
	/// Copy of cells and dirs over the padded cave area, filled by SpawnRooms; row 0 is the ground
	/// row and column 0 is minX-edgePadding.
	/// </summary>
	public bool[] croppedRooms;
	public int[] croppedDirs;
	public Vector2 croppedRoomsSize;

	public Transform beamEffectA;
	public Transform beamEffectB;
	public float beamSpawnDelay = 1;
	public float shipDelay = 2;

	public float minEnemiesPerRoom = 0.75f;
	public float maxEnemiesPerRoom = 1.25f;

	/// <summary>
	/// Read by SpawnRooms as the number of tiles still loading; the load loop there only ends once
	/// it is no longer positive.
	/// </summary>
	public static float tilesToLoad;

	/// <summary>
	/// Grid row below which ruins rooms are used, or -1 when this level has no ruins.
	/// </summary>
	public float ruinsStartPoint;

	// Private variables

	private bool[] cells;
	/// <summary>
	/// dirtCells marks the eight neighbours of every dug cell and rockCells the eight neighbours of
	/// every dirt cell, giving two rings of wall around the cave.
	/// </summary>
	private bool[] dirtCells;
	private bool[] rockCells;
	/// <summary>
	/// canDig turns false for the rest of an attempt once a cell stops spawning neighbours; digDirs
	/// holds each cell's heading in degrees (0 right, 90 down, 180 left, 270 up in grid terms);
	/// dirs holds the DIR_ bit flags of its open sides.
	/// </summary>
	private bool[] canDig;

	private int[] digDirs;
	private int[] dirs;

	/// <summary>
	/// Bounding box of the dug cells in grid coordinates, set at the end of GenerateCellMap.
	/// </summary>
	private int minX;
	private int maxX;
	private int minY;
	private int maxY;

	/// <summary>
	/// highestObj is the index of the topmost dug cell, entranceX its column, and entryInGrid the
	/// column where the ship lands.
	/// </summary>
	private int highestObj;
	private int entranceX;
	private int entryInGrid;

	#region MonoBehaviour functions

	public virtual void Start () {
		// Find player object
		GameObject playerObj = GameObject.FindWithTag("Player");
		if(playerObj) playerObject = playerObj.transform;

		// Process the enemy spawn percentages
		unprocessedEnemySpawns = enemySpawns;
		// Copies each spawn so the cumulative rates below don't overwrite the inspector values.
		processedEnemySpawns = System.Array.ConvertAll(enemySpawns, m => new MonsterSpawn { enemy = m.enemy, rate = m.rate, sizeVariation = m.sizeVariation });

		float sum = 0;
		for(int i = 0; i < processedEnemySpawns.Length; i++) {
			sum += unprocessedEnemySpawns[i].rate;
		}

		float total = 0;
		for(int i = 0; i < processedEnemySpawns.Length; i++) {
			// Builds a running total of normalised rates: rates 2, 1 and 1 give 0.5, 0.75 and 1.0,
			// so a random value can be matched to the first entry whose rate it does not exceed.
			processedEnemySpawns[i].rate = unprocessedEnemySpawns[i].rate/sum + total;
			total = processedEnemySpawns[i].rate;
		}

		if(toCreate) {
			Generate();
		}
	}

	#endregion

	#region Instance functions

	/// <summary>
	/// Hides the player and ship while the level builds; SpawnRooms shows the ship again and
	/// activates the player at the end of its intro.
	/// </summary>
	public virtual void Generate () {
		guiScript.isLoading = true;

		playerObject.gameObject.active = false;
		shipObject.gameObject.active = false;

		GenerateCellMap();
		StartCoroutine(SpawnRooms());
	}

	/// <summary>
	/// Random-walk digger: starting from the grid centre, each dug cell may carve one neighbour per
	/// step along its heading. The whole attempt repeats until at least minimumCellCount new cells
	/// were dug, then the bounds, the surface shaft, the end room and the ship's landing column are
	/// worked out.
	/// </summary>
	public virtual void GenerateCellMap () {
		float totalGridArea = gridSize.x*gridSize.y;
		cells = new bool[(int) totalGridArea];
		dirtCells = new bool[(int) totalGridArea];
		rockCells = new bool[(int) totalGridArea];
		canDig = new bool[(int) totalGridArea];
		digDirs = new int[(int) totalGridArea];
		dirs = new int[(int) totalGridArea];

		bool keepGoing = true;
		// Every array is reset at the top of each attempt so nothing carries over from a rejected
		// cave.
		while(keepGoing) {
			int numCells = 0;

			// Fill the grid with blanks
			for(int i = 0; i < totalGridArea; i++) {
				cells[i] = false; // Mark the cell empty
				canDig[i] = true; // Mark the cell as being diggable
				digDirs[i] = 0; // Mark that there is no dir for the cell to travel
				dirs[i] = DIR_NONE; // Mark that there are no connecting tunnels
				dirtCells[i] = false; // Clear the dirt and rock marks of an earlier attempt
				rockCells[i] = false;
			}

			// The current grid position
			Vector2 digCoord = new Vector2(gridSize.x/2, gridSize.y/2);
			// On the default 40 by 40 grid the start cell is (20, 20), index 20*40+20 = 820.
			int currIndex = (int) GetIndexFromCoords((int) digCoord.x, (int) digCoord.y, gridSize);
			// Set at least one cell to start with
			cells[currIndex] = true;

			// Mark all the cells around the initial cell as dirt cells
			for(int i = 0; i < 8; i++) {
				// Rounding cos and sin of multiples of 45 degrees yields the eight neighbour
				// offsets, e.g. i = 1 gives (1, 1) and i = 4 gives (-1, 0).
				int currDirtIndex = (int) GetIndexFromCoords((int) (digCoord.x + Mathf.Round(Mathf.Cos(i*45.0f*Mathf.Deg2Rad))), (int) (digCoord.y + Mathf.Round(Mathf.Sin(i*45.0f*Mathf.Deg2Rad))), gridSize);
				dirtCells[currDirtIndex] = true;
			}

			digDirs[currIndex] = Random.Range(0, 4)*90; // Determine a random dir to travel

			for(int i = 0; i < maxSteps; i++) {
				// Temporary array of cells to modify, since modifying cells in the for loop directly results in an infinite loop
				Array newCells = new Array((IEnumerable) cells);
				// Cells dug this step go into newCells only, so they start digging next step,
				// while their digDirs is written at once so they carry on in their parent's
				// heading.
				for(int j = 0; j < newCells.length; j++) {
					if(cells[j]) {
						// Stop the current room from spawning new rooms
						if(Random.value <= stopDiggingChance || numCells >= maximumCellCount-1) {
							canDig[j] = false;
						} else if(canDig[j]) {
							if(Random.value <= changeDirectionChance) { // Change direction
								digDirs[j] = Random.Range(0, 4)*90;
								if(Random.value <= horizontalOverrideChance) { // Turn into left-right tunnel
									// A horizontal override picks 0 or 180 degrees, biasing the
									// cave toward side tunnels.
									digDirs[j] = Random.Range(0, 2)*180;
								}
							}

							// Move the cell

							float x = GetXFromIndex(j, gridSize) + Mathf.Round(Mathf.Cos(digDirs[j]*Mathf.Deg2Rad)); // Cosine the direction to get the X component
							float y = GetYFromIndex(j, gridSize) + Mathf.Round(Mathf.Sin(digDirs[j]*Mathf.Deg2Rad)); // Sine the direction to get the Y component
							// Coordinates off the grid are clamped to its edge by
							// GetIndexFromCoords.
							int newIndex = (int) GetIndexFromCoords((int) x, (int) y, gridSize); // New position of the cell

							// If allowed to fill, mark the new position as filled, and add one to the number of cells
							if(!cells[newIndex]) {
								newCells[newIndex] = true;
								numCells++;

								// Make the new cell travel in the same direction that it just moved in
								digDirs[newIndex] = digDirs[j];

								// Mark all the cells around the initial cell as dirt cells
								for(int k = 0; k < 8; k++) {
									int currDirtIndex = (int) GetIndexFromCoords((int) (x + Mathf.Round(Mathf.Cos(k*45.0f*Mathf.Deg2Rad))), (int) (y + Mathf.Round(Mathf.Sin(k*45.0f*Mathf.Deg2Rad))), gridSize);
									dirtCells[currDirtIndex] = true;
								}
							}

							// The open sides are recorded even when the target was already dug,
							// which joins this cell to an existing room and can form loops.
							int direction = digDirs[j];
							// Right
							if(direction == 0) {
								dirs[j] |= DIR_RIGHT;
								dirs[newIndex] |= DIR_LEFT;
							}
							// Down
							else if(direction == 90) {
								dirs[j] |= DIR_DOWN;
								dirs[newIndex] |= DIR_UP;
							}
							// Left
							else if(direction == 180) {
								dirs[j] |= DIR_LEFT;
								dirs[newIndex] |= DIR_RIGHT;
							}
							// Up
							else if(direction == 270) {
								dirs[j] |= DIR_UP;
								dirs[newIndex] |= DIR_DOWN;
							}
						}
					}
				}
				// Commits this step's new cells for the next step.
				cells = (bool[]) newCells.ToBuiltin(typeof(bool));
			}

			// Rock may overlap dirt and dug cells; SpawnRooms checks dug cells and dirt before
			// rock.
			for(int i = 0; i < cells.Length; i++) {
				if(dirtCells[i]) {
					Vector2 digPos = new Vector2(GetXFromIndex(i, gridSize), GetYFromIndex(i, gridSize));

					for(int k = 0; k < 8; k++) {
						rockCells[(int) GetIndexFromCoords((int) (digPos.x + Mathf.Round(Mathf.Cos(k*45.0f*Mathf.Deg2Rad))), (int) (digPos.y + Mathf.Round(Mathf.Sin(k*45.0f*Mathf.Deg2Rad))), gridSize)] = true;
					}
				}
			}

			// If the cave is green/good, we can generate
			if(numCells >= minimumCellCount)
				keepGoing = false;
		}

		// Minimums start at the grid size so the first dug cell sets them. Because cells are
		// scanned by index, row by row, highestObj ends up as the leftmost cell of the top row.
		minX = (int) gridSize.x;
		minY = (int) gridSize.y;

		maxX = 0;
		maxY = 0;

		highestObj = -1;
		for(int i = 0; i < cells.Length; i++) {
			if(cells[i]) {
				int x = (int) GetXFromIndex(i, gridSize);
				int y = (int) GetYFromIndex(i, gridSize);

				if(x < minX)
					minX = x;

				if(x > maxX)
					maxX = x;

				if(y < minY) {
					minY = y;
					highestObj = i;
				}

				if(y > maxY)
					maxY = y;
			}
		}

		// Opens the top cell upward and cuts a straight shaft above it, each shaft cell open up
		// and down; rows above 0 are clamped to row 0.
		dirs[highestObj] |= DIR_UP;

		int surfaceX = (int) GetXFromIndex(highestObj, gridSize);
		int surfY = (int) GetYFromIndex(highestObj, gridSize);
		for(int i = 1; i <= surfaceTunnelLength; i++) {
			int coord = (int) GetIndexFromCoords(surfaceX, surfY-i, gridSize);
			cells[coord] = true;
			dirs[coord] = DIR_UP | DIR_DOWN;
		}

		endRoom = -1;
		furthestDistance = Vector2.zero;
		// Picks the cell with the largest straight-line grid distance from the top cell; ties keep
		// the first found, by index.
		for(int i = 0; i < cells.Length; i++) {
			if(cells[i]) {
				Vector2 vec = new Vector2(GetXFromIndex(i, gridSize)-GetXFromIndex(highestObj, gridSize), GetYFromIndex(i, gridSize)-GetYFromIndex(highestObj, gridSize));
				if(vec.magnitude > furthestDistance.magnitude) {
					furthestDistance = vec;
					endRoom = i;
				}
			}
		}

		entranceX = (int) GetXFromIndex(highestObj, gridSize);
		Array possibleEntryPoints = new Array();
		// Candidate landing columns lie left of the entrance buildings or just right of the
		// entrance. With entranceX 20, two entrance rooms and maxStartDistance 3, minEntryRange is
		// 18, so columns 16 to 18 and 21 to 22 qualify if inside the padded bounds.
		for(int i = minX-edgePadding+2; i <= maxX+edgePadding-2; i++) {
			int minEntryRange = entranceX-entranceRooms.Length;
			if(((i <= minEntryRange) && (i > minEntryRange-maxStartDistance)) || ((i > entranceX) && (i < entranceX+maxStartDistance)))
				possibleEntryPoints.Add(i);
		}
		entryInGrid = (int) possibleEntryPoints[Random.Range(0, possibleEntryPoints.length)];

		// Only the x of this conversion is used; the ship ends at a fixed height of 7.
		Vector2 entryInReal = GridToReal(new Vector2(entryInGrid + 0.5f, 0));
		Vector3 shipEndPosition = new Vector3(entryInReal.x - 0.5f, 7, 0);

		Vector2 entrance = GridToReal(new Vector2(entranceX, minY - surfaceTunnelLength));
		// Converts the end room and ship offsets into world units measured from the top of the
		// shaft.
		furthestDistance = entrance - GridToReal(new Vector2(GetXFromIndex(endRoom, gridSize), GetYFromIndex(endRoom, gridSize)));
		shipDistance = shipEndPosition - (Vector3) entrance;
	}

	/// <summary>
	/// Coroutine that turns the cell map into scene objects and then runs the load and intro
	/// sequence; GenerateCellMap must run first, as this reads cells, dirs, the bounds and the
	/// entry columns.
	/// </summary>
	public virtual IEnumerator SpawnRooms () {
		Array allRoomInfos = new Array();

		if(Random.value < ruinsChance) {
			// With minY 10, maxY 30 and a lerp result of 0.6, ruins start below row 0.6*20+10 =
			// 22.
			ruinsStartPoint = Mathf.Lerp(minRuinsDepth, maxRuinsDepth, Random.value) * (maxY-minY) + minY;
		} else {
			ruinsStartPoint = -1;
		}

		// Scans the cave box plus the shaft rows, placing a room prefab on each dug cell that has
		// a matching prefab.
		for(int i = minX-1; i <= maxX; i++) {
			for(int k = minY-surfaceTunnelLength; k <= maxY; k++) {
				float index = GetIndexFromCoords(i, k, gridSize);

				if(cells[(int) index]) {
					Transform currRoom = null;

					Array eligibleRooms;
					if(k > ruinsStartPoint && ruinsStartPoint != -1) {
						// Only the end room asks for treasure rooms, and every other cell asks for
						// non-treasure ones.
						eligibleRooms = GetEligibleRooms(ruinsRooms, dirs[(int) index], index == endRoom);
					} else {
						eligibleRooms = GetEligibleRooms(rooms, dirs[(int) index], index == endRoom);
					}

					// A cell with no prefab matching its open sides is left empty.
					if(eligibleRooms.length > 0)
						currRoom = (Transform) ChooseEligibleRoom(eligibleRooms);

					if(currRoom) {
						// Create the room in our changed coordinates
						Transform room = (Transform) Instantiate(currRoom, GridToReal(new Vector2(i, k)), currRoom.transform.rotation);
						RoomInfo roomInfo = (RoomInfo) room.GetComponent(typeof(RoomInfo));
						// The placed room takes the cell's actual open sides, not the prefab's.
						roomInfo.dirs = dirs[(int) index];
						room.parent = terrainParent;

						if(roomInfo.canSpawnEnemies) {
							allRoomInfos.Add(roomInfo);
						}
					}
				}
			}
		}

		// The cropped area spans the padded columns and runs from the ground row, one above the
		// shaft top, down to edgePadding rows below the cave; e.g. minX 15, maxX 25 and padding 2
		// give 15 columns.
		croppedRoomsSize = new Vector2(maxX-minX+edgePadding*2+1, maxY-minY+edgePadding+surfaceTunnelLength+2);
		croppedRooms = new bool[(int) (croppedRoomsSize.x*croppedRoomsSize.y)];
		croppedDirs = new int[(int) (croppedRoomsSize.x*croppedRoomsSize.y)];

		int numChunksSpawned = 0;
		float numChunksToSpawn = 0;

		// Fills positions of the padded area that hold no room with ground, dirt or wall clumps,
		// yielding every chunksPerYield positions to spread the work over frames.
		for(int i = minX-edgePadding; i <= maxX+edgePadding; i++) {
			for(int k = minY-surfaceTunnelLength-1; k <= maxY+edgePadding; k++) {
				// Inside the cave box the cell is copied into the cropped arrays, and dug cells
				// skip the clump logic and the progress count.
				if(i >= minX && i <= maxX && k <= maxY) {
					bool cell = cells[(int) GetIndexFromCoords(i, k, gridSize)];
					int newIndex = (int) GetIndexFromCoords(i-minX+edgePadding, k-minY+surfaceTunnelLength+1, croppedRoomsSize);
					croppedRooms[newIndex] = cell;
					croppedDirs[newIndex] = dirs[(int) GetIndexFromCoords(i, k, gridSize)];
					if(cell)
						continue;
				}

				float coord = GetIndexFromCoords(i, k, gridSize);
				// No clumps are placed when dirtClumps is empty. The ground row and the shaft-top
				// row are always considered, other positions only if marked dirt or rock.
				if(dirtClumps.Length > 0 && (dirtCells[(int) coord] || rockCells[(int) coord] || k == minY-surfaceTunnelLength-1 || k == minY-surfaceTunnelLength)) {
					Transform currClump = null;

					if(k == minY-surfaceTunnelLength-1) { // The ground level
						if(i > entranceX-entranceRooms.Length && i <= entranceX) {
							// With two entrance rooms, the column left of entranceX gets index 0
							// and entranceX itself gets index 1.
							currClump = entranceRooms[1-(entranceX-i)];
						} else if(i == entryInGrid) {
							currClump = landingSite;
						} else if(i > minX-edgePadding && i < maxX+edgePadding) {
							Array eligibleRooms = GetEligibleRooms(surfaceRooms, -1, false);
							currClump = (Transform) ChooseEligibleRoom(eligibleRooms);
						}
					} else if(dirtCells[(int) coord]) { // Dirt next to the ground or cave rooms
						currClump = (Transform) ChooseEligibleRoom(GetEligibleRooms(dirtClumps, -1, false));
					} else { // Walls around the ground or cave rooms
						currClump = (Transform) ChooseEligibleRoom(GetEligibleRooms(outerDirtClumps, -1, false));
					}

					if(currClump) {
						Transform clump = (Transform) Instantiate(currClump, GridToReal(new Vector2(i, k)), currClump.transform.rotation);
						RoomInfo clumpInfo = (RoomInfo) clump.GetComponent(typeof(RoomInfo));
						if(clumpInfo.canSpawnEnemies) allRoomInfos.Add(clumpInfo);
						clump.parent = terrainParent;
					}
				}
				numChunksSpawned++;
				numChunksToSpawn++;
				if(numChunksSpawned >= chunksPerYield) {
					numChunksSpawned = 0;

					int maxWidth = maxX+edgePadding-(minX-edgePadding);
					int maxHeight = maxY+edgePadding-(minY-surfaceTunnelLength-1);
					if(numChunksToSpawn > 0) {
						// Terrain placement fills the first 80% of the loading bar; e.g. 300 of
						// 400 positions gives 0.6.
						guiScript.percentLoaded = Mathf.Clamp(numChunksToSpawn/(maxWidth*maxHeight) * 0.8f, 0, 0.8f);
					}
					yield return null;
				}
			}
		}

		// E.g. 10 rooms and a factor of 0.75 give 7.5 enemies, which the loop rounds up to 8. An
		// empty room list gives 0 and skips the loop.
		float enemiesRemaining = allRoomInfos.length * Mathf.Lerp(minEnemiesPerRoom, maxEnemiesPerRoom, Random.value);

		// Each round deals at most one enemy to each room in random order, so the enemies added to
		// rooms differ by at most one, and one frame is yielded per round.
		while(enemiesRemaining > 0) {
			Array roomsLeft = new Array();
			roomsLeft = roomsLeft.Concat(allRoomInfos);

			while(roomsLeft.length > 0) {
				int roomIndex = Random.Range(0, roomsLeft.length);
				((RoomInfo) roomsLeft[roomIndex]).enemyCount += 1;

				enemiesRemaining--;
				roomsLeft.RemoveAt(roomIndex);
				if(enemiesRemaining <= 0)
					break;
			}
			yield return null;
		}

		Transform leftCliffClone = (Transform) Instantiate(leftCliff);
		// Cliffs sit on the outermost columns, one row above the ground row.
		leftCliffClone.transform.position = GridToReal(new Vector2(minX-edgePadding, minY-surfaceTunnelLength-2));
		leftCliffClone.parent = terrainParent;
		Transform rightCliffClone = (Transform) Instantiate(rightCliff);
		rightCliffClone.transform.position = GridToReal(new Vector2(maxX+edgePadding, minY-surfaceTunnelLength-2));
		rightCliffClone.parent = terrainParent;

		guiScript.percentLoaded = 0.85f;

		yield return null;

		entryPos = GridToReal(new Vector2(entranceX, minY-surfaceTunnelLength));

		Vector2 entryInReal = GridToReal(new Vector2(entryInGrid + 0.5f, 0));
		Vector3 shipEndPosition = new Vector3(entryInReal.x - 0.5f, 7, 0);

		// Tiles start their finishing coroutines first; the room and background coroutines only
		// start after tilesToLoad runs out.
		Component[] tileScripts = terrainParent.GetComponentsInChildren(typeof(Tile));
		foreach(Tile tileScript in tileScripts) {
			tileScript.StartCoroutine(tileScript.OnDoneGenerating());
		}

		yield return new WaitForEndOfFrame();

		yield return new WaitForSeconds(0.1f);

		float initialTilesToLoad = tilesToLoad;
		while(tilesToLoad > 0) {
			// Moves the bar from 0.85 toward 1 as tiles finish; if no tiles were counted the loop
			// is skipped.
			guiScript.percentLoaded = 1 - (tilesToLoad/initialTilesToLoad) * 0.15f;
			yield return null;
		}

		Component[] roomInfoScripts = terrainParent.GetComponentsInChildren(typeof(RoomInfo));
		foreach(RoomInfo roomInfoScript in roomInfoScripts) {
			roomInfoScript.StartCoroutine(roomInfoScript.OnDoneGenerating());
		}

		Component[] lightenScripts = terrainParent.GetComponentsInChildren(typeof(LightenBG));
		foreach(LightenBG lightenScript in lightenScripts) {
			lightenScript.StartCoroutine(lightenScript.OnDoneGenerating());
		}

		guiScript.percentLoaded = 1;

		doneLoading = true;

		// The ship is shown 12 units along z from its landing point, and the player is lined up on
		// x while still hidden.
		shipObject.position = shipEndPosition + new Vector3(0, 0, 12);
		shipObject.gameObject.active = true;

		cameraScript.defaultPosition = shipEndPosition;
		playerObject.position = new Vector3(shipEndPosition.x, playerObject.position.y, playerObject.position.z);

		guiScript.isLoading = false;

		yield return new WaitForSeconds(shipDelay);

		shipObject.animation.Play("Entry");

		AnimationState state = shipObject.gameObject.animation["Entry"];

		// Waits for the Entry animation to run once through before the beam effects.
		while(state.normalizedTime < 1) {
			yield return null;
		}
		if(beamEffectA) {
			Transform effectA = (Transform) Instantiate(beamEffectA);
			effectA.position = shipEndPosition;
		}

		yield return new WaitForSeconds(beamSpawnDelay);

		if(beamEffectB) {
			Transform effectB = (Transform) Instantiate(beamEffectB);
			effectB.position = shipEndPosition;
		}

		// The player appears at the landing spot, which also becomes its respawn point, and only
		// then does the camera follow it.
		playerObject.position = shipEndPosition;
		(playerObject.GetComponent(typeof(Player)) as Player).respawnPoint = shipEndPosition;
		playerObject.gameObject.active = true;

		cameraScript.target = playerObject.GetComponent(typeof(Player)) as Player;
		cameraScript.StartCoroutine("PlayMusic");
	}

	/// <summary>
	/// Collects prefabs that fit a cell: every side a prefab opens must be open in the cell, none
	/// of its noEntryDirs may be open, and its treasure flag must match; dirs -1 skips the side
	/// test. E.g. cell dirs 9 accepts a prefab opening RIGHT (1) but rejects one opening LEFT (4),
	/// since 4 &amp; ~9 is 4.
	/// </summary>
	public virtual Array GetEligibleRooms (Transform[] rooms, int dirs, bool isTreasure) {
		Array eligibleRooms = new Array();

		for(int i = 0; i < rooms.Length; i++) {
			RoomInfo roomInfo = (RoomInfo) rooms[i].GetComponent(typeof(RoomInfo));
			if((((roomInfo.dirs & ~dirs) == 0) && ((roomInfo.noEntryDirs & dirs) == 0 || roomInfo.noEntryDirs == 0)) || dirs == -1) { // Check to see if they are eligible to spawn in this spot by looking at the directions around it
				if(isTreasure == roomInfo.isTreasureRoom) { // Check to see if they are eligible to spawn in this spot by seeing if they are a treasure room or not
					eligibleRooms.Push(rooms[i]);
				}
			}
		}

		return eligibleRooms;
	}

	/// <summary>
	/// Weighted random pick from a non-empty list by spawnWeighting. Weights 1 and 3 give
	/// cumulative rates 0.25 and 1.0, so a roll of 0.6 picks the second; if the roll matches no
	/// interval the last entry is used.
	/// </summary>
	public virtual System.Object ChooseEligibleRoom (Array eligibleRooms) {
		float[] processedRates = new float[eligibleRooms.length];
		float totalRate = 0;
		for(int i = 0; i < eligibleRooms.length; i++) {
			RoomInfo tmpRoomInfo = ((Component) eligibleRooms[i]).GetComponent(typeof(RoomInfo)) as RoomInfo;
			totalRate += tmpRoomInfo.spawnWeighting;
		}

		float totalProcessedRate = 0;
		for(int i = 0; i < eligibleRooms.length; i++) {
			RoomInfo tmpRoomInfo = ((Component) eligibleRooms[i]).GetComponent(typeof(RoomInfo)) as RoomInfo;
			processedRates[i] = tmpRoomInfo.spawnWeighting/totalRate + totalProcessedRate;
			totalProcessedRate = processedRates[i];
		}

		int index = eligibleRooms.length - 1;

		float random = Random.value;
		for(int i = 0; i < eligibleRooms.length; i++) {
			if(i == 0) {
				if(random <= processedRates[i]) {
					index = i;
				}
			} else {
				if(random <= processedRates[i] && random > processedRates[i-1]) {
					index = i;
				}
			}
		}

		return eligibleRooms[index];
	}

	/// <summary>
	/// Clamps each coordinate into the grid, then returns the row-major index as a float. On a 40
	/// by 40 grid (5, 3) gives 125 and (-2, 45) clamps to (0, 39), giving 1560.
	/// </summary>
	public virtual float GetIndexFromCoords (int cellX, int cellY, Vector2 sizeOfGrid) {
		if(cellX < sizeOfGrid.x) { // If the cell is within the bounds of the grid, return the appropriate coordinate
			if(cellX < 0) {
				cellX = 0;
			}
		} else {
			cellX = (int) (sizeOfGrid.x - 1);
		}

		if(cellY < sizeOfGrid.y) { // If the cell is within the bounds of the grid, return the appropriate coordinate
			if(cellY < 0) {
				cellY = 0;
			}
		} else {
			cellY = (int) (sizeOfGrid.y - 1);
		}

		return cellY*sizeOfGrid.x + cellX;
	}

	/// <summary>
	/// Reverses the index formula: index 125 on a 40-wide grid gives x 5 and y 3.
	/// </summary>
	public virtual float GetXFromIndex (int index, Vector2 sizeOfGrid) {
		return index % sizeOfGrid.x;
	}

	public virtual float GetYFromIndex (int index, Vector2 sizeOfGrid) {
		return Mathf.Floor(index / sizeOfGrid.x);
	}

	/// <summary>
	/// Shifts the padded area's left column and the shaft-top row to zero, scales by roomSize and
	/// flips y so grid rows go downward in the world. E.g. minX 15, edgePadding 2, room width 10:
	/// column 17 maps to x 40.
	/// </summary>
	public virtual Vector2 GridToReal (Vector2 pos) {
		return new Vector2((pos.x - minX + edgePadding) * roomSize.x,
				 -(pos.y - minY + surfaceTunnelLength) * roomSize.y);
	}

	/// <summary>
	/// Floors a world position into cell units without the GridToReal offsets, negating y and
	/// adding one row; with 10 by 10 rooms, (25, -35) gives (2, 4).
	/// </summary>
	public virtual Vector2 RealToGrid (Vector2 pos) {
		return new Vector2(Mathf.Floor(pos.x / roomSize.x),
				  Mathf.Floor(-pos.y / roomSize.y) + 1);
	}

	#endregion
}
