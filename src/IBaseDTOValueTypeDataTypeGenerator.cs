/*
 * Generates the members of a serializer class for value-style DTOs, which carry no mask or length
 * prefix. WriteData emits property values back to back in property order, and Read reads them back
 * in that same order, so the two lists must match. The view string is the properties' own view
 * strings joined by commas. CustomParse splits that text back into the properties, and
 * ToViewStringSeparator declares the same comma. The extra IBaseDTOValueDataType interface lets
 * the CustomParse of an enclosing value DTO work out how many parts a nested one takes.
 */
using System;
using Microsoft.CodeAnalysis;

namespace Sellerix.ByteParser.Generator
{
    public class IBaseDTOValueTypeDataTypeGenerator : IBaseDTODataTypeGenerator
    {
        /// <summary>
        /// Appended after BaseDataType and IBaseDTODataType in the class declaration; the generated
        /// parse code below tests for it.
        /// </summary>
        protected override string[] GetImplementedInterfaces() => new[] {"IBaseDTOValueDataType"};

        protected override void WriteWriteDataMethod(DTOTypeInfo typeInfo, FileWriter fileWriter, string[] datatypesNames)
        {
            var properties = typeInfo.Properties;
            fileWriter.BeginMethod($"public override void WriteData(ref DataWriter writer, {typeInfo.TypeSymbol.Name} data)");
            if (properties.Length != 0)
            {
                // All reference-typed properties are checked for null before anything is written,
                // so a throw leaves no partial value in the writer.
                for(var i = 0; i<properties.Length; i++)
                {
                    var property = properties[i];
                    fileWriter.WriteLine($"var local{i} = data.{property.PropertySymbol.Name};");
                    // Value-type properties cannot be null, so only reference types get this
                    // check.
                    if (!property.PropertySymbol.Type.IsValueType)
                    {
                        fileWriter.WriteLine($"if(local{i} is null)");
                        fileWriter.WriteLine($"    throw new Exception(\"Type: '{typeInfo.TypeSymbol.Name}', property: '{property.PropertySymbol.Name}' is required and must have a value.\");");
                    }
                }

                // There is no presence information, so every property is written even when it
                // holds its default value.
                for (var index = 0; index < properties.Length; index++)
                {
                    fileWriter.WriteLine($"{datatypesNames[index]}.WriteData(ref writer, local{index});");
                }
            }
            fileWriter.EndMethod();
        }

        protected override void WriteReadMethod(DTOTypeInfo typeInfo, FileWriter fileWriter, string[] datatypesNames)
        {
            var properties = typeInfo.Properties;
            fileWriter.BeginMethod($"protected override {typeInfo.TypeSymbol.Name} Read(ref DataReader reader)");
            if (properties.Length != 0)
            {
                for (var index = 0; index < properties.Length; index++)
                {
                    // Values are read in the same order WriteData wrote them. There is no size to
                    // skip, so each datatype must consume exactly what it wrote.
                    fileWriter.WriteLine($"var local{index} = {datatypesNames[index]}.ReadData(ref reader);");
                }

                // The object is then built as in DefaultObject, by initializer or by constructor
                // in ConstructorToProperties order.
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
                    for (var i = 0; i < typeInfo.ConstructorToProperties.Length - 1; i++)
                    {
                        fileWriter.Write($"local{typeInfo.ConstructorToProperties[i]}, ");
                    }
                    fileWriter.WriteLine($"local{typeInfo.ConstructorToProperties[^1]});");
                }
            }
            else
            {
                fileWriter.WriteLine($"return new {typeInfo.TypeSymbol.Name}();");
            }

            fileWriter.EndMethod();
        }

        protected override void WriteToViewString(DTOTypeInfo typeInfo, FileWriter fileWriter, string[] datatypesNames)
        {
            var properties = typeInfo.Properties;
            fileWriter.BeginMethod($"public override string ToViewString({typeInfo.TypeSymbol.Name} data)");
            if (properties.Length != 0)
            {
                // Builds an interpolated string with one placeholder per property, separated by
                // commas; for properties X and Y whose views are 3 and 4, the result is "3,4".
                fileWriter.Write("return $\"");
                for (var i = 0; i < properties.Length - 1; i++)
                {
                    fileWriter.Write("{" + datatypesNames[i] + ".ToViewString(data." + properties[i].PropertySymbol.Name + ")},");
                }
                fileWriter.WriteLine("{" + datatypesNames[^1] + ".ToViewString(data." + properties[^1].PropertySymbol.Name + ")}\";");
            }
            else
            {
                // With no properties, the view string is null.
                fileWriter.WriteLine("return default;");
            }
            fileWriter.EndMethod();
        }

        protected override void WriteCustomParse(DTOTypeInfo typeInfo, FileWriter fileWriter, string[] datatypesNames)
        {
            var properties = typeInfo.Properties;
            fileWriter.BeginMethod($"public override {typeInfo.TypeSymbol.Name} CustomParse(string value)");
            if (properties.Length != 0)
            {
                // Empty entries are kept, so an empty field stays in its place.
                fileWriter.WriteLine("var strings = value.Split(new[] { ',' }, StringSplitOptions.None);");
                fileWriter.WriteLine("var part = 0;");
                for (var index = 0; index < properties.Length; index++)
                {
                    // Parts go to the properties in order, so the text has to follow the same
                    // property order as ToViewString. A nested value DTO takes as many parts as its
                    // own view string has.
                    fileWriter.WriteLine($"var width{index} = {datatypesNames[index]} is IBaseDTOValueDataType ? ({datatypesNames[index]}.ToViewString({datatypesNames[index]}.DefaultObject) ?? \"\").Split(',').Length : 1;");
                    // string.Join rebuilds the property's slice with commas, so a nested value DTO
                    // receives all of its parts as one text. For "1,2,3" with a first property two
                    // parts wide, the first property gets "1,2" and the second gets "3".
                    fileWriter.WriteLine($"var local{index} = {datatypesNames[index]}.CustomParse(string.Join(\",\", strings, part, width{index}));");
                    fileWriter.WriteLine($"part += width{index};");
                }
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
                    for (var i = 0; i < typeInfo.ConstructorToProperties.Length - 1; i++)
                    {
                        fileWriter.Write($"local{typeInfo.ConstructorToProperties[i]}, ");
                    }
                    fileWriter.WriteLine($"local{typeInfo.ConstructorToProperties[^1]});");
                }
            }
            else
            {
                // With no properties, the input text is ignored.
                fileWriter.WriteLine($"return new {typeInfo.TypeSymbol.Name}();");
            }
            fileWriter.EndMethod();
           
        }

        protected override void WriteAdditionalMembers(DTOTypeInfo typeInfo, FileWriter fileWriter,
            string[] datatypesNames)
        {
            // Matches the comma that ToViewString joins with and CustomParse splits on.
            fileWriter.WriteLine("public string ToViewStringSeparator => \",\";");
        }
    }
}
