/*
 * Finds the types that the attributes of one declaration ask data types for. Each attribute is
 * resolved to its class and kept only if it is the InjectDataTypes class or the class held in
 * serializeAttributeType. Each argument is then read either as a typeof expression, whose type
 * syntax goes straight to ProcessTypeDeclarationSyntax, or as a constant string naming a
 * namespace. For a namespace, the declarations that the receiver grouped under it or under a
 * nested namespace are processed, and then SearchTypesInNamespace is called. mainState is shared
 * by reference across calls, methodState lives for one call and injectState for one attribute.
 */
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Sellerix.ByteParser.Generator
{
    public static partial class DataTypesGeneratorTypesCollector
    {
        /// <summary>
        /// Collects the types that each GenerateDataType or InjectDataTypes attribute of the lists
        /// names, by typeof or by namespace; other attributes are passed over. Method is null for
        /// assembly-level attributes.
        /// </summary>
        private static void Visit(MethodDeclarationSyntax method, SyntaxList<AttributeListSyntax> attributeLists, SemanticModel semanticModel, ref CollectorState mainState)
        {
            var methodState = new MethodContext
            {
                methodDeclaration = method,
                compilationSemanticModel = semanticModel
            };

            foreach (var attribute in attributeLists.SelectMany(list => list.Attributes))
            {
                var attributeType = semanticModel.GetTypeInfo(attribute, mainState.context.CancellationToken).Type;
                // A new injectState is made for each attribute, so isInjectAttribute applies only
                // to that attribute's own arguments.
                var injectState = new InjectState
                {
                    isInjectAttribute = SymbolEqualityComparer.Default.Equals(attributeType, mainState.injectDataTypeAttributeType)
                };
                if (!injectState.isInjectAttribute && !SymbolEqualityComparer.Default.Equals(attributeType, mainState.serializeAttributeType))
                    continue;

                if (attribute.ArgumentList is null)
                    continue;

                foreach (var argument in attribute.ArgumentList.Arguments)
                {
                    if (argument.Expression is TypeOfExpressionSyntax typeOfExpression)
                    {
                        ProcessTypeDeclarationSyntax(typeOfExpression.Type, ref mainState, ref methodState, ref injectState);
                        continue;
                    }

                    // Any constant string expression counts, not only a literal; an argument that
                    // is neither typeof nor a constant string is skipped.
                    if (semanticModel.GetConstantValue(argument.Expression).Value is not string searchNamespace)
                        continue;

                    // A namespace is searched once for GenerateDataType; InjectDataTypes searches
                    // it again, so that its types fill the method's group.
                    if (!mainState.addedNamespaces.Contains(searchNamespace))
                        mainState.addedNamespaces.Add(searchNamespace);
                    else if (!injectState.isInjectAttribute)
                        continue;

                    foreach (var typesInNamespace in mainState.receiver.TypesInNamespaces)
                    {
                        // The "." keeps the match to whole namespace parts: "Shop" matches "Shop"
                        // and "Shop.Models" but not "ShopX".
                        if (typesInNamespace.Key != searchNamespace && !typesInNamespace.Key.StartsWith(searchNamespace + "."))
                            continue;

                        foreach (var declaration in typesInNamespace.Value)
                            ProcessTypeDeclarationSyntax(declaration, ref mainState, ref methodState, ref injectState);
                    }

                    SearchTypesInNamespace(searchNamespace, ref mainState, ref methodState, ref injectState);
                }
            }
        }
    }
}
