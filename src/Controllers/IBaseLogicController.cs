/*
 * Contract for the add-in's main workflow: running the texture flow and the services flow,
 * managing consent, downloading a texture, and closing a socket. The commands call Run,
 * RunServices, CheckHasConsent and RevokeConsent, and they block on CheckHasConsent's Task through
 * .Result.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Evleria.Galrolix.TextureGenerator.Commands;
using Evleria.Galrolix.TextureGenerator.Configuration;
using Evleria.Galrolix.TextureGenerator.ExposedFunctions;
using Evleria.Galrolix.TextureGenerator.Services.EventManager;
using Evleria.Galrolix.TextureGenerator.Services.Mef;
using Evleria.Galrolix.TextureGenerator.Services.RevitHandlers;
using Evleria.Galrolix.TextureGenerator.Services.WebviewCallbacks;
using Evleria.Galrolix.TextureGenerator.Services.WindowController;
using Evleria.Galrolix.TextureGenerator.View;
using Evleria.Galrolix.TextureGenerator.ViewModel;
using System.Threading.Tasks;

namespace Evleria.Galrolix.TextureGenerator.Controllers
{
    internal interface IBaseLogicController
    {
        /// <summary>
        /// openWebsite defaults to true; VdsDownloadCommand passes true explicitly.
        /// </summary>
        Task Run(UIApplication commandData, bool openWebsite= true);

        /// <summary>
        /// Called both directly from Execute and from an action queued on the external event
        /// manager.
        /// </summary>
        Task RunServices(UIApplication comdata);

        Task<string> CallServices();

        void CloseSocket();
        void DownloadTexture(string id, UIApplication commandData);
        void RevokeConsent(UIApplication commandData);
        Task<bool> CheckHasConsent(UIApplication comdata);
    }
}
