using System.Collections;
using UnityEngine;

[System.Serializable]
public class Tile : MonoBehaviour
{
    // Script for level tiles, handles spawning, digging, any many more visual effects

    // Control variables
    public bool breakable = true; // Indestructible tiles

    // Mesh variables
    public TileMeshData[] tileMeshDataArray;
    public TileGibs[] gibs;
    private Vector3 randomVector; // Used when setting position for gibs
    
    public Mesh[] surfaceMeshes; // If the tile is on top of the level, make it grassy
    public Transform surfaceFoliage; // Bushes or grass that appear on top of the tile
    public Mesh[] digTileMeshes; // Meshes used when tile is broken
    public Mesh[] destroyedTileMeshes; // Meshes used when tile is destroyed (like in an explosion)

    // Enemy spawning
    public MonsterSpawn[] enemySpawns;
    public bool isSurface; // If true, do not spawn enemies

    // Obscurement
    public LayerMask layerMask = -1; // Mask for layers this interacts with
    public float unobscureSpeed = 1.0f; // How fast the tile fades to transparent
    public bool fullyObscured; // This is true if ALL directions are obscured
    public int absoluteObscuredDirections = cm.DIR_NONE; // This value never changes, and does not allow tile to fade back in
    public int obscuredDirections = cm.DIR_NONE; // Values that can change which tells how much tile to obscure (semi-bitwise operators)
    public Transform meshEffect; // A particle effect that emits from the whole mesh, such as mushrooms on the walls
    public bool canFullyObscure = true; // If false, object will never fully obscure

    // Explosive shit
    public float explosionChance; // Chance of a bush to explode when destroyed
    public Transform explosion; // Particle effect

    // Other
    public float activeDistance = 25.0f; // Distance from player till stuff happens in the tile
    private Quaternion originalAngle; // Original angle of tile, used when breaking
    private float unobscureTimer; // Used in OnUnobscure for fading
    private Transform contents; // The thing that spawns when it is dug through
    private int contentCount; // Amount of contents to spawn after dig
    private Transform myTransform;
    private bool hasSetSpawnInfo;
    private Transform[] adjacentTiles;
    private BoxCollider myCollider;
    private bool hasCollider = true;

    // color
    private Color obscuredCol = new Color(0.0f, 0.0f, 1.0f, 0.0f);
    private Color unobscuredCol = new Color(1.0f, 0.0f, 1.0f, 1.0f);

    #region MAIN
    public virtual void Start()
    {
        // Decide which mesh is spawned, based on rates defined in the inspector
        // Note, this will never show you all the meshes possible in tileMeshDataArray, because they might be too rare

        float ratesCombined = 0;

        // Add up all the rates
        for (int p = 0; p < tileMeshDataArray.Length; p++)
        {
            ratesCombined += tileMeshDataArray[p].chance;
        }

        // Chances are rate/ratesCombined (so they all add up to one)

        float ratesApplied = 0;

        // Apply them
        for (int p = 0; p < tileMeshDataArray.Length; p++)
        {
            TileMeshData tileMeshData = tileMeshDataArray[p];
            // Turns each weight into a running upper bound: weights 1, 3 and 4 (total 8) become
            // 0.125, 0.5 and 1.0. The roll in OnDoneGenerating relies on these being ascending.
            tileMeshData.chance = (tileMeshData.chance / ratesCombined) + ratesApplied;
            ratesApplied = tileMeshData.chance;
        }

        myTransform = transform;
        myCollider = (BoxCollider)collider;
    }

    public virtual void SetSpawnInfo( MonsterSpawn[] spawns )
    {
        if( !hasSetSpawnInfo )
        {
            enemySpawns = spawns;
            hasSetSpawnInfo = true;
        }
    }

    public virtual bool SpawnEnemy()
    {
        // Uses only the fixed, pre-dig upward state, so digging out the tile above never enables
        // spawning here later.
        if( !isSurface && ( absoluteObscuredDirections & cm.DIR_UP ) == 0 )
        {
            int pickedEnemy = -1;

            // Chances are they add up to one, so just check their rates
            var checkValue = UnityEngine.Random.value;

            // Assumes enemySpawns[].rate is already cumulative and ascending, as the mesh chances
            // are made in Start. With rates 0.2 and 0.5, a roll of 0.3 picks index 1, and a roll
            // of 0.7 picks nothing.
            for( int i = 0; i < enemySpawns.Length; i++ )
            {
                if( i == 0 )
                {
                    if( checkValue <= enemySpawns[i].rate )
                        pickedEnemy = i;
                }
                else if( checkValue <= enemySpawns[i].rate && checkValue > enemySpawns[( i - 1 )].rate )
                    pickedEnemy = i;
            }

            // Spawn an enemy, but only if one has been picked (AKA, you can have tiles without enemies, ex. surface)
            if( pickedEnemy != -1 )
            {
                var given = enemySpawns[pickedEnemy];
                var enemy = Instantiate( given.enemy, myTransform.position + new Vector3( 0.0f, 1.0f, 0.0f ), Quaternion.identity ) as Transform;

                // Scale ranges symmetrically around 1: a sizeVariation of 0.4 gives a factor from
                // 0.8 to 1.2.
                enemy.localScale *= 1.0f - ( given.sizeVariation * 0.5f ) + Random.Range( 0.0f, given.sizeVariation );

                return true;
            }
        }

        return false;
    }

        // Fade and pop in
    public virtual IEnumerator OnDoneGenerating()
    {
        float tilesNeeded;

        yield return new WaitForEndOfFrame();
        cm.tilesToLoad++;
        yield return null;
        yield return new WaitForEndOfFrame();

        // Samples the counter after the other tiles have had a frame to add themselves, so
        // tilesNeeded approximates the total number loading at once.
        tilesNeeded = cm.tilesToLoad;

        yield return new WaitForEndOfFrame();
        // A random delay of up to one second staggers the tiles so their pop-in is not all on the
        // same frame.
        yield return new WaitForSeconds( Random.value );

        // Check for what sides are obscured

        Ray ray = new Ray();
        RaycastHit hit = new RaycastHit();

        ray = new Ray( myTransform.position, new Vector3( 1, 0, 0 ) );
        if( Physics.Raycast( ray, out hit, 0.6f, layerMask ) )
            absoluteObscuredDirections |= cm.DIR_RIGHT;

        ray = new Ray( myTransform.position, new Vector3( 0, 1, 0 ) );
        if( Physics.Raycast( ray, out hit, 0.6f, layerMask ) )
            absoluteObscuredDirections |= cm.DIR_UP;

        ray = new Ray( myTransform.position, new Vector3( -1, 0, 0 ) );
        if( Physics.Raycast( ray, out hit, 0.6f, layerMask ) )
            absoluteObscuredDirections |= cm.DIR_LEFT;

        ray = new Ray( myTransform.position, new Vector3( 0, -1, 0 ) );
        if( Physics.Raycast( ray, out hit, 0.6f, layerMask ) )
            absoluteObscuredDirections |= cm.DIR_DOWN;

        // If the tile up is not obscured, and this tile is over sea level, it is a surface
        if( ( absoluteObscuredDirections & cm.DIR_UP ) == 0 && myTransform.position.y >= 0.0f )
            isSurface = true;

        // Stored before any surface flip or random quarter turn, so the dig rotation in OnDigOut
        // starts from the unrotated tile.
        originalAngle = myTransform.rotation;

        // Organize assets
        if( isSurface && surfaceMeshes.Length > 0 )
        {
            // Pick a surface mesh, and get rid of the original tile mesh
            GetComponent<MeshFilter>().sharedMesh = surfaceMeshes[Random.Range( 0, surfaceMeshes.Length )];

            // Turn it around so it is facing up
            myTransform.Rotate( Vector3.forward * 180 );

            // Set foliage were is should be
            if( surfaceFoliage )
            {
                var foliage = Instantiate( surfaceFoliage, myTransform.position + ( Vector3.up * Random.Range( 0.9f, 1.0f ) ), myTransform.rotation ) as Transform;
                foliage.parent = myTransform.parent;
            }

        }
        else
        {
            // Choose a material and mesh from the set

            // Roll the dice
            int chosen = tileMeshDataArray.Length - 1;
            var rollValue = Random.value;

            for( int i = 0; i < tileMeshDataArray.Length; i++ )
            {
                var data = tileMeshDataArray[i];

                if( i == 0 )
                {
                    if( rollValue <= data.chance )
                        chosen = i;
                }
                else if( rollValue <= data.chance && rollValue > tileMeshDataArray[( i - 1 )].chance )
                    chosen = i;
            }

            // Now that we know what index we are on, set our object to it

            GetComponent<MeshFilter>().sharedMesh = tileMeshDataArray[chosen].tileMesh;
            contents = tileMeshDataArray[chosen].tileContents;
            contentCount = tileMeshDataArray[chosen].tileContentCount;

            // Add special stuff
            var effect = tileMeshDataArray[chosen].meshEffect;
            if( effect )
            {
                meshEffect = Instantiate( effect, myTransform.position + new Vector3( 0.0f, 0.0f, -1.0f ), effect.rotation ) as Transform;
                meshEffect.transform.parent = myTransform;
            }

            // Randomly rotate to make more bearable
            myTransform.Rotate( Vector3.forward * ( 90 * Random.Range( 0, 4 ) ) );
        }

        // Cache the transform stuff
        Vector3 pos = myTransform.up;
        Vector3 pos2 = myTransform.right;


        // Now set up the tiles surrounding
        adjacentTiles = new Transform[8];

        // The eight neighbour slots run anticlockwise from the right: 0 right, 1 up-right, 2 up, 3
        // up-left, 4 left, 5 down-left, 6 down, 7 down-right. Rays follow the tile's rotated axes,
        // not world axes, so after the random quarter turn "up" here is the tile's local up.
        // OnUnobscure's vertex shading uses the same local frame.
        ray = new Ray( myTransform.position,        pos2 );
        if( Physics.Raycast( ray, out hit, 0.6f, layerMask ) )
        {
            obscuredDirections |= cm.DIR_RIGHT;
            adjacentTiles[0] = hit.transform;
        }

        ray = new Ray( myTransform.position + pos,  pos2 );
        if( Physics.Raycast( ray, out hit, 0.6f, layerMask ) )
        {
            adjacentTiles[1] = hit.transform;
        }

        ray = new Ray( myTransform.position,        pos );
        if( Physics.Raycast( ray, out hit, 0.6f, layerMask ) )
        {
            obscuredDirections |= cm.DIR_UP;
            adjacentTiles[2] = hit.transform;
        }

        ray = new Ray( myTransform.position + pos,  -pos2 );
        if( Physics.Raycast( ray, out hit, 0.6f, layerMask ) )
        {
            adjacentTiles[3] = hit.transform;
        }

        ray = new Ray( myTransform.position,        -pos2 );
        if( Physics.Raycast( ray, out hit, 0.6f, layerMask ) )
        {
            obscuredDirections |= cm.DIR_LEFT;
            adjacentTiles[4] = hit.transform;
        }

        ray = new Ray( myTransform.position - pos,  -pos2 );
        if( Physics.Raycast( ray, out hit, 0.6f, layerMask ) )
        {
            adjacentTiles[5] = hit.transform;
        }

        ray = new Ray( myTransform.position,        -pos );
        if( Physics.Raycast( ray, out hit, 0.6f, layerMask ) )
        {
            obscuredDirections |= cm.DIR_DOWN;
            adjacentTiles[6] = hit.transform;
        }

        ray = new Ray( myTransform.position - pos,  pos2 );
        if( Physics.Raycast( ray, out hit, 0.6f, layerMask ) )
        {
            adjacentTiles[7] = hit.transform;
        }

        cm.tilesToLoad -= 0.25f; // tile count as loaded

        // Wait a bit, then start the tile loading effect
        while( cm.tilesToLoad > ( tilesNeeded * 0.75f ) )
            yield return null;

        StartCoroutine( OnUnobscure( true ) );
    }

    // Play an effect for the tile when they start and digging through it
    public virtual IEnumerator OnDigOut( int dir ) // the dir variable represents what direction the player is coming from
    {
        if( breakable ) // This is essentially the "is dead" control variable
        {
            if( dir == cm.DIR_NONE )
                GetComponent<MeshFilter>().sharedMesh = destroyedTileMeshes[Random.Range( 0, destroyedTileMeshes.Length )];
            else
            {
                // Pick a random mesh, and turn it depending on the direction of the dig
                GetComponent<MeshFilter>().sharedMesh = digTileMeshes[Random.Range( 0, digTileMeshes.Length )];

                int digAngle = 0;

                if( dir == cm.DIR_RIGHT )
                    digAngle = 0;
                else if( dir == cm.DIR_UP )
                    digAngle = 90;
                else if( dir == cm.DIR_LEFT )
                    digAngle = 180;
                else if( dir == cm.DIR_DOWN )
                    digAngle = 270;

                // Resets to the stored angle first, so the dig rotation is absolute and not added
                // onto the random turn.
                myTransform.rotation = originalAngle;
                myTransform.Rotate( Vector3.forward * digAngle );
            }

            // Mark as "dead"
            var change = GetComponent<Collider>() as Collider;
            // Removing the collider is what the neighbours' OnUnobscure checks for, so this tile
            // then counts as open space to them.
            Destroy( change );

            // Get rid of particle contents
            if( meshEffect )
                Destroy( meshEffect.gameObject );

            // Waits a frame so the collider destruction has taken effect before the neighbours
            // re-check their sides.
            yield return null;


            // Destroy adjacent tile meshes if they're fully obscured
            for( int i = 0; i < adjacentTiles.Length; i++ )
            {
                if( adjacentTiles[i] )
                {
                    var Jurn = adjacentTiles[i].GetComponent( typeof( Tile ) ) as Tile;
                    if( Jurn )
                        Jurn.StartCoroutine( Jurn.OnUnobscure( false ) );
                }
            }

            StartCoroutine( SpawnGibs() );

            // Spawn content
            for( int i = 0; i < contentCount; i++ )
                Instantiate( contents, myTransform.position, contents.rotation );

            // Check if a spawned particle effect should explode
            if( UnityEngine.Random.value < explosionChance && dir != cm.DIR_NONE )
                Instantiate( explosion, myTransform.position, explosion.rotation );
        }
    }

    // Spawn some gibs when breaking
    public virtual IEnumerator SpawnGibs()
    {
        // Iterate through the Tile gibs array
        for( int i = 0; i < gibs.Length; i++ )
        {
            // Store the gib for constant-time dereferencing
            var gib = gibs[i];

            // Spawn specific number of each gib as stated in array
            for( int j = 0; j < gib.count; j++ )
            {
                // One gib per frame spreads the instantiation cost over several frames.
                yield return null;

                randomVector = new Vector3( 
                    Random.Range( -0.4f, 0.4f ),
                    Random.Range( -0.4f, 0.4f ),
                    Random.Range( -0.4f, 0.4f ) ); // A random vector for each gib

                // Instantiate gib at a random offset
                var spawned = ( Instantiate(
                    gib.prefab,
                    this.transform.position + randomVector,
                    UnityEngine.Random.rotation ) as Transform ).gameObject;

                // Add gib to gib list
                GibControl.gibs.Add( spawned );

                // Apply size variation
                spawned.transform.localScale *= 1.0f + Random.Range( -gib.sizeVariation, gib.sizeVariation );
            }
        }
    }

    // Handle how the tile blacks out when all directions are obscured. It is a sort of dynamic shadow effect, but simplified :D
    public virtual IEnumerator OnUnobscure( bool firstTime )
    {
        // STEP 1: Check for what faces of the tile should change opacity - if any

        obscuredDirections = cm.DIR_NONE;

        int index = 0;

        if( adjacentTiles[index] && adjacentTiles[index].GetComponent<Collider>() )
            obscuredDirections |= cm.DIR_RIGHT;

        index = 2;

        if( adjacentTiles[index] && adjacentTiles[index].GetComponent<Collider>() )
            obscuredDirections |= cm.DIR_UP;

        index = 4;

        if( adjacentTiles[index] && adjacentTiles[index].GetComponent<Collider>() )
            obscuredDirections |= cm.DIR_LEFT;

        index = 6;

        if( adjacentTiles[index] && adjacentTiles[index].GetComponent<Collider>() )
            obscuredDirections |= cm.DIR_DOWN;

        // DIR_ALL is taken as all four direction flags together, so this needs every orthogonal
        // neighbour to still have a collider.
        if( obscuredDirections == cm.DIR_ALL )
            fullyObscured = true;
        else if( fullyObscured )
        {
            fullyObscured = false;
            // When the tile stops being fully obscured, the neighbours are re-shaded because their
            // edge gradients depended on it. A neighbour that is not fully obscured will not
            // recurse further, which stops the cascade.
            for( int i = 0; i < adjacentTiles.Length; i++ )
            {
                if( adjacentTiles[i] )
                {
                    var Jurn = adjacentTiles[i].GetComponent( typeof( Tile ) ) as Tile;
                    if( Jurn )
                        Jurn.StartCoroutine( Jurn.OnUnobscure( firstTime ) );
                }
            }
        }

        if( firstTime )
            cm.tilesToLoad -= 0.25f;

        yield return new WaitForEndOfFrame();

        // Step 2: Check for neighbouring tiles

        int newObscuredDirections = cm.DIR_NONE;

        // Check all eight sides of tile for tile with the same rotation
        index = 0;

        if( adjacentTiles[index] && adjacentTiles[index].GetComponent<Collider>() )
        {
            var Jurn = adjacentTiles[index].GetComponent( typeof( Tile ) ) as Tile;
            // Assumes every hit with a collider has a Tile. Anything else on layerMask would throw
            // here.
            if( Jurn.fullyObscured && Jurn.canFullyObscure )
                newObscuredDirections |= cm.DIR_RIGHT;
        }

        index = 2;
        if( adjacentTiles[index] && adjacentTiles[index].GetComponent<Collider>() )
        {
            var Jurn = adjacentTiles[index].GetComponent( typeof( Tile ) ) as Tile;
            if( Jurn.fullyObscured && Jurn.canFullyObscure )
                newObscuredDirections |= cm.DIR_UP;
        }

        index = 4;
        if( adjacentTiles[index] && adjacentTiles[index].GetComponent<Collider>() )
        {
            var Jurn = adjacentTiles[index].GetComponent( typeof( Tile ) ) as Tile;
            if( Jurn.fullyObscured && Jurn.canFullyObscure )
                newObscuredDirections |= cm.DIR_LEFT;
        }

        index = 6;
        if( adjacentTiles[index] && adjacentTiles[index].GetComponent<Collider>() )
        {
            var Jurn = adjacentTiles[index].GetComponent( typeof( Tile ) ) as Tile;
            if( Jurn.fullyObscured && Jurn.canFullyObscure )
                newObscuredDirections |= cm.DIR_DOWN;
        }

        // Diagonals

        bool UR = false, UL = false, DR = false, DL = false;

        index = 1;
        if( adjacentTiles[index] && adjacentTiles[index].GetComponent<Collider>() )
        {
            var Jurn = adjacentTiles[index].GetComponent( typeof( Tile ) ) as Tile;
            if( Jurn.fullyObscured && Jurn.canFullyObscure )
                UR = true;
        }

        index = 3;
        if( adjacentTiles[index] && adjacentTiles[index].GetComponent<Collider>() )
        {
            var Jurn = adjacentTiles[index].GetComponent( typeof( Tile ) ) as Tile;
            if( Jurn.fullyObscured && Jurn.canFullyObscure )
                UL = true;
        }

        index = 5;
        if( adjacentTiles[index] && adjacentTiles[index].GetComponent<Collider>() )
        {
            var Jurn = adjacentTiles[index].GetComponent( typeof( Tile ) ) as Tile;
            if( Jurn.fullyObscured && Jurn.canFullyObscure )
                DL = true;
        }

        index = 7;
        if( adjacentTiles[index] && adjacentTiles[index].GetComponent<Collider>() )
        {
            var Jurn = adjacentTiles[index].GetComponent( typeof( Tile ) ) as Tile;
            if( Jurn.fullyObscured && Jurn.canFullyObscure )
                DR = true;
        }

        if( firstTime )
        {
            // Wait a bit
            unobscureTimer = 1.0f;
            cm.tilesToLoad -= 0.25f;

            yield return new WaitForSeconds( Random.value * 0.5f );
        }
        else
            unobscureTimer = 0.0f;

        // Step 3: Interpolate from one color to the next clockwise over time (
        // unobscureSpeed multiplies how long the interpolation takes

        var meshFilter = GetComponent<MeshFilter>().mesh;
        var meshVertices = meshFilter.vertices;

        var destArray = new Color[meshVertices.Length];
        var tempCols = new Color[meshVertices.Length];

        bool sideways = false; // Activate sideways lerp on second half

        // Get current colors
        for( int i = 0; i < meshVertices.Length; i++ )
        {
            // Reading meshFilter.colors returns a new array copy on every access, so this loop
            // copies it twice per vertex.
            if( meshFilter.colors.Length > i )
                tempCols[i] = meshFilter.colors[i];
            else
                tempCols[i] = unobscuredCol;

            // Get the dest array
            Color destCol;
            destCol = unobscuredCol;

            if( fullyObscured && canFullyObscure )
            {
                destCol = obscuredCol;
            }
            else
            {
                // Maps vertex coordinates from the -0.5 to 0.5 range onto 0 to 1, so that 0 is the
                // left or bottom edge.
                float pX = meshVertices[i].x + 0.5f;
                float pY = meshVertices[i].y + 0.5f;

                if( ( newObscuredDirections & cm.DIR_LEFT ) != 0 )
                    destCol = Color.Lerp( obscuredCol, destCol, pX * 2 );

                if( ( newObscuredDirections & cm.DIR_RIGHT ) != 0 )
                    destCol = Color.Lerp( obscuredCol, destCol, ( 1 - pX ) * 2 );

                if( ( newObscuredDirections & cm.DIR_DOWN ) != 0 )
                    destCol = Color.Lerp( obscuredCol, destCol, pY * 2 );

                if( ( newObscuredDirections & cm.DIR_UP ) != 0 )
                    destCol = Color.Lerp( obscuredCol, destCol, ( 1 - pY ) * 2 );

                // Angle corners
                if( UL )
                    destCol = Color.Lerp( obscuredCol, destCol, ( pX + ( 1 - pY ) ) * 2 );

                if( UR )
                    destCol = Color.Lerp( obscuredCol, destCol, ( 1 - pX + ( 1 - pY ) ) * 2 );

                if( DL )
                    destCol = Color.Lerp( obscuredCol, destCol, ( pX + pY ) * 2 );

                if( DR )
                    destCol = Color.Lerp( obscuredCol, destCol, ( 1 - pX + pY ) * 2 );
            }

            // Yields once halfway through the vertices to spread the per-vertex work over two
            // frames.
            if( i > meshVertices.Length / 2 && !sideways )
            {
                sideways = true;
                yield return null;
            }

            destArray[i] = destCol;
            
        }

        // Interpolate the colors
        while( unobscureTimer <= 1 )
        {
            var colArray = new Color[meshVertices.Length];

            for( int i = 0; i < meshVertices.Length; i++ )
                colArray[i] = Color.Lerp( tempCols[i], destArray[i], unobscureTimer );

            // Time-based, so a larger unobscureSpeed makes the fade shorter. At the default of 1
            // it takes about one second.
            unobscureTimer += Time.deltaTime * unobscureSpeed;

            // Set new mesh colors
            meshFilter.colors = colArray;

            yield return null;
        }

        // Turn on glow!
        if( meshEffect )
            meshEffect.particleEmitter.emit = !fullyObscured;

        if( firstTime )
            cm.tilesToLoad -= 0.25f;
    }
    #endregion
}
