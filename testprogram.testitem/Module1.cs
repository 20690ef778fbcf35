using System;
using System.Diagnostics;

namespace testprogram.testitem
{
    public static class Module1
    {
        /// <summary>Milliseconds since the system started, wrapping like Windows' GetTickCount.</summary>
        public static uint GetTickCount()
        {
            return (uint)Environment.TickCount;
        }

        /// <summary>Seconds on a steady clock counted from start: cun(0) reads the clock, cun(t) the time since t.</summary>
        public static double cun(double start)
        {
            return (double)Stopwatch.GetTimestamp() / Stopwatch.Frequency - start;
        }

        public static void ConsoleShow(string text)
        {
            Console.WriteLine(text);
        }
    }
}
