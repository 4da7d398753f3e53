using System;
using UnityEngine;

namespace Magic.Visual
{
    /// <summary>
    /// The physics variant of BrownianMotion: shakes its Rigidbody2D around the position it had
    /// when enabled, moving it through the physics step.
    /// </summary>
    [RequireComponent(typeof(Rigidbody2D))]
    public class BrownianMotionPhysic : MonoBehaviour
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

        public PositionMoveParams move = new PositionMoveParams
        {
            _enablePositionNoise = true,
            _positionFrequency = 0.2f,
            _positionAmplitude = 0.5f,
            _positionScale = Vector3.one,
            _positionFractalLevel = 3
        };

        private Rigidbody2D body;
        private Vector2 initialPosition;
        private readonly float[] time = new float[2];
        private float seedX;
        private float seedY;

        void Awake()
        {
            body = GetComponent<Rigidbody2D>();
            seedX = UnityEngine.Random.Range(-1000f, 1000f);
            seedY = UnityEngine.Random.Range(-1000f, 1000f);
        }

        void OnEnable()
        {
            initialPosition = body ? body.position : (Vector2)transform.position;
        }

        void FixedUpdate()
        {
            if (!body || !move._enablePositionNoise)
            {
                return;
            }
            time[0] += move._positionFrequency * Time.fixedDeltaTime;
            time[1] += move._positionFrequency * Time.fixedDeltaTime;
            Vector2 noise = new Vector2(
                BrownianMotion.Fbm(time[0], seedX, move._positionFractalLevel) * move._positionScale.x,
                BrownianMotion.Fbm(time[1], seedY, move._positionFractalLevel) * move._positionScale.y);
            body.MovePosition(initialPosition + noise * move._positionAmplitude);
        }
    }
}
