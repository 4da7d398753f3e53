/*
 * Shakes the local pose with fractal Perlin noise around the pose captured on enable, and puts
 * that pose back on disable. Position and rotation each keep a noise-time cursor per axis, and
 * Awake seeds every cursor at random so that axes and instances do not move in step. Update
 * advances the cursors by frequency times deltaTime, samples Fbm on each axis, then scales it.
 * Each frame starts again from the stored base pose, so the noise never builds up.
 */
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

        /// <summary>Scales Klak's Fbm output to about [-1, +1].</summary>
        const float fbmNorm = 4.0f / 3;

        /// <summary>
        /// Each axis has its own time, so it samples a different stretch of the same noise curve
        /// and moves independently of the others.
        /// </summary>
        private readonly float[] positionTime = new float[3];
        private readonly float[] rotationTime = new float[3];
        private Vector3 initialPosition;
        private Quaternion initialRotation;

        void Awake()
        {
            for (int i = 0; i < 3; i++)
            {
                // Seeding between -1000 and 1000 starts axes and instances far apart on the noise
                // curve.
                positionTime[i] = UnityEngine.Random.Range(-1000f, 1000f);
                rotationTime[i] = UnityEngine.Random.Range(-1000f, 1000f);
            }
        }

        void OnEnable()
        {
            // The pose is captured on every enable, so moving the object while it is disabled also
            // moves the centre of the shake.
            initialPosition = transform.localPosition;
            initialRotation = transform.localRotation;
        }

        void OnDisable()
        {
            // Puts the captured pose back, so a disabled shake leaves no offset behind.
            transform.localPosition = initialPosition;
            transform.localRotation = initialRotation;
        }

        void Update()
        {
            float dt = Time.deltaTime;

            Vector3 position = initialPosition;
            if (move._enablePositionNoise)
            {
                for (int i = 0; i < 3; i++)
                {
                    // With frequency 0.2 at 60 fps, each cursor advances about 0.0033 per frame,
                    // so crossing one noise unit takes about 5 seconds.
                    positionTime[i] += move._positionFrequency * dt;
                }
                Vector3 noise = new Vector3(
                    Klak.Math.Perlin.Fbm(positionTime[0], move._positionFractalLevel) * fbmNorm,
                    Klak.Math.Perlin.Fbm(positionTime[1], move._positionFractalLevel) * fbmNorm,
                    Klak.Math.Perlin.Fbm(positionTime[2], move._positionFractalLevel) * fbmNorm);
                // With noise x of 0.5, scale 1 and amplitude 0.5, x ends 0.25 from the base.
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
                    Klak.Math.Perlin.Fbm(rotationTime[0], rotate._rotationFractalLevel) * fbmNorm,
                    Klak.Math.Perlin.Fbm(rotationTime[1], rotate._rotationFractalLevel) * fbmNorm,
                    Klak.Math.Perlin.Fbm(rotationTime[2], rotate._rotationFractalLevel) * fbmNorm);
                // Noise times scale times amplitude gives Euler degrees, applied on top of the
                // base rotation. The default scale (1,1,0) with amplitude 10 tilts up to about ten
                // degrees on x and y and never rolls on z.
                rotation = Quaternion.Euler(Vector3.Scale(noise, rotate._rotationScale) * rotate._rotationAmplitude) * initialRotation;
            }
            transform.localRotation = rotation;
        }
    }
}
