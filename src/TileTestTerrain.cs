/*
 * Waits until the end of the first frame, then broadcasts OnDoneGenerating to this object and its
 * children.
 */
using System.Collections;
using UnityEngine;

public class TileTestTerrain : MonoBehaviour
{
    public virtual IEnumerator Start()
    {
        yield return new WaitForEndOfFrame();
        BroadcastMessage("OnDoneGenerating");
    }

    public virtual void Main()
    {
    }
}
