using System.Text.Json.Serialization;

namespace nHubLib;

[JsonSourceGenerationOptions(WriteIndented = true, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
[JsonSerializable(typeof(SystemConfiguration))]
internal partial class ConfigurationJsonContext : JsonSerializerContext
{
}
