/*
 * Generates, for each bodiless method it is given, a source file that declares the method again
 * inside its enclosing namespaces and type, with a body of Inject calls. Generate builds the
 * statements from each type's data type name. For a DTO it also adds one list or dictionary data
 * type for each List or Dictionary property. It removes duplicates, then writes namespaces, type
 * and method through FileWriter in nested begin/end order. Each output file is named after the
 * method's containing type and the method name.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.CSharp;
using static Microsoft.CodeAnalysis.CSharp.SyntaxFactory;

namespace Sellerix.ByteParser.Generator
{
    public class InjectDataTypesGenerationRunner
    {
        /// <summary>
        /// Kept for the whole run so Generate can read the compilation and add sources to it.
        /// </summary>
        private readonly GeneratorExecutionContext ExecutionContext;

        public InjectDataTypesGenerationRunner(GeneratorExecutionContext executionContext)
        {
            ExecutionContext = executionContext;
        }

        /// <summary>
        /// Implements each method so that it registers the data types of its group, and the list
        /// and dictionary data types that their members need.
        /// </summary>
        public void Generate(ImmutableDictionary<MethodDeclarationSyntax, List<TypeInfo>> injectTypes)
        {
            // These are the unbound generic definitions, compared later with each property type's
            // OriginalDefinition, so List<int> and List<Foo> both match.
            var listSymbol = ExecutionContext.Compilation.GetTypeByMetadataName("System.Collections.Generic.List`1");
            var dictionarySymbol = ExecutionContext.Compilation.GetTypeByMetadataName("System.Collections.Generic.Dictionary`2");

            foreach (var methodAndTypes in injectTypes)
            {
                var method = methodAndTypes.Key;
                var statements = new List<string>();
                foreach (var typeInfo in methodAndTypes.Value)
                {
                    // The type's own data type comes first, followed by any collection data types
                    // its DTO properties need.
                    statements.Add(InjectStatement(GetTypeName(typeInfo)));
                    foreach (var collection in GetDependencyCollection(typeInfo, listSymbol, dictionarySymbol))
                    {
                        // A List has one type argument and a Dictionary has two, so the count
                        // picks the data type; e.g. a List<Foo> with Foo in namespace A becomes
                        // ListDataType<global::A.Foo>.
                        var dataTypeName = collection.TypeArguments.Length == 1 ? "ListDataType" : "DictionaryDataType";
                        var typeArguments = collection.TypeArguments.Select(t => t.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat));
                        statements.Add(InjectStatement(ParseTypeName($"global::Sellerix.ByteParser.DataTypes.Generic.{dataTypeName}<{string.Join(", ", typeArguments)}>")));
                    }
                }

                // Gives the namespaces and type header that enclose the method, so the generated
                // body is declared in the same type as the method.
                var (namespaces, pathToType) = GetNamespaceAndType(method);
                var fileWriter = new FileWriter();
                foreach (var namespaceName in namespaces)
                    fileWriter.BeginNamespace(namespaceName.Trim());
                fileWriter.BeginType(pathToType.Trim());
                // Reuses the declared modifiers, return type and name with an empty parameter
                // list, matching the receiver's rule that only parameterless methods are
                // collected.
                fileWriter.BeginMethod($"{method.Modifiers} {method.ReturnType} {method.Identifier.ValueText}()");
                // Distinct drops repeats while keeping first-seen order, e.g. when two DTOs both
                // have a List<int> property.
                foreach (var statement in statements.Distinct())
                    fileWriter.WriteLine(statement);
                fileWriter.EndMethod();
                fileWriter.EndType();
                // One EndNamespace per BeginNamespace keeps the nesting balanced.
                foreach (var _ in namespaces)
                    fileWriter.EndNamespace();

                var methodSymbol = ExecutionContext.Compilation.GetSemanticModel(method.SyntaxTree).GetDeclaredSymbol(method);
                // The hint name is the containing type's display string plus the method name, e.g.
                // A.Parser.Init.g.cs, and must be unique among the added sources.
                ExecutionContext.AddSource($"{methodSymbol.ContainingType.ToDisplayString()}.{methodSymbol.Name}.g.cs", fileWriter.ToString());
            }
        }

        /// <summary>
        /// Builds the text of a single statement that passes a new, argument-less instance of the
        /// data type to Inject, normalized to well-formed spacing.
        /// </summary>
        private static string InjectStatement(TypeSyntax dataType)
        {
            return ExpressionStatement(
                    InvocationExpression(ParseName("global::Sellerix.ByteParser.BaseLibrary.Inject"))
                        .AddArgumentListArguments(Argument(ObjectCreationExpression(dataType).WithArgumentList(ArgumentList()))))
                .NormalizeWhitespace()
                .ToFullString();
        }

        /// <summary>
        /// Yields the List and Dictionary property types of a DTO; non-DTO types such as enums
        /// yield nothing. A nested collection like List&lt;List&lt;int&gt;&gt; yields only the
        /// outer type.
        /// </summary>
        private static IEnumerable<INamedTypeSymbol> GetDependencyCollection(
            TypeInfo typeInfo,
            INamedTypeSymbol listSymbol,
            INamedTypeSymbol dictionarySymbol)
        {
            if (typeInfo is not DTOTypeInfo dtoTypeInfo)
            {
                yield break;
            }

            foreach (var property in dtoTypeInfo.Properties)
            {
                // Skips array, type-parameter and other property types that are not named types.
                if (property.PropertySymbol.Type is not INamedTypeSymbol propType)
                {
                    continue;
                }

                // Non-generic types have no type arguments and cannot be List or Dictionary, so
                // they are skipped before the symbol comparison.
                if (!propType.TypeArguments.IsDefaultOrEmpty)
                {
                    if (listSymbol.Equals(propType.OriginalDefinition, SymbolEqualityComparer.Default) ||
                        dictionarySymbol.Equals(propType.OriginalDefinition, SymbolEqualityComparer.Default))
                    {
                        yield return propType;
                    }
                }
            }
        }

        /// <summary>
        /// Maps a type to the name of its generated data type: type Foo in namespace A.B gives
        /// A.B.DataTypes.FooDataType, and a type in the global namespace gives
        /// DataTypes.FooDataType. The part list always has at least three entries, so the first two
        /// can seed the qualified name.
        /// </summary>
        private static QualifiedNameSyntax GetTypeName(TypeInfo typeInfo)
        {
            QualifiedNameSyntax name;

            var symbol = typeInfo.TypeSymbol;
            if (!symbol.ContainingNamespace.IsGlobalNamespace)
            {
                var namespaceParts = new List<string>(symbol.ContainingNamespace.ToDisplayString().Split('.'))
                {
                    "DataTypes",
                    symbol.Name + "DataType"
                };

                name = QualifiedName(IdentifierName(namespaceParts[0]), IdentifierName(namespaceParts[1]));
                for (var i = 2; i < namespaceParts.Count; i++)
                {
                    name = QualifiedName(name, IdentifierName(namespaceParts[i]));
                }
            }
            else
            {
                name = QualifiedName(IdentifierName("DataTypes"), IdentifierName(symbol.Name + "DataType"));
            }

            return name;
        }

        /// <summary>
        /// Walks from the method up through its parents. Each namespace is inserted at the front,
        /// so outer ones come first. The path is overwritten at every type level, so for nested
        /// types it ends as the outermost class, struct or record.
        /// </summary>
        private static (List<string> NamespacesOfMethod, string PathToType)
            GetNamespaceAndType(MethodDeclarationSyntax method)
        {
            var namespaces = new List<string>();
            var path = "";
            for (var node = (SyntaxNode?)method; node != null; node = node.Parent)
            {
                switch (node)
                {
                    case NamespaceDeclarationSyntax ns:
                        namespaces.Insert(0, ns.Name.ToFullString());
                        break;

                    case ClassDeclarationSyntax cds:
                        // Keeps modifiers and the type parameter list, e.g. "public partial class
                        // Parser <T>"; leftover spaces are trimmed by the caller.
                        path = $"{cds.Modifiers.ToFullString()} class {cds.Identifier.ValueText} {cds.TypeParameterList?.ToFullString()}";
                        break;

                    case StructDeclarationSyntax sds:
                        path = $"{sds.Modifiers.ToFullString()} struct {sds.Identifier.ValueText} {sds.TypeParameterList?.ToFullString()}";
                        break;

                    case RecordDeclarationSyntax rds:
                        path = $"{rds.Modifiers.ToFullString()} record {rds.Identifier.ValueText} {rds.TypeParameterList?.ToFullString()}";
                        break;
                }
            }
            return (namespaces, path);
        }
    }
}
