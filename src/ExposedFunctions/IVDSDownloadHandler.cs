/*
 * Contract for material-level operations driven by a texture URL. It can create a new material,
 * update an existing one, and send information to obtain a project id asynchronously.
 */
using Autodesk.Revit.UI;
using Evleria.Galrolix.TextureGenerator.Controllers;
using Evleria.Galrolix.TextureGenerator.Models;
using Evleria.Galrolix.TextureGenerator.Services.EventManager;
using Evleria.Galrolix.TextureGenerator.Services.Mef;
using Evleria.Galrolix.TextureGenerator.Services.WindowController;
using Evleria.Galrolix.TextureGenerator.View;
using Evleria.Galrolix.TextureGenerator.ViewModel;
using System.Threading.Tasks;
using Res = Evleria.Galrolix.TextureGenerator.Properties.Resources;
namespace Evleria.Galrolix.TextureGenerator.ExposedFunctions
{
    public interface IVDSDownloadHandler
    {
        void CreateNewMaterial(string url);
        /// <summary>
        /// Unlike CreateNewMaterial, this takes the UIApplication explicitly.
        /// </summary>
        void UpdateMaterial(string url, UIApplication app);

        Task<string> SendInformationAndRetreiveProjectId();
    }

}
