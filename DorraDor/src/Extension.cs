namespace DorraDor {
  /// <summary>
  /// Each member is a distinct power of two, so any mix fits in one ushort and can be tested with
  /// HasFlag or a bitwise AND. Combining every member gives 65535 (0xFFFF).
  /// </summary>
  [System.Flags]
  public enum Extension : ushort {
    /// <summary>
    /// Means no bits are set. Testing HasFlag(None) is always true, so check for zero with equality
    /// instead.
    /// </summary>
    None = 0,
    TCC = 1,
    COO = 2,
    RED = 4,
    CMD = 8,
    KA = 16,
    DEF = 32,
    DBRA = 64,
    PS = 128,
    PL = 256,
    Imei = 512,
    SensorBitMask = 1024,
    ExtendedIgnitionState = 2048,
    Odometer = 4096,
    DeflateCompression = 8192,
    GeoZones = 16384,
    AllSensorsBitMask = 32768,
  }
}
