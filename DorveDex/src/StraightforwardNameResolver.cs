using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using DotNetty.Common.Concurrency;
using DotNetty.Transport.Bootstrapping;

namespace DorveDex {
    public class StraightforwardNameResolver : INameResolver {
        public bool IsResolved(EndPoint address) {
            // Anything not a DnsEndPoint, such as an IPEndPoint, is treated as already resolved
            // and passed through.
            return !(address is DnsEndPoint);
        }

        public async Task<EndPoint> ResolveAsync(EndPoint address) {
            if (address is DnsEndPoint asDns) {
                IPAddress[] addresses = await Dns.GetHostAddressesAsync(asDns.Host);
                if (addresses.Length == 0) {
                    // An empty result is turned into a socket error so callers see the same
                    // failure type as a DNS lookup failure.
                    throw new SocketException((int) SocketError.HostNotFound);
                }
                // Only the first returned address is used, with no fallback to the others if
                // connecting to it fails.
                return new IPEndPoint(addresses[0], asDns.Port);
            }
            return address;
        }
    }
}
