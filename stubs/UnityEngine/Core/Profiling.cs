// Stand-in for the engine's UnityEngine.Profiling.Profiler (samples are no-ops; memory counters read the .NET heap)
// and UnityEngine.Assertions.Assert (failures are logged as assertions, as the engine's player does).
using System;

namespace UnityEngine.Profiling
{
    public static partial class Profiler
    {
        public static bool enabled { get; set; }
        public static bool supported { get { return false; } }

        public static long usedHeapSizeLong { get { return GC.GetTotalMemory(false); } }
        public static long GetMonoUsedSizeLong() { return GC.GetTotalMemory(false); }
        public static long GetTotalAllocatedMemoryLong() { return GC.GetTotalMemory(false); }
        public static long GetRuntimeMemorySizeLong(Object o) { return 0L; }
    }
}

namespace UnityEngine.Assertions
{
    public partial class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(userMessage != null ? userMessage + "\n" + message : message) { }
    }

    public static partial class Assert
    {
        public static bool raiseExceptions = false;

        private static void Fail(string message, string userMessage)
        {
            if (raiseExceptions)
            {
                throw new AssertionException(message, userMessage);
            }
            Debug.LogAssertion(userMessage != null ? userMessage + "\n" + message : message);
        }

        public static void IsNull(object value) { IsNull(value, null); }

        public static void IsNull(object value, string message)
        {
            Object o = value as Object;
            bool isNull = o != null ? !o : value == null;
            if (!isNull) Fail("Value was not Null", message);
        }

        public static void IsNotNull(object value) { IsNotNull(value, null); }

        public static void IsNotNull(object value, string message)
        {
            Object o = value as Object;
            bool isNull = (object)o != null ? !o : value == null;
            if (isNull) Fail("Value was Null", message);
        }

        public static void AreEqual<T>(T expected, T actual) { AreEqual(expected, actual, null); }

        public static void AreEqual<T>(T expected, T actual, string message)
        {
            if (!System.Collections.Generic.EqualityComparer<T>.Default.Equals(actual, expected)) Fail("Values are not equal.\nExpected: " + expected + " == " + actual, message);
        }

        public static void AreNotEqual<T>(T expected, T actual) { AreNotEqual(expected, actual, null); }

        public static void AreNotEqual<T>(T expected, T actual, string message)
        {
            if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(actual, expected)) Fail("Values are equal.\nExpected: " + expected + " != " + actual, message);
        }

        public static void AreApproximatelyEqual(float expected, float actual) { AreApproximatelyEqual(expected, actual, 1E-05f, null); }
        public static void AreApproximatelyEqual(float expected, float actual, string message) { AreApproximatelyEqual(expected, actual, 1E-05f, message); }
        public static void AreApproximatelyEqual(float expected, float actual, float tolerance) { AreApproximatelyEqual(expected, actual, tolerance, null); }

        public static void AreApproximatelyEqual(float expected, float actual, float tolerance, string message)
        {
            if (Math.Abs(actual - expected) > tolerance) Fail("Values are not close enough.\nExpected: " + expected + " == " + actual, message);
        }
    }
}
