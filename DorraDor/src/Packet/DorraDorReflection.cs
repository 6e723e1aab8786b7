/*
 * Builds the protobuf FileDescriptor for the DorraDor packet messages and binds each message in it
 * to a CLR class and that class's parser. The static constructor decodes an embedded base64
 * descriptor. It then passes the bytes, with a nested tree of GeneratedClrTypeInfo entries, to
 * FileDescriptor.FromGeneratedCode. The CLR runs that constructor before the Descriptor property
 * is first read, so callers always see the finished descriptor. The thirteen top-level entries
 * have the same names as the thirteen PacketType members.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace DorraDor.Packet {

  /// <summary>Holder for reflection information generated from Protos/DorraDor.proto</summary>
  public static partial class DorraDorReflection {
    #region Descriptor
    /// <summary>
    /// Set once by the static constructor. If that constructor throws, the field is never read,
    /// because every later touch of the class raises TypeInitializationException instead.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The getter needs no lazy check or lock: the CLR runs the static constructor exactly once,
    /// across all threads, before this getter can return.
    /// </summary>
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    #endregion

    #region Static constructor
    /// <summary>
    /// All of the descriptor setup happens here, so any failure in decoding or linking surfaces at
    /// the first use of the class, not at a later message operation.
    /// </summary>
    static DorraDorReflection() {
      // The pieces are joined into one base64 text before decoding, so splitting them differently
      // leaves the bytes unchanged. Malformed base64 makes Convert.FromBase64String throw
      // FormatException, which the CLR wraps in TypeInitializationException. Changing any piece by
      // hand changes the decoded descriptor, and the descriptor must stay consistent with the type
      // tree passed below.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "Chtwcm90b3MvQmxhY2tNZXNhUHJvdG8ucHJvdG8iKQoFSGVsbG8SEgoKZXh0",
            "ZW5zaW9ucxgBIAEoCRIMCgRuYW1lGAIgASgJIqwBCgRBdXRoEg0KBWxvZ2lu",
            "GAEgASgJEhAKCHBhc3N3b3JkGAIgASgJEhQKAmRiGAMgASgLMgguQXV0aC5E",
            "QhptCgJEQhIbCgR0eXBlGAEgASgOMg0uQXV0aC5EQi5UeXBlEgwKBG5hbWUY",
            "AiABKAkSDAoEdXNlchgDIAEoCRIQCghwYXNzd29yZBgEIAEoCSIcCgRUeXBl",
            "EgkKBU15U1FMEAASCQoFTVNTUUwQASLHCgoERGF0YRIRCglwYWNrZXRfaWQY",
            "ASABKA0SHwoIZ3BzX2RhdGEYAiADKAsyDS5EYXRhLkdwc0RhdGEaigoKB0dw",
            "c0RhdGESEQoJZGV2aWNlX2lkGAEgASgJEg4KBmxvZ19pZBgKIAEoDRIMCgRk",
            "YXRlGAIgASgGEhAKCGxhdGl0dWRlGAMgASgFEhEKCWxvbmdpdHVkZRgEIAEo",
            "BRIQCghhbHRpdHVkZRgFIAEoBRINCgVzcGVlZBgGIAEoDRIRCglkaXJlY3Rp",
            "b24YByABKAUSFAoMYWNjZWxlcmF0aW9uGAwgASgFEhYKDnNhdHRlbGl0ZXNf",
            "Y250GAggASgNEhIKCmV4dHJhX2RhdGEYCSABKAwSMgoOcmF3X2V4dHJhX2Rh",
            "dGEYCyABKAsyGi5EYXRhLkdwc0RhdGEuUmF3RXh0cmFEYXRhGv4HCgxSYXdF",
            "eHRyYURhdGESPgoKaW50MzJfdHlwZRgBIAMoCzIqLkRhdGEuR3BzRGF0YS5S",
            "YXdFeHRyYURhdGEuRGljdGlvbmFyeUludDMyEj4KCmludDY0X3R5cGUYAiAD",
            "KAsyKi5EYXRhLkdwc0RhdGEuUmF3RXh0cmFEYXRhLkRpY3Rpb25hcnlJbnQ2",
            "NBJACgt1aW50MzJfdHlwZRgDIAMoCzIrLkRhdGEuR3BzRGF0YS5SYXdFeHRy",
            "YURhdGEuRGljdGlvbmFyeVVJbnQzMhJACgt1aW50NjRfdHlwZRgEIAMoCzIr",
            "LkRhdGEuR3BzRGF0YS5SYXdFeHRyYURhdGEuRGljdGlvbmFyeVVJbnQ2NBI8",
            "Cglib29sX3R5cGUYBSADKAsyKS5EYXRhLkdwc0RhdGEuUmF3RXh0cmFEYXRh",
            "LkRpY3Rpb25hcnlCb29sEkAKC2RvdWJsZV90eXBlGAYgAygLMisuRGF0YS5H",
            "cHNEYXRhLlJhd0V4dHJhRGF0YS5EaWN0aW9uYXJ5RG91YmxlEkAKC3N0cmlu",
            "Z190eXBlGAcgAygLMisuRGF0YS5HcHNEYXRhLlJhd0V4dHJhRGF0YS5EaWN0",
            "aW9uYXJ5U3RyaW5nEj4KCmJ5dGVzX3R5cGUYCCADKAsyKi5EYXRhLkdwc0Rh",
            "dGEuUmF3RXh0cmFEYXRhLkRpY3Rpb25hcnlCeXRlcxI+CgpmbG9hdF90eXBl",
            "GAkgAygLMiouRGF0YS5HcHNEYXRhLlJhd0V4dHJhRGF0YS5EaWN0aW9uYXJ5",
            "RmxvYXQaLQoPRGljdGlvbmFyeUludDMyEgsKA2tleRgBIAEoCRINCgV2YWx1",
            "ZRgCIAEoBRotCg9EaWN0aW9uYXJ5SW50NjQSCwoDa2V5GAEgASgJEg0KBXZh",
            "bHVlGAIgASgDGi4KEERpY3Rpb25hcnlVSW50MzISCwoDa2V5GAEgASgJEg0K",
            "BXZhbHVlGAIgASgNGi4KEERpY3Rpb25hcnlVSW50NjQSCwoDa2V5GAEgASgJ",
            "Eg0KBXZhbHVlGAIgASgEGiwKDkRpY3Rpb25hcnlCb29sEgsKA2tleRgBIAEo",
            "CRINCgV2YWx1ZRgCIAEoCBouChBEaWN0aW9uYXJ5RG91YmxlEgsKA2tleRgB",
            "IAEoCRINCgV2YWx1ZRgCIAEoARouChBEaWN0aW9uYXJ5U3RyaW5nEgsKA2tl",
            "eRgBIAEoCRINCgV2YWx1ZRgCIAEoCRotCg9EaWN0aW9uYXJ5Qnl0ZXMSCwoD",
            "a2V5GAEgASgJEg0KBXZhbHVlGAIgASgMGi0KD0RpY3Rpb25hcnlGbG9hdBIL",
            "CgNrZXkYASABKAkSDQoFdmFsdWUYAiABKAIiOwoHRGF0YUFjaxIRCglwYWNr",
            "ZXRfaWQYASABKA0SDAoEY29kZRgCIAEoCBIPCgdtZXNzYWdlGAMgASgJIk4K",
            "BkNtZFJlcRISCgpjb21tYW5kX2lkGAEgASgNEhEKCWRldmljZV9pZBgCIAEo",
            "CRIMCgRuYW1lGAMgASgJEg8KB2NvbnRlbnQYBCABKAwiIgoMQ21kRGVsaXZl",
            "cmVkEhIKCmNvbW1hbmRfaWQYASABKA0iSwoGQ21kUmVzEhIKCmNvbW1hbmRf",
            "aWQYASABKA0SDgoGcmVzdWx0GAIgASgMEgwKBGNvZGUYAyABKAgSDwoHbWVz",
            "c2FnZRgEIAEoCSI7CgZDbWRBY2sSEgoKY29tbWFuZF9pZBgBIAEoDRIMCgRj",
            "b2RlGAIgASgIEg8KB21lc3NhZ2UYAyABKAkiHAoGRGJPcGVuEhIKCmNoYW5u",
            "ZWxfaWQYASABKA0iKgoGRGJEYXRhEhIKCmNoYW5uZWxfaWQYASABKA0SDAoE",
            "ZGF0YRgCIAEoDCI8CgdEYkNsb3NlEhIKCmNoYW5uZWxfaWQYASABKA0SDAoE",
            "Y29kZRgCIAEoCBIPCgdtZXNzYWdlGAMgASgJIiQKA0FjaxIMCgRjb2RlGAEg",
            "ASgIEg8KB21lc3NhZ2UYAiABKAkiBgoEUGluZ0IYqgIVQmxhY2tNZXNhUHJv",
            "dG8uUGFja2V0YgZwcm90bzM="));
      // The empty FileDescriptor array means the descriptor depends on no other proto files. The
      // outer GeneratedClrTypeInfo takes null for file-level enums and extensions, then one entry
      // per top-level message. Those entries must follow the order in which the descriptor
      // declares its messages. Each entry gives, in order: the CLR type, its parser, property
      // names in field order, oneof names, nested enum types, extensions, and nested message
      // entries.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::DorraDor.Packet.Hello), global::DorraDor.Packet.Hello.Parser, new[]{ "Extensions", "Name" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DorraDor.Packet.Auth), global::DorraDor.Packet.Auth.Parser, new[]{ "Login", "Password", "Db" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { new pbr::GeneratedClrTypeInfo(typeof(global::DorraDor.Packet.Auth.Types.DB), global::DorraDor.Packet.Auth.Types.DB.Parser, new[]{ "Type", "Name", "User", "Password" }, null, new[]{ typeof(global::DorraDor.Packet.Auth.Types.DB.Types.Type) }, null, null)}),
            new pbr::GeneratedClrTypeInfo(typeof(global::DorraDor.Packet.Data), global::DorraDor.Packet.Data.Parser, new[]{ "PacketId", "GpsData" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { new pbr::GeneratedClrTypeInfo(typeof(global::DorraDor.Packet.Data.Types.GpsData), global::DorraDor.Packet.Data.Types.GpsData.Parser, new[]{ "DeviceId", "LogId", "Date", "Latitude", "Longitude", "Altitude", "Speed", "Direction", "Acceleration", "SattelitesCnt", "ExtraData", "RawExtraData" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { new pbr::GeneratedClrTypeInfo(typeof(global::DorraDor.Packet.Data.Types.GpsData.Types.RawExtraData), global::DorraDor.Packet.Data.Types.GpsData.Types.RawExtraData.Parser, new[]{ "Int32Type", "Int64Type", "Uint32Type", "Uint64Type", "BoolType", "DoubleType", "StringType", "BytesType", "FloatType" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { new pbr::GeneratedClrTypeInfo(typeof(global::DorraDor.Packet.Data.Types.GpsData.Types.RawExtraData.Types.DictionaryInt32), global::DorraDor.Packet.Data.Types.GpsData.Types.RawExtraData.Types.DictionaryInt32.Parser, new[]{ "Key", "Value" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DorraDor.Packet.Data.Types.GpsData.Types.RawExtraData.Types.DictionaryInt64), global::DorraDor.Packet.Data.Types.GpsData.Types.RawExtraData.Types.DictionaryInt64.Parser, new[]{ "Key", "Value" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DorraDor.Packet.Data.Types.GpsData.Types.RawExtraData.Types.DictionaryUInt32), global::DorraDor.Packet.Data.Types.GpsData.Types.RawExtraData.Types.DictionaryUInt32.Parser, new[]{ "Key", "Value" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DorraDor.Packet.Data.Types.GpsData.Types.RawExtraData.Types.DictionaryUInt64), global::DorraDor.Packet.Data.Types.GpsData.Types.RawExtraData.Types.DictionaryUInt64.Parser, new[]{ "Key", "Value" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DorraDor.Packet.Data.Types.GpsData.Types.RawExtraData.Types.DictionaryBool), global::DorraDor.Packet.Data.Types.GpsData.Types.RawExtraData.Types.DictionaryBool.Parser, new[]{ "Key", "Value" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DorraDor.Packet.Data.Types.GpsData.Types.RawExtraData.Types.DictionaryDouble), global::DorraDor.Packet.Data.Types.GpsData.Types.RawExtraData.Types.DictionaryDouble.Parser, new[]{ "Key", "Value" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DorraDor.Packet.Data.Types.GpsData.Types.RawExtraData.Types.DictionaryString), global::DorraDor.Packet.Data.Types.GpsData.Types.RawExtraData.Types.DictionaryString.Parser, new[]{ "Key", "Value" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DorraDor.Packet.Data.Types.GpsData.Types.RawExtraData.Types.DictionaryBytes), global::DorraDor.Packet.Data.Types.GpsData.Types.RawExtraData.Types.DictionaryBytes.Parser, new[]{ "Key", "Value" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DorraDor.Packet.Data.Types.GpsData.Types.RawExtraData.Types.DictionaryFloat), global::DorraDor.Packet.Data.Types.GpsData.Types.RawExtraData.Types.DictionaryFloat.Parser, new[]{ "Key", "Value" }, null, null, null, null)})})}),
            new pbr::GeneratedClrTypeInfo(typeof(global::DorraDor.Packet.DataAck), global::DorraDor.Packet.DataAck.Parser, new[]{ "PacketId", "Code", "Message" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DorraDor.Packet.CmdReq), global::DorraDor.Packet.CmdReq.Parser, new[]{ "CommandId", "DeviceId", "Name", "Content" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DorraDor.Packet.CmdDelivered), global::DorraDor.Packet.CmdDelivered.Parser, new[]{ "CommandId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DorraDor.Packet.CmdRes), global::DorraDor.Packet.CmdRes.Parser, new[]{ "CommandId", "Result", "Code", "Message" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DorraDor.Packet.CmdAck), global::DorraDor.Packet.CmdAck.Parser, new[]{ "CommandId", "Code", "Message" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DorraDor.Packet.DbOpen), global::DorraDor.Packet.DbOpen.Parser, new[]{ "ChannelId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DorraDor.Packet.DbData), global::DorraDor.Packet.DbData.Parser, new[]{ "ChannelId", "Data" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DorraDor.Packet.DbClose), global::DorraDor.Packet.DbClose.Parser, new[]{ "ChannelId", "Code", "Message" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DorraDor.Packet.Ack), global::DorraDor.Packet.Ack.Parser, new[]{ "Code", "Message" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DorraDor.Packet.Ping), global::DorraDor.Packet.Ping.Parser, null, null, null, null, null)
          }));
    }
    #endregion

  }
}

#endregion Designer generated code
