/*
 * Generates WriteData and Read for DTOs stored as reference types, using a presence mask and a
 * length-prefixed payload. WriteData first buffers the present property values in an inner writer.
 * It then writes the mask, the payload length and the payload to the outer writer, in that order.
 * Read consumes the same three parts in the same order, fills a local for each flagged property,
 * and builds the object from the locals the same way DefaultObject does.
 */
using System;

namespace Sellerix.ByteParser.Generator
{
    public class IBaseDTORefDataTypeGenerator : IBaseDTODataTypeGenerator
    {
        protected override void WriteWriteDataMethod(DTOTypeInfo typeInfo, FileWriter fileWriter, string[] datatypesNames)
        {
            var properties = typeInfo.Properties;
            fileWriter.BeginMethod($"public override void WriteData(ref DataWriter writer, {typeInfo.TypeSymbol.Name} data)");
            // A null DTO produces no bytes at all.
            fileWriter.WriteLine("if (data is null)");
            fileWriter.WriteLine("    return;");
            if (properties.Length != 0)
            {
                fileWriter.WriteLine($"Span<bool> mask = stackalloc bool[{properties.Length}];");
                // Property values go to a separate buffer first because their total length has to
                // be written before them.
                fileWriter.WriteLine("var innerWriter = new DataWriter(1024);");
                for (var index = 0; index < properties.Length; index++)
                {
                    var property = properties[index];
                    fileWriter.WriteLine($"var local{index} = data.{property.PropertySymbol.Name};");
                    // A required value-type property is always written and flagged, since it has
                    // no absent state to test.
                    if (property.PropertySymbol.Type.IsValueType && property.IsRequired)
                    {
                        fileWriter.WriteLine($"mask[{index}] = true;");
                        fileWriter.WriteLine($"{datatypesNames[index]}.WriteData(ref innerWriter, local{index});");
                    }
                    else
                    {
                        // Other properties are written only when they hold a non-default value:
                        // enums when not zero, other value types when not equal to default, and
                        // reference types when not null. An omitted property has its mask bit
                        // cleared.
                        if (property.PropertySymbol.Type.BaseType?.ToDisplayString().Equals("System.Enum") ?? false)
                        {
                            fileWriter.WriteLine($"if(local{index} != 0)");
                        }
                        else if (property.PropertySymbol.Type.IsValueType)
                        {
                            fileWriter.WriteLine($"if(!local{index}.Equals(default({property.PropertySymbol.Type.ToDisplayString()})))");
                        }
                        else
                        {
                            fileWriter.WriteLine($"if(!(local{index} is null))");
                        }
                        fileWriter.WriteLine("{");
                        fileWriter.WriteLine($"    mask[{index}] = true;");
                        fileWriter.WriteLine($"    {datatypesNames[index]}.WriteData(ref innerWriter, local{index});");
                        fileWriter.WriteLine("}");
                        fileWriter.WriteLine("else");
                        // A required reference-type property that is null throws instead of being
                        // omitted.
                        if (property.IsRequired && !property.PropertySymbol.Type.IsValueType)
                            fileWriter.WriteLine(
                                $"    throw new Exception(\"Type: '{typeInfo.TypeSymbol.Name}', property: '{property.PropertySymbol.Name}' is required and must have a value.\");");
                        else
                            fileWriter.WriteLine($"    mask[{index}] = false;");
                        
                    }
                }
                // Output layout is the mask, then the payload byte count, then the payload bytes
                // taken from the inner writer.
                fileWriter.WriteLine("DataTypeMask.WriteMask(ref writer, mask);");
                fileWriter.WriteLine("DataTypesSize.WriteSize(ref writer, (int)innerWriter.Length);");
                fileWriter.WriteLine("writer.Write(innerWriter.GetDataAndDispose());");
            }
            else
            {
                // With no properties, only a mask call with null is emitted.
                fileWriter.WriteLine("DataTypeMask.WriteMask(ref writer, null);");
            }
            fileWriter.EndMethod();
        }

        protected override void WriteReadMethod(DTOTypeInfo typeInfo, FileWriter fileWriter, string[] datatypesNames)
        {
            var properties = typeInfo.Properties;
            fileWriter.BeginMethod($"protected override {typeInfo.TypeSymbol.Name} Read(ref DataReader reader)");
            if (properties.Length != 0)
            {
                fileWriter.WriteLine($"Span<bool> mask = stackalloc bool[{properties.Length}];");
                // The mask and size must be read in the same order WriteData wrote them.
                fileWriter.WriteLine("DataTypeMask.ReadMask(ref reader, mask);");
                fileWriter.WriteLine("var size = DataTypesSize.ReadSize(ref reader);");
                fileWriter.WriteLine("var startPosition = reader.Position;");
                for (var i = 0; i < properties.Length; i++)
                {
                    var property = properties[i];
                    fileWriter.WriteLine($"{property.PropertySymbol.Type.ToDisplayString()} local{i} = default;");
                    // Only flagged properties consume bytes; an unflagged one stays at its
                    // default, or throws if it is required.
                    fileWriter.WriteLine($"if (mask[{i}])");
                    fileWriter.WriteLine($"    local{i} = {datatypesNames[i]}.ReadData(ref reader);");
                    if (property.IsRequired)
                    {
                        fileWriter.WriteLine("else");
                        fileWriter.WriteLine($"    throw new Exception(\"Type: '{typeInfo.TypeSymbol.Name}', property: '{property.PropertySymbol.Name}' must have a value.\");");
                    }
                }
                
                fileWriter.WriteLine("var endPosition = reader.Position;");
                // If the properties consumed fewer bytes than the recorded size, the reader jumps
                // to the end of the block, so the next value starts where the writer placed it.
                // With a size of 12 and 8 bytes read, the position advances by 4; a larger read is
                // left as is.
                fileWriter.WriteLine("if (endPosition < startPosition + size)");
                fileWriter.WriteLine("    reader.Position = startPosition + size;");

                
                // The result is built as in DefaultObject: with an object initializer when there
                // is no constructor mapping, and otherwise with a constructor call that passes the
                // locals in argument order.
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
                // With no properties, nothing is read from the reader.
                fileWriter.WriteLine($"return new {typeInfo.TypeSymbol.Name}();");
            }
            fileWriter.EndMethod();
        }
    }
}
