// Stand-in for the runtime library: the base of every data type, which writes and reads one T.
namespace Sellerix.ByteParser.DataTypes
{
    public abstract class BaseDataType<T>
    {
        public abstract T DefaultObject { get; }

        /// <summary>
        /// Fixed size in bytes, 0 when the size varies
        /// </summary>
        public abstract byte Size { get; }

        public abstract T CustomParse(string value);

        protected abstract T Read(ref DataReader reader);

        public abstract void WriteData(ref DataWriter writer, T data);

        public abstract bool IsObjectsChanged(T old, T @new);

        public virtual string ToViewString(T data) => data?.ToString();

        public virtual string ToEditString(T data) => ToViewString(data);

        public T ReadData(ref DataReader reader) => Read(ref reader);
    }
}
