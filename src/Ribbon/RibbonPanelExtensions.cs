using Autodesk.Revit.UI;
using System.Linq;

namespace Evleria.Galrolix.TextureGenerator.Ribbon
{
    internal static class RibbonPanelExtensions
    {
        /// <summary>
        /// The named panel of the named tab, creating the tab and the panel when they are missing.
        /// </summary>
        public static RibbonPanel GetRibbonPanel(this UIControlledApplication application, string tabName, string panelName)
        {
            // Revit has no query for a tab; CreateRibbonTab throws when the tab exists already.
            try
            {
                application.CreateRibbonTab(tabName);
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException) { }

            return application.GetRibbonPanels(tabName).FirstOrDefault(x => x.Name == panelName)
                ?? application.CreateRibbonPanel(tabName, panelName);
        }
    }
}
