/*
 * Extracts thermal conductivity, density, product URL and article code from a texture that holds
 * exactly one article, finding technical values by the ids set in AppConfiguration. A texture with
 * zero or several articles is flagged IsMixture and keeps default values.
 */
using System.Globalization;
using System.Linq;

namespace Evleria.Galrolix.TextureGenerator.Services.RevitHandlers
{
    public class VDSTechnicalInfo
    {
        public double ThermalConductivity { get; set; }        
        public double Density { get; set; }
        public string ProductUrl { get; set; }
        public string ArticleCode { get; set; }
        public bool IsMixture { get; set; }

        public VDSTechnicalInfo(ExposedFunctions.Texture texture, Configuration.AppConfiguration appConfiguration)
        {
            if (texture.ArticleMix.Count() == 1)
            {
                var article = texture.ArticleMix.First();
                // If no technical entry carries the configured id, the property stays 0.
                if (article.TechnicalInfo.Where(x => x.Id == appConfiguration.ThermalConductivity).FirstOrDefault() != null)
                    ThermalConductivity = ParseToDouble(article.TechnicalInfo.Where(x => x.Id == appConfiguration.ThermalConductivity).FirstOrDefault().Value);
                if (article.TechnicalInfo.Where(x => x.Id == appConfiguration.Density).FirstOrDefault() != null)
                    Density = ParseToDouble(article.TechnicalInfo.Where(x => x.Id == appConfiguration.Density).FirstOrDefault().Value);
                ProductUrl = article.ProductUrl;
                ArticleCode = article.ArticleCode;
            } else
            {
                IsMixture = true;
            }
        }

        private static double ParseToDouble(string parse)
        {
            double outValue;
            // Parsing uses nl-BE, where the comma is the decimal separator and the period groups
            // thousands, so "0,035" gives 0.035 and "1.200,5" gives 1200.5. Text that fails to
            // parse leaves outValue at 0.
            double.TryParse(parse, NumberStyles.Any, CultureInfo.GetCultureInfo("nl-BE"), out outValue);
            return outValue;
        }
    }
}
