using System.Text.Json.Serialization;

namespace nHubLib;

[JsonSerializable(typeof(SystemConfiguration))]
[JsonSourceGenerationOptions(WriteIndented = true, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
internal partial class ConfigurationJsonContext : JsonSerializerContext
{
}
