/*
 * Declares the protobuf-net message contracts: login, hello, ping, acknowledgements, batches of
 * GPS records, and the request, acknowledgement, result and delivery messages for commands. Each
 * message has a ToString that builds a one-line text form of its fields. GpsData carries fixed
 * position fields plus an optional RawExtraData, which holds typed maps from string keys to
 * values. LEB128 converts between a uint and its variable-length unsigned byte encoding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;

namespace DorraDor
{
    [ProtoContract]
    public class PacketAuth
    {
        /// <summary>
        /// IsRequired makes protobuf-net write the member even when it holds its default value, not
        /// only when it differs from it.
        /// </summary>
        [ProtoMember(1, IsRequired = true)]
        public string login;

        [ProtoMember(2, IsRequired = true)]
        public string password;

        public override string ToString()
        {
            // The password text is never printed: a non-null password shows as *** and a null one
            // as an empty value.
            return string.Format("Auth login='{0}' password='{1}'", login, password != null ? "***" : null);
        }
    }

    [ProtoContract]
    public class PacketHello
    {
        [ProtoMember(1, IsRequired = true)]
        public string extensions;

        [ProtoMember(2, IsRequired = false)]
        public string name;

        public override string ToString()
        {
            return string.Format("Hello name='{0}' extensions='{1}'", name, extensions);
        }
    }

    /// <summary>
    /// This class has no members, so it serializes to an empty message body.
    /// </summary>
    [ProtoContract]
    public class PacketPing
    {
        public override string ToString()
        {
            return "Ping";
        }
    }

    [ProtoContract]
    public class PacketAck
    {
        [ProtoMember(1, IsRequired = true)]
        public bool code;

        [ProtoMember(2, IsRequired = false)]
        public string message;

        public override string ToString()
        {
            // A null or empty message leaves the message part out of the text.
            if (message == null || message == String.Empty)
                return string.Format("Ack code='{0}'", code);
            else
                return string.Format("Ack code='{0}' message='{1}'", code, message);
        }
    }

    [ProtoContract]
    public class PacketData
    {
        [ProtoMember(1, IsRequired = true)]
        public uint packetId;

        [ProtoMember(2, IsRequired = true)]
        public GpsData[] gpsData;

        public override string ToString()
        {
            // messageId is not serialized, so records that were just deserialized have 0 there.
            // IDs are listed only when the first record's messageId is nonzero, giving for example
            // "Data packetId='9' gpsData[3]='5,6,7'". Otherwise the list is shown as '...'.
            if (gpsData.Length != 0 && gpsData[0].messageId > 0)
                return string.Format("Data packetId='{0}' gpsData[{1}]='{2}'", packetId, gpsData.Length, string.Join(",", gpsData.Select(i => i.messageId)));
            else
                return string.Format("Data packetId='{0}' gpsData[{1}]='...'", packetId, gpsData.Length);
        }
    }

    [ProtoContract]
    public class PacketDataAck
    {
        [ProtoMember(1, IsRequired = true)]
        public uint packetId;

        [ProtoMember(2, IsRequired = true)]
        public bool code;

        [ProtoMember(3, IsRequired = false)]
        public string message;

        public override string ToString()
        {
            if (message == null || message == String.Empty)
                return string.Format("DataAck packetId='{0}' code='{1}'", packetId, code);
            else
                return string.Format("DataAck packetId='{0}' code='{1}' message='{2}'", packetId, code, message);
        }
    }

    [ProtoContract]
    public class PacketCmdReq
    {
        [ProtoMember(1, IsRequired = true)]
        public uint commandId;

        [ProtoMember(2, IsRequired = false)]
        public string deviceLogin;

        [ProtoMember(3, IsRequired = false)]
        public string name;

        [ProtoMember(4, IsRequired = false)]
        public byte[] content;

        public override string ToString()
        {
            // Each optional part is appended only when it is non-null. Binary content goes through
            // Utils.Bin2ASCII before it is printed.
            return String.Format("CmdReq commandId='{0}'", commandId) +
                (deviceLogin != null ? String.Format(" deviceLogin='{0}'", deviceLogin) : "") +
                (name != null ? String.Format(" name='{0}'", name) : "") +
                (content != null ? String.Format(" content='{0}'", Utils.Bin2ASCII(content)) : "");
        }
    }

    [ProtoContract]
    public class PacketCmdAck
    {
        [ProtoMember(1, IsRequired = true)]
        public uint commandId;

        [ProtoMember(2, IsRequired = true)]
        public bool code;

        [ProtoMember(3, IsRequired = false)]
        public string message;

        public override string ToString()
        {
            if (message == null || message == string.Empty)
                return string.Format("CmdAck commandId='{0}' code='{1}'", commandId, code);
            else
                return string.Format("CmdAck commandId='{0}' code='{1}' message='{2}'", commandId, code, message);
        }
    }

    [ProtoContract]
    public class PacketCmdRes
    {
        [ProtoMember(1, IsRequired = true)]
        public uint commandId;

        [ProtoMember(2, IsRequired = false)]
        public byte[] result;

        /// <summary>
        /// Because code is optional, a false value is the default and is not written. A reader that
        /// finds no code field sees false.
        /// </summary>
        [ProtoMember(3, IsRequired = false)]
        public bool code;

        [ProtoMember(4, IsRequired = false)]
        public string message;

        public override string ToString()
        {
            // code is printed every time. result and message appear only when they are non-null.
            return String.Format("CmdRes commandId='{0}'", commandId) +
                (result != null ? String.Format(" result='{0}'", Utils.Bin2ASCII(result)) : "") +
                string.Format(" code='{0}'", code) +
                (message != null ? String.Format(" message='{0}'", message) : "");
        }
    }

    [ProtoContract]
    public class PacketCmdDelivered
    {
        [ProtoMember(1, IsRequired = true)]
        public uint commandId;

        public override string ToString()
        {
            return String.Format("CmdDelivered commandId='{0}'", commandId);
        }
    }

    [ProtoContract]
    public class GpsData
    {
        /// <summary>
        /// messageId has no ProtoMember, so it never goes on the wire and is only set locally.
        /// </summary>
        public UInt64 messageId;
        [ProtoMember(1, IsRequired = true)] public string deviceLogin;
        /// <summary>
        /// The wire form is defined by the tag numbers, not by the order of fields in the source.
        /// Renumbering a tag breaks compatibility with peers that use the existing numbers.
        /// </summary>
        [ProtoMember(10, IsRequired = true)] public UInt32 logId;
        [ProtoMember(2, IsRequired = true)] public DateTime dateTime;
        [ProtoMember(3, IsRequired = true)] public Int32 latitude;
        [ProtoMember(4, IsRequired = true)] public Int32 longitude;
        [ProtoMember(5, IsRequired = false)] public Int32 altitude;
        [ProtoMember(6, IsRequired = false)] public Int32 speed;
        [ProtoMember(7, IsRequired = false)] public Int32 direction;
        [ProtoMember(8, IsRequired = false)] public Byte sattelitesCnt;
        [ProtoMember(9, IsRequired = false)] public byte[] extraData;
        [ProtoMember(11, IsRequired = false)] public RawExtraData rawExtraData;
    }

    [ProtoContract]
    public class RawExtraData
    {
        [ProtoMember(1, IsRequired = false)]
        public Dictionary<string, Int32> int32Type;

        [ProtoMember(2, IsRequired = false)]
        public Dictionary<string, Int64> int64Type;

        [ProtoMember(3, IsRequired = false)]
        public Dictionary<string, UInt32> uint32Type;

        [ProtoMember(4, IsRequired = false)]
        public Dictionary<string, UInt64> uint64Type;

        [ProtoMember(5, IsRequired = false)]
        public Dictionary<string, bool> boolType;

        [ProtoMember(6, IsRequired = false)]
        public Dictionary<string, double> doubleType;

        [ProtoMember(7, IsRequired = false)]
        public Dictionary<string, string> stringType;

        [ProtoMember(8, IsRequired = false)]
        public Dictionary<string, byte[]> bytesType;

        [ProtoMember(9, IsRequired = false)]
        public Dictionary<string, float> floatType;

        /// <summary>
        /// Creating every map up front lets callers add entries without checking for null.
        /// </summary>
        public RawExtraData()
        {
            int32Type = new Dictionary<string, int>();
            int64Type = new Dictionary<string, Int64>();
            uint32Type = new Dictionary<string, uint>();
            uint64Type = new Dictionary<string, UInt64>();
            boolType = new Dictionary<string, bool>();
            doubleType = new Dictionary<string, double>();
            stringType = new Dictionary<string, string>();
            bytesType = new Dictionary<string, byte[]>();
            floatType = new Dictionary<string, float>();
        }
    }

    /// <summary>
    /// Unsigned LEB128: each byte carries 7 bits, the least significant group comes first, and bit
    /// 0x80 means another byte follows.
    /// </summary>
    public class LEB128
    {
        byte[] data;
        /// <summary>
        /// This is the number of encoded bytes. After a decode, it is how many bytes were consumed
        /// from the input.
        /// </summary>
        public int Length { get { return data.Length; } }

        public LEB128(uint i)
        {
            // Zero needs an explicit single 0 byte, because the loop below would not run for it.
            if (i == 0)
                data = new byte[] { 0 };
            else
            {
                data = new byte[0];
                // Example: 300 & 0x7F = 0x2C, and since 300 >> 7 = 2 is nonzero the byte becomes
                // 0xAC. Next comes 0x02, for a result of AC 02. The largest uint takes 5 bytes.
                while (i != 0)
                {
                    Array.Resize(ref data, data.Length + 1);
                    data[data.Length - 1] = (byte)(i & 0x7F);
                    i = i >> 7;
                    if (i != 0)
                        data[data.Length - 1] |= 0x80;
                }
            }
        }

        public LEB128(byte[] data)
            : this(data, 0)
        {
        }

        /// <summary>
        /// Scans forward from offset to the first byte with its high bit clear and copies that run
        /// as the value. If no such byte exists before the end of the array, data[idx] throws
        /// IndexOutOfRangeException.
        /// </summary>
        public LEB128(byte[] data, int offset)
        {
            int idx = offset;
            while ((data[idx] & 0x80) == 0x80)
                idx++;
            int length = idx - offset + 1;

            this.data = new byte[length];
            Array.Copy(data, offset, this.data, 0, length);
        }

        /// <summary>
        /// Returns the internal array itself, so any change a caller makes to it changes this
        /// value.
        /// </summary>
        public byte[] ToBytes()
        {
            return data;
        }

        /// <summary>
        /// ORs in each byte's low 7 bits, shifted left by 7 times its position. For AC 02 this
        /// gives 0x2C | (0x02 &lt;&lt; 7) = 44 + 256 = 300.
        /// </summary>
        public uint ToUInt()
        {
            uint ret = 0;
            for (int idx = 0; idx < data.Length; idx++)
            {
                uint b = data[idx];
                b &= 0x7f;
                b <<= (7 * idx);
                ret |= b;
            }
            return ret;
        }
    }
}
