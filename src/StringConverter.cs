using System.Net;

namespace Autogen_WS
{
    /// <summary>
    /// Conversions of the text read from the workbook and from the XML map.
    /// </summary>
    public static class StringConverter
    {
        /// <summary>
        /// Parses "address:port" as the 设备地址 sheet writes it, e.g. "127.0.0.1:502".
        /// </summary>
        public static IPEndPoint ToIPEndPoint(string text)
        {
            return IPEndPoint.Parse(text.Trim());
        }
    }
}
