/*
 * Serializable holder for idle and pain audio clip arrays, editable in the Inspector.
 */
using UnityEngine;

[System.Serializable]
public class GelfisSounds
{
    public AudioClip[] idleSounds;
    public AudioClip[] painSounds;
}
