/*
 * Protobuf message contract that also reports its PacketType and a short text form.
 */
namespace DorraDor {
  public interface IPacket : Google.Protobuf.IMessage {
    PacketType Type { get; }

    string AsShortText();
  }
}
