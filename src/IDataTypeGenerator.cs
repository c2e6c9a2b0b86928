/*
 * Contract for producing a string from a TypeInfo type description.
 */
namespace Sellerix.ByteParser.Generator
{
    public interface IDataTypeGenerator
    {
        string Generate(TypeInfo typeInfo);
    }
}
