using UnityEngine;
using System.Collections;

public class RoomInfo : MonoBehaviour {
	public int dirs = cm.DIR_NONE;
	public int noEntryDirs = cm.DIR_NONE;
	public float spawnWeighting = 1;
	public bool canSpawnEnemies = true;
	public int enemyCount = 0;
	public bool isTreasureRoom = false;
	public MonsterSpawn[] enemySpawns;
	private Transform myTransform;
	
	public void Start()
	{
		//generate the enemy spawns
		if (enemySpawns.Length == 0)
			enemySpawns = cm.processedEnemySpawns;
		else
		{
			//goes through each custom spawn and save the priorities, remove the original spawn if it exists
			UnityScript.Lang.Array enemies = new UnityScript.Lang.Array(cm.unprocessedEnemySpawns);
			
			//if we have a custom spawn at the same location, replace the old one
			for (int x = 0; x < enemySpawns.Length; x++)
			{
				bool found = false;
				string n = enemySpawns[x].enemy.name;
				for (int i = 0; i < enemies.length; i++)
				{
					// Spawns are matched by enemy name; a custom spawn replaces the shared one
					// with that name, otherwise it is appended.
					if (((MonsterSpawn)enemies[i]).enemy.name == n)
					{
						enemies[i] = enemySpawns[x];
						found = true;
						break;
					}
				}
				
				if (!found)
					enemies.Add(enemySpawns[x]);
			}
			
			//make the final array
			enemySpawns = (MonsterSpawn[])enemies.ToBuiltin(typeof(MonsterSpawn));
			
			//normalize the spawn rates into the room's own copies
			float total = 0;
			// The rates become a cumulative distribution ending at 1, e.g. rates 1,3 give
			// 0.25,1.0. A total of zero divides by zero.
			for (int i = 0; i < enemySpawns.Length; i ++) total += enemySpawns[i].rate;
			float lastVal = 0;
			for (int i = 0; i < enemySpawns.Length; i ++)
			{
				enemySpawns[i] = new MonsterSpawn { enemy = enemySpawns[i].enemy, rate = (enemySpawns[i].rate / total) + lastVal, sizeVariation = enemySpawns[i].sizeVariation };
				lastVal = enemySpawns[i].rate;
			}
		}
		
		//get stuff
		myTransform = transform;
	}
	
	public IEnumerator OnDoneGenerating()
	{
		// Waits until the end of the frame so generation has finished placing tiles.
		yield return new WaitForEndOfFrame();
		
		//try to generate enemies
		if (canSpawnEnemies)
		{
			Component[] tiles = GetComponentsInChildren(typeof(Tile));
			
			if (canSpawnEnemies && enemyCount > 0)
			{
				int spawnedEnemies = 0;
				Tile curTile = null;
				// Caps attempts at twice the tile count, since a tile may refuse to spawn; fewer
				// than enemyCount enemies can result.
				int loopCount = tiles.Length*2; //spawning tiles should not exceed two times of the amount of tiles
				while(spawnedEnemies < enemyCount && loopCount > 0)
				{
					// A room with no Tile children throws here when enemies are requested.
					curTile = (Tile)tiles[Random.Range(0, tiles.Length)];
					curTile.SetSpawnInfo(enemySpawns);
					if (curTile.SpawnEnemy()) spawnedEnemies++;
					loopCount--;
					// One spawn attempt per frame.
					yield return null;
				}
			}
		}
	}
}
