/*
 * Serializes this object with protobuf-net into a memory stream, then copies the whole stream into
 * a new byte array.
 */
using System.IO;

using ProtoBuf;

namespace DorveDex.RPC
{
    public class Result
    {
        public byte[] ToBytes()
        {
            using (Stream memoryStream = new MemoryStream())
            {
                Serializer.Serialize(memoryStream, this);
                // Serializing leaves the position at the end, so without this rewind the read
                // would return no bytes.
                memoryStream.Seek(0, SeekOrigin.Begin);
                using (BinaryReader br = new BinaryReader(memoryStream))
                {
                    return br.ReadBytes((int)memoryStream.Length);
                }
            }
        }
    }
}
