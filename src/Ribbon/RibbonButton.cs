/*
 * Keeps a ribbon button with its attribute for later retranslation.
 */
using Autodesk.Revit.UI;

namespace Evleria.Galrolix.TextureGenerator.Ribbon
{
    internal class RibbonButton
    {
        public ButtonAttribute Attribute { get; set; }

        public PushButton PushButton { get; set; }
    }
}
