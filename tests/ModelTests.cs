/*
 * Covers three model helpers. Locale strings are looked up by key name. MefServiceLocator resolves
 * composed parts by type. The enum converter maps members to their JsonEnumValue text, or to their
 * plain name when they have none.
 */
using System.Text.Json;
using Evleria.Galrolix.TextureGenerator.Configuration;
using Evleria.Galrolix.TextureGenerator.Models;
using Evleria.Galrolix.TextureGenerator.Services.Mef;
using Xunit;

namespace Evleria.Galrolix.TextureGenerator.Tests;

public class ModelTests
{
    public enum Finish
    {
        /// <summary>
        /// Matte has attribute text, so only "matte finish" reads back to it. Glossy has none and
        /// is read by its name.
        /// </summary>
        [JsonEnumValue("matte finish")] Matte,
        Glossy,
    }

    [Fact]
    public void LocaleGetReadsAPropertyAndGivesAnUnknownKeyBack()
    {
        var locale = TestHost.Languages.Locales[0];

        Assert.Equal("be-nl", locale.LanguageCode);
        Assert.Equal(locale.Import_Success, locale.Get("Import_Success"));
        // An unknown key comes back as the key itself rather than null or an exception.
        Assert.Equal("No_Such_Key", locale.Get("No_Such_Key"));
    }

    [Fact]
    public void LocatorFindsAPartByItsTypeAsByItsTypeArgument()
    {
        Assert.Same(TestHost.Configuration, MefServiceLocator.Instance.GetInstance(typeof(AppConfiguration)));
        Assert.Same(TestHost.Languages, Assert.Single(MefServiceLocator.Instance.GetAllInstances(typeof(LanguageConfiguration))));
    }

    [Fact]
    public void EnumConverterReadsAttributeTextAndPlainNamesAndRejectsTheRest()
    {
        var options = new JsonSerializerOptions();
        options.Converters.Add(new JsonEnumValueConverterFactory());

        Assert.Equal(Finish.Matte, JsonSerializer.Deserialize<Finish>("\"matte finish\"", options));
        Assert.Equal(Finish.Glossy, JsonSerializer.Deserialize<Finish>("\"Glossy\"", options));
        Assert.Equal("\"matte finish\"", JsonSerializer.Serialize(Finish.Matte, options));
        // A member with attribute text is no longer read by its name, and numbers are refused too.
        Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<Finish>("\"Matte\"", options));
        Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<Finish>("0", options));
    }
}
