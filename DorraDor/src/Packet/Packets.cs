/*
 * Gives every packet class its PacketType tag and a one-line summary for logs. The tag is the
 * first byte of each frame: Server.Send writes it in front of the protobuf body, and Server.Read
 * uses it to pick the parser. So each class must return its own PacketType, and no two classes may
 * share one. AsShortText is printed for every packet sent or received. It shows ids, codes and
 * messages, masks the password, and gives only counts or lengths for bulky payloads.
 */
using System.Linq;

namespace DorraDor.Packet
{
    public sealed partial class Hello : IPacket
    {
        public PacketType Type => PacketType.Hello;

        public string AsShortText()
        {
            return string.Format("Hello name='{0}' extensions='{1}'", Name, Extensions);
        }
    }

    public sealed partial class Auth : IPacket
    {
        public PacketType Type => PacketType.Auth;

        public string AsShortText()
        {
            // A non-empty password shows as *** and an empty one as password='', because
            // string.Format prints a null argument as nothing. The real password never reaches the
            // log.
            return string.Format("Auth login='{0}' password='{1}'", Login, Password != "" ? "***" : null);
        }
    }

    public sealed partial class Data : IPacket
    {
        public PacketType Type => PacketType.Data;

        public string AsShortText()
        {
            // Only the first point is checked. When its LogId is above zero, every point's LogId
            // is listed; otherwise only the count is shown. Example: packet 12 with LogIds 5, 6, 7
            // gives "Data packetId='12' gpsData[3]='5,6,7'". The Count check keeps an empty
            // GpsData from being indexed and sends it to the else branch as gpsData[0].
            if (GpsData.Count != 0 && GpsData[0].LogId > 0)
                return string.Format("Data packetId='{0}' gpsData[{1}]='{2}'", PacketId, GpsData.Count, string.Join(",", GpsData.Select(i => i.LogId)));
            else
                return string.Format("Data packetId='{0}' gpsData[{1}]='...'", PacketId, GpsData.Count);
        }
    }

    public sealed partial class DataAck : IPacket
    {
        public PacketType Type => PacketType.DataAck;

        public string AsShortText()
        {
            // The message part is left out when Message is empty, as in CmdAck, DbClose and Ack. A
            // plain success then reads as just the id and code.
            if (Message == "")
                return string.Format("DataAck packetId='{0}' code='{1}'", PacketId, Code);
            else
                return string.Format("DataAck packetId='{0}' code='{1}' message='{2}'", PacketId, Code, Message);
        }
    }

    public sealed partial class CmdReq : IPacket
    {
        public PacketType Type => PacketType.CmdReq;

        public string AsShortText()
        {
            // Each optional part is appended only when non-empty, so a bare request prints only
            // its commandId. Binary Content goes through Utils.Bin2ASCII, and DeviceId is printed
            // under the label deviceLogin.
            return string.Format("CmdReq commandId='{0}'", CommandId) +
                (DeviceId != "" ? string.Format(" deviceLogin='{0}'", DeviceId) : "") +
                (Name != "" ? string.Format(" name='{0}'", Name) : "") +
                (!Content.IsEmpty ? string.Format(" content='{0}'", Utils.Bin2ASCII(Content.ToByteArray())) : "");
        }
    }

    public sealed partial class CmdDelivered : IPacket
    {
        public PacketType Type => PacketType.CmdDelivered;

        public string AsShortText()
        {
            return string.Format("CmdDelivered commandId='{0}'", CommandId);
        }
    }

    public sealed partial class CmdRes : IPacket
    {
        public PacketType Type => PacketType.CmdRes;

        public string AsShortText()
        {
            // Unlike the optional result and message, the code is always printed, whether it is
            // true or false.
            return string.Format("CmdRes commandId='{0}'", CommandId) +
                (!Result.IsEmpty ? string.Format(" result='{0}'", Utils.Bin2ASCII(Result.ToByteArray())) : "") +
                string.Format(" code='{0}'", Code) +
                (Message != "" ? string.Format(" message='{0}'", Message) : "");
        }
    }

    public sealed partial class CmdAck : IPacket
    {
        public PacketType Type => PacketType.CmdAck;

        public string AsShortText()
        {
            if (Message == "")
                return string.Format("CmdAck commandId='{0}' code='{1}'", CommandId, Code);
            else
                return string.Format("CmdAck commandId='{0}' code='{1}' message='{2}'", CommandId, Code, Message);
        }
    }

    public sealed partial class DbOpen : IPacket
    {
        public PacketType Type => PacketType.DbOpen;

        public string AsShortText()
        {
            return string.Format("DbOpen channelId='{0}'", ChannelId);
        }
    }

    public sealed partial class DbData : IPacket
    {
        public PacketType Type => PacketType.DbData;

        public string AsShortText()
        {
            // Only the payload length is logged, never the relayed bytes themselves.
            return string.Format("DbData channelId='{0}' data[{1}]", ChannelId, Data.Length);
        }
    }

    public sealed partial class DbClose : IPacket
    {
        public PacketType Type => PacketType.DbClose;

        public string AsShortText()
        {
            if (Message == "")
                return string.Format("DbClose channelId='{0}' code='{1}'", ChannelId, Code);
            else
                return string.Format("DbClose channelId='{0}' code='{1}' message='{2}'", ChannelId, Code, Message);
        }
    }

    public sealed partial class Ack : IPacket
    {
        public PacketType Type => PacketType.Ack;

        public string AsShortText()
        {
            if (Message == "")
                return string.Format("Ack code='{0}'", Code);
            else
                return string.Format("Ack code='{0}' message='{1}'", Code, Message);
        }
    }

    public sealed partial class Ping : IPacket
    {
        public PacketType Type => PacketType.Ping;

        public string AsShortText()
        {
            // Ping has no fields, so its summary is the bare type name.
            return "Ping";
        }
    }
}
