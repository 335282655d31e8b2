/*
 * Settings bag resolved from the MEF locator by the commands. It holds string settings plus three
 * numeric multipliers, and has no logic of its own. Of all these properties, the shown commands
 * read only UrlConsent, UrlConfig, UrlImport and UrlUpdate, each of which becomes the webview view
 * model's Url.
 */
using System.ComponentModel.Composition;
using System.Text.Json.Nodes;

namespace Evleria.Galrolix.TextureGenerator.Configuration
{
    /// <summary>
    /// No defaults are assigned, so string properties start as null and the doubles as 0 until
    /// something sets them.
    /// </summary>
    public class AppConfiguration
    {
        public string BitMap { get; set; }
        public string UnifiedBitmap { get; set; }
        public string ScaleX { get; set; }
        public string ScaleY { get; set; }
        public string ScaleLock { get; set; }
        public string TintColor { get; set; }
        public string TintToggle { get; set; }
        public string PatternMap { get; set; }
        public string Color { get; set; }
        public string Rotation { get; set; }
        public string ThermalConductivity { get; set; }
        public string Density { get; set; }
        /// <summary>
        /// FeetMultiplier, InchMultiplier and DensityMultiplier are the only numeric settings;
        /// every other property is a string.
        /// </summary>
        public double FeetMultiplier { get; set; }
        public double InchMultiplier { get; set; }
        public double DensityMultiplier { get; set; }
        public string MaterialClass { get; set; }
        public string VDSRelayUrl { get; set; }
        public string VDSSocketUrl { get; set; }
        public string VDSDescription { get; set; }
        public string Description { get; set; }
        public string Keyword { get; set; }
        public string VDSKeywords { get; set; }
        public string UploadEndpoint { get; set; }
        public string UpdateEndpoint { get; set; }

        public string AuthUploadEndpoint { get; set; }
        public string NoRemovedTexturesText { get; set; }
        public string HasRemovedTexturesText { get; set; }
        public string ConsentPath { get; set; }
        /// <summary>
        /// Opened by the consent command, and also by the services command when the consent check
        /// returns false.
        /// </summary>
        public string UrlConsent { get; set; }
        public string UrlConfig { get; set; }
        public string UrlImport { get; set; }
        public string UrlUpdate { get; set; }
        /// <summary>
        /// Not read by any of the commands shown.
        /// </summary>
        public string UrlConfirm { get; set; }
    }
}
