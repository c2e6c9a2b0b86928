/*
 * Tests the data types that the generator made at build time for the models of this project:
 * enums, class DTOs and struct DTOs. The tests check the bytes written, round trips, required
 * members, reading through a constructor, DefaultObject and change checks, skipping bytes that the
 * reader doesn't read, view strings, and registration through Registry.Register. Write returns the
 * exact bytes of one WriteData call, and RoundTrip reads those bytes back with a new reader.
 */
using System;
using System.Collections.Generic;
using Sellerix.ByteParser;
using Sellerix.ByteParser.DataTypes;
using Sellerix.ByteParser.Experimental;
using Catalog.Models;
using Catalog.Models.Extra;
using Catalog.Other;
using Xunit;

namespace Sellerix.ByteParser.Generator.Tests
{
    /// <summary>
    /// Data types that the compiler generated for this project's models, registered by the
    /// generated Registry.Register.
    /// </summary>
    public class GeneratedDataTypesTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so Register runs again before every test.
        /// Tests that use GetValue rely on it.
        /// </summary>
        public GeneratedDataTypesTests()
        {
            Registry.Register();
        }

        private static byte[] Write<T>(BaseDataType<T> dataType, T value)
        {
            var writer = new DataWriter(16);
            dataType.WriteData(ref writer, value);
            return writer.GetDataAndDispose();
        }

        /// <summary>
        /// The reader starts at the first byte, and the test doesn't check whether every byte was
        /// read.
        /// </summary>
        private static T RoundTrip<T>(BaseDataType<T> dataType, T value)
        {
            var reader = new DataReader(Write(dataType, value));
            return dataType.ReadData(ref reader);
        }

        [Fact]
        public void Enum_IsWrittenThroughItsUnderlyingType()
        {
            // Each generated data type sits in a DataTypes namespace under its model's namespace:
            // Catalog.Other.Level gives Catalog.Other.DataTypes.LevelDataType. The nested
            // Settings.Mode gives Catalog.Other.DataTypes.ModeDataType, named by the nested type
            // only.
            var dataType = new Catalog.Other.DataTypes.LevelDataType();

            // Level is backed by long, so its size is 8. High = 5_000_000_000 doesn't fit in 32
            // bits, so these bytes show that the long is written in full.
            Assert.Equal(8, dataType.Size);
            Assert.Equal(BitConverter.GetBytes(5_000_000_000L), Write(dataType, Level.High));
            Assert.Equal(Level.High, RoundTrip(dataType, Level.High));
            // CustomParse on an enum data type takes the member name, here "Green".
            Assert.Equal(Shade.Green, new Catalog.Models.DataTypes.ShadeDataType().CustomParse("Green"));
            // Mode is backed by short and On = 300 doesn't fit in a byte, so the round trip fails
            // if the wrong underlying type is used.
            Assert.Equal(Settings.Mode.On, RoundTrip(new Catalog.Other.DataTypes.ModeDataType(), Settings.Mode.On));
        }

        [Fact]
        public void ClassDto_RoundTrips_WithOptionalMemberLeftEmpty()
        {
            // Count and Stock are not set: Count comes back as 0 and Stock as null. A null member
            // without IsRequired therefore survives the round trip.
            var item = RoundTrip(new Catalog.Models.DataTypes.ItemDataType(), new Item { Name = "pen", Shade = Shade.Red, Numbers = new List<int> { 3, 4 } });

            Assert.Equal("pen", item.Name);
            Assert.Equal(0, item.Count);
            Assert.Equal(Shade.Red, item.Shade);
            Assert.Equal(new List<int> { 3, 4 }, item.Numbers);
            Assert.Null(item.Stock);
        }

        [Fact]
        public void ClassDto_ThrowsWhenRequiredReferenceMemberIsNull()
        {
            // Name is null and marked IsRequired, so WriteData throws. Assert.Throws needs the
            // exact type Exception, not a subclass.
            var exception = Assert.Throws<Exception>(() => Write(new Catalog.Models.DataTypes.ItemDataType(), new Item { Count = 1 }));
            Assert.Contains("'Name' is required", exception.Message);
        }

        [Fact]
        public void ClassDto_IsBuiltThroughItsConstructorMapping()
        {
            var dataType = new Catalog.Models.DataTypes.PairDataType();

            // Pair has only get-only members, so the reader must build it through Pair(int right,
            // string left), matching the parameters to the members by name rather than by
            // position.
            var pair = RoundTrip(dataType, new Pair(7, "left"));

            Assert.Equal("left", pair.Left);
            Assert.Equal(7, pair.Right);
            // Item's DefaultObject has "" for its string (see below), whereas Pair's, built
            // through its constructor, leaves Left null.
            Assert.Null(dataType.DefaultObject.Left);
        }

        [Fact]
        public void ClassDto_DefaultObjectAndChanges()
        {
            var dataType = new Catalog.Models.DataTypes.ItemDataType();
            var item = new Item { Name = "a", Numbers = new List<int> { 1 } };

            Assert.Equal("", dataType.DefaultObject.Name);
            // 5 is the number of DataMember properties on Item.
            Assert.Equal(5, dataType.PropertiesCount);
            // Changes are compared member by member, so two separate lists that hold the same
            // items count as unchanged. Null against an object is a change, but null against null
            // is not.
            Assert.False(dataType.IsObjectsChanged(item, new Item { Name = "a", Numbers = new List<int> { 1 } }));
            Assert.True(dataType.IsObjectsChanged(item, new Item { Name = "a", Numbers = new List<int> { 2 } }));
            Assert.True(dataType.IsObjectsChanged(item, null));
            Assert.False(dataType.IsObjectsChanged(null, null));
        }

        [Fact]
        public void ClassDto_ReaderSkipsBytesItDoesNotRead()
        {
            // A block written by a newer version: one more member's bytes than Pair reads.
            var inner = new DataWriter(16);
            // The inner block holds Left ("x") and Right (2) in the order that Pair reads them,
            // then a long that Pair never reads.
            BaseLibrary.GetValue<string>().WriteData(ref inner, "x");
            BaseLibrary.Int.WriteData(ref inner, 2);
            BaseLibrary.Long.WriteData(ref inner, -1);
            var data = inner.GetDataAndDispose();
            var writer = new DataWriter(32);
            // Two flags, one for each Pair member, and both are set.
            Span<bool> mask = stackalloc bool[] { true, true };
            DataTypeMask.WriteMask(ref writer, mask);
            // The block's byte count is written before the block. The reader uses it to move past
            // the unread long.
            DataTypesSize.WriteSize(ref writer, data.Length);
            writer.Write(data);
            BaseLibrary.Int.WriteData(ref writer, 99);

            var reader = new DataReader(writer.GetDataAndDispose());
            var pair = new Catalog.Models.DataTypes.PairDataType().ReadData(ref reader);

            Assert.Equal(2, pair.Right);
            // 99 can be read next only if the Pair reader stopped at the end of the block and not
            // right after Right.
            Assert.Equal(99, BaseLibrary.Int.ReadData(ref reader));
        }

        [Fact]
        public void StructDto_RoundTripsAndParsesItsViewString()
        {
            var dataType = new Catalog.Models.Extra.DataTypes.PointDataType();

            var point = RoundTrip(dataType, new Point { X = 4, Y = 5 });

            // The view string joins X and Y with a comma, and CustomParse turns "7,8" back into a
            // Point.
            Assert.Equal("4,5", dataType.ToViewString(point));
            Assert.Equal(new Point { X = 7, Y = 8 }, dataType.CustomParse("7,8"));
            var label = new Label { Text = "", At = point };
            var labelDataType = new Catalog.Models.Extra.DataTypes.LabelDataType();
            // Label's view string includes its nested Point and an empty Text, and parsing it
            // gives back an equal Label.
            Assert.Equal(label, labelDataType.CustomParse(labelDataType.ToViewString(label)));
        }

        [Fact]
        public void StructDto_ThrowsWhenReferenceMemberIsNull()
        {
            // Text carries no IsRequired, yet new Label() leaves it null and writing still throws.
            // Item's null Stock, by contrast, was written without error.
            var exception = Assert.Throws<Exception>(() => Write(new Catalog.Models.Extra.DataTypes.LabelDataType(), new Label()));
            Assert.Contains("'Text' is required", exception.Message);
        }

        [Fact]
        public void Inject_RegistersGeneratedAndCollectionDataTypes()
        {
            // This comes from the registry that Register filled, not from a new instance. Writing
            // Item also needs data types for List<int> and Dictionary<string, int>.
            var dataType = BaseLibrary.GetValue<Item>();
            var stock = new Dictionary<string, int> { ["a"] = 1, ["b"] = 2 };

            var item = RoundTrip(dataType, new Item { Name = "n", Count = 3, Shade = Shade.Green, Numbers = new List<int> { 9 }, Stock = stock });

            Assert.IsType<Catalog.Models.DataTypes.ItemDataType>(dataType);
            // Level is registered through InjectDataTypes(typeof(Level)), not through the
            // namespace.
            Assert.IsType<Catalog.Other.DataTypes.LevelDataType>(BaseLibrary.GetValue<Level>());
            Assert.Equal(3, item.Count);
            Assert.Equal(Shade.Green, item.Shade);
            Assert.Equal(new List<int> { 9 }, item.Numbers);
            Assert.Equal(stock, item.Stock);
        }
    }
}
