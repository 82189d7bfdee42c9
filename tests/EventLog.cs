using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A log of what a program under test reported, in order, and waits that poll it.
    /// </summary>
    public class EventLog
    {
        private readonly List<string> _Lines = new List<string>();

        public void Add(string line)
        {
            lock (_Lines)
                _Lines.Add(line);
        }

        public string[] Lines
        {
            get { lock (_Lines) return _Lines.ToArray(); }
        }

        public void Clear()
        {
            lock (_Lines)
                _Lines.Clear();
        }

        /// <summary>
        /// Waits for a line starting with start and returns it.
        /// </summary>
        public string WaitFor(string start, double seconds = 5)
        {
            string found = null;
            Until(() => (found = Array.Find(Lines, l => l.StartsWith(start))) != null, seconds, "no \"" + start + "\" in\n" + string.Join("\n", Lines));
            return found;
        }

        /// <summary>
        /// Polls condition every 20 ms until it holds; fails the test after seconds.
        /// </summary>
        public static void Until(Func<bool> condition, double seconds = 5, string what = "condition")
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.Elapsed.TotalSeconds < seconds, "Timed out waiting for " + what);
                Thread.Sleep(20);
            }
        }
    }
}
