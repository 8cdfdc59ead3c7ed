using System;
using UnityEngine.Profiling;

namespace VALTERO.NodeBasedLevelEditing
{
    public static class Utility
    {
        /// <summary>
        /// Opens a profiler sample that is closed when the returned object is disposed; meant for
        /// a using block.
        /// </summary>
        public static IDisposable ProfilingSample(string name)
        {
            return new Sample(name);
        }

        private sealed class Sample : IDisposable
        {
            public Sample(string name)
            {
                Profiler.BeginSample(name);
            }

            public void Dispose()
            {
                Profiler.EndSample();
            }
        }
    }
}
