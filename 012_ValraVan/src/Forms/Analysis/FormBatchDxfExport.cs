/*
 * Lets the user pick measured sections and writes each one as a DXF file into a chosen folder, or
 * all of them together as one 3D DXF. Load builds fileList from the child nodes of the given tree
 * node, and fileList index i, list view item i and child node i always refer to the same section.
 * The listSetting flag is raised whenever code rebuilds or re-checks the list, so the check,
 * column-width and timer handlers ignore changes that code makes. A one-second timer keeps each
 * row's "exists" mark up to date. The folder and column widths are stored in the registry.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ValraVan.Core.Dxf;

using ValraVan.UI;
using SiReferences;

namespace ValraVan.Forms.Analysis {
    public partial class FormBatchDxfExport : Form {
        /// <summary>
        /// Defaults for the translatable texts; UpdateLanguage replaces them, and the column
        /// headers read them when the list is built.
        /// </summary>
        private string txtNumber = "Number";
        private string txtName = "Name";
        private string txtStatus = "State";
        private string txtPleaseSelectDxfExportFolder = "Please select dxf export folder";
        private string txtInvalidFolder = "Invalid folder";
        const string txtExists = "exists";

        private readonly Form1 parentForm1;
        private readonly AnalysisDataPanel parentAnalysis;
        /// <summary>
        /// True while code changes the list, so event handlers do not treat those changes as user
        /// input.
        /// </summary>
        private bool listSetting;
        /// <summary>
        /// Each child node carries a ClassSection in its Tag; node order fixes the order of
        /// fileList and of the list rows.
        /// </summary>
        private readonly TreeNode dxfParameterNode;
        /// <summary>
        /// Target folder for batch export and the start folder for the 3D save dialog; it changes
        /// only through the folder dialog or a valid entry in the text box.
        /// </summary>
        private string FolderExport = "";
        private readonly List<BatchFile> fileList = new List<BatchFile>();
        /// <summary>
        /// Cleared and refilled by each BatchExport; a caller can read it after the dialog closes.
        /// </summary>
        public List<string> ErrorList = new List<string>();

        public FormBatchDxfExport(AnalysisDataPanel par, TreeNode node) {
            InitializeComponent();
            parentAnalysis = par;
            parentForm1 = parentAnalysis.Parent;
            dxfParameterNode = node;
        }

        /// <summary>
        /// Runs UpdateLanguage first so the headers built by SetListViewBatchExport are already
        /// translated. Names join the parent node text and the child text, so node "A" with child
        /// "B" gives "A_B.dxf". The timer starts only after fileList is filled.
        /// </summary>
        private void FormBatchDxfExport_Load(object sender, EventArgs e) {
            UpdateLanguage();
            Width = LastWidth;
            Height = LastHeight;
            Location = new Point(LastLocationX, LastLocationY);
            FolderExport = parentForm1.Registry.ReadKeyString("Analysis", "FolderBatchDxfExport", @"C:\");
            textBoxExportFolder.Text = FolderExport;

            foreach (TreeNode node in dxfParameterNode.Nodes) {
                var bf = new BatchFile { Name = dxfParameterNode.Text + "_" + node.Text, Selected = true };
                bf.Exists = File.Exists(Path.Combine(FolderExport, bf.Name + ".dxf"));
                fileList.Add(bf);
            }

            SetListViewBatchExport();   // List files in ListView
            timer1.Start();

        }


        /// <summary>
        /// Rebuilds the columns and rows from fileList. The flag keeps ColumnWidthChanged from
        /// saving the widths produced by Columns.Add, and ItemChecked from writing back the checks
        /// set here. Numbers in the first column start at 1.
        /// </summary>
        public void SetListViewBatchExport() {
            listSetting = true;
            ListView lv = listViewFileNames;
            lv.Columns.Clear();
            lv.Columns.Add(txtNumber);
            lv.Columns.Add(txtName);
            lv.Columns.Add(txtStatus);

            SetListViewWidths();

            lv.Items.Clear();
            lv.BeginUpdate();

            for (int i = 0; i < fileList.Count; ++i) {
                BatchFile f = fileList[i];
                ListViewItem it = new ListViewItem((i + 1).ToString());
                it.SubItems.Add(f.Name);
                if (f.Exists) {
                    it.SubItems.Add(txtExists);
                } else {
                    it.SubItems.Add("");
                }
                lv.Items.Add(it);
                if (f.Selected) {
                    lv.Items[i].Checked = true;
                }
            }
            lv.EndUpdate();
            listSetting = false;
        }

        /// <summary>
        /// Saves the current width of every column under one registry key.
        /// </summary>
        public void ReadListViewWidths() {
            List<int> widths = new List<int>();
            for (int j = 0; j < listViewFileNames.Columns.Count; j++) {
                widths.Add(listViewFileNames.Columns[j].Width);
            }
            parentForm1.Registry.WriteKeyListInt("Analysis", "ListViewWidthsBatchExport", widths);
        }

        /// <summary>
        /// The default is an equal share of the list width, for example 314 / 3 = 104 per column
        /// with integer division. Saved values replace the default, and a saved list shorter than
        /// the column count leaves the remaining columns at their current width.
        /// </summary>
        private void SetListViewWidths() {
            int i, j;
            i = listViewFileNames.Width / listViewFileNames.Columns.Count;
            List<int> def = new List<int>();
            for (j = 0; j < listViewFileNames.Columns.Count; j++) {
                def.Add(i);
            }
            def = parentForm1.Registry.ReadKeyListInt("Analysis", "ListViewWidthsBatchExport", def);
            for (j = 0; j < listViewFileNames.Columns.Count; j++) {
                if (j < def.Count) {
                    listViewFileNames.Columns[j].Width = def[j];
                }
            }
            return;
        }

        /// <summary>
        /// Saves only widths the user drags, not ones set during a rebuild.
        /// </summary>
        private void listViewFileNames_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e) {
            if (listSetting) {
                return;
            }
            ReadListViewWidths();
            return;
        }

        private void buttonExportWithoutTemplate_Click(object sender, EventArgs e) {
            BatchExport(true);
        }

        private void buttonExport_Click(object sender, EventArgs e) {
            BatchExport(false);
        }

        /// <summary>
        /// Asks once if any selected target already exists. Any answer but Yes cancels the whole
        /// export, and the break stops further prompts. Each selected section is then exported from
        /// a rotated copy. A null DXF result or a write failure is recorded and the loop goes on
        /// with the next file, so one bad section does not stop the rest.
        /// </summary>
        private void BatchExport(bool withoutTemplate) {
            ErrorList.Clear();
            foreach (BatchFile file in fileList) {
                if (file.Selected && File.Exists(Path.Combine(FolderExport, file.Name + ".dxf"))) {
                    if (parentForm1.MessageBoxYesNo("One or more files alredy exists, overwrite them?") != DialogResult.Yes) {
                        return;
                    }

                    break;
                }
            }

            for (int i = 0; i < fileList.Count; i++) {
                if (!fileList[i].Selected) {
                    continue;
                }
                string filename = Path.Combine(FolderExport, fileList[i].Name + ".dxf");
                var section = GetClassSection(i);
                string templatepath = withoutTemplate
                    ? Path.Combine(parentForm1.FolderApplication, "Resources", "default.dxf")
                    : section.Parameters.DxfList[0].DxfTemplate;

                List<string> dxfText = AnalysisDataPanel.CreateDxfStringList(parentAnalysis, section, templatepath);
                if (dxfText == null) {
                    ErrorList.Add("txtErrorCreatingDxfFile");
                    continue;
                }

                try {
                    File.WriteAllLines(filename, dxfText.ToArray());
                }
                catch (Exception ex) {
                    parentForm1.MessageBoxError(ex.Message);
                    ErrorList.Add(ex.Message);
                    continue;
                }
            }

            if (ErrorList.Count > 0) {
                DialogResult = DialogResult.None;
            } else {
                DialogResult = DialogResult.OK;
            }
            Close();
        }

        /// <summary>
        /// Works on a clone, so rotating does not change the section that is shown. When the common
        /// and the first DXF coordinate systems differ, it rotates by the cant angle at index 0:
        /// common 0 with DXF 1 and a cant of 0.02 gives RotateAboutAxis(-0.02), and the reverse
        /// case uses +0.02. Equal systems leave the copy unrotated.
        /// </summary>
        private ClassSection GetClassSection(int i) {
            var output = ((ClassSection)dxfParameterNode.Nodes[i].Tag).Clone();      // Need to make copy of section because we visualize rotated tracks
            if (output.Parameters.Common.CoordSystem == 0 && output.Parameters.DxfList[0].CoordSystem == 1) {
                output.RotateAboutAxis(-output.CantAngle(0));
            } else if (output.Parameters.Common.CoordSystem == 1 && output.Parameters.DxfList[0].CoordSystem == 0) {
                output.RotateAboutAxis(output.CantAngle(0));
            }

            return output;
        }

        /// <summary>
        /// An empty result means the dialog was cancelled, so the current folder is kept.
        /// </summary>
        private void buttonSelectExportFolder_Click(object sender, EventArgs e) {
            string ret = SiFile.SelectFolder(textBoxExportFolder.Text, txtPleaseSelectDxfExportFolder);
            if (ret.Length == 0) {
                return;
            }

            textBoxExportFolder.Text = ret;
            FolderExport = ret;
            parentForm1.Registry.WriteKeyString("Analysis", "FolderBatchDxfExport", ret);
        }

        /// <summary>
        /// An invalid path leaves FolderExport unchanged and puts focus back on the box.
        /// </summary>
        private void textBoxExportFolder_Leave(object sender, EventArgs e) {
            if (Directory.Exists(textBoxExportFolder.Text)) {
                FolderExport = textBoxExportFolder.Text;
                parentForm1.Registry.WriteKeyString("Analysis", "FolderBatchDxfExport", FolderExport);
            } else {
                parentForm1.MessageBoxError(txtInvalidFolder);
                textBoxExportFolder.Focus();
            }
        }

        /// <summary>
        /// Sets the checkboxes and fileList directly while the flag is up, so ItemChecked does not
        /// write each change a second time.
        /// </summary>
        private void buttonSelectAll_Click(object sender, EventArgs e) {
            listSetting = true;
            ListView lv = listViewFileNames;
            lv.BeginUpdate();
            for (int i = 0; i < fileList.Count; ++i) {
                lv.Items[i].Checked = true;
                fileList[i].Selected = true;
            }
            lv.EndUpdate();
            listSetting = false;
        }

        private void buttonUnselectAll_Click(object sender, EventArgs e) {
            listSetting = true;
            ListView lv = listViewFileNames;
            lv.BeginUpdate();
            for (int i = 0; i < fileList.Count; ++i) {
                lv.Items[i].Checked = false;
                fileList[i].Selected = false;
            }

            lv.EndUpdate();
            listSetting = false;
        }

        /// <summary>
        /// A NullReferenceException, for example when no language document is loaded, stops the
        /// translation at that point. Texts not yet translated keep their defaults.
        /// </summary>
        public void UpdateLanguage() {
            try {
                Translater tra = new Translater(parentForm1.LanguageDoc.SelectSingleNode("DataSet/Analysis"));

                tra.Translate(this, "txtDxfBatchExport");
                tra.Translate(ref txtNumber, "txtIndex");
                tra.Translate(ref txtName, "txtFilename");
                tra.Translate(ref txtStatus, "txtStatus");
                tra.Translate(ref txtPleaseSelectDxfExportFolder, "txtPleaseSelectDxfExportFolder");
                tra.Translate(ref txtInvalidFolder, "txtInvalidFolder");

                // Buttons
                tra.Translate(buttonSelectAll, "buttonSelectAll");
                tra.Translate(buttonUnselectAll, "buttonUnselectAll");
                tra.Translate(buttonExport, "txtExport");
                tra.Translate(buttonExportWithoutTemplate, "txtExportWithoutTemplate");
                tra.Translate(buttonExport3D, "buttonExport3dDxf");
                tra.Translate(buttonCancel, "buttonCancel");


            } catch (NullReferenceException) {
            }

        }

        /// <summary>
        /// Compares each file against the folder text in the box, so the marks follow what the user
        /// has typed. Exists is flipped only when it differs from disk, and the list is rebuilt
        /// only if at least one mark changed.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e) {
            if (listSetting) {
                return;
            }

            bool sameFiles = true;
            string folder = textBoxExportFolder.Text;

            // Look for existing files
            foreach (BatchFile file in fileList) {
                if (File.Exists(Path.Combine(folder, file.Name + ".dxf")) != file.Exists) {
                    sameFiles = false;
                    file.Exists = !file.Exists;
                }
            }
            if (listSetting) {
                return;
            }

            if (!sameFiles) {
                SetListViewBatchExport();
            }
        }

        /// <summary>
        /// Relies on item index i matching fileList index i.
        /// </summary>
        private void listViewFileNames_ItemChecked(object sender, ItemCheckedEventArgs e) {
            if (listSetting) {
                return;
            }

            fileList[e.Item.Index].Selected = e.Item.Checked;
        }

        /// <summary>
        /// Load applies these values and the SizeChanged and LocationChanged handlers keep them
        /// current, so values the owner keeps or sets before showing the form decide where it
        /// opens.
        /// </summary>
        public int LastLocationX;
        public int LastLocationY;

        public int LastWidth = 300;
        public int LastHeight = 250;

        private void FormBatchDxfExport_SizeChanged(object sender, EventArgs e) {
            LastWidth = Width;
            LastHeight = Height;
        }

        private void FormBatchDxfExport_LocationChanged(object sender, EventArgs e) {
            LastLocationX = Location.X;
            LastLocationY = Location.Y;
        }

        /// <summary>
        /// Skips sections without MainTrack or MainTrackInfo, and stops with a message if none
        /// remain. FilterIndex starts at 1, so choosing the second filter selects the minimalistic
        /// export. Blocks are added in order of LocalStation, not list order. Setting DialogResult
        /// closes a form shown with ShowDialog.
        /// </summary>
        private void btnExport3D_Click(object sender, EventArgs e) {
            var blocks = new List<DxfExport3DSection>();
            for (int i = 0; i < fileList.Count; i++) {
                if (fileList[i].Selected) {
                    var section = GetClassSection(i);
                    if (section.MainTrack == null || section.MainTrackInfo == null) {
                        continue;
                    }

                    var item = new DxfExport3DSection(
                        $"Block[{i}] {section.Name}",
                        section.MainTrack,
                        section.MainTrackInfo,
                        section.LayerList,
                        section.ObjectList,
                        section.Parameters.Common.LayerCollision.Name);
                    blocks.Add(item);
                }
            }

            if (blocks.Count == 0) {
                MessageBox.Show($"No valid items selected (*.clr files are not supported).", "Error");
                return;
            }

            string saveFilename;
            bool minimalistic;
            using (var sfd = new SaveFileDialog()) {
                sfd.Filter = "Complete DXF Export|*.dxf|Minimalistic DXF Export|*.dxf";
                sfd.InitialDirectory = FolderExport;
                sfd.FileName = "export.dxf";
                if (sfd.ShowDialog(this) != DialogResult.OK) {
                    return;
                }

                saveFilename = sfd.FileName;
                minimalistic = sfd.FilterIndex > 1;
            }


            var dxf = new DxfExport3D(minimalistic);
            foreach (var item in blocks.OrderBy(o => o.TrackInfo.LocalStation)) {
                dxf.Add(item);
            }
            dxf.Save(saveFilename);
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// One row of the list: Exists is the last known file state on disk and Selected mirrors
        /// the row's checkbox.
        /// </summary>
        private class BatchFile {
            public bool Exists;
            public string Name = "";
            public bool Selected = true;
        }
    }
}
