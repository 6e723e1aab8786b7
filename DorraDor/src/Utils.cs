using System.Text;

namespace DorraDor
{
    public static class Utils
    {
        /// <summary>
        /// Printable ASCII bytes stay as they are, every other byte is shown as a dot.
        /// </summary>
        public static string Bin2ASCII(byte[] data)
        {
            StringBuilder sb = new StringBuilder(data.Length);
            foreach (byte b in data)
            {
                sb.Append(b >= 0x20 && b < 0x7F ? (char)b : '.');
            }
            return sb.ToString();
        }
    }
}
