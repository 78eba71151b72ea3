/*
 * Activates the object and plays every particle system beneath it, including inactive ones.
 */
using UnityEngine;

public class Particle2DUGUI : MonoBehaviour
{
    public void Play()
    {
        gameObject.SetActive(true);
        foreach (var ps in GetComponentsInChildren<ParticleSystem>(true)) ps.Play();
    }
}
