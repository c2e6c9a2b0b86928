/*
 * Generates C# source text for a serializer class for one DTO type, working from its Roslyn symbol
 * and its property list. Generate calls a fixed sequence of member writers on one FileWriter, so
 * members appear in the output in call order. WriteDataTypesFields runs first because it returns
 * datatypesNames, the per-property accessor names that every later writer indexes by property
 * position. Subclasses supply the binary WriteData and Read bodies and may override the virtual
 * members. The base itself emits JSON-based parsing and view strings and a property-by-property
 * change check.
 */
using System;
using System.Linq;
using Microsoft.CodeAnalysis;

namespace Sellerix.ByteParser.Generator
{
    /// <summary>
    /// The shared members assume that typeInfo.Properties, datatypesNames and
    /// ConstructorToProperties all use the same property indexes.
    /// </summary>
    public abstract class IBaseDTODataTypeGenerator : IDataTypeGenerator
    {
        protected abstract void WriteWriteDataMethod(DTOTypeInfo typeInfo, FileWriter fileWriter, string[] datatypesNames);

        protected abstract void WriteReadMethod(DTOTypeInfo typeInfo, FileWriter fileWriter, string[] datatypesNames);

        public string Generate(TypeInfo typeInfo)
        {
            // Any TypeInfo that is not a DTOTypeInfo yields an empty string, so the caller gets no
            // output rather than an error.
            if (!(typeInfo is DTOTypeInfo t))
                return "";
            var fileWriter = new FileWriter();
            AddUsings(fileWriter);
            fileWriter.EmptyLine();

            fileWriter.BeginNamespace(GetNamespace(t));
            // For example, a DTO named Order with no extra interfaces gives "public class
            // OrderDataType : BaseDataType<Order>, IBaseDTODataType".
            var baseTypeAndInterfaces = string.Join(", ", GetBaseTypeAndInterfaces(t.TypeSymbol));
            fileWriter.BeginType($"public class {ClassName(t)} : {baseTypeAndInterfaces}");
            // Must come before the other member writers, because it emits the datatype fields and
            // returns the name array they all reference.
            var datatypesNames = WriteDataTypesFields(t, fileWriter);
            fileWriter.EmptyLine();
            WritePropertiesCount(t, fileWriter);
            fileWriter.EmptyLine();
            WriteSizeProperty(t, fileWriter);
            fileWriter.EmptyLine();
            WriteDefaultObjectProperty(t, fileWriter, datatypesNames);
            fileWriter.EmptyLine();
            WriteWriteDataMethod(t, fileWriter, datatypesNames);
            fileWriter.EmptyLine();
            WriteReadMethod(t, fileWriter, datatypesNames);
            fileWriter.EmptyLine();
            WriteCustomParse(t, fileWriter, datatypesNames);
            fileWriter.EmptyLine();
            WriteIsObjectsChanged(t, fileWriter, datatypesNames);
            fileWriter.EmptyLine();
            WriteToViewString(t, fileWriter, datatypesNames);
            fileWriter.EmptyLine();
            WriteToEditString(t, fileWriter, datatypesNames);
            fileWriter.EmptyLine();
            WriteAdditionalMembers(t, fileWriter, datatypesNames);
            fileWriter.EndType();

            fileWriter.EndNamespace();

            return fileWriter.ToString();
        }

        protected string[] GetBaseTypeAndInterfaces(INamedTypeSymbol typeSymbol)
        {
            var implementedInterfaces = GetImplementedInterfaces();
            var baseTypes = new[]{$"BaseDataType<{typeSymbol.Name}>", "IBaseDTODataType"};
            // Subclass interfaces are appended after the two fixed entries; with none, the fixed
            // array is returned as is.
            return implementedInterfaces.Length == 0 ? baseTypes : baseTypes.Concat(implementedInterfaces).ToArray();
        }

        protected virtual string[] GetImplementedInterfaces() => Array.Empty<string>();

        protected static readonly string[] DefaultImplementedInterface = {""};

        protected virtual string ClassName(DTOTypeInfo typeInfo) => $"{typeInfo.TypeSymbol.Name}DataType";

        protected virtual void AddUsings(FileWriter fileWriter)
        {
            fileWriter.AddUsing("System");
            fileWriter.AddUsing("Sellerix.ByteParser");
            fileWriter.AddUsing("Sellerix.ByteParser.Experimental");
            fileWriter.AddUsing("Sellerix.ByteParser.DataTypes");
            fileWriter.AddUsing("Sellerix.ByteParser.DataTypes.Generic.DTO");
        }

        private string GetNamespace(DTOTypeInfo typeInfo)
        {
            var containingNamespace = typeInfo.TypeSymbol.ContainingNamespace;
            // A type declared in Shop.Models gets Shop.Models.DataTypes, and a type in the global
            // namespace gets plain DataTypes.
            return !(containingNamespace is null) && !containingNamespace.IsGlobalNamespace
                ? $"{containingNamespace}.DataTypes"
                : "DataTypes";
        }

        private string[] WriteDataTypesFields(DTOTypeInfo typeInfo, FileWriter fileWriter)
        {
            string GetTypeName(ITypeSymbol typeSymbol)
                => typeSymbol.ToDisplayString();
            var datatypesNames = new string[typeInfo.Properties.Length];
            var counter = 0;
            // Properties are grouped by symbol-equal type, so each distinct type gets one field,
            // and groups keep the order in which their type first appears. For properties typed
            // int, string, int, indexes 0 and 2 get Datatype0 and index 1 gets Datatype1.
            foreach (var typeToProps in typeInfo.Properties
                .Select((p, i) => (p.PropertySymbol.Type, i))
                .GroupBy(t => t.Type, SymbolEqualityComparer.Default))
            {
                var typeName = GetTypeName((ITypeSymbol) typeToProps.Key);
                var fieldName = $"_datatype{counter}";
                var datatypeName = $"Datatype{counter}";
                fileWriter.WriteLine($"private BaseDataType<{typeName}> {fieldName};");
                // The generated accessor fills the field from BaseLibrary.GetValue on first use
                // and reuses it afterwards.
                fileWriter.WriteLine($"private BaseDataType<{typeName}> {datatypeName} => {fieldName} ?? ({fieldName} = BaseLibrary.GetValue<{typeName}>());");
                // Each original property index is mapped back to its group's accessor, so
                // datatypesNames has one entry per property, in property order.
                foreach (var (_, i) in typeToProps)
                    datatypesNames[i] = datatypeName;
                ++counter;
            }

            return datatypesNames;
        }

        protected virtual void WritePropertiesCount(DTOTypeInfo typeInfo, FileWriter fileWriter)
        {
            // The count is the highest Order plus one, not the number of properties: orders 0, 1
            // and 4 give 5, and an empty list gives 0.
            var count = typeInfo.Properties is {Length: >= 1} ps
                ? ps.Max(p => p.Order) + 1
                : 0;
            fileWriter.WriteLine($"public byte PropertiesCount => {count};");
        }

        protected virtual void WriteSizeProperty(DTOTypeInfo typeInfo, FileWriter fileWriter) 
            => fileWriter.WriteLine("public override byte Size => 0;");

        protected virtual void WriteDefaultObjectProperty(DTOTypeInfo typeInfo, FileWriter fileWriter,
            string[] datatypesNames)
        {
            fileWriter.BeginMethod($"public override {typeInfo.TypeSymbol.Name} DefaultObject");
            fileWriter.WriteLine("get");
            fileWriter.BeginScope();
            var properties = typeInfo.Properties;
            if (properties.Length != 0)
            {
                for (var index = 0; index < properties.Length; index++)
                {
                    var property = properties[index];
                    // Required properties start from their datatype's own DefaultObject; the
                    // others use the language default, such as null or zero.
                    if (property.IsRequired)
                    {
                        fileWriter.WriteLine($"{property.PropertySymbol.Type.ToDisplayString()} local{index} = {datatypesNames[index]}.DefaultObject;");
                    }
                    else
                    {
                        fileWriter.WriteLine($"{property.PropertySymbol.Type.ToDisplayString()} local{index} = default;");
                    }
                }

                // Without a constructor mapping, the object is built with an initializer that sets
                // every property from its local.
                if (typeInfo.ConstructorToProperties.Length == 0)
                {
                    fileWriter.WriteLine($"return new {typeInfo.TypeSymbol.Name}");
                    fileWriter.WriteLine("{");
                    for (var index = 0; index < properties.Length; index++)
                    {
                        var property = properties[index];
                        fileWriter.WriteLine($"    {property.PropertySymbol.Name} = local{index},");
                    }
                    fileWriter.WriteLine("};");
                }
                else
                {
                    fileWriter.Write($"return new {typeInfo.TypeSymbol.Name}(");
                    // ConstructorToProperties holds property indexes in argument order; for [2, 0]
                    // the call becomes new T(local2, local0).
                    for (var i = 0; i < typeInfo.ConstructorToProperties.Length - 1; i++)
                    {
                        fileWriter.Write($"local{typeInfo.ConstructorToProperties[i]}, ");
                    }
                    fileWriter.WriteLine($"local{typeInfo.ConstructorToProperties[^1]});");
                }
            }
            else
            {
                // With no properties, a parameterless constructor call is emitted.
                fileWriter.WriteLine($"return new {typeInfo.TypeSymbol.Name}();");
            }
            fileWriter.EndScope();
            fileWriter.EndMethod();
        }

        protected virtual void WriteCustomParse(DTOTypeInfo typeInfo, FileWriter fileWriter, string[] datatypesNames)
        {
            // The base form parses the text as JSON into the DTO type, and ToViewString below
            // serializes with the same JSON serializer.
            fileWriter.WriteLine($"public override {typeInfo.TypeSymbol.Name} CustomParse(string value) => Sellerix.Json.Serializer.Deserialize<{typeInfo.TypeSymbol.Name}>(value);");
        }

        protected virtual void WriteIsObjectsChanged(DTOTypeInfo typeInfo, FileWriter fileWriter, string[] datatypesNames)
        {
            fileWriter.BeginMethod($"public override bool IsObjectsChanged({typeInfo.TypeSymbol.Name} old, {typeInfo.TypeSymbol.Name} @new)");

            // Null checks are emitted only for reference types. Identical references, including
            // two nulls, report no change, and exactly one null reports a change. After these
            // checks both objects are non-null, so the property reads below cannot hit null.
            if (!typeInfo.TypeSymbol.IsValueType)
            {
                fileWriter.WriteLine("var isOldNull = old is null;");
                fileWriter.WriteLine("var isNewNull = @new is null;");
                fileWriter.WriteLine("if (object.ReferenceEquals(old, @new))");
                fileWriter.WriteLine("    return false;");
                fileWriter.WriteLine("if (isNewNull != isOldNull)");
                fileWriter.WriteLine("    return true;");
            }

            var properties = typeInfo.Properties;
            if (properties.Length != 0)
            {
                for (var index = 0; index < properties.Length; index++)
                {
                    var propName = properties[index].PropertySymbol.Name;
                    // Each property is compared with its datatype's IsObjectsChanged, and the
                    // first difference returns true.
                    fileWriter.WriteLine($"if ({datatypesNames[index]}.IsObjectsChanged(old.{propName}, @new.{propName}))");
                    fileWriter.WriteLine("    return true;");
                }
            }

            fileWriter.WriteLine("    return false;");

            fileWriter.EndMethod();
        }

        protected virtual void WriteToViewString(DTOTypeInfo typeInfo, FileWriter fileWriter, string[] datatypesNames)
        {
            fileWriter.WriteLine($"public override string ToViewString({typeInfo.TypeSymbol.Name} data) => Sellerix.Json.Serializer.Serialize(data);");
        }

        protected virtual void WriteToEditString(DTOTypeInfo typeInfo, FileWriter fileWriter, string[] datatypesNames)
        {
            // Edit text is the same as view text unless a subclass overrides this.
            fileWriter.WriteLine($"public override string ToEditString({typeInfo.TypeSymbol.Name} data) => ToViewString(data);");
        }

        /// <summary>
        /// Empty hook called last inside the class body; subclasses emit extra members here.
        /// </summary>
        protected virtual void WriteAdditionalMembers(DTOTypeInfo typeInfo, FileWriter fileWriter,
            string[] datatypesNames)
        {
        }
    }
}
