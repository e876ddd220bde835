/*
 * Holds a line byte and an id byte, both given to the constructor and settable later.
 */
using NorroVia.Utils;

namespace NorroVia.Utils
{
    public class ObjRef
    {
        public byte Line { get; set; }
        public byte Id { get; set; }

        public ObjRef(byte l, byte i)
        {
            Line = l;
            Id = i;
        }
    }
}
