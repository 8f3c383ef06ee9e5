/*
 * On any frame where a key is first pressed, spawns an unrotated prefab copy at this object's
 * position.
 */
using UnityEngine;

public class SpawnOnAnyKey : MonoBehaviour
{
    public Transform prefab;

    public virtual void Update()
    {
        if (Input.anyKeyDown)
        {
            Object.Instantiate(prefab, transform.position, Quaternion.identity);
        }
    }

    public virtual void Main()
    {
    }
}
