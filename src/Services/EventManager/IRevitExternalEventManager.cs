/*
 * Queue for work that must run with a Revit UIApplication. Callers enqueue an item and then block
 * on its Completed handle.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using System.ComponentModel.Composition;

namespace Evleria.Galrolix.TextureGenerator.Services.EventManager
{
    public interface IRevitExternalEventManager
    {
        void EnqueueItem(QueueItem item);
    }
}
