/*
 * After lifetime seconds, ten by default, stops the emitter from emitting new particles. Particles
 * already alive stay until they expire.
 */
using System.Collections;
using UnityEngine;

public class TimedStopEmitting : MonoBehaviour
{
    public int lifetime;

    public TimedStopEmitting() => lifetime = 10;

    public virtual IEnumerator Start()
    {
        yield return new WaitForSeconds(lifetime);
        particleEmitter.emit = false;
    }

    public virtual void Main()
    {
    }
}
