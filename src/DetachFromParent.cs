/*
 * Unparents its object once at Start, so it stops following its former parent.
 */
using UnityEngine;

public class DetachFromParent : MonoBehaviour
{
    public virtual void Start() => transform.parent = null;

    public virtual void Main()
    {
    }
}
