using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Matchbox.Common.Profiling
{
    /// <summary>
    /// Profiling class to test the performance.
    /// </summary>
    public static class Profiler
    {
        /// <summary>
        /// This is a const, so its value is fixed when the app is built.
        /// </summary>
        public const bool ProfilingEnabled = true;

        private static Action<string> writeFunction;
        
        private static Dictionary<string, Profile> profiles = new Dictionary<string, Profile>();
        
        /// <summary>
        /// Starts profiling the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        [Conditional("DEBUG")]
        public static void Start(string key)
        {
            Profile profile = FindOrCreate(key);
            // Calling Start again while running is ignored, so nested Start calls for the same key
            // are not counted.
            if (profile.IsProfiling)
            {
                return;
            }
            profile.Start();
        }
        
        /// <summary>
        /// Stops profiling the specified key.
        /// </summary>
        /// <param name="key">The key to stop profiling.</param>
        [Conditional("DEBUG")]
        public static void Stop(string key)
        {
            // The same key from another thread maps to another entry. Stop must run on the thread
            // that called Start.
            Profile profile = FindOrCreate(key);
            // FindOrCreate never returns null. Calling Stop with an unknown key leaves an empty
            // profile that was never started.
            if (profile != null && profile.IsProfiling)
            {
                profile.Stop();
            }
        }
        
        /// <summary>
        /// Initializes this Profiler, this is an optional method
        /// </summary>
        [Conditional("DEBUG")]
        public static void Initialize()
        {
            // method left blank to avoid error at Profiler.Initialize()
        }

        /// <summary>
        /// Call this method to stop profiling 
        /// and to output the collected profiles
        /// </summary>
        [Conditional("DEBUG")]
        public static void ShutDown()
        {
            OutputProfiles(s => Debug.WriteLine(s));
        }

        /// <summary>
        /// This method outputs the profile to the write-function.
        /// </summary>
        private static void OutputProfiles(Action<string> writeFunction)
        {
            writeFunction("Profiler data start"); // Optional use this as a header for your output
            // Any error partway through ends the listing, but the end marker is still written.
            try
            {
                foreach (KeyValuePair<string, Profile> profile in profiles)
                {
                    string info = string.Format("{0}: \n\tAvg Time: {1}\n\tMaxTime: {2}\n\tCalls: {3}\n\tTotal time: {4}\n",
                        profile.Value.Name,
                        profile.Value.AverageTime,
                        profile.Value.MaxTime,
                        profile.Value.Calls,
                        profile.Value.TotalTime);
                    writeFunction(info);
                }
            }
            catch
            {
                // ignored
            }
            writeFunction("Profiler data end");
        }

        /// <summary>
        /// Finds the specified profile or creates a new one, if it is not found.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        private static Profile FindOrCreate(string key)
        {
            // make key unique by attaching the current thread id to it
            key = key + '(' + Thread.CurrentThread.ManagedThreadId + ')';

            Profile profile = Find(key);
            if (profile == null)
            {
                profile = new Profile(key);
                profiles[key] = profile;
            }
            return profile;
        }

        /// <summary>
        /// Finds a profile for the specified key.
        /// </summary>
        /// <param name="key">The key for the profile value to look for.</param>
        /// <returns>If found, the profile with the key, else null</returns>
        private static Profile Find(string key)
        {
            if (profiles.ContainsKey(key))
            {
                return profiles[key];
            }
            return null;
        }
    }
}
