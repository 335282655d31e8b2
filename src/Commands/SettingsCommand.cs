/*
 * Ribbon command that opens the configuration web page in a webview window. Execute first calls
 * CanExec, which requires an active document and no window already open. It then resolves
 * AppConfiguration and a webview view model from the MEF locator, sets the view model's Url to
 * UrlConfig, and hands it to the window controller.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Evleria.Galrolix.TextureGenerator.Configuration;
using Evleria.Galrolix.TextureGenerator.Controllers;
using Evleria.Galrolix.TextureGenerator.Ribbon;
using Evleria.Galrolix.TextureGenerator.Services.Mef;
using Evleria.Galrolix.TextureGenerator.Services.WindowController;
using Evleria.Galrolix.TextureGenerator.View;
using Evleria.Galrolix.TextureGenerator.ViewModel;
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using Res = Evleria.Galrolix.TextureGenerator.Properties.Resources;

namespace Evleria.Galrolix.TextureGenerator.Commands
{
    [Button("Galrolix",
       "Galrolix",
       "Taal/Land",
       "Taal/Land",
       Image = "Config.png",
       LargeImage = "Config.png",
       PanelIndex = 2,
       Order = 5,
       TranslationKey = "Ribbon_Config")]
    [Transaction(TransactionMode.ReadOnly)]
    public class SettingsCommand : IExternalCommand
    {
        /// <summary>
        /// Filled in by CanExec on its first call, so later clicks reuse the controller resolved
        /// then.
        /// </summary>
        private IWindowController winctrl;
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // A refused click returns Cancelled before anything is resolved or shown.
            if (!this.CanExec(commandData.Application))
                return Result.Cancelled;

            AppConfiguration configuration = MefServiceLocator.Instance.GetInstance<AppConfiguration>();

            IWebviewWindowDataContext vm = MefServiceLocator.Instance.GetInstance<IWebviewWindowDataContext>();
            vm.Url = configuration.UrlConfig;
            // Passes true for asBlocking. Execute has no try/catch, so an exception from resolving
            // services or opening the window propagates to Revit rather than becoming
            // Result.Failed.
            MefServiceLocator.Instance.GetInstance<IWindowController>().OpenWebviewWindow("window", vm, true, true);

            return Result.Succeeded;

        }
        private bool CanExec(UIApplication applicationData)
        {
            if (winctrl == null)
                winctrl = MefServiceLocator.Instance.GetInstance<IWindowController>();

            if (applicationData.ActiveUIDocument?.Document == null)
                return false;

            // Count can never be negative, so this is true only when the controller reports an
            // empty list. With any window already open, the click is Cancelled.
            return winctrl.OpenWindows().Count <= 0;
        }

    }
}
