/*
 * Small numeric and vector helpers: float comparison by an enum-chosen operator, searches for the
 * index of a minimum, maximum or nearest value, sign forcing for floats, ints and vectors,
 * component-wise products, packing of 2D coordinates into half-precision pairs, and normally
 * distributed random values. The methods are independent and keep no state. They differ in what
 * they return on empty input: -1 for GetMinIndex and GetMaxIndex, but 0 for the closest-value and
 * coordinate searches.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using Magic.Tools;

namespace Magic.Helpers
{
    public static class MagicMath
    {
        /// <summary>
        /// Operator used by CompareValues, always applied as val1 op val2.
        /// </summary>
        public enum FloatConditionType
        {
            Superior,
            SuperiorOrEquals,
            Equals,
            Inferior,
            InferiorEquals
        }

        /// <summary>
        /// Axis compared by the coordinate min and max searches.
        /// </summary>
        public enum Coordinate
        {
            x,
            y,
            z
        }

        /// <summary>
        /// Pair of half-precision values; Serializable lets Unity store it in serialized fields.
        /// </summary>
        [Serializable]
        public struct Half2
        {
            public Half x;
            public Half y;
        }

        /// <summary>
        /// Applies the chosen operator as val1 op val2, so Superior with (3,2) is true. Equals is
        /// exact float equality, and any value outside the enum falls to the default and returns
        /// false.
        /// </summary>
        public static bool CompareValues(float val1, float val2, FloatConditionType operation)
        {
            bool _success = false;
            switch (operation)
            {
                case FloatConditionType.Superior:
                    _success = val1 > val2;
                    break;
                case FloatConditionType.SuperiorOrEquals:
                    _success = val1 >= val2;
                    break;
                case FloatConditionType.Equals:
                    _success = val1 == val2;
                    break;
                case FloatConditionType.InferiorEquals:
                    _success = val1 <= val2;
                    break;
                case FloatConditionType.Inferior:
                    _success = val1 < val2;
                    break;
                default:
                    break;
            }
            return _success;
        }

        /// <summary>
        /// Index of the first smallest value, or -1 for a null or empty list; [4,1,1] gives 1.
        /// </summary>
        public static int GetMinIndex(this List<float> listToCheck)
        {
            if (listToCheck == null || listToCheck.Count < 1)
                return -1;

            int _minIndex = -1;
            float _minValue = float.MaxValue;
            for (int i = 0; i < listToCheck.Count; i++)
            {
                if (listToCheck[i] < _minValue)
                {
                    _minIndex = i;
                    _minValue = listToCheck[i];
                }
            }
            return _minIndex;
        }

        /// <summary>
        /// Index of the first largest value, -1 when the list is null or empty; unlike GetMinIndex
        /// this is not an extension method.
        /// </summary>
        public static int GetMaxIndex(List<float> listToCheck)
        {
            if (listToCheck == null || listToCheck.Count < 1)
                return -1;

            int _maxIndex = -1;
            float _maxValue = float.MinValue;
            for (int i = 0; i < listToCheck.Count; i++)
            {
                if (listToCheck[i] > _maxValue)
                {
                    _maxIndex = i;
                    _maxValue = listToCheck[i];
                }
            }
            return _maxIndex;
        }


        /// <summary>
        /// Gives value its own magnitude with the sign of sign, writes that back through ref and
        /// returns it. Mathf.Sign counts 0 as positive, so sign 0 makes the result positive; value
        /// -3 with sign 2 gives -3 * -1 = 3, and value 3 with sign -5 gives -3.
        /// </summary>
        public static float SetSignRef(ref float value, int sign)
        {
            return value = value < 0 ? value * (-Mathf.Sign(sign)) : value * Mathf.Sign(sign);
        }

        public static float SetSignRef(ref float value, float sign)
        {
            return value = value < 0 ? value * (-Mathf.Sign(sign)) : value * Mathf.Sign(sign);
        }

        /// <summary>
        /// Mathf.Sign in extension form: 1 for zero and above, -1 below.
        /// </summary>
        public static float Sign(this float value)
        {
            return Mathf.Sign(value);
        }

        /// <summary>
        /// Non-ref form: returns |value| carrying the sign of sign without touching the caller's
        /// variable; value -2 with sign -1 stays -2.
        /// </summary>
        public static float SetSign(this float value, int sign)
        {
            return value < 0 ? value * (-Mathf.Sign(sign)) : value * Mathf.Sign(sign);
        }

        public static float SetSign(this float value, float sign)
        {
            return value < 0 ? value * (-Mathf.Sign(sign)) : value * Mathf.Sign(sign);
        }


        /// <summary>
        /// Integer form; the product goes through float before the cast back, e.g. -4 with sign 1
        /// gives 4.
        /// </summary>
        public static int SetSignRef(ref int value, int sign)
        {
            return value = value < 0 ? (int)(value * (-Mathf.Sign(sign))) : (int)(value * Mathf.Sign(sign));
        }

        public static int SetSign(int value, int sign)
        {
            return value < 0 ? (int)(value * (-Mathf.Sign(sign))) : (int)(value * Mathf.Sign(sign));
        }

        /// <summary>
        /// Index of the first entry nearest valueToCompare by absolute difference, with ties
        /// keeping the earlier index; 5 against [1,4,6] gives 1 because 4 and 6 both differ by 1.
        /// An empty list returns 0, which is not a valid index.
        /// </summary>
        public static int GetIndexOfClosestValue(int valueToCompare, List<int> list)
        {
            int _index = 0;
            int _smallestDiff = int.MaxValue;
            for (int i = 0; i < list.Count; i++)
            {
                int _diff = Mathf.Abs(valueToCompare - list[i]);
                if (_diff < _smallestDiff)
                {
                    _index = i;
                    _smallestDiff = _diff;
                }
            }
            return _index;
        }

        /// <summary>
        /// Float version of the nearest-value search, with the same tie and empty-list rules.
        /// </summary>
        public static int GetIndexOfClosestValue(float valueToCompare, List<float> list)
        {
            int _index = 0;
            float _smallestDiff = float.MaxValue;
            for (int i = 0; i < list.Count; i++)
            {
                float _diff = Mathf.Abs(valueToCompare - list[i]);
                if (_diff < _smallestDiff)
                {
                    _index = i;
                    _smallestDiff = _diff;
                }
            }
            return _index;
        }

        /// <summary>
        /// Index of the first vector whose selected component is smallest. Only the chosen axis is
        /// compared, and an empty list returns 0.
        /// </summary>
        public static int GetMinCoordinateIndex(Coordinate coordinate, List<Vector3> values)
        {
            int _index = 0;

            float _minValue = float.MaxValue;

            switch (coordinate)
            {
                case Coordinate.x:
                    for (int i = 0; i < values.Count; i++)
                    {
                        if (values[i].x < _minValue)
                        {
                            _index = i;
                            _minValue = values[i].x;
                        }
                    }
                    break;
                case Coordinate.y:
                    for (int i = 0; i < values.Count; i++)
                    {
                        if (values[i].y < _minValue)
                        {
                            _index = i;
                            _minValue = values[i].y;
                        }
                    }
                    break;
                case Coordinate.z:
                    for (int i = 0; i < values.Count; i++)
                    {
                        if (values[i].z < _minValue)
                        {
                            _index = i;
                            _minValue = values[i].z;
                        }
                    }
                    break;
            }

            return _index;
        }

        /// <summary>
        /// Same search for the largest component, starting from float.MinValue.
        /// </summary>
        public static int GetMaxCoordinateIndex(Coordinate coordinate, List<Vector3> values)
        {
            int _index = 0;

            float _maxValue = float.MinValue;

            switch (coordinate)
            {
                case Coordinate.x:
                    for (int i = 0; i < values.Count; i++)
                    {
                        if (values[i].x > _maxValue)
                        {
                            _index = i;
                            _maxValue = values[i].x;
                        }
                    }
                    break;
                case Coordinate.y:
                    for (int i = 0; i < values.Count; i++)
                    {
                        if (values[i].y > _maxValue)
                        {
                            _index = i;
                            _maxValue = values[i].y;
                        }
                    }
                    break;
                case Coordinate.z:
                    for (int i = 0; i < values.Count; i++)
                    {
                        if (values[i].z > _maxValue)
                        {
                            _index = i;
                            _maxValue = values[i].z;
                        }
                    }
                    break;
            }

            return _index;
        }

        /// <summary>
        /// Component-wise product, not a dot or cross product: (1,2,3) times (4,5,6) gives
        /// (4,10,18).
        /// </summary>
        public static Vector3 Multiply(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }

        public static Vector2 Multiply(Vector2 a, Vector2 b)
        {
            return new Vector2(a.x * b.x, a.y * b.y);
        }

        /// <summary>
        /// Negates each component whose Mathf.Sign differs from Mathf.Sign(sign), so every
        /// component ends up on sign's side, with zero counted as positive; (2,-3,0) with sign -1
        /// gives (-2,-3,-0).
        /// </summary>
        public static Vector3 SetSign(Vector3 a, int sign)
        {
            return new Vector3((Mathf.Sign(a.x) != Mathf.Sign(sign) ? -1.0f * a.x : a.x), (Mathf.Sign(a.y) != Mathf.Sign(sign) ? -1.0f * a.y : a.y), (Mathf.Sign(a.z) != Mathf.Sign(sign) ? -1.0f * a.z : a.z));
        }

        /// <summary>
        /// Keeps only x and y of each vector and drops z. Each value is narrowed through the
        /// explicit Half conversion, which loses precision. The output array has the input's
        /// length.
        /// </summary>
        public static Half2[] ToHalf2Array(this Vector3[] v3Array)
        {
            Half2[] _half2Array = new Half2[v3Array.Length];

            for (int i = 0; i < v3Array.Length; i++)
            {
                _half2Array[i].x = (Half)v3Array[i].x;
                _half2Array[i].y = (Half)v3Array[i].y;
            }

            return _half2Array;
        }
        public static Half2[] ToHalf2Array(this Vector2[] v2Array)
        {
            Half2[] _half2Array = new Half2[v2Array.Length];

            for (int i = 0; i < v2Array.Length; i++)
            {
                _half2Array[i].x = (Half)v2Array[i].x;
                _half2Array[i].y = (Half)v2Array[i].y;
            }

            return _half2Array;
        }

        /// <summary>
        /// Box–Muller transform: two uniform samples become one standard normal sample as sqrt(-2
        /// ln u1) * sin(2π u2), which is then scaled by standardDeviation and shifted by mean. Each
        /// call draws two values from UnityEngine.Random, advancing Unity's shared random state.
        /// </summary>
        public static float RandomGaussian(float mean, float standardDeviation)
        {
            float u1 = 1.0f - UnityEngine.Random.value;
            float u2 = 1.0f - UnityEngine.Random.value;
            float randStdNormal = Mathf.Sqrt(-2.0f * Mathf.Log(u1)) * Mathf.Sin(2.0f * Mathf.PI * u2);
            return mean + standardDeviation * randStdNormal;
        }
    }
}
