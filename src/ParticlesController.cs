/*
 * Plays or stops a particle system from the public list by matching its object name. Both methods
 * do nothing when the list is null, the name is null or empty, or no non-null entry has that name;
 * with duplicate names only the first match is affected.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Branetix/Utils/ParticlesController")]
[DisallowMultipleComponent]
public class ParticlesController : MonoBehaviour
{
    public List<ParticleSystem> Particles; 

    public void EnableParticle(string particleName)
    {
        if (Particles == null) return;
        if (string.IsNullOrEmpty(particleName)) return;

        var particleSystem = Particles.Find(p => p != null && p.name == particleName);
        if (particleSystem == null)  return;

        // Passing true also plays or stops the child particle systems.
        particleSystem.Play(true);
    }

    public void DisableParticle(string particleName)
    {
        if (Particles == null) return;
        if (string.IsNullOrEmpty(particleName)) return;

        var particleSystem = Particles.Find(p => p != null && p.name == particleName);
        if (particleSystem == null) return;

        particleSystem.Stop(true);
    }
}
