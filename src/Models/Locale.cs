/*
 * Holds the text for one language (consent, import, configuration, update and ribbon labels)
 * together with endpoint and website addresses, all as plain string properties. Get looks a
 * property up by name at run time, so callers can pass a key string instead of naming the
 * property. An unknown key comes back unchanged, which lets the key itself show as the text.
 */
using Evleria.Galrolix.TextureGenerator.Services;
using System.Reflection;

namespace Evleria.Galrolix.TextureGenerator.Models
{
    public class Locale
    {
        //Label for the selected language
        public string LanguageCode { get; set; }
        public string Label { get; set; }
        public string Consent_Text { get; set; }
        /// <summary>
        /// Holds a link address rather than display text, even though it sits among the consent
        /// strings.
        /// </summary>
        public string Consent_PrivacyLinkUrl { get; set; }
        //Buttons
        public string Consent_Button_PrivacyLink { get; set; }
        public string Consent_Button_Accept { get; set; }
        public string Consent_Button_Decline { get; set; }
        public string Consent_Window_Title { get; set; }
        public string Import_Title { get; set; }
        public string Import_Text { get; set; }
        public string Import_Button_Import { get; set; }
        public string Import_Button_Cancel { get; set; }
        public string Import_ErrorDownload_Text { get; set; }
        public string Import_Success { get; set; }
        public string Config_Title { get; set; }
        public string Config_Version { get; set; }
        public string Config_Language { get; set; }
        public string Config_Button_Save { get; set; }
        public string Config_Button_Cancel { get; set; }
        public string Config_Change_SavePath { get; set; }
        public string Update_Title { get; set; }
        public string Update_NoChanges { get; set; }
        public string Update_Message { get; set; }
        public string Update_Button_Close { get; set; }
        /// <summary>
        /// These endpoint and URL properties are members of each locale, so different locales can
        /// carry different addresses.
        /// </summary>
        public string ProjectDataEndpoint { get; set; }
        public string DownloadTextureEndpoint { get; set; }
        public string ServicesEndpoint { get; set; }
        public string TextureWebsiteUrl { get; set; }
        public string UpdateTextureUrl { get; set; }
        public string Ribbon_Create_Texture { get; set; }
        public string Ribbon_Import_Texture { get; set; }
        public string Ribbon_Alternatives_Price { get; set; }
        public string Ribbon_Update_Textures { get; set; }
        public string Ribbon_Consent { get; set; }
        public string Ribbon_Config { get; set; }

        // Method to access the properties dynamically
        public string Get(string key)
        {
            // Use reflection to dynamically get the property by its name (key)
            var prop = this.GetType().GetProperty(key);
            // GetProperty(string) matches the name case-sensitively and finds only public
            // properties. A property that exists but holds null returns null, not the key. For
            // example, Get("Import_Title") gives that text, while Get("NoSuchKey") gives
            // "NoSuchKey".
            return prop != null ? prop.GetValue(this) as string : key; // Return value, or fallback to key
        }
    }
}
