/*
 * Saturating numeric conversions: values beyond the target type's range clamp to its minimum or
 * maximum, and values inside the range go through a plain cast.
 */
using System;

namespace DorveDex
{
    public static class NumberExtension
    {
        /// <summary>
        /// Преобразует <c>ulong</c> в <c>int</c>
        /// </summary>
        public static int ClampToInt(this UInt64 x)
        {
            // A ulong cannot be negative, so only the upper bound needs checking; for example,
            // 3000000000 becomes 2147483647.
            if (x > Int32.MaxValue)
            {
                return Int32.MaxValue;
            }
            return (int)x;
        }

        /// <summary>
        /// Преобразует <c>double</c> в <c>int</c>
        /// </summary>
        public static int ClampToInt(this double x)
        {
            if (x > Int32.MaxValue)
            {
                return Int32.MaxValue;
            }
            if (x < Int32.MinValue)
            {
                return Int32.MinValue;
            }
            // The cast truncates toward zero, so 3.9 gives 3 and -3.9 gives -3; NaN fails both
            // comparisons and reaches the cast directly.
            return (int)x;
        }

        /// <summary>
        /// Преобразует <c>double</c> в <c>short</c>
        /// </summary>
        public static short ClampToShort(this double x)
        {
            if (x > short.MaxValue)
            {
                return short.MaxValue;
            }
            if (x < short.MinValue)
            {
                return short.MinValue;
            }
            // For example, 40000.5 gives 32767 and -40000 gives -32768.
            return (short)x;
        }

        /// <summary>
        /// Преобразует <c>double</c> в <c>sbyte</c>
        /// </summary>
        public static sbyte ClampToSByte(this double x)
        {
            if (x > sbyte.MaxValue)
            {
                return sbyte.MaxValue;
            }
            if (x < sbyte.MinValue)
            {
                return sbyte.MinValue;
            }
            return (sbyte)x;
        }

        /// <summary>
        /// Преобразует <c>double</c> в <c>byte</c>
        /// </summary>
        public static byte ClampToByte(this double x)
        {
            if (x > byte.MaxValue)
            {
                return byte.MaxValue;
            }
            // byte.MinValue is 0, so any negative clamps to 0: -5 gives 0, 300.7 gives 255 and
            // 12.9 gives 12.
            if (x < byte.MinValue)
            {
                return byte.MinValue;
            }
            return (byte)x;
        }
    }
}
