using System;
using UnityEngine;

namespace Magic.Visual
{
    /// <summary>
    /// Shakes its transform around the pose it had when enabled, by fractal (Perlin) noise: the
    /// camera's random move, and any object that should wobble. move and rotate are fields so the
    /// art settings can copy into them by ref.
    /// </summary>
    public class BrownianMotion : MonoBehaviour
    {
        [Serializable]
        public struct PositionMoveParams
        {
            public bool _enablePositionNoise;
            public float _positionFrequency;
            public float _positionAmplitude;
            public Vector3 _positionScale;
            public int _positionFractalLevel;
        }

        [Serializable]
        public struct RotationMoveParams
        {
            public bool _enableRotationNoise;
            public float _rotationFrequency;
            public float _rotationAmplitude;
            public Vector3 _rotationScale;
            public int _rotationFractalLevel;
        }

        public PositionMoveParams move = new PositionMoveParams
        {
            _enablePositionNoise = true,
            _positionFrequency = 0.2f,
            _positionAmplitude = 0.5f,
            _positionScale = Vector3.one,
            _positionFractalLevel = 3
        };

        public RotationMoveParams rotate = new RotationMoveParams
        {
            _enableRotationNoise = true,
            _rotationFrequency = 0.2f,
            _rotationAmplitude = 10f,
            _rotationScale = new Vector3(1, 1, 0),
            _rotationFractalLevel = 3
        };

        public bool useUnscaledTime;

        private readonly float[] positionTime = new float[3];
        private readonly float[] rotationTime = new float[3];
        private readonly float[] seeds = new float[6];
        private Vector3 initialPosition;
        private Quaternion initialRotation;

        void Awake()
        {
            for (int i = 0; i < seeds.Length; i++)
            {
                seeds[i] = UnityEngine.Random.Range(-1000f, 1000f);
            }
        }

        void OnEnable()
        {
            initialPosition = transform.localPosition;
            initialRotation = transform.localRotation;
        }

        void OnDisable()
        {
            transform.localPosition = initialPosition;
            transform.localRotation = initialRotation;
        }

        void Update()
        {
            float dt = useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;

            Vector3 position = initialPosition;
            if (move._enablePositionNoise)
            {
                for (int i = 0; i < 3; i++)
                {
                    positionTime[i] += move._positionFrequency * dt;
                }
                Vector3 noise = new Vector3(
                    Fbm(positionTime[0], seeds[0], move._positionFractalLevel),
                    Fbm(positionTime[1], seeds[1], move._positionFractalLevel),
                    Fbm(positionTime[2], seeds[2], move._positionFractalLevel));
                position += Vector3.Scale(noise, move._positionScale) * move._positionAmplitude;
            }
            transform.localPosition = position;

            Quaternion rotation = initialRotation;
            if (rotate._enableRotationNoise)
            {
                for (int i = 0; i < 3; i++)
                {
                    rotationTime[i] += rotate._rotationFrequency * dt;
                }
                Vector3 noise = new Vector3(
                    Fbm(rotationTime[0], seeds[3], rotate._rotationFractalLevel),
                    Fbm(rotationTime[1], seeds[4], rotate._rotationFractalLevel),
                    Fbm(rotationTime[2], seeds[5], rotate._rotationFractalLevel));
                rotation = Quaternion.Euler(Vector3.Scale(noise, rotate._rotationScale) * rotate._rotationAmplitude) * initialRotation;
            }
            transform.localRotation = rotation;
        }

        /// <summary>
        /// Fractal Brownian motion in -1..1: octaves of Perlin noise, each at twice the frequency
        /// and half the weight of the one before.
        /// </summary>
        public static float Fbm(float x, float seed, int octaves)
        {
            float sum = 0f;
            float weight = 1f;
            float total = 0f;
            float frequency = 1f;
            for (int i = 0; i < Mathf.Max(1, octaves); i++)
            {
                sum += weight * (Mathf.PerlinNoise(x * frequency, seed) * 2f - 1f);
                total += weight;
                weight *= 0.5f;
                frequency *= 2f;
            }
            return sum / total;
        }
    }
}
