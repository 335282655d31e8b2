/*
 * Carries a ribbon push button's placement (tab, panel, panel index, order), label, tooltips,
 * images and translation key as attribute data on a command class. The constructor takes the four
 * required values, and the rest are set by name.
 */
using System;

namespace Evleria.Galrolix.TextureGenerator.Ribbon
{
    /// <summary>
    /// Marks a command as a ribbon push button. Text is the default label, which TranslationKey
    /// replaces with the locale's text.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ButtonAttribute : Attribute, IButtonMetaData
    {
        public ButtonAttribute(string tabName, string panelName, string name, string text)
        {
            TabName = tabName;
            PanelName = panelName;
            Name = name;
            Text = text;
        }

        public int PanelIndex { get; set; }
        public string TabName { get; set; }
        public string PanelName { get; set; }
        public string LongDescription { get; set; }
        public string Name { get; set; }
        public string Tooltip { get; set; }
        public string TooltipImage { get; set; }
        public int Order { get; set; }
        /// <summary>
        /// Defaults to true, like Enabled, so a button shows unless the attribute turns it off.
        /// </summary>
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public string Text { get; set; }
        public string Image { get; set; }
        public string LargeImage { get; set; }
        public string TranslationKey { get; set; }
    }
}
