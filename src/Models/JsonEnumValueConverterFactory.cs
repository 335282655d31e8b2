/*
 * Lets System.Text.Json handle any enum type by creating a JsonEnumValueConverter closed over that
 * type at run time.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Evleria.Galrolix.TextureGenerator.Models
{
public class JsonEnumValueConverterFactory : JsonConverterFactory
    {
        public override bool CanConvert(Type typeToConvert)
        {
            return typeToConvert.IsEnum;
        }

        public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
        {
            // CreateConverter is only reached for types CanConvert accepted, so the enum type
            // meets the struct and Enum constraints of the generic converter.
            var converterType = typeof(JsonEnumValueConverter<>).MakeGenericType(typeToConvert);
            return (JsonConverter)Activator.CreateInstance(converterType);
        }
    }
}
