// Stand-in for the runtime library: a size or count, written as an int.
namespace Sellerix.ByteParser.Experimental
{
    public static class DataTypesSize
    {
        public static void WriteSize(ref DataWriter writer, int size) => BaseLibrary.Int.WriteData(ref writer, size);

        public static int ReadSize(ref DataReader reader) => BaseLibrary.Int.ReadData(ref reader);
    }
}
