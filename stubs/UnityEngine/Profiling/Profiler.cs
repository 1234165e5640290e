// Stand-in of the Unity engine: the profiler's settings (no samples are taken). The engine keeps
// the older UnityEngine.Profiler beside it, which the same setting reaches.
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static int maxNumberOfSamplesPerFrame { get; set; }
    }
}

namespace UnityEngine
{
    public static class Profiler
    {
        public static int maxNumberOfSamplesPerFrame
        {
            get => Profiling.Profiler.maxNumberOfSamplesPerFrame;
            set => Profiling.Profiler.maxNumberOfSamplesPerFrame = value;
        }
    }
}
