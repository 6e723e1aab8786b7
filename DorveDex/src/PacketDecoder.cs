/*
 * Turns inbound bytes into packet objects. A frame is one type byte, then a varint32 payload
 * length of at most four bytes, then the payload. Decode marks the reader index first and rewinds
 * to it whenever the length or the payload is not fully buffered, so the same frame is tried again
 * when more bytes arrive. The payload is parsed with the protobuf parser for its type; Data is
 * first inflated with Deflate when the connection's negotiated extensions in MainLogicHandler
 * include DeflateCompression.
 */
using DorraDor;
using DorraDor.Packet;
using log4net;
using DotNetty.Buffers;
using DotNetty.Codecs;
using DotNetty.Transport.Channels;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace DorveDex
{
    public class PacketDecoder : ByteToMessageDecoder
    {
        // Распакованный пакет не больше того, что вмещает кадр (4 байта varint)
        private const int MaxPacketSize = (1 << 28) - 1;

        private readonly ILog log;

        public PacketDecoder(ILog log)
        {
            this.log = log;
        }

        protected override void Decode(IChannelHandlerContext context, IByteBuffer input, List<object> output)
        {
            // This mark is where ResetReaderIndex returns below, so the type byte and length are
            // read again on the next try.
            input.MarkReaderIndex();

            // Проверяем наличие хотя бы одного байта
            if (!input.IsReadable())
            {
                return;
            }

            // Читаем тип пакета, размер возможного пакета
            PacketType packetType = (PacketType)input.ReadByte();
            // A value of -1 means the length varint was cut off; it is not a real size.
            int packetSize = ReadRawVarint32(input);
            // Проверка наличия полного пакета
            if (packetSize < 0)
            {
                input.ResetReaderIndex();
                return;
            }
            // Example: the length says 300 but only 200 payload bytes are buffered, so the reader
            // rewinds and waits.
            if (input.ReadableBytes < packetSize)
            {
                input.ResetReaderIndex();
                return;
            }

            // Читаем пакет и направляем его  дальше
            IPacket packet;
            byte[] packetContentBytes = new byte[packetSize];
            input.ReadBytes(packetContentBytes, 0, packetSize);
            switch (packetType)
            {
                // Hello
                case PacketType.Hello:
                    packet = Hello.Parser.ParseFrom(packetContentBytes);
                    break;

                // Auth
                case PacketType.Auth:
                    packet = Auth.Parser.ParseFrom(packetContentBytes);
                    break;

                // Data
                case PacketType.Data:
                    // The handler lookup needs MainLogicHandler in the same pipeline; compression
                    // state comes from worker.extension as set during the Hello exchange.
                    if ((context.Channel.Pipeline.Get<MainLogicHandler>().worker.extension & Extension.DeflateCompression) == Extension.DeflateCompression)
                    {
                        using (Stream compressedStream = new MemoryStream())
                        {
                            using (Stream stream = new MemoryStream())
                            {
                                using (var decompressionStream = new DeflateStream(compressedStream, CompressionMode.Decompress))
                                {
                                    // The compressed bytes are written to the backing stream and
                                    // rewound before the inflater reads from it.
                                    compressedStream.Write(packetContentBytes, 0, packetContentBytes.Length);
                                    compressedStream.Seek(0, SeekOrigin.Begin);

                                    byte[] buffer = new byte[81920];
                                    int read;
                                    while ((read = decompressionStream.Read(buffer, 0, buffer.Length)) > 0)
                                    {
                                        // Inflated output is capped at MaxPacketSize, the same
                                        // limit as a frame, so a small compressed payload cannot
                                        // expand past it; going over throws TooLongFrameException.
                                        if (stream.Length + read > MaxPacketSize)
                                        {
                                            throw new TooLongFrameException("Packet size's too big");
                                        }
                                        stream.Write(buffer, 0, read);
                                    }
                                    stream.Seek(0, SeekOrigin.Begin);

                                    packet = Data.Parser.ParseFrom(stream);
                                }
                            }
                        }
                    }
                    else
                    {
                        packet = Data.Parser.ParseFrom(packetContentBytes);
                    }
                    break;

                // DataAck
                case PacketType.DataAck:
                    packet = DataAck.Parser.ParseFrom(packetContentBytes);
                    break;

                // CmdReq
                case PacketType.CmdReq:
                    packet = CmdReq.Parser.ParseFrom(packetContentBytes);
                    break;

                // CmdDelivered
                case PacketType.CmdDelivered:
                    packet = CmdDelivered.Parser.ParseFrom(packetContentBytes);
                    break;

                // CmdRes
                case PacketType.CmdRes:
                    packet = CmdRes.Parser.ParseFrom(packetContentBytes);
                    break;

                // CmdAck
                case PacketType.CmdAck:
                    packet = CmdAck.Parser.ParseFrom(packetContentBytes);
                    break;

                // DbOpen
                case PacketType.DbOpen:
                    packet = DbOpen.Parser.ParseFrom(packetContentBytes);
                    break;

                // DbData
                case PacketType.DbData:
                    packet = DbData.Parser.ParseFrom(packetContentBytes);
                    break;

                // DbClose
                case PacketType.DbClose:
                    packet = DbClose.Parser.ParseFrom(packetContentBytes);
                    break;

                // Ack
                case PacketType.Ack:
                    packet = Ack.Parser.ParseFrom(packetContentBytes);
                    break;

                // Ping
                case PacketType.Ping:
                    packet = Ping.Parser.ParseFrom(packetContentBytes);
                    break;

                default:
                    // An unknown type byte throws after the frame's bytes have already been
                    // consumed.
                    throw new CodecException("Unknown packet type");
            }
            output.Add(packet);

            // DbOpen, DbData and DbClose are logged only when Configuration.DBRALogging is on.
            if (Configuration.DBRALogging || (packetType != PacketType.DbOpen && packetType != PacketType.DbData && packetType != PacketType.DbClose))
            {
                log.DebugFormat("Получено: {0}", packet.AsShortText());
            }
        }

        /// <summary>
        /// Reads a base-128 varint of up to four bytes, lowest seven bits first, with the high bit
        /// as the continuation flag. It returns -1 when the bytes run out mid-value and throws
        /// CorruptedFrameException if the fourth byte still has its continuation bit, so the
        /// largest length is 2^28-1. Example: 0xAC 0x02 gives 0x2C | (0x02 &lt;&lt; 7) = 44 + 256 =
        /// 300.
        /// </summary>
        private static int ReadRawVarint32(IByteBuffer buffer)
        {
            if (!buffer.IsReadable())
            {
                return -1;
            }

            byte tmp = buffer.ReadByte();
            if (tmp < 128)
            {
                return tmp;
            }
            int result = tmp & 0x7f;

            if (!buffer.IsReadable())
            {
                return -1;
            }

            if ((tmp = buffer.ReadByte()) < 128)
            {
                result |= tmp << 7;
            }
            else
            {
                result |= (tmp & 0x7f) << 7;

                if (!buffer.IsReadable())
                {
                    return -1;
                }

                if ((tmp = buffer.ReadByte()) < 128)
                {
                    result |= tmp << 14;
                }
                else
                {
                    result |= (tmp & 0x7f) << 14;

                    if (!buffer.IsReadable())
                    {
                        return -1;
                    }

                    if ((tmp = buffer.ReadByte()) < 128)
                    {
                        result |= tmp << 21;
                    }
                    else
                    {
                        throw new CorruptedFrameException("Malformed varint");
                    }
                }
            }
            return result;
        }
    }
}
