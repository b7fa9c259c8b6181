// Stand-in for UnityEngine.Profiler (Unity engine): the heap figure comes from the .NET garbage collector; samples record nothing.
using System;

namespace UnityEngine
{
	public sealed class Profiler
	{
		Profiler() { }

		public static bool enabled { get; set; }

		/// Bytes of managed heap in use.
		public static uint usedHeapSize { get { return (uint)Math.Min(GC.GetTotalMemory(false), uint.MaxValue); } }

		public static void BeginSample(string name) { }
		public static void EndSample() { }
	}
}
