/*
 * Builds an explosion from legacy particle emitters and a fading light, then destroys itself after
 * lifetime seconds. Start launches branches FireBranch coroutines from the object's position. Each
 * one trails fire, smoke and sparks in a random direction and schedules one SplitBranch, which may
 * add a shorter trail from the same origin while the shared splits counter lasts. Start then
 * counts bitLifetime and lifetime down every frame, and the trails read both live, so later
 * particles are smaller and shorter-lived.
 */
using System.Collections;
using UnityEngine;

public class ExplosionSystem : MonoBehaviour
{
    public Transform explosionFire;
    public Transform explosionSmoke;
    public Transform explosionSparks;
    public Transform explosionLight;
    public float lightTime;
    public Color lightStart;
    public Color lightEnd;
    public int size;
    public int branches;
    public int splits;
    public float particleSpacing;
    public float bitLifetime;
    float bitStartlife;
    public float bitForce;
    public float fireGrow;
    public Transform explosionShrapnel;
    public float shrapnelLifetime;
    public float shrapnelForce;
    public int shrapnelPieces;
    public float lifetime;
    float startlife;
    float lightIntensity;

    public ExplosionSystem()
    {
        lightTime = 3f;
        lightStart = Color.yellow;
        lightEnd = Color.red;
        size = 3;
        branches = 5;
        splits = 4;
        particleSpacing = 1f;
        bitLifetime = 1f;
        bitForce = 1f;
        fireGrow = 1f;
        shrapnelLifetime = 1f;
        shrapnelForce = 1f;
        shrapnelPieces = 8;
        lifetime = 4f;
    }

    public virtual IEnumerator Start()
    {
        startlife = lifetime;
        // bitStartlife keeps the initial value as the denominator that scales fire particle size
        // as bitLifetime falls.
        bitStartlife = bitLifetime;
        ((ParticleAnimator)explosionFire.GetComponent(typeof(ParticleAnimator))).sizeGrow = fireGrow;
        Destroy(gameObject, lifetime);
        for (int i = 0; i < branches; i++)
        {
            StartCoroutine(FireBranch(transform.position));
        }

        // Read before LightFade starts, because every fade step scales this captured value, not
        // the light's current one.
        lightIntensity = explosionLight.light.intensity;
        StartCoroutine(LightFade(lightTime));
        // Runs until the object is destroyed. With bitLifetime starting at 1, a branch begun at
        // time 0 stops once elapsed time passes 1 minus elapsed, near 0.5 seconds.
        for (; ; )
        {
            bitLifetime -= Time.deltaTime;
            lifetime -= Time.deltaTime;
            yield return null;
        }
    }

    public virtual IEnumerator FireShrapnel()
    {
        Transform shrapnel = null;
        shrapnel = (Transform)Instantiate(explosionShrapnel, transform.position, transform.rotation);
        // insideUnitCircle has no z part, so shrapnel moves in the XY plane. Removing the
        // rigidbody later leaves the piece where it is, if it still exists.
        shrapnel.rigidbody.velocity = Random.insideUnitCircle * shrapnelForce;
        yield return new WaitForSeconds(shrapnelLifetime);
        if (shrapnel)
        {
            Destroy(shrapnel.rigidbody);
        }
    }

    public virtual IEnumerator LightFade(object timer)
    {
        float remaining = System.Convert.ToSingle(timer);
        while (remaining > 0)
        {
            // With lightTime 3 and 1.5 seconds left, intensity is half the captured value and the
            // colour lies midway between lightEnd and lightStart.
            explosionLight.light.intensity = (remaining / lightTime * lightIntensity);
            explosionLight.light.color = Color.Lerp(lightEnd, lightStart, remaining / lightTime);
            remaining -= Time.deltaTime;
            yield return null;
        }
    }

    public virtual IEnumerator FireBranch(Vector3 pos)
    {
        var vel = (Vector2)(Random.insideUnitCircle * bitForce);
        var branchStartTime = Time.time;
        StartCoroutine(SplitBranch(pos));
        while (Time.time - branchStartTime < bitLifetime)
        {
            // Emit takes position, velocity, size, energy, colour, rotation and angular velocity.
            // With size 3, fire size starts near 0.6 × 1.2 = 0.72 and falls toward 0.12 as
            // bitLifetime runs out.
            explosionFire.particleEmitter.Emit(pos, Random.insideUnitCircle * 0.1f * fireGrow * size, 0.2f * size * (bitLifetime / bitStartlife + 0.2f * Random.Range(0.9f, 1.1f)), lifetime / 4, Color.white, Random.Range(0, 360), Random.Range(-15, 15));
            explosionSmoke.particleEmitter.Emit(pos + new Vector3(0, 0, 0.4f), Random.insideUnitCircle * 2 * fireGrow, 0.06f * size * Random.Range(0.9f, 1.1f), lifetime * Random.Range(0.25f, 0.95f), Color.white, Random.Range(0, 360), Random.Range(-20, 20));
            explosionSparks.particleEmitter.Emit(pos + new Vector3(0, 0, -0.4f), Random.insideUnitCircle * 2, Random.Range(0.01f, 0.04f), lifetime * Random.Range(0.25f, 0.5f), Color.white);
            pos += (Vector3)(vel * Time.deltaTime);
            yield return new WaitForSeconds(particleSpacing * Time.deltaTime);
        }
    }

    public virtual IEnumerator SplitBranch(Vector3 pos)
    {
        // The delay uses bitLifetime as it is when the coroutine starts: 0.25 to 0.5 seconds for a
        // branch launched at Start with the default of 1.
        yield return new WaitForSeconds(Random.Range(bitLifetime / 4, bitLifetime / 2));
        // splits is shared by every branch, so with 5 branches and 4 splits at most four
        // sub-trails appear. Sub-trails emit no sparks and never split again.
        if (splits > 0)
        {
            splits -= 1;
            if (bitLifetime > 0)
            {
                var vel = (Vector2)(Random.insideUnitCircle * bitForce);
                var branchStartTime = Time.time;
                while (Time.time - branchStartTime < bitLifetime)
                {
                    explosionFire.particleEmitter.Emit(pos, Random.insideUnitCircle * 0.1f * fireGrow * size, 0.2f * size * (bitLifetime / bitStartlife + 0.2f * Random.Range(0.9f, 1.1f)), lifetime / 4, Color.white, Random.Range(0, 360), Random.Range(-15, 15));
                    explosionSmoke.particleEmitter.Emit(pos + new Vector3(0, 0, 0.4f), Random.insideUnitCircle * 2 * fireGrow, 0.06f * size * Random.Range(0.9f, 1.1f), lifetime * Random.Range(0.25f, 0.95f), Color.white, Random.Range(0, 360), Random.Range(-20, 20));
                    pos += (Vector3)(vel * Time.deltaTime);
                    yield return new WaitForSeconds(particleSpacing * Time.deltaTime);
                }
            }
        }
    }

    public virtual void Main()
    {
    }
}
