using System.Globalization;
using Newtonsoft.Json;

namespace SOLLATRA.LibCore.Converters;

/// <summary>
///     Conversor de <see cref="DateOnly"/> para JSON no formato "yyyy-MM-dd".
/// </summary>
public class DateOnlyConverter : JsonConverter<DateOnly>
{
    private const string Formato = "yyyy-MM-dd";

    /// <summary>
    ///     Escreve a data no formato "yyyy-MM-dd".
    /// </summary>
    public override void WriteJson(JsonWriter writer, DateOnly value, JsonSerializer serializer)
    {
        writer.WriteValue(value.ToString(Formato, CultureInfo.InvariantCulture));
    }

    /// <summary>
    ///     Lê uma data no formato "yyyy-MM-dd".
    /// </summary>
    public override DateOnly ReadJson(JsonReader reader, Type objectType, DateOnly existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        return reader.Value is DateTime data
            ? DateOnly.FromDateTime(data)
            : DateOnly.ParseExact((string)reader.Value!, Formato, CultureInfo.InvariantCulture);
    }
}
