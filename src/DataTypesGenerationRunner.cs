using System.Collections.Generic;
using System.Collections.Immutable;
using Microsoft.CodeAnalysis;

namespace Sellerix.ByteParser.Generator
{
    /// <summary>
    /// Data types generation <br />
    /// Для генерации данных
    /// </summary>
    public class DataTypesGenerationRunner
    {
        private readonly IBaseDTORefDataTypeGenerator BaseDTORefDataTypeGenerator;
        private readonly IBaseDTOValueTypeDataTypeGenerator BaseDTOValueTypeDataTypeGenerator;
        private readonly EnumDataTypeGenerator EnumDataTypeGenerator;

        private readonly GeneratorExecutionContext ExecutionContext;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="executionContext"></param>
        public DataTypesGenerationRunner(GeneratorExecutionContext executionContext)
        {
            ExecutionContext = executionContext;

            // A runner is built anew on each Execute call, so these generators and the context
            // they use never outlive one generation pass.
            BaseDTORefDataTypeGenerator = new IBaseDTORefDataTypeGenerator();
            BaseDTOValueTypeDataTypeGenerator = new IBaseDTOValueTypeDataTypeGenerator();
            EnumDataTypeGenerator = new EnumDataTypeGenerator();
        }

        /// <summary>
        /// Adds one data type source for each type. A type named twice arrives as two equal-looking
        /// records, so only its first is emitted.
        /// </summary>
        public void GenerateDataTypes(ImmutableArray<TypeInfo> types)
        {
            var hintNames = new HashSet<string>();
            foreach (var typeInfo in types)
            {
                var hintName = $"{typeInfo.TypeSymbol.ToDisplayString()}DataType.g.cs";
                if (!hintNames.Add(hintName))
                    continue;

                IDataTypeGenerator generator = typeInfo switch
                {
                    EnumTypeInfo => EnumDataTypeGenerator,
                    DTOTypeInfo { TypeSymbol.IsValueType: true } => BaseDTOValueTypeDataTypeGenerator,
                    _ => BaseDTORefDataTypeGenerator
                };
                ExecutionContext.AddSource(hintName, generator.Generate(typeInfo));
            }
        }
    }
}
