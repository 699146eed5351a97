/*
 * Checks the standard export templates in the shared template folder. There must be one for each
 * listed type, and each must report its own type. The DXF template must point at a drawing that
 * holds the _name_ placeholder. All of them, saved into a temporary user folder, must become
 * numbered user templates.
 */
using System.IO;
using System.Linq;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.DB.Models;
using Brimeto.Rw.GedoScan2.IO;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using netDxf;
using netDxf.Header;
using Xunit;

namespace Brimeto.Rw.GedoScan2.App.Tests
{
    /// <summary>
    /// The build of the program installs its standard export templates into the shared template folder.
    /// </summary>
    public class ExportTemplateTests
    {
        private static readonly ExportType[] Types = { ExportType.Dxf, ExportType.WinLue, ExportType.BaneDanmark, ExportType.ClearRoute, ExportType.GeoTiff };

        [Fact]
        public void Standard_templates_are_found_in_the_shared_folder_and_the_dxf_one_names_its_drawing()
        {
            var folder = ProfileService.CommonExportDirectory;
            foreach (var type in Types)
            {
                var template = TemplateHelper.GetDefaultTemplate(type, folder);
                Assert.NotNull(template);
                Assert.Equal(type, new TemplateHelper(template.File).ExportType);
            }

            // GetSetting takes the folder and an output file name; the DXF setting's drawing is
            // expected in the shared folder itself.
            var dxf = (DxfSetting)new TemplateHelper(TemplateHelper.GetDefaultTemplate(ExportType.Dxf, folder).File).GetSetting(folder, "gauge.dxf");
            Assert.Equal(Path.Combine(folder, "Template_Process.dxf"), dxf.TemplateFile);
            // The drawing must be at least in AutoCAD 2004 format and must carry a text that reads
            // _name_.
            Assert.True(DxfDocument.CheckDxfFileVersion(dxf.TemplateFile) >= DxfVersion.AutoCad2004);
            Assert.Contains(DxfDocument.Load(dxf.TemplateFile).Entities.Texts, t => t.Value == "_name_");
        }

        // As "save as template" does: the standard template's file is the base of a numbered user template.
        [Fact]
        public void Settings_saved_from_the_standard_templates_become_numbered_user_templates()
        {
            var common = ProfileService.CommonExportDirectory;
            var user = Directory.CreateTempSubdirectory("templates").FullName;
            foreach (var type in Types)
            {
                var helper = new TemplateHelper(TemplateHelper.GetDefaultTemplate(type, common).File);
                // The GeoTIFF template is saved from a tag list and a name; the other types are
                // saved from the setting read out of their standard template.
                if (type == ExportType.GeoTiff)
                    helper.SaveGeoTiffTemplate(new[] { new GeoTiffTag { TagName = "Operator", TagValue = "A" } }, "Mine", user);
                else
                    helper.SaveSettingToTemplateFile(helper.GetSetting(common, ""), user);
            }

            // Ids run from 1 to 5 in the order of saving, so when sorted by id the types come back
            // in the order of Types.
            var saved = TemplateHelper.GetTemplates(user, null, null).OrderBy(t => t.TemplateID).ToArray();
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, saved.Select(t => t.TemplateID));
            Assert.Equal(Types, saved.Select(t => t.ExportType));
        }
    }
}
