using System;
using System.Diagnostics;
using System.Threading;

namespace Tests
{
    /// <summary>Bounded wait for what the PLC stand-in and the drivers do on their own threads.</summary>
    internal static class TestWait
    {
        public static bool Wait(Func<bool> done, int ms = 5000)
        {
            var sw = Stopwatch.StartNew();
            while (!done() && sw.ElapsedMilliseconds < ms) Thread.Sleep(20);
            return done();
        }
    }
}
