// Stand-in for the runtime library: string extensions used by generated data types.
using System;

namespace Sellerix.Extensions
{
    public static class StringExtensions
    {
        public static TEnum ParseToEnum<TEnum>(this string value) where TEnum : struct, Enum => Enum.Parse<TEnum>(value);
    }
}
