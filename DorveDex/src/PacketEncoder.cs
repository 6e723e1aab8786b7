/*
 * Writes outbound packets in the frame the decoder reads: one type byte, the payload length as a
 * varint32, then the protobuf payload. Data packets are Deflate-compressed first when
 * DeflateCompression is among the connection's negotiated extensions, and in that case the length
 * counts compressed bytes.
 */
using DorraDor;
using DorraDor.Packet;
using log4net;
using DotNetty.Buffers;
using DotNetty.Codecs;
using DotNetty.Transport.Channels;
using Google.Protobuf;
using System;
using System.IO;
using System.IO.Compression;
using Extension = DorraDor.Extension;

namespace DorveDex
{
    public class PacketEncoder : MessageToByteEncoder<IPacket>
    {
        private readonly ILog log;

        public PacketEncoder(ILog log)
        {
            this.log = log;
        }

        protected override void Encode(IChannelHandlerContext context, IPacket message, IByteBuffer output)
        {
            if (Configuration.DBRALogging || (message.Type != PacketType.DbOpen && message.Type != PacketType.DbData && message.Type != PacketType.DbClose))
            {
                log.DebugFormat("Отправлено: {0}", message.AsShortText());
            }

            int packetSize;
            int rawVarint32PacketSize;
            // Пакет Data
            if (message.Type == PacketType.Data && (context.Channel.Pipeline.Get<MainLogicHandler>().worker.extension & Extension.DeflateCompression) == Extension.DeflateCompression)
            {
                using (Stream stream = new MemoryStream())
                {
                    byte[] messageBytes = message.ToByteArray();

                    // leaveOpen true keeps the MemoryStream usable after the DeflateStream is
                    // disposed, and disposing the DeflateStream first flushes the last compressed
                    // block.
                    using (var compressionStream = new DeflateStream(stream, CompressionLevel.Optimal, true))
                    {
                        compressionStream.Write(messageBytes, 0, messageBytes.Length);
                    }
                    stream.Seek(0, SeekOrigin.Begin);

                    if (messageBytes.Length > 0)
                    {
                        // Logs the compressed size as a percentage of the original, so 1000 bytes
                        // compressed to 250 logs 25%; an empty message skips this and avoids
                        // dividing by zero.
                        log.DebugFormat("Compression ratio {0}%", stream.Length * 100 / messageBytes.Length);
                    }

                    byte[] messageCompressedBytes = new byte[stream.Length];
                    stream.Read(messageCompressedBytes, 0, (int)stream.Length);
                    packetSize = (int)stream.Length;
                    rawVarint32PacketSize = ComputeRawVarint32Size(packetSize);

                    // Reserves room for the whole frame; for example, a 300-byte payload needs 1 +
                    // 2 + 300 = 303 bytes.
                    output.EnsureWritable(1 + rawVarint32PacketSize + packetSize);
                    output.WriteByte((int)message.Type);
                    WriteRawVarint32(output, packetSize);
                    output.WriteBytes(messageCompressedBytes);
                }
            }
            // Другие пакеты
            else
            {
                packetSize = message.CalculateSize();
                rawVarint32PacketSize = ComputeRawVarint32Size(packetSize);

                output.EnsureWritable(1 + rawVarint32PacketSize + packetSize);
                output.WriteByte((int)message.Type);
                WriteRawVarint32(output, packetSize);
                output.WriteBytes(message.ToByteArray());
            }
        }

        /// <summary>
        /// Writes seven bits per byte, lowest first, setting the high bit on all but the last, so
        /// 300 becomes 0xAC 0x02. The value must not be negative, because &gt;&gt;= shifts in sign
        /// bits and the loop would never reach a single byte; Encode calls ComputeRawVarint32Size
        /// first, which rejects negatives.
        /// </summary>
        internal static void WriteRawVarint32(IByteBuffer output, int value)
        {
            while (true)
            {
                if ((value & ~0x7F) == 0)
                {
                    output.WriteByte(value);
                    return;
                }
                else
                {
                    output.WriteByte((value & 0x7F) | 0x80);
                    value >>= 7;
                }
            }
        }

        ///<summary>
        /// Compute the number of bytes that would be needed to encode a varint.
        ///</summary>
        public static int ComputeRawVarint32Size(int value)
        {
            // Each test asks whether any bit above the first 7, 14, 21 or 28 is set; sizes of 2^28
            // or more, and negative sizes, throw CodecException, which matches the decoder's
            // four-byte limit.
            if ((value & (0xffffffff << 7)) == 0)
            {
                return 1;
            }
            if ((value & (0xffffffff << 14)) == 0)
            {
                return 2;
            }
            if ((value & (0xffffffff << 21)) == 0)
            {
                return 3;
            }
            if ((value & (0xffffffff << 28)) == 0)
            {
                return 4;
            }

            throw new CodecException("Packet size's too big");
        }
    }
}
