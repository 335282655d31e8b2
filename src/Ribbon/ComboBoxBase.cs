/*
 * Default static members of the kind RibbonBuilder calls by name through reflection on a combo box
 * type: Options supplies the entries, and CurrentChanged receives selection changes.
 */
using Autodesk.Revit.UI.Events;
using System.Collections.Generic;

namespace Evleria.Galrolix.TextureGenerator.Ribbon
{
    internal abstract class ComboBoxBase
    {
        public static List<string> Options()
        {
            // A single placeholder entry.
            return new List<string> { "NoOptionsSet" };
        }

        public static void DropDownOpened(object sender, ComboBoxDropDownOpenedEventArgs e)
        {
        }

        public static void DropDownClosed(object sender, ComboBoxDropDownClosedEventArgs e)
        {
        }

        public static void CurrentChanged(object sender, ComboBoxCurrentChangedEventArgs e)
        {
        }
    }
}
