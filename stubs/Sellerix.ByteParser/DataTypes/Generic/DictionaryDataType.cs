// Stand-in for the runtime library: a dictionary as its count, then each key and value through
// their data types.
using System.Collections.Generic;
using Sellerix.ByteParser.Experimental;
using Sellerix.Json;

namespace Sellerix.ByteParser.DataTypes.Generic
{
    public class DictionaryDataType<TKey, TValue> : BaseDataType<Dictionary<TKey, TValue>>
    {
        private BaseDataType<TKey> _keyDataType;
        private BaseDataType<TValue> _valueDataType;
        private BaseDataType<TKey> KeyDataType => _keyDataType ??= BaseLibrary.GetValue<TKey>();
        private BaseDataType<TValue> ValueDataType => _valueDataType ??= BaseLibrary.GetValue<TValue>();

        public override Dictionary<TKey, TValue> DefaultObject => new();

        public override byte Size => 0;

        public override Dictionary<TKey, TValue> CustomParse(string value) => Serializer.Deserialize<Dictionary<TKey, TValue>>(value);

        protected override Dictionary<TKey, TValue> Read(ref DataReader reader)
        {
            var count = DataTypesSize.ReadSize(ref reader);
            var dictionary = new Dictionary<TKey, TValue>(count);
            for (var i = 0; i < count; i++)
            {
                var key = KeyDataType.ReadData(ref reader);
                dictionary[key] = ValueDataType.ReadData(ref reader);
            }
            return dictionary;
        }

        public override void WriteData(ref DataWriter writer, Dictionary<TKey, TValue> data)
        {
            DataTypesSize.WriteSize(ref writer, data.Count);
            foreach (var (key, value) in data)
            {
                KeyDataType.WriteData(ref writer, key);
                ValueDataType.WriteData(ref writer, value);
            }
        }

        public override bool IsObjectsChanged(Dictionary<TKey, TValue> old, Dictionary<TKey, TValue> @new)
        {
            if (ReferenceEquals(old, @new))
                return false;
            if (old is null || @new is null || old.Count != @new.Count)
                return true;
            foreach (var (key, value) in old)
                if (!@new.TryGetValue(key, out var newValue) || ValueDataType.IsObjectsChanged(value, newValue))
                    return true;
            return false;
        }
    }
}
