/*
 * Destroys its game object lifetime seconds after Start, ten by default.
 */
using UnityEngine;

public class DestroySelf : MonoBehaviour
{
    public int lifetime;

    public DestroySelf() => lifetime = 10;

    public virtual void Start() => Destroy(gameObject, lifetime);

    public virtual void Main()
    {
    }
}
