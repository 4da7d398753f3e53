/*
 * Drives several particle systems from one intensity ratio by lerping each system's emission rate
 * and single start burst between its own min and max.
 */
using System;
using UnityEngine;

public class ChangeParticleSystem : MonoBehaviour {
    public ParticuleSystemAndParams[] particleSysAndParam;

    public void ChangeValues(float ratio) {
        ratio = Mathf.Clamp(ratio, 0, 1);
        foreach(ParticuleSystemAndParams sysParam in particleSysAndParam) {
            ParticleSystem.EmissionModule emission = sysParam.particleSystem.emission;
            // With minRate 10, maxRate 50 and ratio 0.5, the rate becomes 30. The burst count is
            // truncated by the short cast, so a range of 2 to 7 at 0.5 gives 4.
            emission.rateOverTime = (sysParam.minRate + (sysParam.maxRate - sysParam.minRate) * ratio);
            // Replaces any bursts already set with this one burst at time 0.
            emission.SetBursts(new [] {
                new ParticleSystem.Burst(0, (short) (sysParam.minBurst + (sysParam.maxBurst - sysParam.minBurst) * ratio))
            });
        }
    }

    [Serializable]
    public class ParticuleSystemAndParams {
        public ParticleSystem particleSystem;
        public float minRate, maxRate;
        public float minBurst, maxBurst;
    }
}
