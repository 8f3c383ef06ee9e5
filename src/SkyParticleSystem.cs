/*
 * Scatters cloudNumber flattened particle clouds inside the box between cloudPosStart and
 * cloudPosEnd. Each frame it keeps those cloud particles alive and fades other particles by their
 * remaining energy. Start and Update share only the emitter's particles, which they tell apart by
 * a start energy of 100 or more.
 */
using System.Collections;
using UnityEngine;

public class SkyParticleSystem : MonoBehaviour
{
    public Vector3 cloudPosStart;
    public Vector3 cloudPosEnd;
    public int cloudSize;
    public int cloudNumber;
    public int cloudParticles;
    public int cloudParticleSize;
    public Color cloudTopColour;
    public Color cloudBottomColour;

    public SkyParticleSystem()
    {
        cloudSize = 30;
        cloudNumber = 6;
        cloudParticles = 60;
        cloudParticleSize = 10;
    }

    public virtual IEnumerator Start()
    {
        yield return null;
        for (int c = 1; c <= cloudNumber; c++)
        {
            Vector3 cloudOffset = new Vector3(Random.Range(cloudPosStart.x, cloudPosEnd.x), Random.Range(cloudPosStart.y, cloudPosEnd.y), Random.Range(cloudPosStart.z, cloudPosEnd.z));
            for (int p = 1; p <= cloudParticles; p++)
            {
                Vector3 particleOffset = Random.insideUnitSphere;
                // Each offset's height is quartered to squash the blob, then the offset is scaled
                // by cloudSize. Colour runs from cloudBottomColour at the sphere's bottom, y = -1,
                // to cloudTopColour at its top, y = 1.
                particleEmitter.Emit(cloudOffset + new Vector3(particleOffset.x, particleOffset.y / 4, particleOffset.z) * cloudSize, Vector3.zero, cloudSize, 1000, Color.Lerp(cloudBottomColour, cloudTopColour, (particleOffset.y + 1) / 2), Random.Range(0, 360), Random.Range(-15, 15));
            }
        }
    }

    public virtual void Update()
    {
        Particle[] particles = particleEmitter.particles;
        for (int i = 0; i < particles.Length; i++)
        {
            // Short-lived particles fade: startEnergy 4 with 1 energy left gives alpha 0.25.
            if (!(particles[i].startEnergy >= 100))
            {
                Color colour = particles[i].color;
                colour.a = particles[i].energy / particles[i].startEnergy;
                particles[i].color = colour;
            }

            // Cloud particles, emitted with energy 1000, get their energy reset every frame, so
            // they never expire.
            if (!(particles[i].startEnergy < 100))
            {
                particles[i].energy = particles[i].startEnergy;
            }
        }

        // The particles array is a copy, so the edits take effect only when it is assigned back.
        particleEmitter.particles = particles;
    }

    public virtual void Main()
    {
    }
}
