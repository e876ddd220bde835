using System;
using System.Text;
using System.Net.Sockets;

namespace NorroVia.Utils
{
    /// <summary>
    /// Holds socket helpers for the Windows keep-alive ioctl.
    /// </summary>
    public static class SocketExtensions
    {
        private const int BytesPerLong = 4; // 32 / 8
        private const int BitsPerByte = 8;

        /// <summary>
        /// Enables TCP Keep-Alive.
        /// </summary>
        /// <param name="socket">The socket.</param>
        /// <param name="time">The keep-alive time.</param>
        /// <param name="interval">The keep-alive interval.</param>
        /// <returns>True, if succeeded; false otherwise.</returns>
        public static bool SetKeepAlive(this Socket socket, ulong time, ulong interval)
        {
            // Any non-socket exception propagates to the caller instead of returning false.
            try
            {
                // Array to hold input values.
                var input = new[]
                {
                    (ulong)(time == 0 || interval == 0 ? 0 : 1),
                    time,
                    interval
                };

                // Pack input into byte struct.
                byte[] inValue = new byte[3 * BytesPerLong];
                // Packs each value as a 32-bit little-endian field (on/off flag, time, interval),
                // which is the layout KeepAliveValues expects. Bits above 32 are dropped.
                for (int i = 0; i < input.Length; i++)
                {
                    inValue[i * BytesPerLong + 3] = (byte)(input[i] >> ((BytesPerLong - 1) * BitsPerByte) & 0xff);
                    inValue[i * BytesPerLong + 2] = (byte)(input[i] >> ((BytesPerLong - 2) * BitsPerByte) & 0xff);
                    inValue[i * BytesPerLong + 1] = (byte)(input[i] >> ((BytesPerLong - 3) * BitsPerByte) & 0xff);
                    inValue[i * BytesPerLong + 0] = (byte)(input[i] >> ((BytesPerLong - 4) * BitsPerByte) & 0xff);
                }

                // Create bytestruct for result (bytes pending on server socket).
                byte[] outValue = BitConverter.GetBytes(0);

                // Write SIO_VALS to Socket IOControl.
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                // Setting the option first enables keep-alive, and the ioctl then applies the
                // custom timing. If either time or interval is 0, the flag field is 0.
                socket.IOControl(IOControlCode.KeepAliveValues, inValue, outValue);
            }
            catch (SocketException)
            {
                return false;
            }
            return true;
        }
    }
}
