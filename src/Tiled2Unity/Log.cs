/*
 * A static logger that writes messages to the console while the Enabled flag is set; the format
 * overload builds the string first.
 */
using System;

namespace Tiled2Unity
{
    public static class Log
    {
        private static readonly bool Enabled = true;

        public static void Report(string msg)
        {
            if (Enabled)
            {
                Console.WriteLine(msg);
            }
        }

        public static void Report(string fmt, params object[] args)
        {
            var msg = string.Format(fmt, args);
            Report(msg);
        }
    }
}
