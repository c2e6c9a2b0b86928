// Stand-in for the runtime library: the integer data types, fixed size and little-endian.
using System;
using System.Globalization;
using System.Numerics;

namespace Sellerix.ByteParser.DataTypes.Simple
{
    public abstract class IntegerDataType<T> : BaseDataType<T> where T : struct, IBinaryInteger<T>, IMinMaxValue<T>
    {
        public override T DefaultObject => T.Zero;

        public override byte Size => (byte)T.Zero.GetByteCount();

        public override T CustomParse(string value) => T.Parse(value, CultureInfo.InvariantCulture);

        protected override T Read(ref DataReader reader) => T.ReadLittleEndian(reader.Read(Size), T.IsZero(T.MinValue));

        public override void WriteData(ref DataWriter writer, T data)
        {
            Span<byte> bytes = stackalloc byte[Size];
            data.WriteLittleEndian(bytes);
            writer.Write(bytes);
        }

        public override bool IsObjectsChanged(T old, T @new) => old != @new;
    }

    public sealed class ByteDataType : IntegerDataType<byte> { }
    public sealed class SByteDataType : IntegerDataType<sbyte> { }
    public sealed class ShortDataType : IntegerDataType<short> { }
    public sealed class UShortDataType : IntegerDataType<ushort> { }
    public sealed class IntDataType : IntegerDataType<int> { }
    public sealed class UIntDataType : IntegerDataType<uint> { }
    public sealed class LongDataType : IntegerDataType<long> { }
    public sealed class ULongDataType : IntegerDataType<ulong> { }
}
