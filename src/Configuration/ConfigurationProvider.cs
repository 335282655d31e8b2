/*
 * Hands out the locales of an already loaded LanguageConfiguration; every call to
 * LoadAvailableConfiguration returns the same list it was given at construction.
 */
using System.IO;

using Evleria.Galrolix.TextureGenerator.Models;
using Evleria.Galrolix.TextureGenerator.ViewModel;

namespace Evleria.Galrolix.TextureGenerator.Configuration;
public class ConfigurationProvider : IConfigurationProvider
{
    private readonly FileInfo? sourcefile;
    private readonly IEnumerable<Locale> cache;
    public ConfigurationProvider(FileInfo pluginSettingsFile, LanguageConfiguration configuration)
    {
        // A settings file that doesn't exist leaves sourcefile null.
        if (pluginSettingsFile.Exists)
        {
            sourcefile = pluginSettingsFile;
        }
        cache = configuration.Locales;
        LoadAvailableConfiguration();
    }


    public IEnumerable<Locale> LoadAvailableConfiguration()
    {
        return cache;
    }
}
