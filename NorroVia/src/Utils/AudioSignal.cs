/*
 * Unpacks one 32-bit status word from a byte buffer into its bit fields, from the top bits down: a
 * 5-bit field, 11-bit RMS, 9-bit DBR, 3-bit Status and four single-bit flags.
 */
namespace NorroVia.Utils
{
    public class AudioSignal
    {
        public static void FromBuffer(byte[] _buf, int _index, out byte _zero, out ushort RMS, out ushort DBR, out byte Status, out bool Mute, out bool Fault, out bool GP1, out bool GP2)
        {
            // BitConverter reads four bytes from _index in the machine's byte order and throws if
            // fewer than four remain.
            uint value = System.BitConverter.ToUInt32(_buf, _index);

            _zero   = (byte)((value & 0xF8000000L) >> 27);
            // Example: a word of 0x00010008 gives RMS 1, DBR 0, Status 0 and Mute true.
            RMS     = (ushort)((value & 0x07FF0000L) >> 16);
            DBR     = (ushort)((value & 0x0000FF80L) >> 7);
            Status  = (byte)((value & 0x00000070L) >> 4);
            Mute    = ((value & 0x00000008L) == 0x0008);
            Fault   = ((value & 0x00000004L) == 0x0004);
            GP1     = ((value & 0x00000002L) == 0x0002);
            GP2     = ((value & 0x00000001L) == 0x0001);
        }
    }
}
