/*
 * Describes the types the generator handles: a base record with the symbol and a flag for
 * generated data type support, a DTO variant with property and constructor data, and an enum
 * variant that always sets the flag.
 */
using Microsoft.CodeAnalysis;

namespace Sellerix.ByteParser.Generator
{
    public record TypeInfo(
        INamedTypeSymbol TypeSymbol,
        bool SupportGeneratedDataType);

    /// <summary>
    /// data transfer object
    /// </summary>
    public record DTOTypeInfo(
        INamedTypeSymbol TypeSymbol,
        PropertyInfo[] Properties,
        bool HasDefaultConstructor,
        bool SupportGeneratedDataType,
        int[] ConstructorToProperties) : TypeInfo(TypeSymbol, SupportGeneratedDataType);

    /// <summary>
    /// DTO with enum as type
    /// </summary>
    public record EnumTypeInfo(INamedTypeSymbol TypeSymbol) : TypeInfo(TypeSymbol, true)
    {
        /// <summary>
        /// Roslyn returns null here for symbols that are not enums.
        /// </summary>
        public INamedTypeSymbol UnderlyingType => TypeSymbol.EnumUnderlyingType;
    }
}
