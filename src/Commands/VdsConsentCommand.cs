/*
 * Ribbon command that shows the data-sharing consent page in a webview window. A continuation
 * handed to the window controller then checks consent on the Revit event queue and revokes it when
 * the check returns false. It uses the same guard as the other commands: an active document is
 * required and no window may already be open. Exceptions caught in Execute are traced by message
 * only and reported as Result.Failed.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Evleria.Galrolix.TextureGenerator.Configuration;
using Evleria.Galrolix.TextureGenerator.Controllers;
using Evleria.Galrolix.TextureGenerator.Ribbon;
using Evleria.Galrolix.TextureGenerator.Services.EventManager;
using Evleria.Galrolix.TextureGenerator.Services.Mef;
using Evleria.Galrolix.TextureGenerator.Services.WindowController;
using Evleria.Galrolix.TextureGenerator.View;
using Evleria.Galrolix.TextureGenerator.ViewModel;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Res = Evleria.Galrolix.TextureGenerator.Properties.Resources;

namespace Evleria.Galrolix.TextureGenerator.Commands
{
    [Button("Galrolix",
       "Galrolix",
       "Toestemming data delen",
       "Toestemming\r\ndata delen",
       Image = "Consent.png",
       LargeImage = "Consent.png",
       PanelIndex = 2,
       Order = 4,
       TranslationKey = "Ribbon_Consent")]
    [Transaction(TransactionMode.ReadOnly)]
    public class VdsConsentCommand : IExternalCommand
    {
        private IWindowController winctrl;
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            if (!this.CanExec(commandData.Application))
                return Result.Cancelled;
            try
            {

                AppConfiguration configuration = MefServiceLocator.Instance.GetInstance<AppConfiguration>();

                IWebviewWindowDataContext vm = MefServiceLocator.Instance.GetInstance<IWebviewWindowDataContext>();
                vm.Url = configuration.UrlConsent;
                // The delegate is passed as continueWith, and its bool argument is not used. When
                // the delegate runs, it blocks its own thread until the queued consent check has
                // been processed.
                MefServiceLocator.Instance.GetInstance<IWindowController>().OpenWebviewWindow("window", vm, true,true, delegate (bool z)
                {
                    IBaseLogicController controller = MefServiceLocator.Instance.GetInstance<IBaseLogicController>();

                    IRevitExternalEventManager externalEventManager = MefServiceLocator.Instance.GetInstance<IRevitExternalEventManager>();

                    // FunctionToExecute receives its UIApplication from the event manager rather
                    // than the commandData one available in Execute. The CancellationToken is
                    // ignored.
                    QueueItemFunction<bool> checkqueue = new QueueItemFunction<bool> { 
                        FunctionToExecute = delegate (UIApplication app, CancellationToken ct)
                         {
                             // Reading .Result blocks until CheckHasConsent completes. A false
                             // result triggers RevokeConsent, and a true result leaves consent as
                             // it is.
                             bool value = controller.CheckHasConsent(app).Result;
                             if (!value)
                             {
                                 controller.RevokeConsent(app);
                             }
                             return value;
                         }
                        };
                    externalEventManager.EnqueueItem(checkqueue);
                    // WaitOne has no timeout, so this thread stays blocked until the queued item
                    // signals Completed. ReThrowIfNeeded is called only after that wait. The
                    // boolean the function returned is not read here.
                    checkqueue.Completed.WaitOne();
                    checkqueue.ReThrowIfNeeded();
                });
            }
            catch (Exception ex)
            {
                // Only the exception message is written to the trace, and Revit receives Failed.
                Trace.TraceError(ex.Message);
                return Result.Failed;
            }
            return Result.Succeeded;
        }

        private bool CanExec(UIApplication applicationData)
        {
            if (winctrl == null)
                winctrl = MefServiceLocator.Instance.GetInstance<IWindowController>();

            if (applicationData.ActiveUIDocument?.Document == null)
                return false;

            return winctrl.OpenWindows().Count <= 0;
        }

    }
}
