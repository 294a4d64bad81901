/*
 * Times repeated code sections. Each Start resets and starts a stopwatch, and the matching Stop
 * adds the elapsed seconds to a total, counts the call and keeps the largest interval.
 */
using System.Diagnostics;

namespace Matchbox.Common.Profiling
{
    public class Profile
    {

        Stopwatch timer;

        public int Calls { get; private set; }

        /// <summary>
        /// With intervals of 0.2 and 0.4 seconds this gives 0.6 / 2 = 0.3. Before any Stop, Calls
        /// is 0 and the double division gives NaN.
        /// </summary>
        public double AverageTime
        {
            get { return TotalTime / Calls; }
        }

        public double MaxTime { get; private set; }

        public string Name { get; private set; }

        public double TotalTime { get; private set; }

        public bool IsProfiling { get; private set; }

        public Profile(string name)
        {

            this.Name = name;
            this.timer = new Stopwatch();
        }

        public void Start()
        {

            this.IsProfiling = true;
            this.timer.Reset();
            this.timer.Start();
        }

        public void Stop()
        {

            this.timer.Stop();
            var seconds = this.timer.Elapsed.TotalSeconds;
            this.TotalTime += seconds;
            this.Calls += 1;
            if (this.MaxTime < seconds)
            {
                this.MaxTime = seconds;
            }

            this.IsProfiling = false;
        }
    }

}
