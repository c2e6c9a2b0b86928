/*
 * Runs the generator on compilations built in memory and checks which files it adds. Compile gives
 * each compilation every DLL in the running runtime's folder plus the references a test passes.
 * Generate runs the driver, asserts that the generator threw nothing and that the compilation with
 * the generated code has no errors, and returns the sorted hint names. The tests cover a namespace
 * searched in a referenced project or in a compiled image, a type named twice, the types the
 * generator passes over, and the case where the attributes or IBaseDTO can't be found.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Sellerix.ByteParser.Generator.Attributes;
using Sellerix.Types.Interfaces;
using Xunit;

namespace Sellerix.ByteParser.Generator.Tests
{
    /// <summary>
    /// Runs DataTypesGenerator through CSharpGeneratorDriver, for the cases that need references a
    /// project can't give.
    /// </summary>
    public class CollectorTests
    {
        /// <summary>
        /// These are all the DLL files next to the assembly that holds object, so the test
        /// compilations see the same framework as the test process.
        /// </summary>
        private static readonly MetadataReference[] FrameworkReferences = Directory
            .GetFiles(Path.GetDirectoryName(typeof(object).Assembly.Location), "*.dll")
            .Select(path => (MetadataReference)MetadataReference.CreateFromFile(path))
            .ToArray();

        /// <summary>
        /// These point at the attributes and IBaseDTO assemblies that the test project itself
        /// loaded, through their file locations.
        /// </summary>
        private static readonly MetadataReference AttributesReference = MetadataReference.CreateFromFile(typeof(GenerateDataTypeAttribute).Assembly.Location);
        private static readonly MetadataReference LibraryReference = MetadataReference.CreateFromFile(typeof(IBaseDTO).Assembly.Location);

        /// <summary>
        /// One enum and one IBaseDTO class with a DataMember property. It is compiled as a separate
        /// library in one test and appended to the consumer source in another.
        /// </summary>
        private const string Models = @"
namespace Shop.Models
{
    public enum Color { Red, Green }

    public class Order : Sellerix.Types.Interfaces.IBaseDTO
    {
        [System.Runtime.Serialization.DataMember] public int Id { get; set; }
    }
}";

        /// <summary>
        /// Parses the source into a single tree and creates a DLL compilation. No generator runs
        /// here.
        /// </summary>
        private static CSharpCompilation Compile(string name, string source, params MetadataReference[] references)
        {
            return CSharpCompilation.Create(name, new[] { CSharpSyntaxTree.ParseText(source) }, FrameworkReferences.Concat(references),
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
        }

        /// <summary>
        /// Returns the hint names of the generated files, after checking that the generator threw
        /// nothing and that the consuming compilation with them has no error.
        /// </summary>
        private static string[] Generate(string source, params MetadataReference[] references)
        {
            // The output compilation includes the generated trees. The diagnostics that the driver
            // returns are discarded, because errors are checked on the output instead.
            var driver = CSharpGeneratorDriver.Create(new DataTypesGenerator())
                .RunGeneratorsAndUpdateCompilation(Compile("Consumer", source, references), out var output, out _);
            // Single fits because only one generator is given to the driver.
            var result = driver.GetRunResult().Results.Single();

            Assert.Null(result.Exception);
            // This is checked on the output compilation, so the generated code must also compile
            // against the references the test passed.
            Assert.Empty(output.GetDiagnostics().Where(d => d.Severity == DiagnosticSeverity.Error));
            // The hint names are sorted so that the expected arrays don't depend on the order in
            // which files were added.
            return result.GeneratedSources.Select(s => s.HintName).OrderBy(n => n).ToArray();
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Namespace_IsSearchedInReferencedAssembliesAndProjects(bool asProject)
        {
            var library = Compile("Shop", Models, LibraryReference);
            MetadataReference reference;
            // A compilation reference still carries source symbols, while the emitted image gives
            // metadata only. Both cases must produce the same two files.
            if (asProject)
            {
                reference = library.ToMetadataReference();
            }
            else
            {
                using var image = new MemoryStream();
                Assert.True(library.Emit(image).Success);
                reference = MetadataReference.CreateFromImage(image.ToArray());
            }

            // The namespace "Shop" holds no type itself and the consumer source declares none, so
            // both files can only come from Shop.Models inside the referenced library.
            var generated = Generate(@"[assembly: Sellerix.ByteParser.Generator.Attributes.GenerateDataType(""Shop"")]",
                AttributesReference, LibraryReference, reference);

            // Each hint name is the full name of the type followed by "DataType.g.cs".
            Assert.Equal(new[] { "Shop.Models.ColorDataType.g.cs", "Shop.Models.OrderDataType.g.cs" }, generated);
        }

        [Fact]
        public void TypeNamedTwice_GetsOneFile()
        {
            // Order is named once by typeof and once again through its namespace, yet the expected
            // array holds its hint name only once.
            var generated = Generate(@"
[assembly: Sellerix.ByteParser.Generator.Attributes.GenerateDataType(typeof(Shop.Models.Order))]
[assembly: Sellerix.ByteParser.Generator.Attributes.GenerateDataType(""Shop.Models"")]" + Models,
                AttributesReference, LibraryReference);

            Assert.Equal(new[] { "Shop.Models.ColorDataType.g.cs", "Shop.Models.OrderDataType.g.cs" }, generated);
        }

        [Fact]
        public void IneligibleTypes_GetNothing()
        {
            // Abstract, Generic, Plain (no IBaseDTO), HiddenGetter (private getter) and NoSetter
            // (get-only with no constructor for it) get nothing. Accepted is also get-only, but
            // its constructor takes an id parameter for Id.
            var generated = Generate(@"
using System.Runtime.Serialization;
using Sellerix.Types.Interfaces;

[assembly: Sellerix.ByteParser.Generator.Attributes.GenerateDataType(""Shop"")]

namespace Shop
{
    public abstract class Abstract : IBaseDTO { [DataMember] public int Id { get; set; } }
    public class Generic<T> : IBaseDTO { [DataMember] public int Id { get; set; } }
    public class Plain { [DataMember] public int Id { get; set; } }
    public class HiddenGetter : IBaseDTO { [DataMember] public int Id { private get; set; } }
    public class NoSetter : IBaseDTO { [DataMember] public int Id { get; } }
    public class Accepted : IBaseDTO { public Accepted(int id) { Id = id; } [DataMember] public int Id { get; } }
}", AttributesReference, LibraryReference);

            Assert.Equal(new[] { "Shop.AcceptedDataType.g.cs" }, generated);
        }

        [Theory]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void NothingIsGenerated_WhenLibraryTypesAreMissing(bool withAttributes, bool withLibrary)
        {
            // The null entry is dropped, so each case passes exactly one of the two references:
            // the first case lacks the attributes assembly, the second lacks IBaseDTO.
            var references = new[] { withAttributes ? AttributesReference : null, withLibrary ? LibraryReference : null }.Where(r => r != null).ToArray();
            var compilation = Compile("Consumer", @"
[assembly: Sellerix.ByteParser.Generator.Attributes.GenerateDataType(typeof(Shop.Color))]
namespace Shop { public enum Color { Red } }", references);

            // RunGenerators is used without a check of the output compilation, because without the
            // attributes assembly the attribute in the source can't bind.
            var result = CSharpGeneratorDriver.Create(new DataTypesGenerator()).RunGenerators(compilation).GetRunResult().Results.Single();

            // With either assembly missing, the generator must neither throw nor add any file.
            Assert.Null(result.Exception);
            Assert.Empty(result.GeneratedSources);
        }
    }
}
