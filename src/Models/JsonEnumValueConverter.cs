using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Evleria.Galrolix.TextureGenerator.Models
{
    /// <summary>
    /// Converter that is used for converting storage values between an <see cref="Enum"/> value
    /// and a <see cref="string"/>.
    /// </summary>
    /// <typeparam name="TEnum">The type of the <see cref="Enum"/></typeparam>
    public class JsonEnumValueConverter<TEnum> : JsonConverter<TEnum> where TEnum : struct, Enum
    {
        /// <summary>
        /// Both maps are filled once per converter instance from the enum's public constants. Reads
        /// and writes only look them up.
        /// </summary>
        private readonly Dictionary<TEnum, string> _enumToString = new Dictionary<TEnum, string>();
        private readonly Dictionary<string, TEnum> _stringToEnum = new Dictionary<string, TEnum>();

        /// <summary>
        /// Initializes a new instance of the <see cref="JsonEnumValueConverter{TEnum}"/> class.
        /// </summary>
        public JsonEnumValueConverter()
        {
            // Retrieve all constants for the type.
            foreach (var field in typeof(TEnum).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
            {
                // Retrieve the attribute (if exists).
                var attribute = field.GetCustomAttribute<JsonEnumValueAttribute>();
                // A JsonEnumValue attribute overrides the member name as the JSON text. Without it
                // the plain enum name is used, matched case-sensitively.
                if (attribute != null)
                {
                    var value = (TEnum)field.GetValue(null);
                    _enumToString[value] = attribute.StringValue;
                    // If two members share one string, the later field wins on read. Aliased enum
                    // values with equal numbers likewise overwrite each other in _enumToString.
                    _stringToEnum[attribute.StringValue] = value;
                }
                else
                {
                    var value = (TEnum)field.GetValue(null);
                    _enumToString[value] = value.ToString();
                    _stringToEnum[value.ToString()] = value;
                }
            }
        }

        /// <summary>
        /// Reads and converts the JSON to <see cref="Enum"/> value.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="typeToConvert">The type to convert.</param>
        /// <param name="options">An object that specifies serialization options to use.</param>
        /// <returns>
        /// The converted value.
        /// </returns>
        public override TEnum Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Numeric JSON tokens are rejected, so an enum written as a number by another
            // serializer cannot be read back here.
            if (reader.TokenType != JsonTokenType.String)
            {
                throw new JsonException($"Expected string value for enum {typeof(TEnum)}.");
            }

            string value = reader.GetString();
            if (value != null && _stringToEnum.TryGetValue(value, out var enumValue))
            {
                return enumValue;
            }

            // An unknown string or a JSON null string both end here, so every failed conversion
            // raises JsonException instead of returning a default.
            throw new JsonException($"Unable to convert \"{value}\" to enum {typeof(TEnum)}.");
        }

        /// <summary>
        /// Writes a specified value as JSON.
        /// </summary>
        /// <param name="writer">The writer to write to.</param>
        /// <param name="value">The value to convert to JSON.</param>
        /// <param name="options">An object that specifies serialization options to use.</param>
        public override void Write(Utf8JsonWriter writer, TEnum value, JsonSerializerOptions options)
        {
            // A value with no named constant, such as a combined flags value or a cast number, is
            // not a key and throws KeyNotFoundException.
            writer.WriteStringValue(_enumToString[value]);
        }
    }
}
