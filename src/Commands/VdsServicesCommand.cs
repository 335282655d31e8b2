/*
 * Ribbon command that runs the controller's services flow, gated on data-sharing consent. When
 * consent is already given, Execute calls RunServices directly. Otherwise it opens the consent
 * page, and a continuation re-checks consent on the Revit event queue. Only when that re-check
 * returns true does the continuation queue RunServices as a second item. Each queued item is
 * waited on before the next step, so the re-check always finishes before RunServices is queued.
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
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Res = Evleria.Galrolix.TextureGenerator.Properties.Resources;


namespace Evleria.Galrolix.TextureGenerator.Commands
{
    [Button("Galrolix",
      "Galrolix",
      "Duurzame alternatieven en prijsinfo",
      "Duurzame alternatieven\r\nen prijsinfo",
      Image = "icon_16.png",
      LargeImage = "icon_32.png",
      PanelIndex = 2,
      Order = 2,
      TranslationKey = "Ribbon_Alternatives_Price")]
    [Transaction(TransactionMode.ReadOnly)]
    public class VdsServicesCommand : IExternalCommand
    {
        private IWindowController winctrl;
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            if (!this.CanExec(commandData.Application))
                return Result.Cancelled;

            try
            {
                IBaseLogicController controller = MefServiceLocator.Instance.GetInstance<IBaseLogicController>();

                // Blocks on the consent Task. This first check uses commandData.Application
                // directly rather than going through the event queue.
                if (!controller.CheckHasConsent(commandData.Application).Result)
                {
                    AppConfiguration configuration = MefServiceLocator.Instance.GetInstance<AppConfiguration>();

                    IWebviewWindowDataContext vm = MefServiceLocator.Instance.GetInstance<IWebviewWindowDataContext>();
                    vm.Url = configuration.UrlConsent;
                    // The continuation is passed as continueWith, and its bool argument is
                    // ignored. The controller captured from Execute is reused inside it.
                    MefServiceLocator.Instance.GetInstance<IWindowController>().OpenWebviewWindow("window", vm, true, true, delegate (bool z)
                    {

                        QueueItemFunction<bool> checkqueue = new QueueItemFunction<bool>
                        {
                            FunctionToExecute = delegate (UIApplication app, CancellationToken ct)
                            {
                                // Inside the queued function, the UIApplication comes from the
                                // event manager, and the CancellationToken is unused.
                                return controller.CheckHasConsent(app).Result;
                            }
                        };
                        IRevitExternalEventManager externalEventManager = MefServiceLocator.Instance.GetInstance<IRevitExternalEventManager>();

                        externalEventManager.EnqueueItem(checkqueue);
                        // WaitOne has no timeout, so the continuation blocks until the re-check
                        // has run. checkqueue.Result is read only after that.
                        checkqueue.Completed.WaitOne();
                        checkqueue.ReThrowIfNeeded();

                        // When consent is still false after the page, nothing more is queued and
                        // the continuation simply ends.
                        if (!checkqueue.Result) { return; }

                        QueueItemAction queue = new QueueItemAction
                        {
                            ActionToExecute = delegate (UIApplication app)
                            {
                                // The Task returned by RunServices is discarded inside the action.
                                controller.RunServices(app);
                            }
                        };
                        externalEventManager.EnqueueItem(queue);
                        queue.Completed.WaitOne();
                        queue.ReThrowIfNeeded();
                    });
                    // Succeeded is returned right after the window is requested, whatever the
                    // continuation decides later.
                    return Result.Succeeded;
                }
                else
                {
                    // Not awaited: the Task is dropped, and Execute reports Succeeded once the
                    // call returns.
                    controller.RunServices(commandData.Application);
                }
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                // Logs only the message. The catch covers the consent check, the window request,
                // and the direct RunServices call.
                Trace.TraceError(ex.Message);
                return Result.Failed;
            }
            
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
