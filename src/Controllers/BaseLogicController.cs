using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using Evleria.Galrolix.TextureGenerator.Configuration;
using Evleria.Galrolix.TextureGenerator.ExposedFunctions;
using Evleria.Galrolix.TextureGenerator.Models;
using Evleria.Galrolix.TextureGenerator.Services.EventManager;
using Evleria.Galrolix.TextureGenerator.Services.Mef;
using Evleria.Galrolix.TextureGenerator.Services.RevitHandlers;
using Evleria.Galrolix.TextureGenerator.Services.WebviewCallbacks;
using Evleria.Galrolix.TextureGenerator.Services.WindowController;
using Evleria.Galrolix.TextureGenerator.ViewModel;
using System.ComponentModel.Composition;
using System.Net.Http;

namespace Evleria.Galrolix.TextureGenerator.Controllers
{
    /// <summary>
    /// The consent, services and create-texture flows behind the ribbon commands.
    /// </summary>
    [Export(typeof(IBaseLogicController))]
    internal class BaseLogicController : IBaseLogicController
    {
        private static readonly Guid ConsentSchema = new Guid("{77D5337E-CE8B-4701-81AA-31343FF64A34}");
        private static readonly HttpClient http = new();
        private readonly IRevitHandler revitHandler;
        private readonly IWindowController windowController;
        private readonly LanguageConfiguration config;
        private string projectId;

        [ImportingConstructor]
        public BaseLogicController(IRevitHandler revitHandler, IWindowController windowController, LanguageConfiguration config)
        {
            this.revitHandler = revitHandler;
            this.windowController = windowController;
            this.config = config;
        }

        private Locale CurrentLocale
        {
            get { return config.Locales.FirstOrDefault(y => y.LanguageCode == Properties.Settings.Default.LanguageCode) ?? config.Locales.First(); }
        }

        public Task Run(UIApplication commandData, bool openWebsite = true)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sends the project, then opens the services page that the server answers for it.
        /// </summary>
        public async Task RunServices(UIApplication comdata)
        {
            projectId = await revitHandler.GetProjectWithoutEventManagerId(CurrentLocale, comdata);
            IWebviewWindowDataContext vm = MefServiceLocator.Instance.GetInstance<IWebviewWindowDataContext>();
            vm.Url = await CallServices();
            windowController.OpenWebviewWindow("window", vm, false, true);
        }

        /// <summary>
        /// The address of the services page of the project last sent.
        /// </summary>
        public Task<string> CallServices()
        {
            return http.GetStringAsync(CurrentLocale.ServicesEndpoint + projectId);
        }

        public void CloseSocket()
        {
        }

        public void DownloadTexture(string id, UIApplication commandData)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Stores a refused consent on the project, in its own transaction.
        /// </summary>
        public void RevokeConsent(UIApplication commandData)
        {
            RevitJSObject.SaveConsent(commandData.ActiveUIDocument.Document, false);
        }

        /// <summary>
        /// True only where the project holds a consent that was given.
        /// </summary>
        public Task<bool> CheckHasConsent(UIApplication comdata)
        {
            Schema schema = Schema.Lookup(ConsentSchema);
            Entity entity = schema == null ? null : comdata.ActiveUIDocument.Document.ProjectInformation.GetEntity(schema);
            return Task.FromResult(entity != null && entity.IsValid() && entity.Get<bool>(schema.GetField("Consent")));
        }
    }
}
