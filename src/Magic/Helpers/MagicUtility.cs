using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Text;

namespace Magic.Helpers
{
    public static class MagicUtility
    {
        #region Classes
        /// <summary>
        /// Reference wrapper: every holder of the same Handle sees one shared value.
        /// </summary>
        public class Handle<T>
        {
            public T value;

            public Handle(T initialValue)
            {
                value = initialValue;
            }
        }
        #endregion

        #region Lists Utils
        /// <summary>
        /// Shrinking drops the tail. Growing appends the same element repeatedly, so a reference
        /// type yields one shared instance. Capacity is set once to avoid repeated regrowth.
        /// </summary>
        public static void Resize<T>(this List<T> list, int size, T element = default(T))
        {
            int count = list.Count;

            if (size < count)
            {
                list.RemoveRange(size, count - size);
            }
            else if (size > count)
            {
                if (size > list.Capacity)   // Optimization
                    list.Capacity = size;

                for (int i = 0; i < (size - count); i++)
                {
                    list.Add(element);
                }
            }
        }

        /// <summary>
        /// Returns null and schedules nothing when action or me is null. Unscaled uses real time,
        /// ignoring Time.timeScale.
        /// </summary>
        public static Coroutine RunAfter(this MonoBehaviour me, Action action, float time, bool unscaled = false)
        {
            if (action != null && me != null)
            {
                return me.StartCoroutine(AfterCoroutine(action, time, unscaled));
            }
            return null;
        }
        public static void RunAfterOneFrame(this MonoBehaviour me, Action action)
        {
            if (action != null)
            {
                me.StartCoroutine(AfterOneFrame(action));
            }
        }
        public static IEnumerator AfterOneFrame(Action action)
        {
            yield return null;
            if (action != null)
            {
                action();
            }
        }

        public static void RunAfterOneFixedFrame(this MonoBehaviour me, Action action)
        {
            if (action != null)
            {
                me.StartCoroutine(AfterOneFixedFrame(action));
            }
        }
        public static IEnumerator AfterOneFixedFrame(Action action)
        {
            yield return wait;

            if (action != null)
            {
                action();
            }
        }

        public static Coroutine RunWhenTrue(this MonoBehaviour me, Action action, Func<bool> predicate)
        {
            if (action != null)
            {
                return me.StartCoroutine(RunWhenTrue(action, predicate));
            }
            return null;
        }
        /// <summary>
        /// The predicate is checked before the first yield, so if it is already true the action
        /// runs within StartCoroutine. A null predicate ends without running the action.
        /// </summary>
        public static IEnumerator RunWhenTrue(Action action, Func<bool> predicate)
        {
            if (predicate != null)
            {
                while (!predicate())
                {
                    yield return null;
                }
                if (action != null)
                {
                    action();
                }
            }
        }

        public static IEnumerator AfterCoroutine(Action action, float time, bool unscaled = false)
        {
            if (unscaled)
            {
                yield return new WaitForSecondsRealtime(time);
            }
            else
            {
                yield return new WaitForSeconds(time);
            }
            if (action != null)
            {
                action();
            }
        }
        /// <summary>
        /// The action runs after the given coroutine finishes.
        /// </summary>
        public static void RunAfterCoroutine(this MonoBehaviour me, Action action, Coroutine wait)
        {
            if (action != null)
            {
                me.StartCoroutine(WaitAfterCoroutine(action, wait));
            }
        }
        /// <summary>
        /// i-- rechecks the slot that the next element shifted into. Returns the same list for
        /// chaining.
        /// </summary>
        public static List<T> RemoveNull<T>(this List<T> me)
        {
            for (int i = 0; i < me.Count; i++)
            {
                if (me[i] == null)
                {
                    me.RemoveAt(i);
                    i--;
                }
            }
            return me;
        }

        public static void RemoveNull<T>(ref List<T> me)
        {
            for (int i = 0; i < me.Count; i++)
            {
                if (me[i] == null)
                {
                    me.RemoveAt(i);
                    i--;
                }
            }
        }
        private static IEnumerator WaitAfterCoroutine(Action action, Coroutine wait)
        {
            yield return wait;

            if (action != null)
            {
                action();
            }
        }

        #region Sorting
        /// <summary>
        /// Each position is swapped with a random index over the whole array. Random.Range with
        /// ints excludes the max.
        /// </summary>
        public static void SortArrayRandom(Array arrayToSort)
        {
            for (int i = 0; i < arrayToSort.Length; i++)
            {
                ExchangeTwoValuesArray(arrayToSort, UnityEngine.Random.Range(0, arrayToSort.Length), i);
            }
        }
        public static void ExchangeTwoValuesArray(Array array, int index1, int index2)
        {
            object tmp = array.GetValue(index1);
            array.SetValue(array.GetValue(index2), index1);
            array.SetValue(tmp, index2);
        }

        public static void SortListRandom<T>(List<T> arrayToSort)
        {
            for (int i = 0; i < arrayToSort.Count; i++)
            {
                ExchangeToValuesList(arrayToSort, UnityEngine.Random.Range(0, arrayToSort.Count), i);
            }
        }

        /// <summary>
        /// Removes all specified items from the current list. O(n*m)
        /// </summary>
        public static void RemoveFrom<T>(this List<T> myList, List<T> removeThis)
        {
            // Removes one occurrence per item, so a value listed twice removes two matches.
            foreach (T item in removeThis)
            {
                for (int i = 0; i < myList.Count; ++i)
                {
                    if (myList[i].Equals(item))
                    {
                        myList.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Removes all specified items from the current list. O(n*m)
        /// </summary>
        public static void RemoveFrom<T>(this List<T> myList, IEnumerable<T> removeThis)
        {
            foreach (T item in removeThis)
            {
                for (int i = 0; i < myList.Count; ++i)
                {
                    if (myList[i].Equals(item))
                    {
                        myList.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Removes all keys from a given dictionary. O(m)
        /// </summary>
        public static void RemoveFrom<T, U>(this Dictionary<T, U> myDict, List<T> keysToRemove)
        {
            foreach (T k in keysToRemove)
            {
                if (myDict.ContainsKey(k))
                {
                    myDict.Remove(k);
                }
            }
        }

        public static void ExchangeToValuesList<T>(this List<T> array, int index1, int index2)
        {
            T tmp = array[index1];
            array[index1] = array[index2];
            array[index2] = tmp;
        }
        #endregion

        #region Enum Keyed Array

        /// <summary>
        /// One slot per enum name, matched by position, not by value. Returns null for a non-enum.
        /// Example: 4 names and an array of length 6 keeps the first 4 entries; length 2 is padded
        /// with defaults.
        /// </summary>
        public static T[] CheckEnumKeyedArray<T>(T[] array, Type enumType)
        {
            if (!enumType.IsEnum) // Check if the enum type is really an enum
                return null;

            int enumCount = Enum.GetNames(enumType).Length; // Count the numbers of value of the enum

            if (array == null) // If the array does not exist, return a brand new one with the right size
                return new T[enumCount];

            if (array.Length != enumCount) // If the array already exist (but isn't null) then check if the array has the right size
            {
                T[] newArray = new T[enumCount]; // Create a new array with the correct size
                Array.Copy(array, newArray, Math.Min(enumCount, array.Length)); // Copy the old array in the new one
                return newArray;
            }

            return array; // If the array already exist and has a correct size then return the array without modification
        }

        /// <summary>
        /// Only null entries are replaced, so value types are left unchanged.
        /// </summary>
        public static void FillEnumKeyedArray<T>(T[] array, Type enumType) where T : new()
        {
            if (array == null || !enumType.IsEnum) // If the enum type is not an enum or the array is null then do nothing
                return;

            int enumCount = Enum.GetNames(enumType).Length; // Count the numbers of value of the enum

            if (enumCount != array.Length) // If the array has not the right size then do nothing to prevent index out of bound exception
            {
                MagicDebug.DebugLog("Enum keyed array has the wrong length.");
                return;
            }

            for (int i = 0; i < enumCount; i++) // For each item of the enum
            {
                if (array[i] == null) // If the current array entry is null then create a new item
                {
                    array[i] = new T();
                }
            }
        }

        // Combination of the two above functions, but it needs to be generic to the inside type due to the new () call
        public static T[] CheckAndFillEnumKeyedArray<T>(T[] array, Type enumType) where T : new()
        {
            T[] newArray = CheckEnumKeyedArray(array, enumType);
            FillEnumKeyedArray(newArray, enumType);
            return newArray;
        }
        #endregion
        #endregion

        #region Vector2/3 Arrays Utils
        /// <summary>
        /// z is dropped.
        /// </summary>
        public static Vector2[] toVector2Array(this Vector3[] v3)
        {
            return Array.ConvertAll<Vector3, Vector2>(v3, toVector2);
        }
        static Vector2 toVector2(Vector3 v3)
        {
            return new Vector2(v3.x, v3.y);
        }
        /// <summary>
        /// The implicit Vector2 to Vector3 conversion sets z to 0.
        /// </summary>
        public static Vector3[] toVector3Array(this Vector2[] v2)
        {
            Vector3[] res = new Vector3[v2.Length];

            for (int i = 0; i < v2.Length; i++)
            {
                res[i] = v2[i];
            }
            return res;
        }
        static Vector3 toVector3(Vector2 v2)
        {
            return new Vector3(v2.x, v2.y, 0f);
        }
        #endregion

        #region Int/Short Arrays Utils
        public static int[] ToInt(this ushort[] shortParam)
        {
            int[] res = new int[shortParam.Length];

            for (int i = 0; i < shortParam.Length; i++)
            {
                res[i] = shortParam[i];
            }
            return res;
        }

        public static int[] ToInt(this short[] shortParam)
        {
            int[] res = new int[shortParam.Length];

            for (int i = 0; i < shortParam.Length; i++)
            {
                res[i] = shortParam[i];
            }
            return res;
        }

        /// <summary>
        /// The unchecked cast wraps: 70000 becomes 4464, and -1 becomes 65535.
        /// </summary>
        public static ushort[] ToShort(this int[] intParam)
        {
            ushort[] res = new ushort[intParam.Length];

            for (int i = 0; i < intParam.Length; i++)
            {
                res[i] = (ushort)intParam[i];
            }
            return res;
        }

        static int toInt(ushort shortParam)
        {
            return shortParam;
        }
        #endregion

        #region Dictionary<Type, X> Type-based Lookup
        /// <summary>
        /// Retrieves the value in a dictionary which its key matches
        /// the type key's class or one of its ancestors classes.
        /// </summary>
        /// <returns>The closest match, or default.</returns>
        public static TValue GetValueInTypeDict<TValue>(this Dictionary<Type, TValue> self, Type key)
        {
            // The outcome is either default or the closest match: when several keys match, such
            // as a base class and its subclass (Behaviour and Reference), the subclass wins.
            Type matchingKey = null;
            foreach (Type k in self.Keys)
                if (k.IsAssignableFrom(key) && (matchingKey == null || matchingKey.IsAssignableFrom(k))) matchingKey = k;
            if (matchingKey != null) return self[matchingKey];
            // If no match is found
            return default(TValue);
        }
        #endregion

        /// <summary>
        /// Outside play mode the fixed timestep values are returned.
        /// </summary>
        public static float GetEditorDeltaTime(bool unscale = false)
        {
            if (Application.isPlaying)
            {
                if (!unscale)
                    return Time.deltaTime;
                else
                    return Time.unscaledDeltaTime;
            }
            else //we are in editor mode
            {
                if (!unscale)
                    return Time.fixedDeltaTime;
                else
                    return Time.fixedUnscaledDeltaTime;
            }
        }

        public static Vector3 ChangeZ(this Vector3 vec, float newZ)
        {
            return new Vector3(vec.x, vec.y, newZ);
        }

        /// <summary>
        /// Null is treated as empty. GetBytes writes no byte-order mark. The caller disposes the
        /// stream.
        /// </summary>
        public static Stream GenerateStreamFromString(string s)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(s ?? String.Empty));
        }

        /// <summary>
        /// Shifts later elements down, then replaces arr through ref with an array one shorter. arr
        /// must not be empty.
        /// </summary>
        public static void RemoveAt<T>(ref T[] arr, int index)
        {
            for (int a = index; a < arr.Length - 1; a++)
            {
                // moving elements downwards, to fill the gap at [index]
                arr[a] = arr[a + 1];
            }
            // finally, let's decrement Array's size by one
            Array.Resize(ref arr, arr.Length - 1);
        }
        public static T[] RemoveAt<T>(this T[] arr, int index)
        {
            for (int a = index; a < arr.Length - 1; a++)
            {
                // moving elements downwards, to fill the gap at [index]
                arr[a] = arr[a + 1];
            }
            // finally, let's decrement Array's size by one
            Array.Resize(ref arr, arr.Length - 1);
            return arr;
        }

        /// <summary>
        /// Exact, case-sensitive match against every argument, including the executable path at
        /// index 0.
        /// </summary>
        public static bool IsCmdArgumentSet(string wantedCommand)
        {
            if (System.Environment.GetCommandLineArgs() == null)
            {
                return false;
            }
            else
            {
                for (int i = 0; i < System.Environment.GetCommandLineArgs().Length; ++i)
                {
                    string command = System.Environment.GetCommandLineArgs()[i];
                    if (command == wantedCommand)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the argument right after the first occurrence. Example: "game -level 3" with
        /// "-level" gives "3". Returns empty when the option is absent or last.
        /// </summary>
        public static string GetCmdArgument(string wantedCommand)
        {
            if (System.Environment.GetCommandLineArgs() == null)
            {
                return string.Empty;
            }
            else
            {
                string res = string.Empty;
                int argSerched = -1;
                for (int i = 0; i < System.Environment.GetCommandLineArgs().Length; ++i)
                {
                    string command = System.Environment.GetCommandLineArgs()[i];
                    if (argSerched > -1)
                    {
                        if (i == argSerched + 1)
                        {
                            res = command;
                        }
                    }
                    else if (command == wantedCommand)
                    {
                        argSerched = i;
                    }
                }
                return res;
            }
        }

        /// <summary>
        /// One instance shared by every AfterOneFixedFrame call.
        /// </summary>
        private static WaitForFixedUpdate wait = new WaitForFixedUpdate();
    }
}
