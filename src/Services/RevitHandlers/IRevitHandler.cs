using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Evleria.Galrolix.TextureGenerator.ExposedFunctions;
using Evleria.Galrolix.TextureGenerator.Models;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace Evleria.Galrolix.TextureGenerator.Services.RevitHandlers
{
    /// <summary>
    /// Revit-side material and project operations. GetProjectIdWithoutEventManager takes the
    /// UIApplication directly, for use when the caller is already in API context.
    /// </summary>
    public interface IRevitHandler
    {
        void CreateNewMaterial(Texture texture);
        void UpdateTexture(Texture texture, UIApplication app);
        Task<string> GetProjectId(Locale  localeConfig);

        Task<string> GetProjectIdWithoutEventManager(Locale localeConfig, UIApplication app);
        InvalidTextures VerifyTextures(Locale localeConfig);

    }
}
