/*
 * Switches particle emission on and off for several groups of systems after an optional delay:
 * explicit arrays, plus every particle system under a GameObject or under each GameObject held by
 * a Reference. Activate and Deactivate each schedule their work with Invoke on a method name, so
 * EffectiveActivate and EffectiveDesactivate must keep those names. Activation enables and plays
 * the first group of each pair and turns off emission on the second; deactivation does the
 * opposite. Turning emission off stops new particles but does not call Stop, so particles already
 * emitted live out their lifetime.
 */
using System.Linq;
using Magic.Helpers;
using UnityEngine;

[AddComponentMenu("Activable/ParticuleEmitterActivable")]
public class ParticuleEmitterActivable : Activable {
    [CustomToolTip("Will enable/disable emitters on activate. Reverse the enabling/disabling on desactivate", 20f)]
    public float delay;

    [Tooltip("Will be enabled on Activate, and disabled on Desactivate")]
    public ParticleSystem[] particleSystemToEnable;

    [Tooltip("Will be disabled on Activate, and enabled on Desactivate")]
    public ParticleSystem[] particleSystemToDisable;

    [Space]
    [Tooltip(
        "All particle system from all child from this gameobject will be enabled on Activate, and disabled on Desactivate")]
    public Object childsParticleSystemsToEnable;

    [Tooltip(
        "All particle system from all child from this gameobject will be disabled on Activate, and enabled on Desactivate")]
    public Object childsParticleSystemsToDisable;

    /// <summary>
    /// Invoke does not cancel an earlier pending call, so a quick Activate then Deactivate still
    /// runs both.
    /// </summary>
    public override void Activate() { Invoke("EffectiveActivate", delay); }

    public void EffectiveActivate()
    {
        foreach (var ps in particleSystemToEnable)
        {
            if (!ps)
            {
                continue;
            }

            // The emission module is a struct, but its setters write through to the particle
            // system, so changing this local copy takes effect.
            var emission = ps.emission;
            emission.enabled = true;
            // Play is called so a system that had been stopped starts emitting again, not just one
            // whose emission was off.
            ps.Play();
        }

        foreach (var ps in particleSystemToDisable)
        {
            if (!ps)
            {
                continue;
            }

            var emission = ps.emission;
            emission.enabled = false;
        }

        if (childsParticleSystemsToEnable is GameObject)
        {
            var childs = childsParticleSystemsToEnable as GameObject;
            foreach (var ps in childs.GetComponentsInChildren<ParticleSystem>())
            {
                if (ps)
                {
                    var emission = ps.emission;
                    emission.enabled = true;
                    ps.Play();
                }
            }
        }
        else if (childsParticleSystemsToEnable is Reference)
        {
            // Keeps only the GameObject entries of the Reference; other object types are skipped.
            var gos = (childsParticleSystemsToEnable as Reference).References.Where(refe => refe is GameObject)
                                                                 .Select(refe => refe as GameObject)
                                                                 .ToArray();
            if (gos != null)
            {
                foreach (var go in gos)
                {
                    if (go)
                    {
                        foreach (var ps in go.GetComponentsInChildren<ParticleSystem>())
                        {
                            if (ps)
                            {
                                var emission = ps.emission;
                                emission.enabled = true;
                                ps.Play();
                            }
                        }
                    }
                }
            }
        }

        if (childsParticleSystemsToDisable is GameObject)
        {
            var childsToDisable = childsParticleSystemsToDisable as GameObject;
            foreach (var ps in childsToDisable.GetComponentsInChildren<ParticleSystem>())
            {
                if (ps)
                {
                    var emission = ps.emission;
                    emission.enabled = false;
                }
            }
        }
        else if (childsParticleSystemsToDisable is Reference)
        {
            var gos = (childsParticleSystemsToDisable as Reference).References.Where(refe => refe is GameObject)
                                                                  .Select(refe => refe as GameObject)
                                                                  .ToArray();
            if (gos != null)
            {
                foreach (var go in gos)
                {
                    if (go)
                    {
                        foreach (var ps in go.GetComponentsInChildren<ParticleSystem>())
                        {
                            if (ps)
                            {
                                var emission = ps.emission;
                                emission.enabled = false;
                            }
                        }
                    }
                }
            }
        }
    }

    public override void Deactivate() { Invoke("EffectiveDesactivate", delay); }

    /// <summary>
    /// Reverses both the explicit arrays and the child-based lists set by Activate.
    /// </summary>
    private void EffectiveDesactivate()
    {
        foreach (var ps in particleSystemToEnable)
        {
            if (!ps)
            {
                continue;
            }

            var emission = ps.emission;
            emission.enabled = false;
        }

        foreach (var ps in particleSystemToDisable)
        {
            if (!ps)
            {
                continue;
            }

            var emission = ps.emission;
            emission.enabled = true;
            ps.Play();
        }

        // The child-based groups share SetChildsEmission here, while EffectiveActivate handles
        // them inline.
        SetChildsEmission(childsParticleSystemsToEnable, false);
        SetChildsEmission(childsParticleSystemsToDisable, true);
    }

    private static void SetChildsEmission(Object target, bool enabled)
    {
        // A null target or one of another type gives an empty array, so the call does nothing.
        GameObject[] gos = target is GameObject
            ? new[] { (GameObject)target }
            : target is Reference
                ? (target as Reference).References.Where(refe => refe is GameObject)
                                                  .Select(refe => refe as GameObject)
                                                  .ToArray()
                : new GameObject[0];
        foreach (var go in gos)
        {
            if (!go)
            {
                continue;
            }

            foreach (var ps in go.GetComponentsInChildren<ParticleSystem>())
            {
                if (ps)
                {
                    var emission = ps.emission;
                    emission.enabled = enabled;
                    // Play is called only when enabling; disabling leaves the system running with
                    // no new emission.
                    if (enabled)
                    {
                        ps.Play();
                    }
                }
            }
        }
    }
}
