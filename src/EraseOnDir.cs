/*
 * Once parented, deletes its object if the room's dirs bits overlap eraseDirection; otherwise
 * removes only this component.
 */
using UnityEngine;

[System.Serializable]
public class EraseOnDir : MonoBehaviour {
	
	/// <summary>
	/// The default -1 has every bit set, so any nonzero dirs matches.
	/// </summary>
	public int eraseDirection = -1;
	
	void Update() {
		if (transform.parent) {
			if ((((RoomInfo)transform.parent.GetComponent(typeof(RoomInfo))).dirs & eraseDirection) != 0) {
				DestroyImmediate(gameObject);
			}
			else {
				DestroyImmediate(this);
			}
		}
	}
}
