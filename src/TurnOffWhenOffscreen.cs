/*
 * Enables the particle emitter only while cm.playerObject is within activeDistance. The check runs
 * on a randomized timer, not every frame.
 */
using System.Collections;
using UnityEngine;

public class TurnOffWhenOffscreen : MonoBehaviour
{
    public int activeDistance;
    private ParticleEmitter emitter;

    public TurnOffWhenOffscreen() => activeDistance = 25;

    public virtual void Start()
    {
        emitter = particleEmitter;
        StartCoroutine(DistanceCheck());
    }

    public virtual IEnumerator DistanceCheck()
    {
        for (; ; )
        {
            // While cm.playerObject is unset, the emitter keeps whatever state it last had.
            if (cm.playerObject)
            {
                emitter.emit = false;
                // Emission is turned back on only when strictly closer than activeDistance, so at
                // exactly 25 units it stays off.
                if (!(Vector3.Distance(cm.playerObject.transform.position, transform.position) >= activeDistance))
                    emitter.emit = true;
            }

            // Waits 0.5 to 1.5 seconds, which spreads the checks of many instances across
            // different frames.
            yield return new WaitForSeconds(Random.value + 0.5f);
        }
    }

    public virtual void Main()
    {
    }
}
