using System;

namespace Magic.Visual
{
    /// <summary>
    /// The physics variant of BrownianMotion: its position-noise settings, which the physics
    /// shakes (ShakePhysic, autodestroyingplatform) read.
    /// </summary>
    public class BrownianMotionPhysic
    {
        [Serializable]
        public struct PositionMoveParams
        {
            public bool _enablePositionNoise;
            public float _positionFrequency;
            public float _positionAmplitude;
            public int _positionFractalLevel;
        }
    }
}
