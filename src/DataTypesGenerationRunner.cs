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

            ExecutionContext = executionContext;
        }
    }
}
