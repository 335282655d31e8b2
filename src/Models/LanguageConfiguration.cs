using System.Collections.Generic;

namespace Evleria.Galrolix.TextureGenerator.Models
{
    /// <summary>
    /// The root of Locales.json: every language the add-in offers, the first being the default.
    /// </summary>
    public class LanguageConfiguration
    {
        public List<Locale> Locales { get; set; }
    }
}
