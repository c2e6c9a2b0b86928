// Stand-in for the runtime library: a presence mask packed eight flags to a byte.
using System;

namespace Sellerix.ByteParser.Experimental
{
    public static class DataTypeMask
    {
        public static void WriteMask(ref DataWriter writer, Span<bool> mask)
        {
            Span<byte> bytes = stackalloc byte[(mask.Length + 7) / 8];
            for (var i = 0; i < mask.Length; i++)
                if (mask[i])
                    bytes[i / 8] |= (byte)(1 << (i % 8));
            writer.Write(bytes);
        }

        public static void ReadMask(ref DataReader reader, Span<bool> mask)
        {
            var bytes = reader.Read((mask.Length + 7) / 8);
            for (var i = 0; i < mask.Length; i++)
                mask[i] = (bytes[i / 8] & (1 << (i % 8))) != 0;
        }
    }
}
