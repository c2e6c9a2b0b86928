using System;

namespace Sellerix.ByteParser.Generator.Attributes
{
    /// <summary>
    /// Marks a parameterless partial method without a body; the generator implements it so that it
    /// registers the data types of the types named, by typeof or by namespace
    /// <br />
    /// Помечает partial-метод, который регистрирует типы данных указанных типов
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class InjectDataTypesAttribute : Attribute
    {
        public InjectDataTypesAttribute(params Type[] types)
        {
        }

        public InjectDataTypesAttribute(params string[] namespaces)
        {
        }
    }
}
