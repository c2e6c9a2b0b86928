// Stand-in for the runtime library: a string as its UTF-8 byte count, then the bytes.
using System.Text;
using Sellerix.ByteParser.Experimental;

namespace Sellerix.ByteParser.DataTypes.Simple
{
    public sealed class StringDataType : BaseDataType<string>
    {
        public override string DefaultObject => "";

        public override byte Size => 0;

        public override string CustomParse(string value) => value;

        protected override string Read(ref DataReader reader)
        {
            var length = DataTypesSize.ReadSize(ref reader);
            return Encoding.UTF8.GetString(reader.Read(length));
        }

        public override void WriteData(ref DataWriter writer, string data)
        {
            var bytes = Encoding.UTF8.GetBytes(data);
            DataTypesSize.WriteSize(ref writer, bytes.Length);
            writer.Write(bytes);
        }

        public override bool IsObjectsChanged(string old, string @new) => old != @new;
    }
}
