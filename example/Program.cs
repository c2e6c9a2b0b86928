/*
 * Shows the generated data types in use. The assembly attributes ask the generator for data types
 * of Color and of every type in Shop.Models, and Registry.Register, whose body the generator
 * writes, registers them. Main then sends a Color, an Order and a Point through RoundTrip, which
 * looks up the registered data type, writes the value to bytes, prints them as hex and reads them
 * back. The Point data type is also used for its view string and to parse "7,8". A last Order with
 * no Name shows the exception that a required member raises.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Sellerix.ByteParser;
using Sellerix.ByteParser.Generator.Attributes;
using Sellerix.Types.Interfaces;
using Shop.Models;

[assembly: GenerateDataType(typeof(Color))]
[assembly: GenerateDataType("Shop.Models")]

namespace Shop.Models
{
    public enum Color
    {
        Red,
        Green,
        Blue
    }

    public class Order : IBaseDTO
    {
        [DataMember(Order = 0, IsRequired = true)]
        public string Name { get; set; }

        [DataMember(Order = 1)]
        public int Quantity { get; set; }

        [DataMember(Order = 2)]
        public Color Color { get; set; }

        [DataMember(Order = 3)]
        public List<int> Sizes { get; set; }
    }

    public struct Point : IBaseDTO
    {
        [DataMember(Order = 0)]
        public int X { get; set; }

        [DataMember(Order = 1)]
        public int Y { get; set; }
    }
}

namespace Shop
{
    public static partial class Registry
    {
        /// <summary>
        /// No body is written here; the generator supplies one that registers the data types of the
        /// types in Shop.Models and in namespaces nested in it.
        /// </summary>
        [InjectDataTypes("Shop.Models")]
        public static partial void Register();
    }

    public static class Program
    {
        public static void Main()
        {
            // Must run before any GetValue for these types, because it is what puts the generated
            // data types into BaseLibrary.
            Registry.Register();

            var color = RoundTrip(Color.Blue);
            Console.WriteLine($"Color read back: {color}");

            var order = RoundTrip(new Order { Name = "Pen", Quantity = 3, Color = Color.Green, Sizes = new List<int> { 40, 42 } });
            Console.WriteLine($"Order read back: {order.Name}, {order.Quantity}, {order.Color}, [{string.Join(", ", order.Sizes)}]");

            var pointDataType = BaseLibrary.GetValue<Point>();
            var point = RoundTrip(new Point { X = 4, Y = 5 });
            Console.WriteLine($"Point read back: {pointDataType.ToViewString(point)}");
            Console.WriteLine($"Point parsed from \"7,8\": X = {pointDataType.CustomParse("7,8").X}, Y = {pointDataType.CustomParse("7,8").Y}");

            try
            {
                // Name is marked IsRequired and is left null here, so WriteData throws; the tests
                // expect the message to contain "'Name' is required".
                RoundTrip(new Order { Quantity = 1 });
            }
            catch (Exception exception)
            {
                Console.WriteLine($"Order without a name: {exception.Message}");
            }
        }

        private static T RoundTrip<T>(T value)
        {
            var dataType = BaseLibrary.GetValue<T>();
            var writer = new DataWriter(64);
            dataType.WriteData(ref writer, value);
            var bytes = writer.GetDataAndDispose();
            Console.WriteLine($"{typeof(T).Name} written: {Convert.ToHexString(bytes)}");

            var reader = new DataReader(bytes);
            return dataType.ReadData(ref reader);
        }
    }
}
