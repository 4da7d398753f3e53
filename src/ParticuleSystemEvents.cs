/*
 * Drives three independent groups of particle systems. Each start method runs a coroutine that
 * turns emission on and plays each system in turn, pausing between them. Each stop method only
 * turns emission off, so particles already alive finish their lifetime.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Magic.Helpers;
public class ParticuleSystemEvents : MonoBehaviour
{
    /// <summary>
    /// With three valid emitters and 0.08 s, the last one starts 0.16 s after the first.
    /// </summary>
    public float delayBetweenPlay = 0.08f;
    public ParticleSystem[] particuleEmitters;
    public ParticleSystem[] particuleEmitters2;
    public ParticleSystem[] particuleEmitters3;
    

    public void StartParticuleEmitters()
    {
        // Calling a start method again while its coroutine is still running starts a second,
        // overlapping sequence.
        StartCoroutine(Play(particuleEmitters));
    }

    public void StartParticuleEmitters2()
    {
        StartCoroutine(Play(particuleEmitters2));
    }

    public void StartParticuleEmitters3()
    {
        StartCoroutine(Play(particuleEmitters3));
    }



    public void StopParticleEmitter()
    {
        StopParticle(particuleEmitters);
    }

    public void StopParticleEmitter2()
    {
        StopParticle(particuleEmitters2);
    }

    public void StopParticleEmitter3()
    {
        StopParticle(particuleEmitters3);
    }




    IEnumerator Play(ParticleSystem[] currentParticuleEmitters)
    {
        foreach (var item in currentParticuleEmitters)
        {
            // Null or destroyed entries are skipped without adding a delay.
            if (item)
            {
                // The emission module is a struct, but setting enabled on it still changes the
                // particle system itself.
                ParticleSystem.EmissionModule em = item.emission;
                em.enabled = true;
                item.Play();
                // The wait also follows the last emitter, so the coroutine ends one delay after
                // the final Play.
                yield return new WaitForSeconds(delayBetweenPlay);
            }
        }
    }

    void StopParticle(ParticleSystem[] currentParticuleEmitters)
    {
        foreach (var item in currentParticuleEmitters)
        {
            if (item)
            {
                ParticleSystem.EmissionModule em = item.emission;
                em.enabled = false;
            }
        }
    }

}
