/*
 * Emits the source text of a data type class for one enum. The class derives from BaseDataType of
 * the enum and hands size, reading and writing to the built-in data type of the enum's underlying
 * integer type, casting between the enum and that type. It parses strings with ParseToEnum and
 * reports a change whenever two values differ. Two mapping methods pick the field's type and its
 * initializer, and GetNameSpace picks the target namespace.
 */
using Microsoft.CodeAnalysis;
using System;

namespace Sellerix.ByteParser.Generator
{
    public class EnumDataTypeGenerator : IDataTypeGenerator
    {
        public string Generate(TypeInfo typeInfo)
        {
            // Anything other than an enum info whose symbols are named types yields an empty
            // source text instead of a class.
            if (typeInfo is not EnumTypeInfo enumTypeInfo
                || typeInfo.TypeSymbol is not INamedTypeSymbol typeSymbol
                || enumTypeInfo.UnderlyingType is not INamedTypeSymbol underlyingType)
            {
                return "";
            }

            // Members use the enum's full name, so an enum nested in a class resolves too; for
            // example, App.Models.Color gives App.Models.DataTypes.ColorDataType.
            return ($@"using System;
using Sellerix.Extensions;
using Sellerix.ByteParser;
using Sellerix.ByteParser.DataTypes;
using Sellerix.ByteParser.DataTypes.Simple;
using Sellerix.ByteParser.Experimental;

namespace {GetNameSpace(typeSymbol)}
{{
    public sealed class {typeSymbol.Name}DataType : BaseDataType<{typeSymbol.ToDisplayString()}>
    {{
        private readonly {InnerDataTypeType(typeSymbol)} _underlyingDataType = {InnerDataTypeCreator(typeSymbol)};

        /// <inheritdoc />
        public override {typeSymbol.ToDisplayString()} DefaultObject => default;

        /// <inheritdoc />
        public override byte Size => _underlyingDataType.Size;

        /// <inheritdoc />
        public override {typeSymbol.ToDisplayString()} CustomParse(string value)
        {{
            return value.ParseToEnum<{typeSymbol.ToDisplayString()}>();
        }}

        /// <inheritdoc />
        protected override {typeSymbol.ToDisplayString()} Read(ref DataReader reader)
        {{
            return ({typeSymbol.ToDisplayString()})_underlyingDataType.ReadData(ref reader);
        }}

        /// <inheritdoc />
        public override void WriteData(ref DataWriter writer, {typeSymbol.ToDisplayString()} data)
        {{
            _underlyingDataType.WriteData(ref writer, ({underlyingType.ToDisplayString()})data);
        }}

        /// <inheritdoc />
        public override bool IsObjectsChanged({typeSymbol.ToDisplayString()} old, {typeSymbol.ToDisplayString()} @new)
        {{
            return old != @new;
        }}
    }}
}}");
        }

        /// <exception cref="ArgumentException"><paramref name="type"/> is unexpected underlying enum type</exception>
        private static string InnerDataTypeType(INamedTypeSymbol type)
        {
            // Display strings of the special types are C# keywords, so System.Byte shows as
            // "byte"; for a non-enum, EnumUnderlyingType is null and the default arm throws.
            return type.EnumUnderlyingType?.ToDisplayString() switch
            {
                "byte" => "ByteDataType",
                "sbyte" => "SByteDataType",
                "short" => "ShortDataType",
                "ushort" => "UShortDataType",
                "int" => "IntDataType",
                "uint" => "UIntDataType",
                "long" => "LongDataType",
                "ulong" => "ULongDataType",
                _ => throw new ArgumentException(type.ToDisplayString() + " is not EnumType", nameof(type))
            };
        }

        /// <exception cref="ArgumentException"><paramref name="type"/> is unexpected underlying enum type</exception>
        private static string InnerDataTypeCreator(INamedTypeSymbol type)
        {
            // Must match InnerDataTypeType arm by arm, because the generated field of that type is
            // initialized with this expression; an int-backed enum, for example, gets an
            // IntDataType field set from BaseLibrary.Int.
            return type.EnumUnderlyingType?.ToDisplayString() switch
            {
                "byte" => "BaseLibrary.Byte",
                "sbyte" => "BaseLibrary.SByte",
                "short" => "BaseLibrary.Short",
                "ushort" => "BaseLibrary.UShort",
                "int" => "BaseLibrary.Int",
                "uint" => "BaseLibrary.UInt",
                "long" => "BaseLibrary.Long",
                "ulong" => "BaseLibrary.ULong",
                _ => throw new ArgumentException(type.ToDisplayString() + " is not EnumType", nameof(type))
            };
        }


        private static string GetNameSpace(INamedTypeSymbol type)
        {
            var namespaceName = type.ContainingNamespace;

            // Enums in the global namespace go to a top-level DataTypes namespace; otherwise a
            // namespace such as App.Models becomes App.Models.DataTypes.
            if (namespaceName is null || namespaceName.IsGlobalNamespace)
            {
                return "DataTypes";
            }

            return $"{namespaceName}.DataTypes";
        }
    }
}
