// Stand-in for the runtime library: appends the written bytes to a growing buffer.
using System;
using System.Buffers;

namespace Sellerix.ByteParser
{
    public struct DataWriter
    {
        private ArrayBufferWriter<byte> _buffer;

        public DataWriter(int capacity)
        {
            _buffer = new ArrayBufferWriter<byte>(capacity);
        }

        public int Length => _buffer.WrittenCount;

        public void Write(ReadOnlySpan<byte> data) => _buffer.Write(data);

        public byte[] GetDataAndDispose()
        {
            var data = _buffer.WrittenSpan.ToArray();
            _buffer = null;
            return data;
        }
    }
}
