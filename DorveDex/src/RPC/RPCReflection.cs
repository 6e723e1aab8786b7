#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace DorveDex.RPC {

  /// <summary>Holder for reflection information generated from protos/RPC.proto</summary>
  public static class RPCReflection {
    #region Descriptor
    /// <summary>
    /// Assigned only in the static constructor, so it is set by the time any static member of the
    /// class can be reached.
    /// </summary>
    private static pbr::FileDescriptor descriptor;
    /// <summary>
    /// Reading this property triggers the static constructor first, so callers get the built
    /// descriptor and never the field's default null.
    /// </summary>
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    
    /// <summary>
    /// The runtime runs this once per application domain, before the first access to the class. If
    /// it throws, the runtime raises TypeInitializationException, and every later access to the
    /// class fails the same way.
    /// </summary>
    static RPCReflection() {
      // string.Concat joins the pieces into one Base64 string before decoding. Malformed Base64
      // makes FromBase64String throw FormatException inside the static constructor.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChBwcm90b3MvUlBDLnByb3RvIoIBChJHZXREZXNjcmlwdGlvbnNSZXMSNQoM",
            "ZGVzY3JpcHRpb25zGAEgAygLMh8uR2V0RGVzY3JpcHRpb25zUmVzLkRlc2Ny",
            "aXB0aW9uGjUKC0Rlc2NyaXB0aW9uEhEKCWRldmljZV9pZBgBIAEoCRITCgtk",
            "ZXNjcmlwdGlvbhgCIAEoCSKtAQoVR2V0RGVzY3JpcHRpb25zUGFyYW1zEi4K",
            "BXBhcnRzGAEgAygOMh8uR2V0RGVzY3JpcHRpb25zUGFyYW1zLlBhcnRUeXBl",
            "ImQKCFBhcnRUeXBlEggKBE5vbmUQABIJCgVCcmFuZBABEgkKBU1vZGVsEAIS",
            "FQoRUmVnaXN0cmF0aW9uUGxhdGUQAxIOCgpEcml2ZXJOYW1lEAQSEQoNRHJp",
            "dmVyU3VybmFtZRAFIrIBCgxHZXRHcm91cHNSZXMSIwoGZ3JvdXBzGAEgAygL",
            "MhMuR2V0R3JvdXBzUmVzLkdyb3VwEiUKB2RldmljZXMYAiADKAsyFC5HZXRH",
            "cm91cHNSZXMuRGV2aWNlGicKBUdyb3VwEhAKCGdyb3VwX2lkGAEgASgNEgwK",
            "BG5hbWUYAiABKAkaLQoGRGV2aWNlEhEKCWRldmljZV9pZBgBIAEoCRIQCghn",
            "cm91cF9pZBgCIAEoDSLwAgoLR2V0Wm9uZXNSZXMSKgoPaW1wcmVjaXNlX3pv",
            "bmVzGAEgAygLMhEuR2V0Wm9uZXNSZXMuWm9uZRIgCgV6b25lcxgDIAMoCzIR",
            "LkdldFpvbmVzUmVzLlpvbmUSLAoLem9uZXNfZ3JvdXAYAiADKAsyFy5HZXRa",
            "b25lc1Jlcy5ab25lc0dyb3VwGoEBCgRab25lEg8KB3pvbmVfaWQYASABKA0S",
            "FgoOem9uZXNfZ3JvdXBfaWQYBiABKA0SDAoEbmFtZRgCIAEoCRINCgVjb2xv",
            "chgDIAEoCRIMCgRhcmVhGAQgASgBEiUKCHZlcnRpY2VzGAUgAygLMhMuR2V0",
            "Wm9uZXNSZXMuVmVydGV4Gi0KBlZlcnRleBIQCghsYXRpdHVkZRgBIAEoBRIR",
            "Cglsb25naXR1ZGUYAiABKAUaMgoKWm9uZXNHcm91cBIWCg56b25lc19ncm91",
            "cF9pZBgBIAEoDRIMCgRuYW1lGAIgASgJIrgCCg1HZXRTZW5zb3JzUmVzEiYK",
            "B3NlbnNvcnMYASADKAsyFS5HZXRTZW5zb3JzUmVzLlNlbnNvchrQAQoGU2Vu",
            "c29yEhEKCWRldmljZV9pZBgBIAEoCRIMCgRuYW1lGAIgASgJEgwKBHR5cGUY",
            "AyABKA0SDAoEdW5pdBgEIAEoCRIRCglzdGFydF9iaXQYBSABKA0SEgoKbGVu",
            "Z3RoX2JpdBgGIAEoDRINCgVzbG9wZRgHIAEoARITCgt5X2ludGVyY2VwdBgJ",
            "IAEoARI+ChFjYWxjdWxhdGlvbl90YWJsZRgIIAMoCzIjLkdldFNlbnNvcnNS",
            "ZXMuQ2FsY3VsYXRpb25UYWJsZVBhaXIaLAoUQ2FsY3VsYXRpb25UYWJsZVBh",
            "aXISCQoBeBgBIAEoARIJCgF5GAIgASgBQhaqAhNCbGFja01lc2FDbGllbnQu",
            "UlBDYgZwcm90bzM="));
      // The empty FileDescriptor array means the descriptor declares no dependencies. The root
      // GeneratedClrTypeInfo has null type and parser because it stands for the file, not a
      // message. Its children describe the top-level messages, and entries are matched by
      // position, so their order must follow the serialized message order. Each property-name
      // array must also follow field order. GetDescriptionsParams registers PartType in the enum
      // slot, and the other messages pass nested message infos in the last slot, as with
      // GetZonesRes and its Zone, Vertex and ZonesGroup.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::DorveDex.RPC.GetDescriptionsRes), global::DorveDex.RPC.GetDescriptionsRes.Parser, new[]{ "Descriptions" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { new pbr::GeneratedClrTypeInfo(typeof(global::DorveDex.RPC.GetDescriptionsRes.Types.Description), global::DorveDex.RPC.GetDescriptionsRes.Types.Description.Parser, new[]{ "DeviceId", "Description_" }, null, null, null, null)}),
            new pbr::GeneratedClrTypeInfo(typeof(global::DorveDex.RPC.GetDescriptionsParams), global::DorveDex.RPC.GetDescriptionsParams.Parser, new[]{ "Parts" }, null, new[]{ typeof(global::DorveDex.RPC.GetDescriptionsParams.Types.PartType) }, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DorveDex.RPC.GetGroupsRes), global::DorveDex.RPC.GetGroupsRes.Parser, new[]{ "Groups", "Devices" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { new pbr::GeneratedClrTypeInfo(typeof(global::DorveDex.RPC.GetGroupsRes.Types.Group), global::DorveDex.RPC.GetGroupsRes.Types.Group.Parser, new[]{ "GroupId", "Name" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DorveDex.RPC.GetGroupsRes.Types.Device), global::DorveDex.RPC.GetGroupsRes.Types.Device.Parser, new[]{ "DeviceId", "GroupId" }, null, null, null, null)}),
            new pbr::GeneratedClrTypeInfo(typeof(global::DorveDex.RPC.GetZonesRes), global::DorveDex.RPC.GetZonesRes.Parser, new[]{ "ImpreciseZones", "Zones", "ZonesGroup" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { new pbr::GeneratedClrTypeInfo(typeof(global::DorveDex.RPC.GetZonesRes.Types.Zone), global::DorveDex.RPC.GetZonesRes.Types.Zone.Parser, new[]{ "ZoneId", "ZonesGroupId", "Name", "Color", "Area", "Vertices" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DorveDex.RPC.GetZonesRes.Types.Vertex), global::DorveDex.RPC.GetZonesRes.Types.Vertex.Parser, new[]{ "Latitude", "Longitude" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DorveDex.RPC.GetZonesRes.Types.ZonesGroup), global::DorveDex.RPC.GetZonesRes.Types.ZonesGroup.Parser, new[]{ "ZonesGroupId", "Name" }, null, null, null, null)}),
            new pbr::GeneratedClrTypeInfo(typeof(global::DorveDex.RPC.GetSensorsRes), global::DorveDex.RPC.GetSensorsRes.Parser, new[]{ "Sensors" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { new pbr::GeneratedClrTypeInfo(typeof(global::DorveDex.RPC.GetSensorsRes.Types.Sensor), global::DorveDex.RPC.GetSensorsRes.Types.Sensor.Parser, new[]{ "DeviceId", "Name", "Type", "Unit", "StartBit", "LengthBit", "Slope", "YIntercept", "CalculationTable" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DorveDex.RPC.GetSensorsRes.Types.CalculationTablePair), global::DorveDex.RPC.GetSensorsRes.Types.CalculationTablePair.Parser, new[]{ "X", "Y" }, null, null, null, null)})
          }));
    }
    #endregion
    
  }
}

#endregion Designer generated code
