// Stand-in for the runtime library: a list as its count, then its items through their data type.
using System.Collections.Generic;
using Sellerix.ByteParser.Experimental;
using Sellerix.Json;

namespace Sellerix.ByteParser.DataTypes.Generic
{
    public class ListDataType<T> : BaseDataType<List<T>>
    {
        private BaseDataType<T> _itemDataType;
        private BaseDataType<T> ItemDataType => _itemDataType ??= BaseLibrary.GetValue<T>();

        public override List<T> DefaultObject => new();

        public override byte Size => 0;

        public override List<T> CustomParse(string value) => Serializer.Deserialize<List<T>>(value);

        protected override List<T> Read(ref DataReader reader)
        {
            var count = DataTypesSize.ReadSize(ref reader);
            var list = new List<T>(count);
            for (var i = 0; i < count; i++)
                list.Add(ItemDataType.ReadData(ref reader));
            return list;
        }

        public override void WriteData(ref DataWriter writer, List<T> data)
        {
            DataTypesSize.WriteSize(ref writer, data.Count);
            foreach (var item in data)
                ItemDataType.WriteData(ref writer, item);
        }

        public override bool IsObjectsChanged(List<T> old, List<T> @new)
        {
            if (ReferenceEquals(old, @new))
                return false;
            if (old is null || @new is null || old.Count != @new.Count)
                return true;
            for (var i = 0; i < old.Count; i++)
                if (ItemDataType.IsObjectsChanged(old[i], @new[i]))
                    return true;
            return false;
        }
    }
}
