using Autodesk.Revit.UI;
using Evleria.Galrolix.TextureGenerator.Models;
using Evleria.Galrolix.TextureGenerator.Services.RevitHandlers;
using System.ComponentModel.Composition;
using System.IO;
using System.Net.Http;
using System.Text.Json;

namespace Evleria.Galrolix.TextureGenerator.ExposedFunctions
{
    /// <summary>
    /// Downloads a texture and its image into the save path, and hands it to the Revit handler.
    /// </summary>
    [Export(typeof(IVDSDownloadHandler))]
    public class VDSDownloadHandler : IVDSDownloadHandler
    {
        private static readonly HttpClient http = new();
        private static readonly JsonSerializerOptions options = new() { Converters = { new JsonEnumValueConverterFactory() } };
        private readonly IRevitHandler revitHandler;
        private readonly LanguageConfiguration config;

        [ImportingConstructor]
        public VDSDownloadHandler(IRevitHandler revitHandler, LanguageConfiguration config)
        {
            this.revitHandler = revitHandler;
            this.config = config;
        }

        public void CreateNewMaterial(string url)
        {
            revitHandler.CreateNewMaterial(Download(url));
        }

        public void UpdateMaterial(string url, UIApplication app)
        {
            revitHandler.UpdateTexture(Download(url), app);
        }

        public Task<string> SendInformationAndRetreiveProjectId()
        {
            var locale = config.Locales.FirstOrDefault(y => y.LanguageCode == Properties.Settings.Default.LanguageCode);
            return revitHandler.GetProjectId(locale);
        }

        /// <summary>
        /// The texture at url, with its image saved under the texture's id in the save path. An
        /// unknown texture or an unreachable server throws HttpRequestException.
        /// </summary>
        private static Texture Download(string url)
        {
            var texture = JsonSerializer.Deserialize<Texture>(http.GetStringAsync(url).GetAwaiter().GetResult(), options);
            byte[] image = http.GetByteArrayAsync(texture.ImageUrl).GetAwaiter().GetResult();
            var folder = Directory.CreateDirectory(Properties.Settings.Default.SavePath);
            texture.ImagePath = Path.Combine(folder.FullName, texture.Id + ".png");
            File.WriteAllBytes(texture.ImagePath, image);
            return texture;
        }
    }
}
