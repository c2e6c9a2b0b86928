using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Sellerix.ByteParser.Generator
{
    /// <summary>
    /// Набор рабочей информации для генератора
    /// </summary>
    public record GeneratorWorkingSet(
        ImmutableArray<TypeInfo> TypesToDataTypes,
        ImmutableDictionary<MethodDeclarationSyntax, List<TypeInfo>> InjectTypes
        )
    {
        /// <summary>
        /// A new instance is created on each access. IsEmpty uses IsDefaultOrEmpty, so a default
        /// array counts as empty instead of throwing.
        /// </summary>
        public static GeneratorWorkingSet Empty => new(
            ImmutableArray<TypeInfo>.Empty,
            ImmutableDictionary<MethodDeclarationSyntax, List<TypeInfo>>.Empty
            );

        /// <summary>
        /// True if generation aren't need
        /// <br />
        /// Истина, если генерация не требуется
        /// </summary>
        public bool IsEmpty => (TypesToDataTypes.IsDefaultOrEmpty && InjectTypes.IsEmpty);
    }
}
