// Stand-in for the runtime library: reads a byte array from a settable position.
using System;

namespace Sellerix.ByteParser
{
    public struct DataReader
    {
        private readonly byte[] _data;

        public DataReader(byte[] data)
        {
            _data = data;
            Position = 0;
        }

        public int Position { get; set; }

        public ReadOnlySpan<byte> Read(int count)
        {
            var bytes = _data.AsSpan(Position, count);
            Position += count;
            return bytes;
        }
    }
}
