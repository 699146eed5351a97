/*
 * Shows one label and text box for each tag of the chosen GeoTIFF template, and on button click
 * reads them back into a tag list on the GeoTiffTool data context. Choosing a template rebuilds
 * the panel, and clicking collects what the panel holds at that moment.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Brimeto.Rw.GedoScan2.IO;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.GeoTiffTool
{
    public partial class GeoTiffToolView : UserControl
    {
        public GeoTiffToolView()
        {
            InitializeComponent();
        }

        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The panel is cleared first, so switching templates never leaves old tags beside the
            // new ones.
            pnlTags.Children.Clear();

            var geoTiffTool = (GeoTiffTool)DataContext;

            string templatefilename = TemplateHelper.GetDefaultTemplate(GedoScan2.Core.ExportType.GeoTiff, ProfileService.CommonExportDirectory)?.File;

            // A null selection makes this comparison false, so the common default template stays
            // in use; only a positive template ID switches to the user export directory.
            if (geoTiffTool.SelectedTemplate?.TemplateID > 0)
                templatefilename =  TemplateHelper.GetTemplateFile(ProfileService.UserExportDirectory, geoTiffTool.SelectedTemplate.TemplateID);

            // Without a default template and a user template there are no tags to show.
            if (templatefilename == null)
                return;

            var templateHelper = new TemplateHelper(templatefilename, 0);

            // Description is never shown, so it is also missing from the list that the button
            // writes back.
            var tags = templateHelper.GeoTiffTemplate().Where(t=>!t.TagName.Equals("Description"));

            foreach (var tag in tags)
            {
                // Each tag adds a Label followed by its TextBox, and the click handler depends on
                // this order to pair them.
                var tagName = new Label() { Content = tag.TagName.Replace("_", " "), Tag = tag.TagName };
                var txt = new TextBox() { Text = tag.TagValue };

                pnlTags.Children.Add(tagName);
                pnlTags.Children.Add(txt);
            }
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            var tags = new System.Collections.Generic.List<GeoTiffTag>();
            var label = new GeoTiffTag();

            foreach (var child in pnlTags.Children)
            {
                var l = child as Label;

                if (l != null)
                {
                    // Each label starts a new tag and the next text box completes it; a text box
                    // that comes before any label would fill the initial empty tag.
                    label = new GeoTiffTag() { TagName = l.Tag.ToString() };
                }

                var txt = child as TextBox;

                if (txt != null)
                {
                    label.TagValue = txt.Text;
                    tags.Add(label);
                }
            }

            ((GeoTiffTool)DataContext).GeoTiffTags = tags;
        }

    }
}
