using System;

namespace Sellerix.ByteParser.Generator.Attributes
{
    /// <summary>
    /// Names the enums and IBaseDTO types, by typeof or by namespace, that get a generated data type
    /// <br />
    /// Указывает типы, по typeof или по пространству имён, для которых генерируется тип данных
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Method, AllowMultiple = true)]
    public sealed class GenerateDataTypeAttribute : Attribute
    {
        public GenerateDataTypeAttribute(params Type[] types)
        {
        }

        public GenerateDataTypeAttribute(params string[] namespaces)
        {
        }
    }
}
