// Stand-in for the runtime library: the registry of data types by the type they write and read.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Sellerix.ByteParser.DataTypes;
using Sellerix.ByteParser.DataTypes.Simple;

namespace Sellerix.ByteParser
{
    public static class BaseLibrary
    {
        private static readonly ConcurrentDictionary<Type, object> DataTypes = new();

        public static readonly ByteDataType Byte = new();
        public static readonly SByteDataType SByte = new();
        public static readonly ShortDataType Short = new();
        public static readonly UShortDataType UShort = new();
        public static readonly IntDataType Int = new();
        public static readonly UIntDataType UInt = new();
        public static readonly LongDataType Long = new();
        public static readonly ULongDataType ULong = new();

        static BaseLibrary()
        {
            Inject(Byte);
            Inject(SByte);
            Inject(Short);
            Inject(UShort);
            Inject(Int);
            Inject(UInt);
            Inject(Long);
            Inject(ULong);
            Inject(new StringDataType());
        }

        public static void Inject<T>(BaseDataType<T> dataType) => DataTypes[typeof(T)] = dataType;

        public static BaseDataType<T> GetValue<T>()
        {
            return DataTypes.TryGetValue(typeof(T), out var dataType)
                ? (BaseDataType<T>)dataType
                : throw new KeyNotFoundException($"No data type is registered for {typeof(T)}");
        }
    }
}
