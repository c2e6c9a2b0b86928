/*
 * Describes one DTO property for the generator: its symbol, an optional constructor parameter
 * index, the position in which it deserializes and whether it is required.
 */
using Microsoft.CodeAnalysis;

namespace Sellerix.ByteParser.Generator
{
    public class PropertyInfo
    {
        public IPropertySymbol PropertySymbol { get; }

        public int? CtorParameterIndex { get; }

        /// <summary>
        /// order that the property would deserialize
        /// </summary>
        public int Order { get; }

        public bool IsRequired { get; }

        public PropertyInfo(
            IPropertySymbol propertySymbol,
            int? ctorParameterIndex,
            int order,
            bool isRequired)
        {
            this.PropertySymbol = propertySymbol;
            this.CtorParameterIndex = ctorParameterIndex;
            this.Order = order;
            this.IsRequired = isRequired;
        }
    }
}
