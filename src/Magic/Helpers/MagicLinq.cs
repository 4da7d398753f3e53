/*
 * LINQ-style extension helpers for lists, arrays and sequences, written as plain loops that call
 * Equals or a caller's float key directly. Each method works only on its own arguments and keeps
 * no shared state. The list and array overloads index elements, while the IEnumerable overloads
 * walk with foreach. The sorting helpers reorder the given collection in place by selection sort,
 * and where they return a value it is that same instance, so callers see the new order through
 * their own reference. Min and max helpers return fixed fallback values on empty or null input
 * rather than throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Magic.Tools;
using Magic.Visual;

namespace Magic.Helpers
{
    public static class MagicLinq
    {
        /// <summary>
        /// Clears to and appends from's elements in order, so to ends as an element-by-element copy
        /// while keeping its own list instance.
        /// </summary>
        public static void CopyToCustom<T>(this List<T> from, List<T> to)
        {
            if (to == null)
            {
                to = new List<T>(from);
                return;
            }

            to.Clear();
            for (int i = 0; i < from.Count; i++)
            {
                to.Add(from[i]);
            }
        }

        /// <summary>
        /// Walks any sequence with foreach and stops at the first element whose Equals accepts
        /// toCompare; a null sequence gives false. Null elements are skipped rather than compared,
        /// since calling Equals on a null reference would throw.
        /// </summary>
        public static bool ContainsCustomWithAlloc<T>(this IEnumerable<T> me, T toCompare)
        {
            if (me == null)
                return false;

            bool _contains = false;
            foreach (T _member in me)
            {
                if (_member == null)
                    continue;

                if (_member.Equals(toCompare))
                {
                    _contains = true;
                    break;
                }
            }

            return _contains;
        }

        /// <summary>
        /// Same search as the sequence version but by index over a List; null entries are skipped
        /// and the loop breaks at the first match.
        /// </summary>
        public static bool ContainsCustom<T>(this List<T> me, T toCompare)
        {
            if (me == null)
                return false;

            bool _contains = false;
            for (int i = 0; i < me.Count; i++)
            {
                if (me[i] == null) continue;

                if (me[i].Equals(toCompare))
                {
                    _contains = true;
                    break;
                }
            }
            return _contains;
        }

        /// <summary>
        /// Array counterpart of the list search; an empty array, or one holding only nulls, returns
        /// false.
        /// </summary>
        public static bool ContainsCustom<T>(this T[] me, T toCompare)
        {
            if (me == null)
                return false;

            bool _contains = false;
            for (int i = 0; i < me.Length; i++)
            {
                if (me[i] == null) continue;

                if (me[i].Equals(toCompare))
                {
                    _contains = true;
                    break;
                }
            }
            return _contains;
        }

        /// <summary>
        /// Returns true at the first element the predicate accepts and stops calling it there, so
        /// later elements are never evaluated; an empty list returns false.
        /// </summary>
        public static bool AnyCustom<T>(this IList<T> me, Func<T, bool> predicate)
        {
            for (int i = 0; i < me.Count; i++)
            {
                if (predicate(me[i]))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool AnyCustom<T>(this T[] me, Func<T, bool> predicate)
        {
            for (int i = 0; i < me.Length; i++)
            {
                if (predicate(me[i]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// For a List argument this overload is more specific than the IList one, so calls on a
        /// List bind here.
        /// </summary>
        public static bool AnyCustom<T>(this List<T> me, Func<T, bool> predicate)
        {
            for (int i = 0; i < me.Count; i++)
            {
                if (predicate(me[i]))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Parameterless forms only test Count or Length against zero; a null list or array throws
        /// here because Count or Length is read directly.
        /// </summary>
        public static bool AnyCustom<T>(this List<T> me)
        {
            return me.Count > 0;
        }

        public static bool AnyCustom<T>(this T[] me)
        {
            return me.Length > 0;
        }

        /// <summary>
        /// Returns the final slot even if it holds null, and null for a null or empty list; the
        /// class constraint lets null serve as the empty result.
        /// </summary>
        public static T LastCustom<T>(this List<T> me) where T : class
        {
            if (me == null || me.Count <= 0)
                return null;

            return me[me.Count - 1];
        }

        public static T LastCustom<T>(this T[] me) where T : class
        {
            if (me == null || me.Length <= 0)
                return null;

            return me[me.Length - 1];
        }

        /// <summary>
        /// Unlike LastCustom, skips leading null entries and returns the first non-null element,
        /// e.g. [null, a, b] gives a; an all-null list also gives null.
        /// </summary>
        public static T FirstCustom<T>(this List<T> me) where T : class
        {
            if (me == null || me.Count <= 0)
                return null;

            for (int i = 0; i < me.Count; i++)
            {
                if (me[i] != null)
                    return me[i];
            }

            return null;
        }

        /// <summary>
        /// Counts positions while enumerating and returns the position of the first element equal
        /// to toCompare, or -1 when none matches. Each element's own Equals is called, so no null
        /// may come before the match.
        /// </summary>
        public static int IndexOfCustom<T>(this IEnumerable<T> me, T toCompare)
        {
            int _index = -1;
            T _toCompare = toCompare;
            int _count = 0;
            foreach (T _element in me)
            {
                if (_element.Equals(_toCompare))
                {
                    _index = _count;
                    break;
                }
                _count++;
            }
            return _index;
        }

        public static int IndexOfCustom<T>(this List<T> me, T toCompare)
        {
            int _index = -1;
            T _toCompare = toCompare;
            int _count = 0;
            for (int i = 0; i < me.Count; i++)
            {
                if (me[i].Equals(_toCompare))
                {
                    _index = _count;
                    break;
                }
                _count++;
            }
            return _index;
        }

        /// <summary>
        /// The non-generic Vector2 overload is preferred for List&lt;Vector2&gt; and uses Unity's
        /// == operator, which treats vectors within a very small distance as equal, so a point
        /// slightly off toCompare still matches.
        /// </summary>
        public static int IndexOfCustom(this List<Vector2> me, Vector2 toCompare)
        {
            int _index = -1;
            Vector2 _toCompare = toCompare;
            int _count = 0;
            for (int i = 0; i < me.Count; i++)
            {
                if (me[i] == _toCompare)
                {
                    _index = _count;
                    break;
                }
                _count++;
            }
            return _index;
        }


        public static int IndexOfCustom<T>(this T[] me, T toCompare)
        {
            int _index = -1;
            T _toCompare = toCompare;
            int _count = 0;
            for (int i = 0; i < me.Length; i++)
            {
                if (me[i].Equals(_toCompare))
                {
                    _index = _count;
                    break;
                }
                _count++;
            }
            return _index;
        }

        /// <summary>
        /// Plain running total; an empty sequence gives 0, and int addition wraps on overflow in
        /// C#'s default unchecked context.
        /// </summary>
        public static int SumCustom(this IEnumerable<int> me)
        {
            int _sum = 0;
            foreach (int _element in me)
            {
                _sum += _element;
            }
            return _sum;
        }

        public static float SumCustom(this IEnumerable<float> me)
        {
            float _sum = 0;
            foreach (float _element in me)
            {
                _sum += _element;
            }
            return _sum;
        }

        /// <summary>
        /// Counts by stepping a non-generic enumerator to the end, so the whole sequence is walked
        /// even when it is a collection that already knows its Count.
        /// </summary>
        public static int CountCustom<T>(this IEnumerable<T> me) where T : class
        {
            IEnumerator _enumerator = me.GetEnumerator();
            int _count = 0;
            while (_enumerator.MoveNext())
            {
                _count++;
            }
            return _count;
        }

        /// <summary>
        /// Selection sort in ascending key order, done in place on me, which is also returned. For
        /// each slot i it scans the rest for the smallest key and swaps it in; keys [3,1,2] become
        /// [1,3,2] after i=0 and [1,2,3] after i=1. The key is recomputed on every comparison,
        /// about n²/2 calls, and equal keys may change relative order because swaps jump over
        /// elements.
        /// </summary>
        public static List<T> OrderByCustom<T>(this List<T> me, Func<T, float> predicate)
        {
            List<T> _list = me;
            int _count = _list.Count;
            for (int i = 0; i < _count - 1; i++)
            {
                T _tempValue;
                float _minValue = predicate(_list[i]);
                int _minValueIndex = i;
                for (int j = i + 1; j < _count; j++)
                {
                    float _temp = predicate(_list[j]);
                    if (_temp < _minValue)
                    {
                        _minValue = _temp;
                        _minValueIndex = j;
                    }
                }

                _tempValue = _list[_minValueIndex];
                _list[_minValueIndex] = _list[i];
                _list[i] = _tempValue;
            }
            return _list;
        }

        /// <summary>
        /// Returns the largest key, or float.MinValue for a null or empty sequence, so an empty
        /// input looks the same as one whose largest key is float.MinValue.
        /// </summary>
        public static float MaxCustom<T>(this IEnumerable<T> me, Func<T, float> predicate)
        {
            float _maxValue = float.MinValue;
            if (me != null)
            {
                foreach (T _item in me)
                {
                    float _compare = predicate(_item);
                    if (_compare > _maxValue)
                    {
                        _maxValue = _compare;
                    }
                }
            }
            return _maxValue;
        }

        /// <summary>
        /// Position of the first element with the largest key; the strict comparison keeps the
        /// earlier index on ties, so keys [2,5,5] give 1. A null or empty sequence returns 0, the
        /// same result as when the first element wins.
        /// </summary>
        public static int MaxIndexCustom<T>(this IEnumerable<T> me, Func<T, float> predicate)
        {
            float _maxValue = float.MinValue;
            int _maxValueCount = 0;
            int i = 0;
            if (me != null)
            {
                foreach (T _item in me)
                {
                    float _compare = predicate(_item);
                    if (_compare > _maxValue)
                    {
                        _maxValueCount = i;
                        _maxValue = _compare;
                    }
                    i += 1;
                }
            }
            return _maxValueCount;
        }

        /// <summary>
        /// Mirror of MaxCustom: the smallest key, or float.MaxValue when there is nothing to
        /// compare.
        /// </summary>
        public static float MinCustom<T>(this IEnumerable<T> me, Func<T, float> predicate)
        {
            float _maxValue = float.MaxValue;
            if (me != null)
            {
                foreach (T _item in me)
                {
                    float _compare = predicate(_item);
                    if (_compare < _maxValue)
                    {
                        _maxValue = _compare;
                    }
                }
            }
            return _maxValue;
        }

        /// <summary>
        /// Position of the first smallest key, 0 for null or empty input; keys [4,1,1] give 1.
        /// </summary>
        public static int MinIndexCustom<T>(this IEnumerable<T> me, Func<T, float> predicate)
        {
            float _maxValue = float.MaxValue;
            int _maxValueCount = 0;
            int i = 0;
            if (me != null)
            {
                foreach (T _item in me)
                {
                    float _compare = predicate(_item);
                    if (_compare < _maxValue)
                    {
                        _maxValueCount = i;
                        _maxValue = _compare;
                    }
                    i += 1;
                }
            }
            return _maxValueCount;
        }

        /// <summary>
        /// Sorts me in place in descending key order: working from the last slot down, it finds the
        /// smallest key among slots 0..i and swaps it into slot i. Keys [1,3,2] become [2,3,1] at
        /// i=2 and [3,2,1] at i=1. The caller's list is reordered directly, so nothing is returned.
        /// </summary>
        public static void OrderByDescendingCustom<T>(this List<T> me, Func<T, float> predicate)
        {
            List<T> _list = me;
            int _count = _list.Count;
            for (int i = _count - 1; i > 0; i--)
            {
                T _tempValue;
                float _minValue = predicate(_list[i]);
                int _minValueIndex = i;
                for (int j = i - 1; j >= 0; j--)
                {
                    float _temp = predicate(_list[j]);
                    if (_temp < _minValue)
                    {
                        _minValue = _temp;
                        _minValueIndex = j;
                    }
                }

                _tempValue = _list[_minValueIndex];
                _list[_minValueIndex] = _list[i];
                _list[i] = _tempValue;
            }
            me = _list;
        }

        /// <summary>
        /// Array counterpart of the ascending list sort; the array is reordered in place and the
        /// same array is returned.
        /// </summary>
        public static T[] OrderByCustom<T>(this T[] me, Func<T, float> predicate)
        {
            T[] _list = me;
            int _count = _list.Length;
            for (int i = 0; i < _count - 1; i++)
            {
                T _tempValue;
                float _minValue = predicate(_list[i]);
                int _minValueIndex = i;
                for (int j = i + 1; j < _count; j++)
                {
                    float _temp = predicate(_list[j]);
                    if (_temp < _minValue)
                    {
                        _minValue = _temp;
                        _minValueIndex = j;
                    }
                }

                _tempValue = _list[_minValueIndex];
                _list[_minValueIndex] = _list[i];
                _list[i] = _tempValue;
            }
            return _list;
        }

        /// <summary>
        /// Array form of the descending sort, with the same selection steps as the list version.
        /// </summary>
        public static void OrderByDescendingCustom<T>(this T[] me, Func<T, float> predicate)
        {
            int _count = me.Length;
            for (int i = _count - 1; i > 0; i--)
            {
                T _tempValue;
                float _minValue = predicate(me[i]);
                int _minValueIndex = i;
                for (int j = i - 1; j >= 0; j--)
                {
                    float _temp = predicate(me[j]);
                    if (_temp < _minValue)
                    {
                        _minValue = _temp;
                        _minValueIndex = j;
                    }
                }

                _tempValue = me[_minValueIndex];
                me[_minValueIndex] = me[i];
                me[i] = _tempValue;
            }
        }

        /// <summary>
        /// Same descending sort as the array extension, called as a plain static method; arrays are
        /// reference types, so the caller's array is reordered without ref.
        /// </summary>
        public static void OrderByDescendingCustomRef<T>(T[] me, Func<T, float> predicate)
        {
            int _count = me.Length;
            for (int i = _count - 1; i > 0; i--)
            {
                T _tempValue;
                float _minValue = predicate(me[i]);
                int _minValueIndex = i;
                for (int j = i - 1; j >= 0; j--)
                {
                    float _temp = predicate(me[j]);
                    if (_temp < _minValue)
                    {
                        _minValue = _temp;
                        _minValueIndex = j;
                    }
                }

                _tempValue = me[_minValueIndex];
                me[_minValueIndex] = me[i];
                me[i] = _tempValue;
            }
        }
    }
}
