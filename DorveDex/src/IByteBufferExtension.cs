/*
 * Returns a buffer's readable bytes as an array without moving its reader index: the shared
 * ZeroBytes array when empty, a slice of the backing array when there is one, otherwise a GetBytes
 * copy.
 */
using System;
using System.Text;
using DotNetty.Buffers;
using DotNetty.Common.Utilities;

namespace DorveDex
{
    public static class IByteBufferExtension
    {
        public static byte[] MyToArray(this IByteBuffer x)
        {
            int length = x.ReadableBytes;
            if (length == 0)
            {
                return ArrayExtensions.ZeroBytes;
            }

            if (x.HasArray)
            {
                return x.Array.Slice(x.ArrayOffset + x.ReaderIndex, length);
            }

            var bytes = new byte[length];
            x.GetBytes(x.ReaderIndex, bytes);
            return bytes;
        }
    }
}
