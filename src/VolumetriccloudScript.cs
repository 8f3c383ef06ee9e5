/*
 * Emits one burst of cloud particles, colours each by height, and moves the cloud to a random
 * spot.
 */
using UnityEngine;

public class VolumetriccloudScript : MonoBehaviour
{
    public Color CloudColor;
    public Color CloudHighlight;
    public float offset;
    float particleHeight;
    public int CloudHeight;
    Transform[] particles;

    public VolumetriccloudScript()
    {
        offset = 0.2f;
        CloudHeight = 60;
    }

    public virtual void Start()
    {
        particleEmitter.Emit();
        Particle[] particles = particleEmitter.particles;
        // Forces the base colour opaque, so the darker end of the gradient is never see-through.
        CloudColor.a = 1;
        for (int i = 0; i < particles.Length; i++)
        {
            // With CloudHeight 60 and offset 0.2: y = -30 gives -0.2, which Lerp clamps to pure
            // CloudColor, and y = 30 gives 0.8, mostly CloudHighlight.
            particleHeight = (particles[i].position.y + (CloudHeight * 0.5f)) / CloudHeight - offset;
            particles[i].color = Color.Lerp(CloudColor, CloudHighlight, particleHeight);
        }

        particleEmitter.particles = particles;
        // Integer Random.Range excludes its maximum, so x falls in -50 to 299 and y in 20 to 99. z
        // is kept.
        transform.position = new Vector3(Random.Range(- 50, 300), Random.Range(20, 100), transform.position.z);
    }

    public virtual void Main()
    {
    }
}
