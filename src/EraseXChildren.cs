/*
 * Deletes a random number of direct children, from minCount to maxCount inclusive, then removes
 * itself so this runs once.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class EraseXChildren : MonoBehaviour {
	
	public int minCount;
	public int maxCount;
	
	void Start () {
		List<Transform> children = new List<Transform>();
		foreach (Transform child in transform) {
			if (child != this.transform) {
				children.Add(child);
			}
		}
		
		// The int Range excludes its max, hence the +1: with 1 and 3 the count is 1, 2 or 3.
		int count = Random.Range(minCount, maxCount+1);
		for (int i = 0; i < count; i++) {
			int ind = Random.Range(0, children.Count);
			DestroyImmediate(children[ind].gameObject);
			children.RemoveAt(ind);
		}
		
		Destroy(this);
	}
}
