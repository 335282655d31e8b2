/*
 * Read-only description of a ribbon item: its tab, panel and panel index, name, tooltips,
 * ordering, and visible and enabled flags.
 */
using Autodesk.Revit.UI;

namespace Evleria.Galrolix.TextureGenerator.Ribbon
{
    internal interface IRibbonMetaData
    {
        int PanelIndex { get; }
        string TabName { get; }
        string PanelName { get;  } 

        string LongDescription { get; }

        string Name { get; }

        string Tooltip { get; }

        string TooltipImage { get; }
        int Order { get; }

        bool Visible { get; }
        bool Enabled { get; }
    }
}
