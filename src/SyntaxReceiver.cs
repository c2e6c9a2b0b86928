/*
 * Gathers syntax during the generator's syntax walk: every compilation unit, every method with no
 * parameters and no block body, and each type declared directly in a block namespace, grouped by
 * namespace name.
 */
using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Sellerix.ByteParser.Generator
{
    class SyntaxReceiver : ISyntaxReceiver
    {
        public List<CompilationUnitSyntax> CompilationUnit { get; } = new List<CompilationUnitSyntax>();

        public List<MethodDeclarationSyntax> Methods { get; } = new List<MethodDeclarationSyntax>();

        public Dictionary<string, List<BaseTypeDeclarationSyntax>> TypesInNamespaces { get; } = new Dictionary<string, List<BaseTypeDeclarationSyntax>>();

        public void OnVisitSyntaxNode(SyntaxNode syntaxNode)
        {
            if (syntaxNode is CompilationUnitSyntax cu)
            {
                CompilationUnit.Add(cu);
            }

            if (syntaxNode is MethodDeclarationSyntax method)
            {
                if (method.ParameterList is { } parameterList)
                {
                    // Body is also null for expression-bodied methods, which use ExpressionBody
                    // instead, so those are collected too.
                    if (parameterList.Parameters.Count == 0 && method.Body == null)
                    {
                        Methods.Add(method);
                    }
                }
            }

            // Types nested in other types or declared in file-scoped namespaces have a different
            // parent and are not recorded.
            if (syntaxNode is BaseTypeDeclarationSyntax btds && syntaxNode.Parent is NamespaceDeclarationSyntax namespaceSyntax)
            {
                // Dropping trivia keeps whitespace and comments out of the key, so the same
                // namespace declared in several files shares one list.
                string namespaceName = namespaceSyntax.Name.WithoutTrivia().ToFullString();
                if (TypesInNamespaces.TryGetValue(namespaceName, out var types))
                {
                    types.Add(btds);
                }
                else
                {
                    TypesInNamespaces[namespaceName] = new List<BaseTypeDeclarationSyntax>() { btds };
                }
            }
        }
    }
}
