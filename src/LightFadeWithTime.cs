/*
 * Fades the attached light's intensity linearly to zero over about lifetime seconds.
 */
using System.Collections;
using UnityEngine;

public class LightFadeWithTime : MonoBehaviour
{
    public int lifetime;

    public LightFadeWithTime() => lifetime = 10;

    public virtual IEnumerator Start()
    {
        var intensity = light.intensity;
        while (light.intensity > 0)
        {
            // This removes a fixed share each second: intensity 2 with lifetime 10 drops by 0.2
            // per second.
            light.intensity = light.intensity - (intensity / lifetime) * Time.deltaTime;
            yield return null;
        }
    }

    public virtual void Main()
    {
    }
}
