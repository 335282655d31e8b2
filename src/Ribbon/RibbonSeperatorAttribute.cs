using System;

namespace Evleria.Galrolix.TextureGenerator.Ribbon
{
    /// <summary>
    /// Marks a class whose place (PanelIndex, Order) on its panel gets a separator.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class RibbonSeperatorAttribute : Attribute, IRibbonMetaData
    {
        public int PanelIndex { get; set; }
        public string TabName { get; set; }
        public string PanelName { get; set; }
        public string LongDescription { get; set; }
        public string Name { get; set; }
        public string Tooltip { get; set; }
        public string TooltipImage { get; set; }
        public int Order { get; set; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
    }
}
