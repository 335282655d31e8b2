/*
 * Class-level ribbon metadata that marks a type to be built as a combo box. RibbonBuilder reads
 * its tab, panel, name, tooltip, tooltip image and long description, and takes the entries from
 * the marked type's static Options method.
 */
using System;

namespace Evleria.Galrolix.TextureGenerator.Ribbon
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ComboBoxAttribute : Attribute, IRibbonMetaData
    {
        public int PanelIndex { get; set; }
        public string TabName { get; set; }
        public string PanelName { get; set; }
        public string LongDescription { get; set; }
        public string Name { get; set; }
        public int Order { get; set; }
        public string Tooltip { get; set; }
        public string TooltipImage { get; set; }
        public bool Visible { get; set; }
        public string Options { get; set; }
        public bool Enabled { get; set; }
    }
}
