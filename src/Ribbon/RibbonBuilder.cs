/*
 * Builds the add-in's Revit ribbon by reflection. Each type in this assembly that carries an
 * IRibbonMetaData attribute is grouped by tab and panel and ordered. It then becomes a push
 * button, a separator or a combo box, depending on which concrete attribute it has. Push buttons
 * are recorded in Buttons so that TranslateRibbon can later reset their text for another Locale.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Evleria.Galrolix.TextureGenerator.Models;
using Evleria.Galrolix.TextureGenerator.Services.Mef;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Evleria.Galrolix.TextureGenerator.Ribbon
{
    internal static class RibbonBuilder
    {
        public static List<RibbonButton> Buttons = new List<RibbonButton>();

        public static void BuildRibbon(this UIControlledApplication application, Locale locale)
        {
            var assembly = Assembly.GetAssembly(typeof(RibbonBuilder));
            // Only types with at least one IRibbonMetaData attribute are kept, and each is paired
            // with the first such attribute, which supplies tab, panel, index and order for
            // grouping.
            var types = assembly.GetTypes().Where(x => x.GetCustomAttributes(true).OfType<IRibbonMetaData>().Count() > 0).Select(x => new Tuple<Type, IRibbonMetaData>(x, x.GetCustomAttributes(true).OfType<IRibbonMetaData>().FirstOrDefault())).ToList();
            // Groups are keyed as "Tab_Panel" and ordered by the highest PanelIndex among their
            // members. For example, a group whose items have indexes 2 and 5 sorts on 5, so it
            // comes after a group with index 3.
            var tabPanelTypes = types.GroupBy(x => x.Item2.TabName + "_" + x.Item2.PanelName).ToDictionary(x => x.Key, x => x.ToList()).OrderBy(x => x.Value.Max(y => y.Item2.PanelIndex));
            foreach (var panel in tabPanelTypes)
            {
                // Within a panel, items follow Order. OrderBy is stable, so items with equal Order
                // keep reflection order.
                foreach (var t in panel.Value.OrderBy(X => X.Item2.Order))
                {
                    //Create a button
                    if (t.Item1.GetCustomAttributes(true).OfType<ButtonAttribute>().Count() > 0)
                    {
                        var cmdType = t.Item1;
                        var buttonAttribute = cmdType.GetCustomAttributes(true).OfType<ButtonAttribute>().FirstOrDefault();
                        // Revit runs the command by loading this assembly from its location and
                        // instantiating the class by full name. The visible text is looked up in
                        // the locale by TranslationKey.
                        var pushButton = application.GetRibbonPanel(buttonAttribute.TabName, buttonAttribute.PanelName).AddItem(new PushButtonData(buttonAttribute.Name, locale.Get(buttonAttribute.TranslationKey), assembly.Location, cmdType.FullName)) as PushButton;
                        Buttons.Add(new RibbonButton { Attribute = buttonAttribute, PushButton = pushButton }); //store the buttons so they can be retranslated
                        // A command class that also implements IExternalCommandAvailability is
                        // named as its own availability class, so Revit asks it whether the button
                        // is enabled.
                        if (cmdType.GetInterfaces().Any(Z => Z.Equals(typeof(IExternalCommandAvailability))))
                        {
                            pushButton.AvailabilityClassName = cmdType.FullName;
                        }

                        if (pushButton != null)
                        {
                            if (!string.IsNullOrEmpty(buttonAttribute.LargeImage))
                                pushButton.LargeImage = assembly.GetEmbeddedImageShortName(buttonAttribute.LargeImage);
                            if (!string.IsNullOrEmpty(buttonAttribute.Image))
                                pushButton.Image = assembly.GetEmbeddedImageShortName(buttonAttribute.Image);
                            pushButton.Enabled = buttonAttribute.Enabled;
                            pushButton.Visible = buttonAttribute.Visible;
                        }
                    }
                    //Create a seperator
                    else if (t.Item1.GetCustomAttributes(true).OfType<RibbonSeperatorAttribute>().Count() > 0)
                    {
                        // The separator goes into the panel named by the paired IRibbonMetaData
                        // attribute.
                        application.GetRibbonPanel(t.Item2.TabName, t.Item2.PanelName).AddSeparator();
                    }

                    //Create a combobox
                    else if (t.Item1.GetCustomAttributes(true).OfType<ComboBoxAttribute>().Count() > 0)
                    {
                        var currentPanel = application.GetRibbonPanel(t.Item2.TabName, t.Item2.PanelName);
                        var cmdType = t.Item1;
                        var comboboxAttribute = cmdType.GetCustomAttributes(true).OfType<ComboBoxAttribute>().FirstOrDefault();

                        var comboData = new ComboBoxData(comboboxAttribute.Name)
                        {
                            LongDescription = comboboxAttribute.LongDescription
                        };
                        if (!string.IsNullOrEmpty(comboboxAttribute.TooltipImage))
                        {
                            comboData.ToolTipImage = assembly.GetEmbeddedImageShortName(comboboxAttribute.TooltipImage);
                        }
                        comboData.Name = comboboxAttribute.Name;
                        comboData.ToolTip = comboboxAttribute.Tooltip;
                        var comboBox = currentPanel.AddItem(comboData) as ComboBox;

                        // At each selection change, the handler looks up a public CurrentChanged
                        // method by name on the combo's type and invokes it statically with the
                        // original sender and arguments.
                        comboBox.CurrentChanged += (object a, ComboBoxCurrentChangedEventArgs e) =>
                        {
                            cmdType.GetMethod("CurrentChanged").Invoke(null, new object[] { a, e });
                        };

                        //fetch the options by a standard funtion in the context (customize yourself
                        foreach (var option in (cmdType.GetMethod("Options").Invoke(null, null) as List<string>))
                        {
                            var data = new ComboBoxMemberData(option, option);
                            comboBox.AddItem(data);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reapplies localized text only to the push buttons that BuildRibbon recorded. Separators
        /// and combo boxes are not retranslated.
        /// </summary>
        public static void TranslateRibbon(Locale locale)
        {
            foreach (var button in Buttons)
            {
                button.PushButton.ItemText = locale.Get(button.Attribute.TranslationKey);
            }
        }
    }
}
