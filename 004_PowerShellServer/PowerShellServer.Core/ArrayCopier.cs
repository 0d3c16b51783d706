using System;

namespace PowerShellServer.core
{
    /// <summary>
    /// Array copy and the millisecond clock of the engine
    /// </summary>
    public static class ArrayCopier
    {
        public static void Copy(Array source, int sourceIndex, Array target, int targetIndex, int count)
        {
            Array.Copy(source, sourceIndex, target, targetIndex, count);
        }

        public static void a(Array source, int sourceIndex, Array target, int targetIndex, int count)
        {
            Array.Copy(source, sourceIndex, target, targetIndex, count);
        }

        /// <summary>Current time in milliseconds</summary>
        public static long a()
        {
            return DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;
        }
    }
}
