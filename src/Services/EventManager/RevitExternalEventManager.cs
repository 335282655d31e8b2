using Autodesk.Revit.UI;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;

namespace Evleria.Galrolix.TextureGenerator.Services.EventManager
{
    /// <summary>
    /// Runs queued items in Revit's API context through one ExternalEvent. The part is first made in
    /// a command, where Revit allows ExternalEvent.Create.
    /// </summary>
    [Export(typeof(IRevitExternalEventManager))]
    public class RevitExternalEventManager : IRevitExternalEventManager, IExternalEventHandler
    {
        private readonly ConcurrentQueue<QueueItem> items = new();
        private readonly ExternalEvent externalEvent;

        public RevitExternalEventManager()
        {
            externalEvent = ExternalEvent.Create(this);
        }

        public void EnqueueItem(QueueItem item)
        {
            items.Enqueue(item);
            externalEvent.Raise();
        }

        /// <summary>
        /// Runs every waiting item. A failed or cancelled item gets its error, which also releases its
        /// waiter.
        /// </summary>
        public void Execute(UIApplication app)
        {
            while (items.TryDequeue(out QueueItem? item))
            {
                if (item.CancellationToken.IsCancellationRequested)
                {
                    item.SetError(new OperationCanceledException(item.CancellationToken));
                    continue;
                }
                try
                {
                    item.Execute(app);
                }
                catch (Exception ex)
                {
                    item.SetError(ex);
                }
            }
        }

        public string GetName()
        {
            return "Galrolix external event manager";
        }
    }
}
