// Stand-in for the engine's UnityEngine.Profiling.Profiler (samples are no-ops; memory counters read the .NET heap)
// and UnityEngine.Assertions, which the game only names in `using` lines (one type, so that the namespace exists).
using System;

namespace UnityEngine.Profiling
{
    public static partial class Profiler
    {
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
}
