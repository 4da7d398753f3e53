// Stand-in for the engine's AnimationCurve/Keyframe (Hermite evaluation over the keys' tangents) and Gradient.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public partial struct Keyframe
    {
        private float m_Time;
        private float m_Value;
        private float m_InTangent;
        private float m_OutTangent;
        private int m_TangentMode;
        private int m_WeightedMode;
        private float m_InWeight;
        private float m_OutWeight;

        public Keyframe(float time, float value)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = 0f;
            m_OutTangent = 0f;
            m_TangentMode = 0;
            m_WeightedMode = 0;
            m_InWeight = 1f / 3f;
            m_OutWeight = 1f / 3f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent) : this(time, value)
        {
            m_InTangent = inTangent;
            m_OutTangent = outTangent;
        }

        public float time { get { return m_Time; } set { m_Time = value; } }
        public float value { get { return m_Value; } set { m_Value = value; } }
        public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
        public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
    }

    [Serializable]
    public partial class AnimationCurve : IEquatable<AnimationCurve>
    {
        [SerializeField] private Keyframe[] m_Keys;
        [SerializeField] private WrapMode m_PreWrapMode = WrapMode.ClampForever;
        [SerializeField] private WrapMode m_PostWrapMode = WrapMode.ClampForever;

        public AnimationCurve()
        {
            m_Keys = new Keyframe[0];
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            m_Keys = keys == null ? new Keyframe[0] : (Keyframe[])keys.Clone();
            Sort();
        }

        public Keyframe[] keys
        {
            get { return (Keyframe[])m_Keys.Clone(); }
            set
            {
                m_Keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Sort();
            }
        }

        public int length { get { return m_Keys.Length; } }

        private void Sort()
        {
            Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time));
        }

        public float Evaluate(float time)
        {
            Keyframe[] k = m_Keys;
            if (k == null || k.Length == 0)
            {
                return 0f;
            }
            if (k.Length == 1)
            {
                return k[0].value;
            }
            float start = k[0].time;
            float end = k[k.Length - 1].time;
            float span = end - start;
            if (time < start)
            {
                time = Wrap(time, start, span, m_PreWrapMode);
            }
            else if (time > end)
            {
                time = Wrap(time, start, span, m_PostWrapMode);
            }
            if (time <= start)
            {
                return k[0].value;
            }
            if (time >= end)
            {
                return k[k.Length - 1].value;
            }
            int i = 0;
            while (i < k.Length - 2 && time >= k[i + 1].time)
            {
                i++;
            }
            return EvaluateSegment(k[i], k[i + 1], time);
        }

        private static float Wrap(float time, float start, float span, WrapMode mode)
        {
            if (span <= 0f)
            {
                return start;
            }
            switch (mode)
            {
                case WrapMode.Loop:
                    return start + Mathf.Repeat(time - start, span);
                case WrapMode.PingPong:
                    return start + Mathf.PingPong(time - start, span);
                default:
                    return time;
            }
        }

        /// <summary>
        /// This evaluates a plain cubic Hermite segment from the two tangents and ignores the keys'
        /// weighted mode and in/out weights. The engine bends a weighted segment by those weights.
        /// As a worked case, keys (0, 0) and (1, 1) with tangents 1 give t = 0.5 and the value 0.5.
        /// </summary>
        private static float EvaluateSegment(Keyframe a, Keyframe b, float time)
        {
            float dt = b.time - a.time;
            if (dt <= 0f)
            {
                return a.value;
            }
            float m0 = a.outTangent;
            float m1 = b.inTangent;
            if (float.IsInfinity(m0) || float.IsInfinity(m1) || float.IsNaN(m0) || float.IsNaN(m1))
            {
                return a.value;
            }
            float t = (time - a.time) / dt;
            float t2 = t * t;
            float t3 = t2 * t;
            float h00 = 2f * t3 - 3f * t2 + 1f;
            float h10 = t3 - 2f * t2 + t;
            float h01 = -2f * t3 + 3f * t2;
            float h11 = t3 - t2;
            return h00 * a.value + h10 * dt * m0 + h01 * b.value + h11 * dt * m1;
        }

        public int AddKey(float time, float value)
        {
            Keyframe key = new Keyframe(time, value);
            int index = AddKey(key);
            if (index >= 0)
            {
                SmoothTangents(index, 0f);
            }
            return index;
        }

        public int AddKey(Keyframe key)
        {
            for (int i = 0; i < m_Keys.Length; i++)
            {
                if (m_Keys[i].time == key.time)
                {
                    return -1;
                }
            }
            List<Keyframe> list = new List<Keyframe>(m_Keys);
            int index = 0;
            while (index < list.Count && list[index].time < key.time)
            {
                index++;
            }
            list.Insert(index, key);
            m_Keys = list.ToArray();
            return index;
        }

        /// <summary>
        /// The weight argument is ignored, unlike in the engine. The slope is the average of the
        /// slopes to the two neighbouring keys, so keys (0, 0), (1, 1) and (2, 4) give (1 + 3) / 2
        /// = 2 at index 1. A first or last key gets a flat tangent of 0.
        /// </summary>
        public void SmoothTangents(int index, float weight)
        {
            if (index < 0 || index >= m_Keys.Length)
            {
                return;
            }
            Keyframe k = m_Keys[index];
            float slope = 0f;
            if (index > 0 && index < m_Keys.Length - 1)
            {
                Keyframe p = m_Keys[index - 1];
                Keyframe n = m_Keys[index + 1];
                float dtp = k.time - p.time;
                float dtn = n.time - k.time;
                float sp = dtp > 0f ? (k.value - p.value) / dtp : 0f;
                float sn = dtn > 0f ? (n.value - k.value) / dtn : 0f;
                slope = (sp + sn) * 0.5f;
            }
            k.inTangent = slope;
            k.outTangent = slope;
            m_Keys[index] = k;
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
        {
            return Linear(timeStart, value, timeEnd, value);
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
            {
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            }
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        public bool Equals(AnimationCurve other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(this, other)) return true;
            if (m_Keys.Length != other.m_Keys.Length) return false;
            for (int i = 0; i < m_Keys.Length; i++)
            {
                if (!m_Keys[i].Equals(other.m_Keys[i])) return false;
            }
            return m_PreWrapMode == other.m_PreWrapMode && m_PostWrapMode == other.m_PostWrapMode;
        }

        public override bool Equals(object o) { return Equals(o as AnimationCurve); }
        public override int GetHashCode() { return m_Keys.Length; }
    }

    public enum GradientMode
    {
        Blend = 0,
        Fixed = 1
    }

    [Serializable]
    public partial struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public partial struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    [Serializable]
    public partial class Gradient : IEquatable<Gradient>
    {
        [SerializeField] private GradientColorKey[] m_ColorKeys;
        [SerializeField] private GradientAlphaKey[] m_AlphaKeys;
        [SerializeField] private GradientMode m_Mode;

        public Gradient()
        {
            m_ColorKeys = new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
            m_AlphaKeys = new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        }

        private static GradientColorKey[] SortColor(GradientColorKey[] keys)
        {
            GradientColorKey[] k = keys == null ? new GradientColorKey[0] : (GradientColorKey[])keys.Clone();
            Array.Sort(k, (a, b) => a.time.CompareTo(b.time));
            return k;
        }

        private static GradientAlphaKey[] SortAlpha(GradientAlphaKey[] keys)
        {
            GradientAlphaKey[] k = keys == null ? new GradientAlphaKey[0] : (GradientAlphaKey[])keys.Clone();
            Array.Sort(k, (a, b) => a.time.CompareTo(b.time));
            return k;
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_ColorKeys = SortColor(colorKeys);
            m_AlphaKeys = SortAlpha(alphaKeys);
        }

        public Color Evaluate(float time)
        {
            time = Mathf.Clamp01(time);
            Color c = Color.white;
            GradientColorKey[] ck = m_ColorKeys;
            if (ck.Length > 0)
            {
                if (time <= ck[0].time) c = ck[0].color;
                else if (time >= ck[ck.Length - 1].time) c = ck[ck.Length - 1].color;
                else
                {
                    for (int i = 0; i < ck.Length - 1; i++)
                    {
                        if (time >= ck[i].time && time <= ck[i + 1].time)
                        {
                            if (m_Mode == GradientMode.Fixed)
                            {
                                c = time < ck[i + 1].time ? ck[i + 1].color : ck[i + 1].color;
                            }
                            else
                            {
                                float span = ck[i + 1].time - ck[i].time;
                                float t = span > 0f ? (time - ck[i].time) / span : 0f;
                                c = Color.LerpUnclamped(ck[i].color, ck[i + 1].color, t);
                            }
                            break;
                        }
                    }
                }
            }
            float alpha = 1f;
            GradientAlphaKey[] ak = m_AlphaKeys;
            if (ak.Length > 0)
            {
                if (time <= ak[0].time) alpha = ak[0].alpha;
                else if (time >= ak[ak.Length - 1].time) alpha = ak[ak.Length - 1].alpha;
                else
                {
                    for (int i = 0; i < ak.Length - 1; i++)
                    {
                        if (time >= ak[i].time && time <= ak[i + 1].time)
                        {
                            if (m_Mode == GradientMode.Fixed)
                            {
                                alpha = ak[i + 1].alpha;
                            }
                            else
                            {
                                float span = ak[i + 1].time - ak[i].time;
                                float t = span > 0f ? (time - ak[i].time) / span : 0f;
                                alpha = Mathf.LerpUnclamped(ak[i].alpha, ak[i + 1].alpha, t);
                            }
                            break;
                        }
                    }
                }
            }
            c.a = alpha;
            return c;
        }

        public bool Equals(Gradient other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(this, other)) return true;
            if (m_Mode != other.m_Mode || m_ColorKeys.Length != other.m_ColorKeys.Length || m_AlphaKeys.Length != other.m_AlphaKeys.Length) return false;
            for (int i = 0; i < m_ColorKeys.Length; i++)
            {
                if (m_ColorKeys[i].color != other.m_ColorKeys[i].color || m_ColorKeys[i].time != other.m_ColorKeys[i].time) return false;
            }
            for (int i = 0; i < m_AlphaKeys.Length; i++)
            {
                if (m_AlphaKeys[i].alpha != other.m_AlphaKeys[i].alpha || m_AlphaKeys[i].time != other.m_AlphaKeys[i].time) return false;
            }
            return true;
        }

        public override bool Equals(object o) { return Equals(o as Gradient); }
        public override int GetHashCode() { return m_ColorKeys.Length ^ (m_AlphaKeys.Length << 4); }
    }
}
