// Stand-in for the runtime library: the interfaces that generated DTO data types implement.
namespace Sellerix.ByteParser.DataTypes.Generic.DTO
{
    public interface IBaseDTODataType
    {
        byte PropertiesCount { get; }
    }

    public interface IBaseDTOValueDataType
    {
        string ToViewStringSeparator { get; }
    }
}
