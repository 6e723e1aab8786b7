/*
 * Byte codes for packet kinds; the high hex digit groups related kinds, e.g. Cmd packets at
 * 0x40–0x43.
 */
namespace DorraDor {
  public enum PacketType : byte {
    Hello = 0x00,
    Auth = 0x10,
    Data = 0x20,
    DataAck = 0x30,
    CmdReq = 0x40,
    CmdDelivered = 0x41,
    CmdRes = 0x42,
    CmdAck = 0x43,
    DbOpen = 0x50,
    DbData = 0x51,
    DbClose = 0x52,
    Ack = 0xF0,
    Ping = 0xF1,
  }
}
