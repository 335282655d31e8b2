/*
 * Ribbon command that starts the texture-creation flow by calling IBaseLogicController.Run with
 * openWebsite set to true. It runs only after the shared guard passes: an active document exists
 * and no window is open. Any exception thrown before Run returns is traced and reported as
 * Result.Failed.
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
using System.Diagnostics;
using System.Linq;
using Res = Evleria.Galrolix.TextureGenerator.Properties.Resources;

namespace Evleria.Galrolix.TextureGenerator.Commands
{ 
    [Button("Galrolix",
      "Galrolix",
      "Maak een textuur",
      "Maak een\r\ntextuur",
      Image = "Globe.png",
      LargeImage = "Globe.png",
      PanelIndex = 2,
      Order = 0,
      TranslationKey = "Ribbon_Create_Texture")]
    [Transaction(TransactionMode.ReadOnly)]
    public class VdsDownloadCommand : IExternalCommand
    {
        /// <summary>
        /// Resolved lazily in CanExec. Execute itself never reads this field.
        /// </summary>
        private IWindowController winctrl;
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            if (!this.CanExec(commandData.Application))
                return Result.Cancelled;

            try
            {
                IBaseLogicController controller = MefServiceLocator.Instance.GetInstance<IBaseLogicController>();
                // Run returns a Task that is not awaited. Execute reports Succeeded as soon as Run
                // returns, and an exception carried by the returned task is not observed by this
                // catch.
                controller.Run(commandData.Application, true);

            }
            catch(Exception e)
            {
                Trace.TraceError(e.Message);
                return Result.Failed;
            }
            return Result.Succeeded;
        }

        private bool CanExec(UIApplication applicationData)
        {
            if (winctrl == null)
                winctrl = MefServiceLocator.Instance.GetInstance<IWindowController>();

            // A project with no open document (ActiveUIDocument null, or its Document null) makes
            // the command Cancelled.
            if (applicationData.ActiveUIDocument?.Document == null)
                return false;

            // Only an empty list from OpenWindows lets the command proceed.
            return winctrl.OpenWindows().Count <= 0;
        }

    }
}
