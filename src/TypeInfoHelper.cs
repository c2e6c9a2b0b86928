/*
 * Sorts a Roslyn named type into an enum description, a DTO description or null, depending on
 * whether it is an enum or has the given base DTO interface among all its interfaces. For DTOs,
 * properties carrying the data member attribute are gathered from the type and its base types and
 * sorted by the attribute's Order. The public constructors are then matched against that sorted
 * array. Both results decide whether the type is flagged as supported by the generator. Property
 * collection must come first, because constructor matching stores indexes into that array.
 */
using Microsoft.CodeAnalysis;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sellerix.ByteParser.Generator
{
    public class TypeInfoHelper
    {
        /// <summary>
        /// Enums are checked first. Any other type without the DTO interface, directly or
        /// inherited, yields null, so callers must handle null.
        /// </summary>
        public static TypeInfo GetTypeInfo(INamedTypeSymbol namedTypeSymbol, INamedTypeSymbol dataMemberAttributeType, INamedTypeSymbol ibaseDtoSymbol)
        {
            if (namedTypeSymbol.EnumUnderlyingType != null)
                return new EnumTypeInfo(namedTypeSymbol);
            else if (namedTypeSymbol.AllInterfaces.Any(i => i.Equals(ibaseDtoSymbol, SymbolEqualityComparer.Default)))
                return GetDTOTypeInfo(namedTypeSymbol, dataMemberAttributeType);
            else
                return null;
        }

        private static DTOTypeInfo GetDTOTypeInfo(INamedTypeSymbol namedTypeSymbol, INamedTypeSymbol dataMemberAttributeType)
        {
            var properties = GetProperties(namedTypeSymbol, dataMemberAttributeType);

            GetConstructorInfo(namedTypeSymbol, properties, out IMethodSymbol defaultCtor, out int[] propToCtor);

            var propertyInfo = new PropertyInfo[properties.Length];


            for (int i = 0; i < properties.Length; i++)
            {
                // propToCtor[p] holds the property index for constructor parameter p, so IndexOf
                // inverts it. For example, properties [A, B] with constructor (b, a) give mapping
                // [1, 0], and A at index 0 gets parameter position 1. If no full constructor was
                // found, the position is null.
                propertyInfo[i] = new PropertyInfo(properties[i].PropertySymbol, propToCtor.Length == 0 ? (int?)null : Array.IndexOf(propToCtor, i), properties[i].Order, properties[i].IsRequired);
            }
            // With no attributed properties, both lengths are zero, so this counts as having a
            // filling constructor.
            var supportedByGenerator = SupportedByGenerator(properties, defaultCtor != null, propToCtor.Length == properties.Length);

            return new DTOTypeInfo(namedTypeSymbol, propertyInfo, defaultCtor != null, supportedByGenerator, propToCtor);
        }

        /// <summary>
        /// Every property needs a public getter. The type then qualifies either through a
        /// constructor covering all properties, or through a parameterless constructor when every
        /// property also has a public setter.
        /// </summary>
        private static bool SupportedByGenerator(PropertyAttributeInfo[] properties, bool hasDefaultConstructor, bool hasConstructorThatFillAllProperties)
        {
            if (properties.Any(p => !p.PublicGet))
            {
                return false;
            }
            if (hasConstructorThatFillAllProperties)
            {
                return true;
            }
            else if (!hasDefaultConstructor)
            {
                return false;
            }
            else
            {
                return properties.All(p => p.PublicSet);
            }
        }

        private static PropertyAttributeInfo[] GetProperties(INamedTypeSymbol type, INamedTypeSymbol dataMemberAttributeType)
        {
            (IPropertySymbol Property, int? Order, bool? IsRequired) CreateMetadata(IPropertySymbol symbol)
            {
                int? ReadOrder()
                {
                    foreach (var attr in symbol.GetAttributes())
                    {
                        if (SymbolEqualityComparer.Default.Equals(attr.AttributeClass, dataMemberAttributeType))
                        {
                            foreach (var na in attr.NamedArguments)
                            {
                                if (na.Key == "Order")
                                {
                                    // An Order argument that is not an int yields 0.
                                    return na.Value.Value as int? ?? 0;
                                }
                            }
                            // The attribute is present without Order, so the property defaults to
                            // 0, unlike null, which means the attribute is absent.
                            return 0;
                        }
                    }
                    return null;
                }

                bool? ReadIsRequired()
                {
                    foreach (var attr in symbol.GetAttributes())
                    {
                        if (SymbolEqualityComparer.Default.Equals(attr.AttributeClass, dataMemberAttributeType))
                        {
                            foreach (var na in attr.NamedArguments)
                            {
                                if (na.Key == "IsRequired")
                                {
                                    // Only an explicit true counts as required.
                                    return na.Value.Value is bool b && b;
                                }
                            }
                            return false; //default value
                        }
                    }
                    return null;
                }

                return (symbol, ReadOrder(), ReadIsRequired());
            }
            // Properties come from the type first, then from its base types. The null-Order filter
            // drops unattributed ones. OrderBy is stable, so equal orders keep that
            // derived-before-base sequence. A missing getter or setter counts as not public.
            return GetTypeHierarchy(type)
                .SelectMany(t => t.GetMembers())
                .OfType<IPropertySymbol>()
                .Select(CreateMetadata)
                .Where(p => p.Order.HasValue)
                .OrderBy(p => p.Order)
                .Select(t => new PropertyAttributeInfo(t.Property, t.Order.Value, t.IsRequired.GetValueOrDefault(), t.Property?.GetMethod?.DeclaredAccessibility == Accessibility.Public,t.Property?.SetMethod?.DeclaredAccessibility == Accessibility.Public))
                .ToArray();
        }

        /// <summary>
        /// Only public instance constructors are considered. A zero-parameter constructor becomes
        /// defaultCtor. A constructor is matched only if its parameter count equals the property
        /// count. If several such constructors fully match, the last one's mapping wins.
        /// </summary>
        private static void GetConstructorInfo(INamedTypeSymbol type, PropertyAttributeInfo[] properties, out IMethodSymbol defaultCtor, out int[] propToCtor)
        {
            defaultCtor = null;
            propToCtor = Array.Empty<int>();

            // A parameter that finds no property can leave an index from an earlier constructor
            // here, but it is never published because allParameters is then false.
            int[] mapping = new int[properties.Length];

            foreach (var method in type.Constructors)
            {
                if (method.IsStatic || method.DeclaredAccessibility != Accessibility.Public)
                    continue;

                if(method is IMethodSymbol methodSymbol)
                {
                    if (methodSymbol.Parameters.Length == 0)
                    {
                        defaultCtor = methodSymbol;
                    }
                    else if(methodSymbol.Parameters.Length == properties.Length)
                    {
                        bool allParameters = true;

                        for (int i = 0; i < methodSymbol.Parameters.Length; i++)
                        {
                            bool parameterFound = false;
                            for (int j = 0; j < properties.Length; j++)
                            {
                                // A parameter matches a property only when the types are
                                // symbol-equal and the names are equal ignoring case, so parameter
                                // "name" matches property "Name". If several properties match, the
                                // last one wins.
                                if (SymbolEqualityComparer.Default.Equals(
                                    methodSymbol.Parameters[i].Type,
                                    properties[j].PropertySymbol.Type))
                                {
                                    if (methodSymbol.Parameters[i].Name.Equals(properties[j].PropertySymbol.Name, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        mapping[i] = j;
                                        parameterFound = true;
                                    }
                                }
                            }
                            allParameters &= parameterFound;
                        }
                        // The mapping is published only when every parameter found a member. A copy
                        // is published, since later constructors reuse the array.
                        if (allParameters)
                        {
                            propToCtor = mapping.ToArray();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Per-property data passed from GetProperties to constructor matching and the support
        /// check.
        /// </summary>
        struct PropertyAttributeInfo
        {
            public IPropertySymbol PropertySymbol { get; }
            public int Order { get;  }
            public bool IsRequired { get; }
            public bool PublicGet { get; }
            public bool PublicSet { get; }

            public PropertyAttributeInfo(IPropertySymbol propertySymbol, int order, bool isRequired, bool publicGet, bool publicSet)
            {
                PropertySymbol = propertySymbol;
                Order = order;
                IsRequired = isRequired;
                PublicGet = publicGet;
                PublicSet = publicSet;
            }
        }

        /// <summary>
        /// Lazily yields the type itself, then each base type, until BaseType is null.
        /// </summary>
        internal static IEnumerable<INamedTypeSymbol> GetTypeHierarchy(INamedTypeSymbol type)
        {
            while (type != null)
            {
                yield return type;
                type = type.BaseType;
            }
        }
    }
}
