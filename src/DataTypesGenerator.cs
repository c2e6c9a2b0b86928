/*
 * Drives the source generator. When the registered syntax receiver is present, it collects the
 * types to generate plus per-method inject lists, then hands them first to the data-type runner
 * and then to the inject runner. The collector threads one CollectorState by ref through every
 * step, so the collections it accumulates are shared by all nested calls. MethodContext carries
 * the method being visited and its semantic model. InjectState decides whether an accepted type
 * also joins that method's inject list. Every accepted type goes into one set, while inject
 * entries are grouped by method declaration.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;

namespace Sellerix.ByteParser.Generator
{
    /// <summary>
    /// Source generator to create data types serialize-parse type
    /// <br />
    /// Генератор исходного кода для создания типов данных сериализации-парсинга
    /// </summary>
    [Generator]
    public class DataTypesGenerator : ISourceGenerator
    {
        /// <inheritdoc />
        public void Execute(GeneratorExecutionContext context)
        {
            // Execute proceeds only when the receiver created in Initialize is present; the
            // collector casts it again and also returns an empty set if it is missing.
            if (context.SyntaxReceiver is not SyntaxReceiver)
                return;

            var generatorInfo = DataTypesGeneratorTypesCollector.GetGenerationInfo(context);

            // Returning here skips both runners when neither types nor inject lists were found, so
            // no source is added.
            if (generatorInfo.IsEmpty)
                return;

            // Cancellation is checked once more before any call to AddSource, so a cancellation
            // seen here leaves the output without generated files.
            context.CancellationToken.ThrowIfCancellationRequested();

            var generationRunner = new DataTypesGenerationRunner(context);
            // Data types are added before the inject runner runs, and both runners write through
            // the same context.
            generationRunner.GenerateDataTypes(generatorInfo.TypesToDataTypes);

            var injectGenerationRunner = new InjectDataTypesGenerationRunner(context);
            injectGenerationRunner.Generate(generatorInfo.InjectTypes);
        }

        /// <inheritdoc />
        public void Initialize(GeneratorInitializationContext context)
        {
            // Execute later reads the receiver built by this factory back from
            // context.SyntaxReceiver.
            context.RegisterForSyntaxNotifications(() => new SyntaxReceiver());
        }
    }

    /// <summary>
    /// Collector of types for data types generation
    /// <br />
    /// Сборщик типов для генерации данных
    /// </summary>
    public static partial class DataTypesGeneratorTypesCollector
    {
        /// <summary>
        /// Per-method data used while visiting attributes: the method being visited, which is null
        /// for compilation-unit attributes, and the semantic model that resolves non-declaration
        /// syntax nodes.
        /// </summary>
        private struct MethodContext
        {
            public MethodDeclarationSyntax methodDeclaration;
            public SemanticModel compilationSemanticModel;
        }
        /// <summary>
        /// When true, ProcessTypeDeclarationSyntax also appends each accepted type to the current
        /// method's inject list.
        /// </summary>
        private struct InjectState
        {
            public bool isInjectAttribute;
        }
        /// <summary>
        /// A struct that is always passed by ref, so field assignments made in nested calls are
        /// seen by the caller; a by-value copy would drop them.
        /// </summary>
        private struct CollectorState
        {
            public INamedTypeSymbol serializeAttributeType;
            public INamedTypeSymbol injectDataTypeAttributeType;

            public List<string> addedNamespaces;
            public SyntaxReceiver receiver;
            public GeneratorExecutionContext context;

            public INamedTypeSymbol dataMemberAttributeType;
            public INamedTypeSymbol ibaseDtoType;

            /// <summary>
            /// A set, so a type reached through several attributes or references is kept once, as
            /// far as TypeInfo equality decides.
            /// </summary>
            public HashSet<TypeInfo> types;
            /// <summary>
            /// Keyed by the method's syntax node; each value is a plain List, so it can hold the
            /// same type more than once.
            /// </summary>
            public Dictionary<MethodDeclarationSyntax, List<TypeInfo>> injectTypes;
        }

        /// <summary>
        /// Get generator working set <br />
        /// Получить набор работы генератора
        /// </summary>
        /// <param name="context">Generator execution context/Контекст запуска генератора</param>
        /// <returns></returns>
        public static GeneratorWorkingSet GetGenerationInfo(GeneratorExecutionContext context)
        {
            var mainState = new CollectorState();
            mainState.context = context;
            mainState.types = new HashSet<TypeInfo>();
            // Both collections are created before any visiting, so nested calls can add to them
            // without null checks.
            mainState.injectTypes = new Dictionary<MethodDeclarationSyntax, List<TypeInfo>>();

            // get the attribute types
            mainState.serializeAttributeType = mainState.context.Compilation.GetTypeByMetadataName("Sellerix.ByteParser.Generator.Attributes.GenerateDataTypeAttribute");
            // GetTypeByMetadataName returns null when the compilation does not see exactly one
            // type with that name; these results are checked together below.
            mainState.injectDataTypeAttributeType = mainState.context.Compilation.GetTypeByMetadataName("Sellerix.ByteParser.Generator.Attributes.InjectDataTypesAttribute");

            mainState.ibaseDtoType = mainState.context.Compilation.GetTypeByMetadataName("Sellerix.Types.Interfaces.IBaseDTO");
            mainState.dataMemberAttributeType = mainState.context.Compilation.GetTypeByMetadataName("System.Runtime.Serialization.DataMemberAttribute");


            // First get all of the nodes that are marked with an attribute that is decorated using the GenerateDataTypeAttribute attribute. 
            mainState.receiver = context.SyntaxReceiver as SyntaxReceiver;
            // If the receiver or any of the four types cannot be resolved, nothing can be matched,
            // so an empty working set is returned and Execute adds no source.
            if (mainState.receiver == null
                || mainState.serializeAttributeType == null
                || mainState.injectDataTypeAttributeType == null
                || mainState.ibaseDtoType == null
                || mainState.dataMemberAttributeType == null)
            {
                return GeneratorWorkingSet.Empty;
            }

            mainState.addedNamespaces = new List<string>();
            // Go through all compilation units
            foreach (CompilationUnitSyntax compilationUnit in mainState.receiver.CompilationUnit)
            {
                mainState.context.CancellationToken.ThrowIfCancellationRequested();
                // Each syntax tree needs its own semantic model, because a model built for another
                // tree cannot resolve these nodes.
                SemanticModel classCompilationSemanticModel = mainState.context.Compilation.GetSemanticModel(compilationUnit.SyntaxTree);
                // Compilation units are visited with no method, so types found through their
                // attributes can reach only the type set and never an inject list.
                Visit(null, compilationUnit.AttributeLists, classCompilationSemanticModel, ref mainState);
            }

            //Go through all methods
            foreach (MethodDeclarationSyntax methodDeclarationSyntax in mainState.receiver.Methods)
            {
                context.CancellationToken.ThrowIfCancellationRequested();
                SemanticModel methodSemanticModel = mainState.context.Compilation.GetSemanticModel(methodDeclarationSyntax.SyntaxTree);
                // Methods are visited after compilation units; passing the method is what lets
                // accepted types be grouped under it when the inject flag is set.
                Visit(methodDeclarationSyntax, methodDeclarationSyntax.AttributeLists, methodSemanticModel, ref mainState);
            }

            // Both collections are copied into immutable containers, but the lists inside the
            // dictionary remain the same mutable List instances.
            return new GeneratorWorkingSet(mainState.types.ToImmutableArray(), mainState.injectTypes.ToImmutableDictionary());
        }

        /// <summary>
        /// Scans metadata references and source project references for types whose namespace is
        /// searchNamespace or one of its sub-namespaces. Types from project references are
        /// only gathered by the walker and are resolved after the reference loop.
        /// </summary>
        private static void SearchTypesInNamespace(string searchNamespace, ref CollectorState mainState, ref MethodContext methodState, ref InjectState injectState)
        {
            // A single walker gathers names from every project reference, so its results are
            // resolved once, after the loop.
            var walker = new Walker(mainState.context.CancellationToken);

            foreach (var metadataReference in mainState.context.Compilation.References)
            {
                // Reference kinds other than these two fall through the switch and are ignored.
                switch (metadataReference)
                {
                    case PortableExecutableReference portableReference:

                        var metadata = portableReference.GetMetadata();
                        // An assembly can span several modules, so every module's type table is
                        // read; any other metadata kind stops generation with an exception.
                        ImmutableArray<ModuleMetadata> modulesMetadata = metadata switch
                        {
                            AssemblyMetadata assemblyMetadata => assemblyMetadata.GetModules(),
                            ModuleMetadata moduleMetadata => ImmutableArray.Create(moduleMetadata),
                            _ => throw new InvalidOperationException("Unknown metadata type: " + metadata.GetType()),
                        };
                        foreach (var moduleMetadata in modulesMetadata)
                        {
                            var metadataReader = moduleMetadata.GetMetadataReader();
                            foreach (var typeDefinitionHandle in metadataReader.TypeDefinitions)
                            {
                                var typeDefinition = metadataReader.GetTypeDefinition(typeDefinitionHandle);

                                string containingNamespace = metadataReader.GetString(typeDefinition.Namespace);
                                // Matches the namespace itself or a sub-namespace; the added dot
                                // keeps "App.Models" from matching "App.ModelsExtra".
                                if (containingNamespace == searchNamespace || containingNamespace.StartsWith(searchNamespace + "."))
                                {
                                    string typeName = containingNamespace + '.' + metadataReader.GetString(typeDefinition.Name);

                                    // The name is resolved against the current compilation; a type
                                    // it cannot see, or one defined more than once, yields null
                                    // and is skipped.
                                    var symbol = mainState.context.Compilation.GetTypeByMetadataName(typeName);
                                    if (symbol is not null)
                                        ProcessTypeDeclarationSyntax(symbol, ref mainState, ref methodState, ref injectState);
                                }
                            }
                        }

                        break;

                    case CompilationReference sourceCompilationReference:

                        foreach (var syntaxTree in sourceCompilationReference.Compilation.SyntaxTrees)
                        {
                            // A project reference is a source compilation with no metadata table
                            // to read, so its syntax trees are walked for declarations instead.
                            walker.Visit(syntaxTree.GetRoot(mainState.context.CancellationToken));
                        }

                        break;
                }
            }

            foreach (var typesInNamespace in walker.TypesInNamespaces)
            {
                // Uses the same exact-or-sub-namespace rule as the metadata branch.
                if (typesInNamespace.Key == searchNamespace || typesInNamespace.Key.StartsWith(searchNamespace + "."))
                {
                    foreach (var typeName in typesInNamespace.Value)
                    {
                        INamedTypeSymbol namedType = mainState.context.Compilation.GetTypeByMetadataName(typeName);
                        if (namedType is null)
                            continue;

                        ProcessTypeDeclarationSyntax(namedType, ref mainState, ref methodState, ref injectState);
                    }
                }
            }
        }

        /// <summary>
        /// Records the full names of types declared directly inside a block namespace declaration,
        /// grouped under that declaration's name.
        /// </summary>
        private class Walker : SyntaxWalker
        {
            public Dictionary<string, List<string>> TypesInNamespaces { get; } = new();

            private readonly System.Threading.CancellationToken _cancellationToken;

            public Walker(System.Threading.CancellationToken cancellationToken)
            {
                _cancellationToken = cancellationToken;
            }

            public override void Visit(SyntaxNode node)
            {
                _cancellationToken.ThrowIfCancellationRequested();

                if (node is BaseTypeDeclarationSyntax declaration)
                {
                    SyntaxToken declarationIdentifier = declaration.Identifier;

                    // A type whose parent is another type or a file-scoped namespace is not
                    // recorded; the walker keeps descending into it instead.
                    if (node.Parent is NamespaceDeclarationSyntax namespaceDeclaration)
                    {
                        // The key is only the name written on this declaration, so for a namespace
                        // block nested in another block the outer name is not prepended.
                        string namespaceName = namespaceDeclaration.Name.WithoutTrivia().ToFullString();
                        string fullTypeName = namespaceName + '.' + declarationIdentifier.WithoutTrivia().ToFullString();
                        if (TypesInNamespaces.TryGetValue(namespaceName, out var namespaceTypes))
                        {
                            namespaceTypes.Add(fullTypeName);
                        }
                        else
                        {
                            TypesInNamespaces[namespaceName] = new List<string>()
                            {
                                fullTypeName
                            };
                        }

                        // Returning without calling the base skips the type's members, so types
                        // nested inside a recorded type are never visited.
                        return;
                    }
                }

                base.Visit(node);
            }
        }

        private static void ProcessTypeDeclarationSyntax(SyntaxNode node, ref CollectorState mainState, ref MethodContext methodState, ref InjectState injectState)
        {
            ISymbol? symbol;

            if (node is BaseTypeDeclarationSyntax baseTypeDeclaration)
            {
                // The declaration can come from a tree other than the method's, so the semantic
                // model is taken from its own tree.
                SemanticModel typeDeclarationSemanticModel = mainState.context.Compilation.GetSemanticModel(baseTypeDeclaration.SyntaxTree);
                symbol = typeDeclarationSemanticModel.GetDeclaredSymbol(baseTypeDeclaration);
            }
            else
            {
                // Relies on methodState holding a semantic model for this node's tree;
                // ConvertedType is the node's type after any implicit conversion.
                Microsoft.CodeAnalysis.TypeInfo typeInfo = methodState.compilationSemanticModel.GetTypeInfo(node);
                symbol = typeInfo.ConvertedType;
            }

            // Symbols that are not named types, such as arrays or pointers, are ignored.
            if (symbol is INamedTypeSymbol namedType)
                ProcessTypeDeclarationSyntax(namedType, ref mainState, ref methodState, ref injectState);
        }

        private static void ProcessTypeDeclarationSyntax(INamedTypeSymbol namedType,
                                                         ref CollectorState mainState,
                                                         ref MethodContext methodState,
                                                         ref InjectState injectState)
        {
            // Abstract classes and interfaces both report IsAbstract, so neither gets a data type.
            if (namedType.IsAbstract)
                return;

            // IsGenericType is true for generic definitions and for constructed types such as
            // List<int> alike, so every generic type is skipped.
            if (namedType.IsUnboundGenericType || namedType.IsGenericType)
                return;

            // The helper receives the DataMember attribute and the base DTO interface; a null
            // result or one that does not support a generated data type ends processing.
            TypeInfo? typeInfo = TypeInfoHelper.GetTypeInfo(namedType, mainState.dataMemberAttributeType, mainState.ibaseDtoType);
            if (typeInfo is null || !typeInfo.SupportGeneratedDataType)
                return;

            // The type joins the shared set whatever the inject flag says, so injected types still
            // get their own data type generated.
            mainState.types.Add(typeInfo);

            if (injectState.isInjectAttribute)
            {
                // Without a method, as for compilation-unit attributes, the inject flag has no
                // effect.
                if (methodState.methodDeclaration is not null)
                {
                    // The first type found for a method creates that method's list.
                    if (mainState.injectTypes.TryGetValue(methodState.methodDeclaration, out var list))
                        list.Add(typeInfo);
                    else
                        mainState.injectTypes[methodState.methodDeclaration] = new() { typeInfo };
                }
            }
        }
    }
}
