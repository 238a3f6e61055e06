using System.Text.Json;
using System.Text.Json.Serialization;

namespace StabilityMatrix.Core.Models;

public enum LaunchOptionType
{
    Bool,
    Int,
    String
}

/// <summary>
/// A launch option that a package offers (from the package data file): its command-line flags
/// (Options; a Bool option with several flags is one-of-several) and values.
/// </summary>
public class LaunchOptionDefinition
{
    public required string Name { get; init; }

    public LaunchOptionType Type { get; init; }

    public List<string> Options { get; init; } = [];

    [JsonConverter(typeof(LaunchOptionValueConverter))]
    public object? InitialValue { get; init; }

    [JsonConverter(typeof(LaunchOptionValueConverter))]
    public object? DefaultValue { get; init; }

    public string? Description { get; init; }
}

/// <summary>
/// A launch option's value as saved with an installed package.
/// </summary>
public class LaunchOption
{
    public required string Name { get; set; }

    public LaunchOptionType Type { get; set; }

    [JsonConverter(typeof(LaunchOptionValueConverter))]
    public object? OptionValue { get; set; }
}

/// <summary>
/// Reads a JSON value as bool, int or string (not as a JsonElement).
/// </summary>
public class LaunchOptionValueConverter : JsonConverter<object?>
{
    public override bool HandleNull => true;

    public override object? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
        reader.TokenType switch
        {
            JsonTokenType.True => true,
            JsonTokenType.False => false,
            JsonTokenType.Number => reader.GetInt32(),
            JsonTokenType.String => reader.GetString(),
            _ => null
        };

    public override void Write(Utf8JsonWriter writer, object? value, JsonSerializerOptions options) =>
        JsonSerializer.Serialize(writer, value, value?.GetType() ?? typeof(object), options);
}
