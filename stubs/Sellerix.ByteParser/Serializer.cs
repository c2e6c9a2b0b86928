// Stand-in for the runtime library: JSON text, handed on to System.Text.Json.
using System.Text.Json;

namespace Sellerix.Json
{
    public static class Serializer
    {
        public static string Serialize<T>(T value) => JsonSerializer.Serialize(value);

        public static T Deserialize<T>(string value) => JsonSerializer.Deserialize<T>(value);
    }
}
