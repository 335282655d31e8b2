/*
 * Supplies the set of available Locale configurations as an enumerable.
 */
using Evleria.Galrolix.TextureGenerator.Models;
using System.Collections.Generic;


namespace Evleria.Galrolix.TextureGenerator.ViewModel
{
    internal interface IConfigurationProvider
    {
        IEnumerable<Locale> LoadAvailableConfiguration();
    }
}
