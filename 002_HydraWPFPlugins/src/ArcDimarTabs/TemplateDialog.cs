/*
 * Shows a small window, built in code, with three buttons. Saving writes one UnitTemplate element
 * whose Type attribute holds the unit's type, plus one PP element per non-identification parameter
 * holding its name and value. Applying loads such a file and refuses it unless its Type equals the
 * unit's. It then copies each value onto the unit parameter of the same name, calls the callback
 * and sets DialogResult, which closes the window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using CBusLogicModel.Units.ArcDimmer;
using Microsoft.Win32;
using SharpLogger;
using ArcDimarTabs.Mapping;

namespace ArcDimarTabs
{
    /// <summary>
    /// Saves the unit's programming parameters (all but its identification) as a template file,
    /// or applies a template file of the same unit type to the unit and then calls the callback,
    /// so that the dialog shows the new values. The unit is changed only in memory until saved.
    /// </summary>
    public class TemplateDialog : Window
    {
        private const string FileFilter = "Unit templates (*.xml)|*.xml";

        private readonly ArcDimmerUnit _unit;
        private readonly RefreshDialogDelegate _callback;

        public TemplateDialog(ArcDimmerUnit unit, RefreshDialogDelegate callback)
        {
            _unit = unit;
            _callback = callback;

            Title = "Templates";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;

            var saveButton = new Button { Content = "Save as Template...", Margin = new Thickness(0, 0, 8, 0), Padding = new Thickness(8, 2, 8, 2) };
            saveButton.Click += (s, e) => SaveTemplate();
            var applyButton = new Button { Content = "Apply Template...", Margin = new Thickness(0, 0, 8, 0), Padding = new Thickness(8, 2, 8, 2) };
            applyButton.Click += (s, e) => ApplyTemplate();
            // IsCancel lets Escape, as well as this button, close the window when it is shown as a
            // dialog.
            var closeButton = new Button { Content = "Close", Width = 75, IsCancel = true };

            var buttons = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(12) };
            buttons.Children.Add(saveButton);
            buttons.Children.Add(applyButton);
            buttons.Children.Add(closeButton);
            Content = buttons;
        }

        private string UnitType
        {
            get
            {
                var type = _unit.Parameters.FirstOrDefault(p => p.Name == "Type");
                // A unit without a Type parameter gives an empty string, so its templates carry an
                // empty Type and match only units whose type is also empty.
                return type == null ? string.Empty : type.Value;
            }
        }

        private void SaveTemplate()
        {
            // The unit's type is offered as the file name.
            var fileDialog = new SaveFileDialog { Filter = FileFilter, FileName = UnitType };
            if (fileDialog.ShowDialog(this) != true)
                return;

            try
            {
                // A null value is written as an empty Value attribute, so applying the template
                // later sets that parameter to an empty string rather than null.
                var template = new XElement("UnitTemplate", new XAttribute("Type", UnitType),
                    _unit.Parameters.Where(p => !ArcDimarConf.IdentificationParameters.Contains(p.Name))
                                    .Select(p => new XElement("PP", new XAttribute("Name", p.Name), new XAttribute("Value", p.Value ?? string.Empty))));
                template.Save(fileDialog.FileName);
            }
            catch (Exception ex)
            {
                Log.LogException(ex);
                MessageBox.Show(this, "The template could not be saved.\r\n\r\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ApplyTemplate()
        {
            var fileDialog = new OpenFileDialog { Filter = FileFilter };
            if (fileDialog.ShowDialog(this) != true)
                return;

            try
            {
                var template = XElement.Load(fileDialog.FileName);
                var templateType = (string)template.Attribute("Type");
                // The comparison is ordinal and case-sensitive; a file without a Type attribute
                // yields null here, and on a mismatch the method returns before any parameter
                // changes.
                if (templateType != UnitType)
                {
                    MessageBox.Show(this, "This template is for " + templateType + " units, not for " + UnitType + " units.",
                        "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // Only the unit's own programming parameters are taken from the template.
                foreach (var pp in template.Elements("PP"))
                {
                    var name = (string)pp.Attribute("Name");
                    var parameter = _unit.Parameters.FirstOrDefault(p => p.Name == name);
                    // Names the unit lacks are skipped, and so are identification names even if a
                    // hand-edited file lists them; a PP element without a Value attribute sets the
                    // parameter to null.
                    if (parameter != null && !ArcDimarConf.IdentificationParameters.Contains(name))
                        parameter.Value = (string)pp.Attribute("Value");
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex);
                MessageBox.Show(this, "The template could not be applied.\r\n\r\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Reached only when the file was read and applied without an exception; setting
            // DialogResult requires the window to have been opened with ShowDialog, and it closes
            // the window.
            if (_callback != null)
                _callback();
            DialogResult = true;
        }
    }
}
