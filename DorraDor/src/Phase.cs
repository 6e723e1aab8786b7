/*
 * Connection stages as byte values 0 to 4, in declaration order.
 */
namespace DorraDor {
  public enum Phase : byte {
    Initiation = 0,
    Handshake = 1,
    Authenticate = 2,
    Network = 3,
    Terminate = 4,
  }
}
