/*
 * Models that the generator turns into data types when the test project is built. The assembly
 * attributes name Level and the nested Settings.Mode by typeof, and all of Catalog.Models by
 * namespace, which includes Catalog.Models.Extra. Item is named a second time by typeof.
 * Registry.Register gets a generated body that registers the data types of Catalog.Models and of
 * Level, but not of Mode.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Sellerix.ByteParser.Generator.Attributes;
using Sellerix.Types.Interfaces;

[assembly: GenerateDataType(typeof(Catalog.Other.Level))]
[assembly: GenerateDataType("Catalog.Models")]
[assembly: GenerateDataType(typeof(Catalog.Models.Item))]
[assembly: GenerateDataType(typeof(Catalog.Other.Settings.Mode))]

namespace Catalog.Other
{
    public enum Level : long
    {
        Low,
        /// <summary>
        /// This value is above the int range, so the long underlying type is needed.
        /// </summary>
        High = 5_000_000_000
    }

    public static class Settings
    {
        public enum Mode : short
        {
            Off,
            On = 300
        }
    }

    public static partial class Registry
    {
        /// <summary>
        /// Both attributes sit on one method, so the types they name are all registered by the same
        /// generated Register.
        /// </summary>
        [InjectDataTypes("Catalog.Models")]
        [InjectDataTypes(typeof(Level))]
        public static partial void Register();
    }
}

namespace Catalog.Models
{
    public enum Shade : byte
    {
        None,
        Red,
        Green
    }

    public class Item : IBaseDTO
    {
        /// <summary>
        /// Because of IsRequired, the generated writer throws when Name is null.
        /// </summary>
        [DataMember(Order = 0, IsRequired = true)]
        public string Name { get; set; }

        [DataMember(Order = 1)]
        public int Count { get; set; }

        [DataMember(Order = 2)]
        public Shade Shade { get; set; }

        [DataMember(Order = 3)]
        public List<int> Numbers { get; set; }

        [DataMember(Order = 4)]
        public Dictionary<string, int> Stock { get; set; }
    }

    public class Pair : IBaseDTO
    {
        /// <summary>
        /// The parameters name Right and Left in the opposite order to their DataMember Order. The
        /// generated reader calls this constructor to set the get-only members.
        /// </summary>
        public Pair(int right, string left)
        {
            Right = right;
            Left = left;
        }

        /// <summary>
        /// The parameter note matches no member, so this constructor can't be used to set Right.
        /// </summary>
        public Pair(string left, string note) : this(0, left)
        {
        }

        [DataMember(Order = 0)]
        public string Left { get; }

        [DataMember(Order = 1)]
        public int Right { get; }
    }
}

namespace Catalog.Models.Extra
{
    public struct Point : IBaseDTO
    {
        [DataMember(Order = 0)]
        public int X { get; set; }

        [DataMember(Order = 1)]
        public int Y { get; set; }
    }

    /// <summary>
    /// A struct DTO that holds another struct DTO, Point, as a member.
    /// </summary>
    public struct Label : IBaseDTO
    {
        [DataMember(Order = 0)]
        public string Text { get; set; }

        [DataMember(Order = 1)]
        public Point At { get; set; }
    }
}
