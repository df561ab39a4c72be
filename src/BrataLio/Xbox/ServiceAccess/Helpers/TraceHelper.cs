/*
 * Writes trace lines to the console; calls to these methods, including the evaluation of their
 * arguments, are left out unless DEBUG is defined where the calling code is compiled.
 */
using System;
using System.Diagnostics;

namespace BrataLio.Xbox.ServiceAccess.Helpers
{
    public static class TraceHelper
    {
        [Conditional("DEBUG")]
        public static void TraceLine(string line)
        {
            Console.WriteLine(line);
        }

        [Conditional("DEBUG")]
        public static void TraceLine(string format, params object[] arg)
        {
            Console.WriteLine(format,arg);
        }
    }
}
