/*
 * Edits one clear-route parameter set for a tree node and can write it out as an export file. Show
 * must run first: it stores the parent panels, the node and the parameter object that every
 * handler uses, fills the controls and sets the export defaults. Each Leave, ValueChanged or
 * SelectedIndexChanged handler copies its control straight back into that shared parameter object,
 * so the object always holds the latest edits. The node level decides the mode. Level 1 saves
 * through myEvent or to the template XML. Level 2 treats node.Tag as a ClassSection, derives the
 * distance and output file name, and can write the file with ClearRouteExport.
 */
#region Using directives

#region Using directives

using ValraVan.Forms.Analysis;
using ValraVan.Forms.Analysis.ClearRoute;
using SiReferences;
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

#endregion

#endregion

namespace ValraVan
{
    /// <summary>
    /// Description of PanelModifyClearRouteParameters.
    /// </summary>
    public partial class PanelModifyClearRouteParameters : UserControl
    {
        /// <summary>
        /// Set by Show and used for the error, message and overwrite dialogs during export.
        /// </summary>
        private Form1 parentForm1;
        private AnalysisDataPanel parentAnalysis;
        private TreeNode node;
        /// <summary>
        /// The one parameter object that all handlers edit in place; Show takes it from
        /// ClearRouteList[0] of the parameters it is given.
        /// </summary>
        private AnalysisParameterClearRoute parametersClearRoute;
        /// <summary>
        /// Its order defines the combo box items, so a combo index is also an index into this list.
        /// </summary>
        private readonly FileExtensionItemList extlist = new FileExtensionItemList();

        /// <summary>
        /// Indexed by ExportID[0] in SetOutputFileName to get the track letter used in the file
        /// name.
        /// </summary>
        public TrackIdList Tracklist = new TrackIdList();

        public TrackFixatyItemList FixatyList = new TrackFixatyItemList();


        public TreeNode Node
        {
            set { node = value; } 
            get { return node; }
        }

        public AnalysisParameterClearRoute ClearRouteParameters
        {
            get { return parametersClearRoute; }
            set { parametersClearRoute = value; }
        }

        public event PanelModifyClearRouteEventHandler myEvent;

        public PanelModifyClearRouteParameters()
        {
            //
            // The InitializeComponent() call is required for Windows Forms designer support.
            //
            InitializeComponent();
        }

        /// <summary>
        /// Binds the panel to a node and its parameters and fills every control; none of the
        /// handlers work before this has run, because they read the fields it assigns.
        /// </summary>
        public void Show(AnalysisDataPanel par, TreeNode nod, AnalysisParameters pars)
        {
            parentAnalysis = par;
            ClassSection section1 = par.Section;
            parentForm1 = par.Parent;
            node = nod;
            parametersClearRoute = pars.ClearRouteList[0];
            // Arms the main form's AvoidClosing with a please-close message; buttonCancel_Click
            // sets its state back to false.
            parentAnalysis.Parent.AvoidClosing = new Form1.CloseHandling(true, parentAnalysis.txtPleaseCloseParameterWindow);
            textBoxName.Text = parametersClearRoute.Name;
            labelNodeText.Text = "Node: " + node.Text;
            textBoxGauge.Text = SiBase.DoubleToString(parametersClearRoute.Gauge, 3);
            textBoxCantBase.Text = SiBase.DoubleToString(parametersClearRoute.CantBase, 3);
            textBoxDescription.Text = parametersClearRoute.Description;
            textBoxExportFolder.Text = parametersClearRoute.ExportFolder;
            textBoxExportELR.Text = parametersClearRoute.ExportELR;
            textBoxExportNAME.Text = parametersClearRoute.ExportNAME;
            // The system date is always today, whatever was stored, and it is written back below
            // so that the parameter object carries it.
            textBoxSYD.Text = DateAsString(DateTime.Now);
            // An empty stored date falls back to the date taken from the section's scan base name,
            // which is an empty string for level 1 nodes.
            if (parametersClearRoute.ExportDATE.Length == 0)
            {
                textBoxDATE.Text = DateFromScanBaseName(node);
            }
            else
            {
                textBoxDATE.Text = parametersClearRoute.ExportDATE;
            }
            textBoxKEY.Text = parametersClearRoute.ExportKEY;
            textBoxCUS.Text = parametersClearRoute.ExportCUS;
            textBoxSYS.Text = parametersClearRoute.ExportSYS;
            textBoxMODE.Text = parametersClearRoute.ExportMODE;
            parametersClearRoute.ExportSYD = textBoxSYD.Text;
            parametersClearRoute.ExportDATE = textBoxDATE.Text;


            // Items.Clear resets SelectedIndex to -1, so the assignment below always raises
            // SelectedIndexChanged; that handler reads node and extlist, so node must already be
            // assigned at this point.
            comboBoxFileExtension.Items.Clear();
            int idx;
            foreach (var item in extlist)
            {
                comboBoxFileExtension.Items.Add(item.FilterString);
            }

            idx = extlist.IndexByExtension(parametersClearRoute.ExportFileExtension);
            // A negative index is clamped to 0, so the first extension in the list is selected.
            idx = Math.Max(0, idx);
            comboBoxFileExtension.SelectedIndex = idx;

            // Each track panel receives its zero-based track number.
            panelCearRouteTrack1.Show(this, 0, pars);
            panelCearRouteTrack2.Show(this, 1, pars);
            panelCearRouteTrack3.Show(this, 2, pars);
            panelCearRouteTrack4.Show(this, 3, pars);

            // An SCP export allows a single track; any other extension allows up to four.
            if (extlist[comboBoxFileExtension.SelectedIndex].Extension == "SCP")
            {
                numericUpDownExportNTK.Maximum = 1;
            }
            else
            {
                numericUpDownExportNTK.Maximum = 4;

                // When the stored count is still 1 but the section has track info for more tracks,
                // the count is raised to match. For example, IndexOfLastTrackInfo 2 gives ntrsec 3
                // and sets ExportNTK to 3.
                int ntrsec = section1.IndexOfLastTrackInfo() + 1;
                if (parametersClearRoute.ExportNTK == 1 && ntrsec > 1)
                {
                    parametersClearRoute.ExportNTK = ntrsec;
                }
            }

            // The control cannot exceed its Maximum, so the stored count is clamped here: 6
            // becomes 4, or 1 for SCP. When Value changes, ValueChanged writes the clamped count
            // back into ExportNTK.
            numericUpDownExportNTK.Value = Math.Min(numericUpDownExportNTK.Maximum, parametersClearRoute.ExportNTK);
            EnaDisaTracks(parametersClearRoute.ExportNTK);
            // Level 1 has no section, so the file name and distance stay blank. At level 2 a
            // missing distance is derived as Section.Station / 1000, for example 12345.678 becomes
            // 12.345678, and the file name is then built from it.
            if (node.Level == 1)
            {
                textBoxOutputFileName.Text = "";
                textBoxExportDIST.Text = "";
            }
            else if (node.Level == 2)
            {
                if (parametersClearRoute.ExportDIST.Length > 0)
                {
                    textBoxExportDIST.Text = parametersClearRoute.ExportDIST;
                }
                else
                {
                    textBoxExportDIST.Text = SiBase.DoubleToString((parentAnalysis.Section.Station) / 1000.0, 6);
                    parametersClearRoute.ExportDIST = textBoxExportDIST.Text;
                }
                SetOutputFileName();
            }
            // The folder box cannot be edited; buttonExportFolder_Click is the only path that
            // changes ExportFolder.
            textBoxExportFolder.Enabled = false;
            if (node.Level == 2)
            {
                textBoxExportDIST.Enabled = true;
            }
            else
            {
                textBoxExportDIST.Enabled = false;
            }
            EnaDisaLevel();
            Show();
        }

        /// <summary>
        /// Hiding the panel through this property raises a Close event. buttonCancel_Click sets
        /// base.Visible directly so that only Cancel is raised.
        /// </summary>
        public new bool Visible
        {
            get { return base.Visible; }
            set
            {
                if (Visible && !value)
                {
                    myEvent("Close", node, ClearRouteParameters);
                }
                base.Visible = value;
            }
        }

        /// <summary>
        /// Switches the buttons between the template mode of level 1 (Save to template, no Cancel
        /// or Export) and the section mode of level 2; other levels leave the controls as they are.
        /// </summary>
        private void EnaDisaLevel()
        {
            switch (node.Level)
            {
                case 1:
                    textBoxOutputFileName.Enabled = false;
                    textBoxDATE.Enabled = false;
                    buttonSaveToTemplate.Visible = true;
                    buttonOk.Text = "Save";
                    buttonCancel.Visible = false;
                    buttonExport.Visible = false;
                    break;

                case 2:
                    textBoxOutputFileName.Enabled = false;
                    buttonSaveToTemplate.Visible = false;
                    textBoxDATE.Enabled = true;
                    buttonOk.Text = "Save";
                    buttonCancel.Text = "Cancel";
                    buttonExport.Text = "Export";
                    buttonCancel.Visible = true;
                    buttonExport.Visible = true;
                    break;
            }
        }

        /// <summary>
        /// Track panel 1 always stays enabled. Panel n (2 to 4) is enabled only when ntk is at
        /// least n, so ntk 3 enables panels 2 and 3 and disables panel 4.
        /// </summary>
        private void EnaDisaTracks(int ntk)
        {
            if (ntk > 1)
            {
                panelCearRouteTrack2.Enabled = true;
            }
            else
            {
                panelCearRouteTrack2.Enabled = false;
            }
            if (ntk > 2)
            {
                panelCearRouteTrack3.Enabled = true;
            }
            else
            {
                panelCearRouteTrack3.Enabled = false;
            }
            if (ntk > 3)
            {
                panelCearRouteTrack4.Enabled = true;
            }
            else
            {
                panelCearRouteTrack4.Enabled = false;
            }
            if (node.Level == 2)
            {
                EnaDisaExtension();
            }
        }

        /// <summary>
        /// Passes the currently selected extension to all four track panels, disabled ones
        /// included.
        /// </summary>
        private void EnaDisaExtension()
        {
            panelCearRouteTrack1.EnaDisaExtension(extlist[comboBoxFileExtension.SelectedIndex].Extension);
            panelCearRouteTrack2.EnaDisaExtension(extlist[comboBoxFileExtension.SelectedIndex].Extension);
            panelCearRouteTrack3.EnaDisaExtension(extlist[comboBoxFileExtension.SelectedIndex].Extension);
            panelCearRouteTrack4.EnaDisaExtension(extlist[comboBoxFileExtension.SelectedIndex].Extension);
        }

        /// <summary>
        /// Rejects blank names and the characters Windows does not allow in file names, shows an
        /// error and returns focus to the box so the user can correct it.
        /// </summary>
        private bool CheckLetters(TextBox tb)
        {
            if (tb.Text.Trim() == "")
            {
                parentAnalysis.Parent.MessageBoxError("Filename may not be empty");
                tb.Focus();
                return false;
            }

            char[] illegals = { '\\', '/', ':', '*', '?', '\"', '<', '>', '|' };
            if (tb.Text.IndexOfAny(illegals) >= 0)
            {
                parentAnalysis.Parent.MessageBoxError("Filename may not contain any of\" : \\ / : * ? \" < > |\"");
                tb.Focus();
                tb.SelectAll();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Formats the parsed value with dec decimals and parses that text back, so val equals
        /// exactly what is written into the box. val is assigned before the zero and sign checks,
        /// so the caller's variable changes even when false is returned. On a parse failure the box
        /// text is left as typed.
        /// </summary>
        public bool CheckDouble(object sender, ref double val, int dec, bool noZero, bool noNeg)
        {
            var tb = (TextBox)sender;

            try
            {
                string dms = SiBase.DoubleToString(SiBase.StringToDouble(tb.Text), dec);
                val = SiBase.StringToDouble(dms);
                tb.Text = dms;
            }
            catch (Exception)
            {
                tb.Focus();
                tb.SelectAll();
                return false;
            }
            if (noZero && val == 0.0)
            {
                tb.Focus();
                tb.SelectAll();
                return false;
            }

            if (noNeg && val < 0.0)
            {
                tb.Focus();
                tb.SelectAll();
                return false;
            }

            return true;
        }

        #region Events

        /// <summary>
        /// If a list entry with this Name exists, the user must confirm; then every entry whose
        /// name matches case-insensitively is replaced by this panel's own parameter object.
        /// Otherwise a Clone is appended. In both cases the whole parameter set is then saved as
        /// XML to FileParameters.
        /// </summary>
        private void buttonSaveToTemplate_Click(object sender, EventArgs e)
        {
            if (parentAnalysis.Parameters.ClearRouteList.GetByName(parametersClearRoute.Name) != null)  // wenn name vorhanden
            {
                if (MessageBox.Show("Parameterlist already exists with other values, override?", "Question",
                                    MessageBoxButtons.YesNo) != DialogResult.Yes)
                {
                    return;
                }
                for (int i = 0; i < parentAnalysis.Parameters.ClearRouteList.Count; i++)
                {
                    if (string.Equals(parentAnalysis.Parameters.ClearRouteList[i].Name,
                                      parametersClearRoute.Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        parentAnalysis.Parameters.ClearRouteList[i] = parametersClearRoute;
                    }
                }
            }
            else
            {
                parentAnalysis.Parameters.ClearRouteList.Add(parametersClearRoute.Clone());
            }
            parentAnalysis.Parameters.SaveToXml(parentAnalysis.FileParameters);
        }

        /// <summary>
        /// Clears the main form's AvoidClosing state before hiding, and bypasses the Visible
        /// override so that no Close event comes with Cancel.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            parentAnalysis.Parent.AvoidClosing.state = false;
            base.Visible = false;
            myEvent("Cancel", node, ClearRouteParameters);
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            // Level 1 hands the parameters to the listener. Level 2 stores the panel's object as
            // the first ClearRoute entry of the section held in node.Tag.
            if (node.Level == 1)
            {
                myEvent("Save", node, ClearRouteParameters);
            }
            else
            {
                var section = (ClassSection)node.Tag;
                section.Parameters.ClearRouteList[0] = parametersClearRoute;
            }
        }

        /// <summary>
        /// Export runs only for section nodes and only when the output file name ends with the
        /// selected extension. Path.GetExtension includes the dot, and the comparison ignores case,
        /// so ".scp" passes for SCP.
        /// </summary>
        private void buttonExport_Click(object sender, EventArgs e)
        {
            if (node.Level != 2)
            {
                return;
            }

            int index = comboBoxFileExtension.SelectedIndex;
            if (!Path.GetExtension(textBoxOutputFileName.Text).EndsWith(extlist[index].Extension, StringComparison.OrdinalIgnoreCase))
            {
                parentForm1.MessageBoxError("Wrong file extension!");
                textBoxOutputFileName.SelectAll();
                textBoxOutputFileName.Focus();
                return;
            }

            ClearRouteExport();
        }

        /// <summary>
        /// Raised both by the user and by Show setting Value; it updates the stored count, then the
        /// track panel enablement and the button layout.
        /// </summary>
        private void numericUpDownExportNTK_ValueChanged(object sender, EventArgs e)
        {
            parametersClearRoute.ExportNTK = (int)numericUpDownExportNTK.Value;
            EnaDisaTracks(parametersClearRoute.ExportNTK);
            EnaDisaLevel();
        }

        /// <summary>
        /// The dialog starts at the stored folder; any result other than OK changes nothing.
        /// </summary>
        private void buttonExportFolder_Click(object sender, EventArgs e)
        {
            using (var fbd = new FolderBrowserDialog
                      {
                          Description = "Select ClearRoute Export Folder",
                          SelectedPath = parametersClearRoute.ExportFolder
                      })
            {
                if (fbd.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                textBoxExportFolder.Text = fbd.SelectedPath;
                parametersClearRoute.ExportFolder = textBoxExportFolder.Text;
            }
        }

        /// <summary>
        /// An invalid, zero or negative gauge leaves the stored Gauge unchanged while focus returns
        /// to the box.
        /// </summary>
        private void textBoxGauge_Leave(object sender, EventArgs e)
        {
            double res = 0.0;
            if (!CheckDouble(sender, ref res, 3, true, true))
            {
                return;
            }
            parametersClearRoute.Gauge = res;
        }

        private void textBoxCantBase_Leave(object sender, EventArgs e)
        {
            double res = 0.0;
            if (!CheckDouble(sender, ref res, 3, true, true))
            {
                return;
            }
            parametersClearRoute.CantBase = res;
        }

        private void textBoxName_Leave(object sender, EventArgs e)
        {
            parametersClearRoute.Name = textBoxName.Text;
        }

        private void textBoxDescription_Leave(object sender, EventArgs e)
        {
            parametersClearRoute.Description = textBoxDescription.Text;
        }

        /// <summary>
        /// A rejected name is not stored, so ExportOutputFileName keeps its previous value.
        /// </summary>
        private void textBoxExportOutputFileName_Leave(object sender, EventArgs e)
        {
            if (!CheckLetters(textBoxOutputFileName))
            {
                return;
            }
            parametersClearRoute.ExportOutputFileName = textBoxOutputFileName.Text;
        }

        /// <summary>
        /// Keeps the stored extension, the track limit and the file name in step with the
        /// selection. oldindex holds the current selection, so the extension appended below is the
        /// newly chosen one.
        /// </summary>
        private void comboBoxExportFileExtension_SelectedIndexChanged(object sender, EventArgs e)
        {
            int oldindex = comboBoxFileExtension.SelectedIndex;
            parametersClearRoute.ExportFileExtension = extlist[comboBoxFileExtension.SelectedIndex].Extension;
            if (extlist[comboBoxFileExtension.SelectedIndex].Extension == "SCP")
            {
                numericUpDownExportNTK.Maximum = 1;
            }
            else
            {
                numericUpDownExportNTK.Maximum = 4;
            }
            // Names of four or more characters lose their last four, the dot and three-letter
            // extension that SetOutputFileName produces, before the new extension is added. A
            // 12-character name keeps its first 8 and gets "." plus the extension; shorter names
            // just have the extension appended.
            string fname = textBoxOutputFileName.Text;
            if (fname.Length < 4)
            {
                textBoxOutputFileName.Text += "." + extlist[oldindex].Extension;
            }
            else
            {
                textBoxOutputFileName.Text = fname.Substring(0, fname.Length - 4) + "." +
                                             extlist[oldindex].Extension;
            }
            parametersClearRoute.ExportOutputFileName = textBoxOutputFileName.Text;
            EnaDisaTracks((int)numericUpDownExportNTK.Value);
        }

        private void textBoxExportELR_Leave(object sender, EventArgs e)
        {
            parametersClearRoute.ExportELR = textBoxExportELR.Text;
        }

        private void textBoxExportNAME_Leave(object sender, EventArgs e)
        {
            parametersClearRoute.ExportNAME = textBoxExportNAME.Text;
        }

        private void textBoxSYD_Leave(object sender, EventArgs e)
        {
            parametersClearRoute.ExportSYD = textBoxSYD.Text;
        }

        private void textBoxDATE_Leave(object sender, EventArgs e)
        {
            parametersClearRoute.ExportDATE = textBoxDATE.Text;
        }

        private void textBoxKEY_Leave(object sender, EventArgs e)
        {
            parametersClearRoute.ExportKEY = textBoxKEY.Text;
        }

        private void textBoxCUS_Leave(object sender, EventArgs e)
        {
            parametersClearRoute.ExportCUS = textBoxCUS.Text;
        }

        private void textBoxSYS_Leave(object sender, EventArgs e)
        {
            parametersClearRoute.ExportSYS = textBoxSYS.Text;
        }

        private void textBoxMODE_Leave(object sender, EventArgs e)
        {
            parametersClearRoute.ExportMODE = textBoxMODE.Text;
        }

        /// <summary>
        /// Accepts zero but not negatives. A formatted result of "NaN" is replaced by the distance
        /// derived from the section station. The file name is rebuilt afterwards even when the
        /// check fails, using the last stored distance.
        /// </summary>
        private void textBoxExportDIST_Leave(object sender, EventArgs e)
        {
            string res = "";
            if (CheckDoubleAsString(sender, ref res, 6, false, true))
            {
                if (res == "NaN")
                {
                    textBoxExportDIST.Text = SiBase.DoubleToString(parentAnalysis.Section.Station / 1000.0, 6);
                    parametersClearRoute.ExportDIST = textBoxExportDIST.Text;
                }
                else
                {
                    parametersClearRoute.ExportDIST = res;
                }
            }
            SetOutputFileName();
        }

        #endregion Events

        private bool CheckDoubleAsString(object sender, ref string res, int dec, bool noZero, bool noNeg)
        {
            var tb = (TextBox)sender;

            try
            {
                double dms = Format.ToDouble(tb.Text);
                res = SiBase.DoubleToString(dms, dec);
                if (dms == 0.0)
                {
                    tb.Text = "0";
                }
                else
                {
                    tb.Text = res;
                }
            }
            catch (Exception)
            {
                tb.Focus();
                tb.SelectAll();
                return false;
            }
            if (noZero && Format.ToDouble(res) == 0.0)
            {
                tb.Focus();
                tb.SelectAll();
                return false;
            }

            if (noNeg && Format.ToDouble(res) < 0.0)
            {
                tb.Focus();
                tb.SelectAll();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes to ExportFolder and ExportOutputFileName joined by a backslash, not to the text
        /// box contents, which is why every edit of the name is copied into the parameters.
        /// </summary>
        private void ClearRouteExport()
        {
            string fname = parametersClearRoute.ExportFolder + "\\" + parametersClearRoute.ExportOutputFileName;

            // An existing file is overwritten only after the user answers Yes.
            if (File.Exists(fname))
            {
                if (parentForm1.MessageBoxYesNo("File already exists! Overwrite it?") != DialogResult.Yes)
                {
                    return;
                }
            }
            var clearRouteExporter = new ClearRouteExport(parentAnalysis.Section, parametersClearRoute);
            try
            {
                // Any write error is shown in a message box instead of being thrown.
                File.WriteAllLines(fname, clearRouteExporter.EnumerateLines());

                parentForm1.MessageBoxMessage("ClearRoute file " + parametersClearRoute.ExportOutputFileName + " saved");
            }
            catch (Exception ex)
            {
                parentAnalysis.Parent.MessageBoxError(ex.Message);
            }
            // The section's first ClearRoute entry is updated whether or not the write succeeded,
            // but not when the user declined the overwrite.
            parentAnalysis.Section.Parameters.ClearRouteList[0] = parametersClearRoute;
        }

        /// <summary>
        /// Formats with the current culture's short date pattern and turns dots into slashes, so a
        /// dd.MM.yyyy culture yields dd/MM/yyyy; cultures that use other separators keep them.
        /// </summary>
        private string DateAsString(DateTime dt)
        {
            return string.Format("{0:d}", dt).Replace('.', '/');
        }

        /// <summary>
        /// Only level 2 nodes carry a ClassSection. Any other node, or a name with no usable date,
        /// yields an empty string.
        /// </summary>
        private string DateFromScanBaseName(TreeNode nd)
        {
            if (nd.Level == 2)
            {
                var sec = (ClassSection)nd.Tag;
                string s = sec.ScanBaseName;
                Match m;

                // Takes the rightmost run of 14 digits and accepts it only if it parses as a valid
                // yyyyMMddHHmmss timestamp, which is returned as dd/MM/yyyy.
                m = Regex.Match(s, @"\d{14}", RegexOptions.RightToLeft);
                DateTimeOffset dateTimeOffset;
                if (m.Success && DateTimeOffset.TryParseExact(m.Value, "yyyyMMddHHmmss",
                    DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AssumeLocal, out dateTimeOffset))
                {
                    return dateTimeOffset.ToString(@"dd\/MM\/yyyy");
                }

                // Fallback: the 8 characters starting 23 from the end are read as yyyyMMdd and
                // reordered into dd/MM/yyyy. For a 40-character name these are characters 17 to
                // 24.
                if (s.Length > 23)
                {
                    int len = s.Length;
                    string datstr = s.Substring(len - 23, 8);
                    return (datstr.Substring(6, 2) + "/" + datstr.Substring(4, 2) + "/" + datstr.Substring(0, 4));
                }
            }
            return "";
        }

        /// <summary>
        /// Builds the name from the distance in km times 1000, truncated to a whole number and
        /// padded to six digits, then the letter of track ExportID[0], "K." and the extension. For
        /// example, 12.345678 gives 012345 followed by the letter, "K." and the extension. Values
        /// of a million or more give more than six digits.
        /// </summary>
        public void SetOutputFileName()
        {
            double exportdist = System.Format.ToDouble(parametersClearRoute.ExportDIST) * 1000;
            textBoxOutputFileName.Text = ((int)exportdist).ToString("000000") +
                Tracklist[parametersClearRoute.ExportID[0]].Letter +
                "K." + parametersClearRoute.ExportFileExtension;

            parametersClearRoute.ExportOutputFileName = textBoxOutputFileName.Text;
        }
    }
}
