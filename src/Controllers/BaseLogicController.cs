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
using System.Diagnostics;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;

namespace Evleria.Galrolix.TextureGenerator.Controllers
{
    /// <summary>
    /// The consent, services and create-texture flows behind the ribbon commands.
    /// </summary>
    [Export(typeof(IBaseLogicController))]
    internal class BaseLogicController : IBaseLogicController
    {
        private static readonly HttpClient http = new();
        private readonly IRevitHandler revitHandler;
        private readonly IVDSDownloadHandler downloadHandler;
        private readonly IWindowController windowController;
        private readonly LanguageConfiguration config;
        private readonly AppConfiguration configuration;
        private ClientWebSocket? socket;

        [ImportingConstructor]
        public BaseLogicController(IRevitHandler revitHandler, IVDSDownloadHandler downloadHandler, IWindowController windowController,
            LanguageConfiguration config, AppConfiguration configuration)
        {
            this.revitHandler = revitHandler;
            this.downloadHandler = downloadHandler;
            this.windowController = windowController;
            this.config = config;
            this.configuration = configuration;
        }

        /// <summary>
        /// The id that the server gave the project last sent.
        /// </summary>
        internal string ProjectId { get; private set; }

        private Locale CurrentLocale
        {
            get { return config.Locales.FirstOrDefault(y => y.LanguageCode == Properties.Settings.Default.LanguageCode) ?? config.Locales.First(); }
        }

        /// <summary>
        /// Sends the project, opens the texture website for it when asked, and keeps one socket open
        /// on which the website's new textures for this project arrive.
        /// </summary>
        public async Task Run(UIApplication commandData, bool openWebsite = true)
        {
            // Collected in the command's API context, before anything is awaited.
            ProjectId = await revitHandler.GetProjectIdWithoutEventManager(CurrentLocale, commandData);
            if (openWebsite)
            {
                Process.Start(new ProcessStartInfo(CurrentLocale.TextureWebsiteUrl + ProjectId) { UseShellExecute = true });
            }
            CloseSocket();
            var opened = new ClientWebSocket();
            await opened.ConnectAsync(new Uri(configuration.VDSSocketUrl + ProjectId), CancellationToken.None);
            socket = opened;
            _ = Task.Run(() => Listen(opened, commandData));
        }

        /// <summary>
        /// Each message is the id of a texture to download, until the socket closes.
        /// </summary>
        private async Task Listen(ClientWebSocket opened, UIApplication commandData)
        {
            var buffer = new byte[4096];
            try
            {
                while (opened.State == WebSocketState.Open)
                {
                    var message = new StringBuilder();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await opened.ReceiveAsync(buffer, CancellationToken.None);
                        message.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                    }
                    while (!result.EndOfMessage);
                    if (result.MessageType == WebSocketMessageType.Close) break;
                    DownloadTexture(message.ToString(), commandData);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceInformation("Texture socket closed: " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the project, then opens the services page that the server answers for it.
        /// </summary>
        public async Task RunServices(UIApplication comdata)
        {
            ProjectId = await revitHandler.GetProjectIdWithoutEventManager(CurrentLocale, comdata);
            IWebviewWindowDataContext vm = MefServiceLocator.Instance.GetInstance<IWebviewWindowDataContext>();
            vm.Url = await CallServices();
            windowController.OpenWebviewWindow("window", vm, false, true);
        }

        /// <summary>
        /// The address of the services page of the project last sent.
        /// </summary>
        public Task<string> CallServices()
        {
            return http.GetStringAsync(CurrentLocale.ServicesEndpoint + ProjectId);
        }

        public void CloseSocket()
        {
            socket?.Abort();
            socket?.Dispose();
            socket = null;
        }

        /// <summary>
        /// Makes the texture's material, then tells the user in the confirm window whether it worked.
        /// </summary>
        public void DownloadTexture(string id, UIApplication commandData)
        {
            IWebviewWindowDataContext vm = MefServiceLocator.Instance.GetInstance<IWebviewWindowDataContext>();
            try
            {
                downloadHandler.CreateNewMaterial(CurrentLocale.DownloadTextureEndpoint + id);
                vm.Message = CurrentLocale.Import_Success;
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
                vm.Message = CurrentLocale.Import_ErrorDownload_Text;
            }
            vm.Url = configuration.UrlConfirm;
            windowController.OpenWebviewWindow("window", vm, false, true);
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
            Schema schema = Schema.Lookup(RevitJSObject.ConsentSchemaGuid);
            Entity entity = schema == null ? null : comdata.ActiveUIDocument.Document.ProjectInformation.GetEntity(schema);
            return Task.FromResult(entity != null && entity.IsValid() && entity.Get<bool>(schema.GetField("Consent")));
        }
    }
}
