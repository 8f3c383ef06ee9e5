/*
 * Rotates its object each second by rotationVector, in degrees about its local axes.
 */
using UnityEngine;

public class Spinner : MonoBehaviour
{
    public Vector3 rotationVector;

    public virtual void Update() => transform.Rotate(rotationVector * Time.deltaTime);

    public virtual void Main()
    {
    }
}
