using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace utils
{
    public class LiveNamedFlag
    {
        /// <summary>
        /// A name for the calling place in the code: the same at every call from there, another
        /// from any other place.
        /// </summary>
        public static string UniqueName([CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            return string.Format("{0}:{1}:{2}", file, member, line);
        }
    }

    /// <summary>
    /// Flags that stay alive for a time after each Rise; a key never risen counts as expired.
    /// </summary>
    public class LiveFlagGeneric<T>
    {
        static readonly Dictionary<T, long> expireAt = new Dictionary<T, long>();
        static readonly Stopwatch clock = Stopwatch.StartNew();

        public static void Rise(T key, int ms)
        {
            lock (expireAt)
            {
                expireAt[key] = clock.ElapsedMilliseconds + ms;
            }
        }

        public static bool IsExpire(T key)
        {
            lock (expireAt)
            {
                long at;
                return !expireAt.TryGetValue(key, out at) || clock.ElapsedMilliseconds >= at;
            }
        }
    }
}
