/*
 * Makes the attached light flicker by easing intensity and range toward a random target that is
 * chosen anew every interval seconds.
 */
using UnityEngine;

public class LightRandomPulse : MonoBehaviour
{
    public float flicker;
    public float speed;
    public float interval;
    float lightVal;
    float lightRange;
    float timer;
    float lerpOffset;
    float offset;

    public LightRandomPulse()
    {
        flicker = 0.2f;
        speed = 2f;
        interval = 1f;
    }

    public virtual void Start()
    {
        lightVal = (transform).light.intensity;
        lightRange = (transform).light.range;
    }

    public virtual void Update()
    {
        timer += Time.deltaTime;
        if (!(timer <= interval))
        {
            offset = Random.value;
            // Subtracting interval, instead of zeroing, keeps any overshoot, so targets change on
            // an even schedule.
            timer -= interval;
        }

        lerpOffset = Mathf.Lerp(lerpOffset, offset, Time.deltaTime * speed);
        // Swings within half of flicker on either side of the start value: base 1 with flicker 0.2
        // gives 0.9 to 1.1.
        light.intensity = lightVal - (flicker * 0.5f) + (lerpOffset * flicker);
        light.range = lightRange - (flicker * 0.5f) + (lerpOffset * flicker);
    }

    public virtual void Main()
    {
    }
}
