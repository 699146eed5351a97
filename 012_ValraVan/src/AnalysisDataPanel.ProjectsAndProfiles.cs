/*
 * Lets the user pick a base folder and then a project below it, loads that project's saved
 * analysis state, and lists its scanned sections. A selected profile is drawn in the graph
 * control, and profiles can be dragged from the list into the filter tree. The fields baseFolder,
 * analysisFolder, saveFileName, sectionList, section and parameters are shared by all handlers.
 * The calls run in order: the folder button fills the project combo box, selecting a project loads
 * state and fills the list, and clicking the list draws the graph. After the common parameters
 * change, whether through a project switch or the editor, they are pushed to every section, to
 * both trees and to the current section.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ZalvaVia;
using SiGraphic;
using SiReferences;
using Veldemex.Units;
using ValraVan.Forms.Analysis;

namespace ValraVan
{
    public partial class AnalysisDataPanel : UserControl
    {
        #region private Methods
        /// <summary>
        /// Makes exactly one of the seven editor panels or the graph control visible and hides all
        /// the others; None hides all eight. Adding a panel means adding its line to every case.
        /// </summary>
        private void ActivatePanel(AnalysisActivePanel activePanel)
        {
            switch (activePanel)
            {
                case AnalysisActivePanel.None:
                    this.panelModifyCommonParameters1.Visible = false;
                    this.panelModifyFilterParameters1.Visible = false;
                    this.panelModifyDxfParameters1.Visible = false;
                    this.panelModifyClearRouteParameters1.Visible = false;
                    this.panelModifyWinLueParameters.Visible = false;
                    this.panelModifyOverheadLinesParameters1.Visible = false;
                    this.panelModifyBanedanmarkParameters.Visible = false;
                    this.graphControl.Visible = false;
                    break;
                case AnalysisActivePanel.ModifyCommonParameter:
                    this.panelModifyCommonParameters1.Visible = true;
                    this.panelModifyFilterParameters1.Visible = false;
                    this.panelModifyDxfParameters1.Visible = false;
                    this.panelModifyClearRouteParameters1.Visible = false;
                    this.panelModifyWinLueParameters.Visible = false;
                    this.panelModifyOverheadLinesParameters1.Visible = false;
                    this.panelModifyBanedanmarkParameters.Visible = false;
                    this.graphControl.Visible = false;
                    break;
                case AnalysisActivePanel.ModifyFilterParameter:
                    this.panelModifyCommonParameters1.Visible = false;
                    this.panelModifyFilterParameters1.Visible = true;
                    this.panelModifyDxfParameters1.Visible = false;
                    this.panelModifyClearRouteParameters1.Visible = false;
                    this.panelModifyWinLueParameters.Visible = false;
                    this.panelModifyOverheadLinesParameters1.Visible = false;
                    this.panelModifyBanedanmarkParameters.Visible = false;
                    this.graphControl.Visible = false;
                    break;
                case AnalysisActivePanel.ModifyDxfParameter:
                    this.panelModifyCommonParameters1.Visible = false;
                    this.panelModifyFilterParameters1.Visible = false;
                    this.panelModifyDxfParameters1.Visible = true;
                    this.panelModifyClearRouteParameters1.Visible = false;
                    this.panelModifyWinLueParameters.Visible = false;
                    this.panelModifyOverheadLinesParameters1.Visible = false;
                    this.panelModifyBanedanmarkParameters.Visible = false;
                    this.graphControl.Visible = false;
                    break;
                case AnalysisActivePanel.ModifyClearRouteParameter:
                    this.panelModifyCommonParameters1.Visible = false;
                    this.panelModifyFilterParameters1.Visible = false;
                    this.panelModifyDxfParameters1.Visible = false;
                    this.panelModifyClearRouteParameters1.Visible = true;
                    this.panelModifyWinLueParameters.Visible = false;
                    this.panelModifyOverheadLinesParameters1.Visible = false;
                    this.panelModifyBanedanmarkParameters.Visible = false;
                    this.graphControl.Visible = false;
                    break;
                case AnalysisActivePanel.ModifyWinLueParameter:
                    this.panelModifyCommonParameters1.Visible = false;
                    this.panelModifyFilterParameters1.Visible = false;
                    this.panelModifyDxfParameters1.Visible = false;
                    this.panelModifyClearRouteParameters1.Visible = false;
                    this.panelModifyWinLueParameters.Visible = true;
                    this.panelModifyOverheadLinesParameters1.Visible = false;
                    this.panelModifyBanedanmarkParameters.Visible = false;
                    this.graphControl.Visible = false;
                    break;
                case AnalysisActivePanel.ModifyOverheadLinesParameter:
                    this.panelModifyCommonParameters1.Visible = false;
                    this.panelModifyFilterParameters1.Visible = false;
                    this.panelModifyDxfParameters1.Visible = false;
                    this.panelModifyClearRouteParameters1.Visible = false;
                    this.panelModifyWinLueParameters.Visible = false;
                    this.panelModifyOverheadLinesParameters1.Visible = true;
                    this.panelModifyBanedanmarkParameters.Visible = false;
                    this.graphControl.Visible = false;
                    break;
                case AnalysisActivePanel.GraphControl:
                    this.panelModifyCommonParameters1.Visible = false;
                    this.panelModifyFilterParameters1.Visible = false;
                    this.panelModifyDxfParameters1.Visible = false;
                    this.panelModifyClearRouteParameters1.Visible = false;
                    this.panelModifyWinLueParameters.Visible = false;
                    this.panelModifyOverheadLinesParameters1.Visible = false;
                    this.panelModifyBanedanmarkParameters.Visible = false;
                    this.graphControl.Visible = true;
                    break;
                case AnalysisActivePanel.ModifyBanedanmarkParameter:
                    this.panelModifyCommonParameters1.Visible = false;
                    this.panelModifyFilterParameters1.Visible = false;
                    this.panelModifyDxfParameters1.Visible = false;
                    this.panelModifyClearRouteParameters1.Visible = false;
                    this.panelModifyWinLueParameters.Visible = false;
                    this.panelModifyOverheadLinesParameters1.Visible = false;
                    this.panelModifyBanedanmarkParameters.Visible = true;
                    this.graphControl.Visible = false;
                    break;
                // Any enum value without a case fails loudly rather than leaving a stale mix of
                // panels visible.
                default:
                    throw new InvalidOperationException("unknown enum: " + activePanel.ToString());
            }
        }
        /// <summary>
        /// Handles the base-folder button: it resets the panel, resolves the selected folder to a
        /// base folder and fills the project combo box from it.
        /// </summary>
        private void buttonSelectBaseFolder_Click(object sender, EventArgs e)
        {
            string folder = SiFile.SelectFolder(this.textBoxBaseFolder.Text, this.txtPleaseSelectBaseFolder);
            // An empty result from the folder dialog means the user cancelled, so nothing is
            // reset.
            if (folder.Length == 0) return;
            this.ResetAll();
            this.labelError.Text = "";
            string errmsg = "";
            string folder1 = "";
            string folder2 = "";
            string folder3 = "";
            // Only folder1 is used below, as the base folder shown in the text box and stored in
            // baseFolder.
            FunctionsAll.AnalyseFolderSelection(folder, ref folder1, ref folder2, ref folder3, parent.Registry, ref errmsg);
            this.textBoxBaseFolder.Text = folder1;
            // The error text from AnalyseFolderSelection is overwritten here, so only the
            // project-search error can stop the load.
            List<string> folders = FunctionsAll.FolderContainsProjects(folder1, ref errmsg);
            ResetAll();
            SetToolStrips(ListState.None, ProfileState.None);
            // With no projects or an error, baseFolder stays empty from ResetAll and the combo box
            // stays empty.
            if (folders.Count == 0 || errmsg.Length > 0)
            {
                comboBoxProjects.Items.Clear();
                return;
            }
            this.baseFolder = folder1;
            // An empty project name makes SetComboProjects fall back to the name saved in the
            // registry.
            SetComboProjects(this.baseFolder, "", ref errmsg);
            if (errmsg.Length > 0) this.labelError.Text = errmsg;
        }
        /// <summary>
        /// Clears every view and the save path so that no section or tree node from the previous
        /// folder survives a folder change.
        /// </summary>
        private void ResetAll()
        {
            this.saveFileName = "";
            this.baseFolder = "";
            this.graphControl.ClearGrafik();
            this.graphControl.Visible = true;
            this.comboBoxProjects.Items.Clear();
            // With the items already cleared, setting index -1 is ignored by
            // comboBoxProjects_SelectedIndexChanged, so no project load starts here.
            this.comboBoxProjects.SelectedIndex = -1;
            this.comboBoxProjects.Text = "";
            this.listViewProfiles0.Clear();
            this.treeViewFiltered.Nodes.Clear();
            this.treeViewEvaluation.Nodes.Clear();
        }
        /// <summary>
        /// Fills the combo box with the names of subfolders of bsFolder that contain either the
        /// legacy or the ScanOff2 analysis folder. It then selects projName, or the first entry if
        /// that name is absent. Each failure writes errmsg with a suffix Analysis-1, -2 or -3 that
        /// shows which stage failed, and returns without throwing.
        /// </summary>
        private void SetComboProjects(string bsFolder, string projName, ref string errmsg)
        {
            try
            {
                // Uses the project name last written to the registry as the preferred selection.
                if (projName.Length == 0) projName = parent.Registry.ReadKeyString("ProjectName", "");
                this.comboBoxProjects.Items.Clear();
                // An empty or missing base folder clears the stored FolderPC value, so a later
                // start does not point at a folder that is gone.
                if (bsFolder.Length == 0)
                {
                    Parent.Registry.WriteKeyString("FolderPC", "");
                    return;
                }
                if (!Directory.Exists(bsFolder))
                {
                    parent.Registry.WriteKeyString("FolderPC", "");
                    errmsg = this.txtDirectoryDoesntExist;
                    return;
                }
                string[] dirs;
                try
                {
                    dirs = Directory.GetDirectories(bsFolder);
                }
                catch (Exception x)
                {
                    errmsg = x.Message + "(Analysis-1)";
                    return;
                }
                if (dirs == null)
                {
                    errmsg = this.txtNoProjectFoldersFound;
                    return;
                }
                List<string> projects = new List<string>();
                foreach (string dir in dirs)
                {
                    string analysisLegacy = Path.Combine(dir, LegacyAnalysisFolderName);
                    string analysisScanOff2 = Path.Combine(dir, ScanOff2AnalysisFolderName);
                    // A subfolder counts as a project if either analysis folder layout exists in
                    // it, so both layouts can sit side by side in one base folder.
                    if (Directory.Exists(analysisLegacy) || Directory.Exists(analysisScanOff2))
                        projects.Add(dir);
                }
                int index = -1;
                try
                {
                    for (int i = 0; i < projects.Count; i++)
                    {
                        string name = Path.GetFileName(projects[i]);
                        this.comboBoxProjects.Items.Add(name);
                        // Matching ignores case, so a stored "bahnA" selects a folder named
                        // "BahnA"; if several names match, the last one wins.
                        if (string.Compare(projName, name, true) == 0) index = i;
                    }
                    if (index < 0)
                    {
                        if (this.comboBoxProjects.Items.Count > 0) index = 0;
                        else
                            return;
                    }
                    // Setting a non-negative index on the just-cleared combo box changes the
                    // selection, which raises SelectedIndexChanged and loads that project at once.
                    this.comboBoxProjects.SelectedIndex = index;
                }
                catch (Exception x)
                {
                    errmsg = x.Message + "(Analysis-2)";
                    return;
                }
                // Saves the selected name back, so the next run preselects the same project; index
                // is never negative here because the combo box then has items.
                if (projects.Count > 0)
                    parent.Registry.WriteKeyString("ProjectName", Path.GetFileName(projects[index]));
            }
            catch (Exception x)
            {
                errmsg = x.Message + "(Analysis-3)";
            }
        }
        /// <summary>
        /// Switches to the selected project. It saves the state of the old project, then loads the
        /// new project's CurrentState.ana. It keeps the user's display settings, not the loaded
        /// ones, and pushes them into every section and tree node.
        /// </summary>
        private void comboBoxProjects_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.comboBoxProjects.SelectedIndex < 0)
                return;
            // Must run before saveFileName is changed below, so the old project's state goes to
            // the old project's file.
            this.SaveCurrentState();
            string projName = (string)this.comboBoxProjects.Items[this.comboBoxProjects.SelectedIndex];
            parent.Registry.WriteKeyString("ProjectName", projName);
            string folder = Path.Combine(this.baseFolder, projName);
            string analysisPathLegacy = Path.Combine(folder, LegacyAnalysisFolderName);
            string analysisPathScanOff2 = Path.Combine(folder, ScanOff2AnalysisFolderName);
            // The ScanOff2 layout wins when both analysis folders exist; otherwise the legacy path
            // is used even if it is missing.
            this.analysisFolder = Directory.Exists(analysisPathScanOff2) ? analysisPathScanOff2 : analysisPathLegacy;
            this.saveFileName = Path.Combine(this.analysisFolder, "CurrentState.ana");
            this.labelError.Text = "";
            try
            {
                // Clones the common parameters before LoadCurrentState replaces them, so the
                // display settings can be copied back afterwards.
                AnalysisParameterCommon par = this.parameters.Common.Clone();
                LoadCurrentState();
                // Colours, layers and the coordinate system are copied back from the saved clone,
                // so these stay per-user settings instead of following the loaded project.
                this.parameters.Common.ColorBackground = par.ColorBackground;
                if (this.graphControl.UserGraphics != null)
                {
                    this.graphControl.UserGraphics.BackColorPanel = this.parameters.Common.ColorBackground;
                    this.graphControl.UserGraphics.RegenerateGraphic();
                }
                this.parameters.Common.ColorDeactivated = par.ColorDeactivated;
                this.parameters.Common.Layer0 = par.Layer0.Clone();
                this.parameters.Common.LayerAreaOfInterest = par.LayerAreaOfInterest.Clone();
                this.parameters.Common.LayerClearance = par.LayerClearance.Clone();
                this.parameters.Common.LayerCollision = par.LayerCollision.Clone();
                this.parameters.Common.LayerDimensions = par.LayerDimensions.Clone();
                this.parameters.Common.LayerPoints = par.LayerPoints.Clone();
                this.parameters.Common.LayerPolylineStraight = par.LayerPolylineStraight.Clone();
                this.parameters.Common.LayerPolylineStraightVerteces = par.LayerPolylineStraightVerteces.Clone();
                this.parameters.Common.LayerRailFigures = par.LayerRailFigures.Clone();
                this.parameters.Common.CoordSystem = par.CoordSystem;
                // Every section, the filter-tree nodes, the evaluation-tree nodes and the current
                // section hold their own copy of the common parameters, so each one must be
                // updated.
                foreach (ClassSection s in this.sectionList)
                {
                    s.UpdateParametersCommon(this.parameters.Common);
                }
                if (this.treeViewFiltered.Nodes.Count > 0)
                {
                    // Top-level filter nodes carry AnalysisParameters in Tag and their children
                    // carry a ClassSection; each node gets a separate clone.
                    foreach (TreeNode tn in this.treeViewFiltered.Nodes)
                    {
                        ((AnalysisParameters)tn.Tag).Common = this.parameters.Common.Clone();
                        foreach (TreeNode sectionNode in tn.Nodes)
                        {
                            ((ClassSection)sectionNode.Tag).UpdateParametersCommon(this.parameters.Common);
                        }
                    }
                    // Evaluation nodes carry an EvaluationType at the top, AnalysisParameters one
                    // level down and ClassSection below that.
                    foreach (TreeNode tn in this.treeViewEvaluation.Nodes)
                    {
                        AnalysisParameterCommon parCommon = this.parameters.Common.Clone();
                        EvaluationType type = (EvaluationType)tn.Tag;
                        // WinLUE and Banedanmark evaluations always use the Spezial coordinate
                        // system, whatever the user selected.
                        if (type == EvaluationType.WinLUE || type == EvaluationType.Banedanmark) parCommon.CoordSystem = (int)CoordinateSystemType.Spezial;
                        foreach (TreeNode tn1 in tn.Nodes)
                        {
                            ((AnalysisParameters)tn1.Tag).Common = parCommon.Clone();
                            foreach (TreeNode sectionNode in tn1.Nodes)
                            {
                                ((ClassSection)sectionNode.Tag).UpdateParametersCommon(parCommon);
                            }
                        }
                    }
                }
                // An empty file name marks a placeholder section, which is replaced by a fresh one
                // built from the current parameters.
                if (this.section.FileName.Length > 0)
                {
                    this.section.UpdateParametersCommon(this.parameters.Common);
                }
                else
                {
                    this.section = new ClassSection(this.unitManager,this.parameters);
                }
                // Fills the list from sectionList as it stands after loading the state.
                this.SetListViewProfiles0(this.analysisFolder);
            }
            catch (Exception x)
            {
                this.labelError.Text = x.Message;
            }
            this.graphControl.Hide();
            this.ActivatePanel(AnalysisActivePanel.None);
            // With no filtered profiles the graph is cleared and shown empty; otherwise selecting
            // the first filter node is simulated so that node is drawn.
            if (this.treeViewFiltered.Nodes.Count == 0)
            {
                this.graphControl.SetRegistry(Parent.Registry);
                this.graphControl.ClearGrafik();
                this.graphControl.Visible = true;
            }
            else
                this.treeViewFiltered_AfterSelect(this.treeViewFiltered, new TreeViewEventArgs(this.treeViewFiltered.Nodes[0]));
            this.treeViewFiltered.Focus();
        }
        /// <summary>
        /// Rebuilds the four-column profile list from sectionList in its current order. Row i
        /// stands for sectionList[i], and the click and menu handlers depend on that match.
        /// </summary>
        private void SetListViewProfiles0(string folder)
        {
            this.cancelLoad = false;
            this.listViewProfiles0.Items.Clear();
            this.progressPercent = 0;
            // Kept true while the columns are rebuilt, so listViewProfiles0_ColumnWidthChanged
            // does not write the intermediate widths to the registry.
            this.listSettingProfiles0 = true;
            var cols = this.listViewProfiles0;
            cols.Columns.Clear();
            cols.Columns.Add(this.txtStation);
            cols.Columns.Add(this.txtIndex);
            cols.Columns.Add(this.txtPoints);
            cols.Columns.Add(this.txtFilename);
            // Applies the stored widths before the rows are added.
            this.SetListViewWidthsProfiles0();
            cols.Items.Clear();
            cols.Update();
            cols.BeginUpdate();
            foreach (ClassSection s in this.sectionList)
            {
                ListViewItem item = new ListViewItem(s.Name);
                item.SubItems.Add(s.StationLfdNr.ToString());
                item.SubItems.Add(s.OrgFullPliste.Count.ToString());
                item.SubItems.Add(Path.GetFileName(s.FileName));
                cols.Items.Add(item);
            }
            cols.EndUpdate();
            this.listSettingProfiles0 = false;
        }
        /// <summary>
        /// Reads every scan section file and clr file in the folder into a new list, sorted by
        /// station. It updates the progress bar after each file and stops early once cancelLoad is
        /// set.
        /// </summary>
        public ClassSectionList CreateSectionList(string folder, UnitManager unitM, AnalysisParameters para)
        {
            // Only files accepted by ScanSectionFile or ClrFile are kept, so the
            // NotSupportedException branch below is reached only if those checks disagree between
            // calls.
            string[] files = Directory.GetFiles(folder).Where(w=> IsSectionFile(w)|| IsClearRouteFile(w)).ToArray();
            this.buttonCancel.Enabled = true;
            ClassSectionList liste = new ClassSectionList();
            for (int k = 0; k < files.Length; k++)
            {
                string file = files[k];
                ClassSection section = new ClassSection(unitM, para);
                // The clr check is made first, so a file accepted by both checks is read as a clr
                // file.
                if (IsClearRouteFile(file))
                {
                    section.ReadClrFile(file, -1);
                }
                else if (IsSectionFile(file))
                {
                    section.ReadScanSectionFile(file, -1);
                }
                else
                    throw new NotSupportedException(file);
                // Integer percent of files read, e.g. the third of 8 files gives 3*100/8 = 37.
                this.progressPercent = (k + 1) * 100/files.Count();
                SetProgressControl(this.progressBar, this.progressPercent);
                this.progressBar.Update();
                // The loop runs without returning to the message loop, so this call lets the
                // progress bar repaint and any pending input run before cancelLoad is checked.
                Application.DoEvents();
                // The section read in the pass where cancellation is seen is dropped, because the
                // break comes before it is added.
                if (this.cancelLoad) break;
                // Numbers sections that share a station: a third file at the same station as two
                // earlier ones has StationLfdNr raised twice.
                foreach (ClassSection ss in liste)
                {
                    if (ss.Station == section.Station) section.StationLfdNr++;
                }
                liste.Add(section);
            }
            this.buttonCancel.Enabled = false;
            // Sorting comes after the numbering, so the numbers follow file order, not station
            // order.
            liste.SortByStation(false);
            return liste;
        }
        private delegate void SetProgressCallback(ProgressBar control, int percent);
        /// <summary>
        /// Sets the progress bar value on the thread that owns the control; a call from another
        /// thread is queued with BeginInvoke and takes effect after this method returns.
        /// </summary>
        private void SetProgressControl(ProgressBar control, int percent)
        {
            if (control.InvokeRequired)
            {
                SetProgressCallback setProgress = new SetProgressCallback(SetProgressControl);
                this.BeginInvoke(setProgress, new object[] { control, percent });
            }
            else
            {
                control.Value = percent;
            }
        }
        private void listViewProfiles0_MouseEnter(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Shows the selected profiles in the graph. A single selection displays that list section
        /// itself, together with a scanner-position marker. A multiple selection merges the points
        /// of all selected sections into a fresh section at station 0 with point adding disabled.
        /// The menu handlers call this with the list view as sender and null args.
        /// </summary>
        private void listViewProfiles0_Click(object sender, EventArgs e)
        {
            this.Parent.AvoidClosing.state = false;
            this.progressPercent = 0;
            SetProgressControl(this.progressBar, this.progressPercent);
            // A fresh section is built first, so a selection of zero items shows an empty profile.
            this.section = new ClassSection(this.UnitManager,this.parameters);
            ListView lv = (ListView)sender;
            if (lv.SelectedIndices.Count == 1)
            {
                // The list's own section object is used, not a copy, so the recolouring and marker
                // objects below change the entry in sectionList.
                this.section = this.sectionList[lv.SelectedIndices[0]];
                this.graphControl.EnableAddPoints(true);
            }
            else
            {
                foreach (int index in ((ListView)sender).SelectedIndices)
                {
                    this.section.OrgFullPliste.AddRange(this.sectionList[index].OrgFullPliste);
                }
                this.section.Station = 0;
                this.graphControl.EnableAddPoints(false);
            }
            // Every point not in the deactivated colour is set to the colour of the points layer,
            // so deactivated points stay visible as such.
            foreach (PointXYZC pt in this.section.OrgFullPliste)
            {
                if (pt.C != this.parameters.Common.ColorDeactivated)
                    pt.C = this.parameters.Common.LayerPoints.Color;
            }
            this.sectionListFilter.Clear();
            this.graphControl.GeoDatabase.Clear();
            if (lv.SelectedIndices.Count == 1)
            {
                SiGeoObjectList sceneries = new SiGeoObjectList();
                // Marker circle of radius 0.05 at (ScannerDq - NormGauge/2, ScannerDh); with
                // NormGauge 1.435 and ScannerDq 0 its centre x is -0.7175.
                SiGeoCircle circle = new SiGeoCircle(new SiPoint(this.parameters.Common.ScannerDq - this.parameters.Common.NormGauge/2, this.parameters.Common.ScannerDh), 0.05);
                circle.Layer = this.parameters.Common.Layer0.Name;
                sceneries.Add(circle);
                // ptO lies on the circle to the right of the centre and ptR is 0.05 further out,
                // giving one tick from radius 0.05 to 0.10.
                SiPoint ptO = circle.Center.Clone();
                ptO.Move(0.05, 0);
                SiPoint ptR = ptO.Clone();
                ptR.Move(0.05, 0);
                SiGeoLine line = new SiGeoLine(ptO, ptR);
                sceneries.Add(line);
                // Three more copies, each rotated 90 degrees about the centre, complete the four
                // ticks of the cross.
                for (var i = 0; i < 3; i++)
                {
                    line = (SiGeoLine)line.Clone();
                    line.Rotate(circle.Center, SiAngle.Rad90);
                    sceneries.Add(line);
                }
                // In the track coordinate system the marker is turned about the origin by the
                // section's cant angle so it lines up with the profile.
                if (this.parameters.Common.CoordSystem == (int)CoordinateSystemType.Track)
                    sceneries.Rotate(new SiPoint(0, 0), this.section.CantAngle(0));
                sceneries.SetColor(Color.DarkGreen);
                sceneries.SetLayer(this.parameters.Common.Layer0.Name);
                // The shared Id tags all marker objects as one group, Scannerpos.
                foreach (SiGeoObject obj in sceneries)
                {
                    obj.Id = "Scannerpos";
                }
                this.section.ObjectList.RemoveAll(o => "Scannerpos".Equals(o.Id));
                this.section.ObjectList.AddRange(sceneries);
            }
            // Initialising and zooming only on the first display keeps the user's zoom while
            // moving between profiles.
            if (!this.firstGraphShown)
            {
                this.graphControl.Init(this.section.OrgFullPliste);
                this.graphControl.ZoomExtend();
                this.firstGraphShown = true;
            }
            this.graphControl.SetPointList(this.section.OrgFullPliste);
            // The graph gets a clone of the section's objects, so edits in the graph do not change
            // the section's list directly.
            this.graphControl.GeoDatabase = this.section.ObjectList.Clone();
            this.graphControl.Node = null;
            this.ActivatePanel(AnalysisActivePanel.GraphControl);
            this.graphControl.SetUndoEnable(false);
            this.graphControl.SetRedoEnable(false);
            this.graphControl.UndoList1.Clear();
            SetToolStrips(ListState.Profiles, ProfileState.Profile0);
        }
        /// <summary>
        /// Rereads the first selected profile, passing 0 instead of -1 to the reader, then updates
        /// its point count and redraws it.
        /// </summary>
        private void toolStripMenuItemLoadComplete_Click(object sender, EventArgs e)
        {
            if (this.listViewProfiles0.SelectedIndices.Count == 0) return;
            int index = this.listViewProfiles0.SelectedIndices[0];
            string file = this.sectionList[index].FileName;
            if (File.Exists(file))
            {
                // Files ending in .sect, in any case, are read as scan section files; every other
                // file is read as a clr file.
                if (file.EndsWith(".sect", StringComparison.OrdinalIgnoreCase))
                    sectionList[index].ReadScanSectionFile(file, 0);
                else
                    this.sectionList[index].ReadClrFile(file, 0);
            }
            this.listViewProfiles0.BeginUpdate();
            // Column 2 is the point-count column set up in SetListViewProfiles0.
            this.listViewProfiles0.Items[index].SubItems[2].Text = this.sectionList[index].OrgFullPliste.Count.ToString();
            this.listViewProfiles0.EndUpdate();
            this.listViewProfiles0_Click(this.listViewProfiles0, null);
        }
        /// <summary>
        /// Same as toolStripMenuItemLoadComplete_Click, except that -1 is passed to the reader.
        /// </summary>
        private void loadNormalToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.listViewProfiles0.SelectedIndices.Count == 0) return;
            int index = this.listViewProfiles0.SelectedIndices[0];
            string file = this.sectionList[index].FileName;
            if (File.Exists(file))
            {
                if (file.EndsWith(".sect", StringComparison.OrdinalIgnoreCase))
                    sectionList[index].ReadScanSectionFile(file, -1);
                else
                    this.sectionList[index].ReadClrFile(file, -1);
            }
            this.listViewProfiles0.BeginUpdate();
            this.listViewProfiles0.Items[index].SubItems[2].Text = this.sectionList[index].OrgFullPliste.Count.ToString();
            this.listViewProfiles0.EndUpdate();
            this.listViewProfiles0_Click(this.listViewProfiles0, null);
        }
        /// <summary>
        /// Gives every column an equal share by default, e.g. a 400-pixel list with 4 columns gets
        /// 100 each. Widths saved in the registry replace the defaults, and columns beyond the
        /// saved list keep their current width.
        /// </summary>
        private void SetListViewWidthsProfiles0()
        {
            int widthCol = this.listViewProfiles0.Width / this.listViewProfiles0.Columns.Count;
            List<int> widths = new List<int>();
            for (int i = 0; i < this.listViewProfiles0.Columns.Count; i++)
            {
                widths.Add(widthCol);
            }
            widths = this.Parent.Registry.ReadKeyListInt("Analysis", "ListViewWidthsProfiles0", widths);
            for (int i = 0; i < this.listViewProfiles0.Columns.Count; i++)
            {
                if (i < widths.Count)
                {
                    this.listViewProfiles0.Columns[i].Width = widths[i];
                }
            }
        }
        /// <summary>
        /// Saves all column widths after a user resize; the flag check skips the resizes made while
        /// the columns are rebuilt.
        /// </summary>
        private void listViewProfiles0_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e)
        {
            if (this.listSettingProfiles0) return;
            List<int> widths = new List<int>();
            for (int i = 0; i < this.listViewProfiles0.Columns.Count; i++)
            {
                ColumnHeader column = this.listViewProfiles0.Columns[i];
                widths.Add(column.Width);
            }
            this.Parent.Registry.WriteKeyListInt("Analysis", "ListViewWidthsProfiles0", widths);
        }
        /// <summary>
        /// Moves the keyboard focus to the list while it shows a raw profile (the graph has no
        /// node), unless a tree label is being edited, which focusing would interrupt.
        /// </summary>
        private void listViewProfiles0_MouseHover(object sender, EventArgs e)
        {
            if (this.editingFilterNode || this.editingEvaluationNode) return;
            if (this.graphControl.Visible && this.graphControl.Node == null)
                ((ListView)sender).Focus();
        }
        /// <summary>
        /// Opens the common-parameter editor on a clone, so a cancelled edit leaves this.parameters
        /// unchanged. The list state is remembered so the focus can be restored when the editor
        /// closes.
        /// </summary>
        public void ToolStripItemModifyCommonParameters_Click(object sender, EventArgs e)
        {
            this.lastListState = currentListState;
            this.EnableDisableCommonParameterModus(true);
            this.panelModifyCommonParameters1.Show(this, this.parameters.Common.Clone());
        }
        /// <summary>
        /// Writes the parameters to FileParameters as the template for later sessions; a failure is
        /// shown in a message box and not thrown.
        /// </summary>
        private void ParametersSaveToTemplate()
        {
            try
            {
                this.Parameters.SaveToXml(this.FileParameters);
            }
            catch (Exception x)
            {
                Parent.MessageBoxError(x.Message);
            }
        }
        /// <summary>
        /// Called when the common-parameter editor closes. Only "Ok" applies the edited values;
        /// every message leaves edit mode and restores focus.
        /// </summary>
        private void ModifyCommonParameterEvent(string msg)
        {
            if (msg == "Ok")
            {
                this.modified = true;
                this.parameters.Common = this.panelModifyCommonParameters1.CommonParameters.Clone();
                this.ParametersSaveToTemplate();
                // The background is regenerated only if the colour actually changed.
                if (this.parameters.Common.ColorBackground != this.graphControl.BackColor)
                {
                    this.graphControl.UserGraphics.BackColorPanel = this.parameters.Common.ColorBackground;
                    this.graphControl.UserGraphics.RegenerateGraphic();
                }
                // After changing the common parameters, each section's Schienen objects are
                // removed and added again so they follow the new values.
                foreach (ClassSection s in this.sectionList)
                {
                    s.UpdateParametersCommon(parameters.Common);
                    s.RemoveSchienen();
                    s.AddSchienen();
                }
                if (this.treeViewFiltered.Nodes.Count > 0)
                {
                    foreach (TreeNode tn in this.treeViewFiltered.Nodes)
                    {
                        ((AnalysisParameters)tn.Tag).Common = Parameters.Common.Clone();
                        foreach (TreeNode sectionNode in tn.Nodes)
                        {
                            ClassSection ss = (ClassSection)sectionNode.Tag;
                            ss.UpdateParametersCommon(parameters.Common);
                            ss.RemoveSchienen();
                            ss.AddSchienen();
                        }
                    }
                    foreach (TreeNode tn in this.treeViewEvaluation.Nodes)
                    {
                        AnalysisParameterCommon parCommon = this.parameters.Common.Clone();
                        EvaluationType type = (EvaluationType)tn.Tag;
                        // As on a project switch, WinLUE and Banedanmark evaluations are forced to
                        // the Spezial coordinate system.
                        if (type == EvaluationType.WinLUE || type == EvaluationType.Banedanmark) parCommon.CoordSystem = (int)CoordinateSystemType.Spezial;
                        foreach (TreeNode tn1 in tn.Nodes)
                        {
                            ((AnalysisParameters)tn1.Tag).Common = parCommon.Clone();
                            foreach (TreeNode sectionNode in tn1.Nodes)
                            {
                                ClassSection ss = (ClassSection)sectionNode.Tag;
                                ss.UpdateParametersCommon(parCommon);
                                ss.RemoveSchienen();
                                ss.AddSchienen();
                            }
                        }
                    }
                }
                // An empty file name marks a placeholder section, which is replaced instead of
                // updated.
                if (this.section.FileName.Length > 0)
                {
                    this.section.UpdateParametersCommon(this.parameters.Common);
                    this.section.RemoveSchienen();
                    this.section.AddSchienen();
                }
                else
                {
                    this.section = new ClassSection(unitManager,this.parameters);
                }
                this.graphControl.RegenerateGraphic();
            }
            this.EnableDisableCommonParameterModus(false);
            // Focus goes back to whichever list was active when the editor opened; for the profile
            // list the graph is first reinitialised with the current points.
            if (this.lastListState == AnalysisDataPanel.ListState.Profiles)
            {
                this.graphControl.Init(this.section.OrgFullPliste);
                this.listViewProfiles0.Focus();
            }
            else if (this.lastListState == AnalysisDataPanel.ListState.FilteredProfiles)
            {
                this.treeViewFiltered.Focus();
            }
            else if (this.lastListState == AnalysisDataPanel.ListState.EvaluatedProfiles)
            {
                this.treeViewEvaluation.Focus();
            }
        }
        /// <summary>
        /// Switches between editing the common parameters and viewing the graph. While editing, the
        /// graph is hidden and the project combo box, the list and both trees are disabled, so the
        /// selection cannot change under the open editor.
        /// </summary>
        public void EnableDisableCommonParameterModus(bool ena)
        {
                this.ActivatePanel(ena ? AnalysisActivePanel.ModifyCommonParameter : AnalysisActivePanel.GraphControl);
                if (ena)
                    this.graphControl.Hide();
                else
                {
                    this.graphControl.Show();
                    this.graphControl.RedrawCurSection();
                }
            this.comboBoxProjects.Enabled = !ena;
            this.listViewProfiles0.Enabled = !ena;
            this.treeViewFiltered.Enabled = !ena;
            this.treeViewEvaluation.Enabled = !ena;
        }

        #endregion
        #region public Methods
        /// <summary>
        /// Splitter position accessors, used to save and restore the layout.
        /// </summary>
        public int GetSplitterDistance()
        {
            return this.splitContainer.SplitterDistance;
        }
        public void SetSplitterDistance(int val)
        {
            this.splitContainer.SplitterDistance = val;
        }
        /// <summary>
        /// Stacks the profile list, the two tree labels and trees, and the progress bar with the
        /// cancel button vertically in the splitter panel. It then sizes the graph to match.
        /// Spacing is 3 pixels, and the two trees each get a third of the free height plus 8.
        /// </summary>
        public void ChangeSize()
        {
            if (this.parent == null) return;
            int offset = 3;
            // Free height for the list and trees: e.g. height 600, list top 60, labels 13 each,
            // progress bar 20 gives 600-60-13-13-20-15-8 = 471.
            int addHeight = this.splitContainer.Height - this.listViewProfiles0.Location.Y - this.labelFilter.Height - this.labelEvaluation.Height - this.progressBar.Height - 5 * offset - 8;
            // With 471 free, each tree gets 157+8 = 165 pixels.
            int height1 = (addHeight / 3) + 8;
            int height2 = height1;
            // The profile list gets the rest: 471-165-165 = 141 pixels.
            int heightGraph = addHeight - height1 - height2;

            this.listViewProfiles0.Height = heightGraph;
            this.labelFilter.Location = new Point(this.labelFilter.Location.X, this.listViewProfiles0.Location.Y + this.listViewProfiles0.Height + offset);
            this.treeViewFiltered.Height = height1;
            this.treeViewFiltered.Location = new Point(this.treeViewFiltered.Location.X, this.labelFilter.Location.Y + this.labelFilter.Height + offset);
            this.labelEvaluation.Location = new Point(this.labelEvaluation.Location.X, this.treeViewFiltered.Location.Y + this.treeViewFiltered.Height + offset);
            this.treeViewEvaluation.Height = height2;
            this.treeViewEvaluation.Location = new Point(this.treeViewEvaluation.Location.X, this.labelEvaluation.Location.Y + this.labelEvaluation.Height + offset);

            this.progressBar.Location = new Point(this.progressBar.Location.X, this.treeViewEvaluation.Location.Y + this.treeViewEvaluation.Height + offset);
            this.progressBar.Width = this.treeViewEvaluation.Width - this.buttonCancel.Width - 4;
            this.buttonCancel.Location = new Point(this.progressBar.Location.X + this.progressBar.Width + 4, this.progressBar.Location.Y);
            this.labelError.Location = new Point(this.labelError.Location.X, this.progressBar.Location.Y + this.progressBar.Height + offset);
            // The graph spans from the base-folder text box down to the bottom of the progress bar
            // plus 6 pixels.
            this.graphControl.Height = this.progressBar.Location.Y - this.textBoxBaseFolder.Location.Y + this.progressBar.Height + 6;
        }
        #endregion

        /// <summary>
        /// Starts a drag of the selected profile rows while the left button is held. The text
        /// payload is "P;" followed by the selected row indices, e.g. "P;0;3;5".
        /// </summary>
        private void listViewProfiles0_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            // With nothing selected the payload stays "P;" and keeps its trailing separator.
            string items = "P;";
            if (this.listViewProfiles0.SelectedIndices.Count > 0)
            {
                foreach (int index in this.listViewProfiles0.SelectedIndices)
                {
                    items += index.ToString() + ";";
                }
                // Drops the trailing separator, turning "P;0;3;" into "P;0;3;".TrimEnd of one
                // character, i.e. "P;0;3".
                items = items.Substring(0, items.Length - 1);
            }
            // Only the filter tree accepts profiles dragged from the list; the evaluation tree is
            // closed to drops for this drag.
            this.treeViewFiltered.AllowDrop = true;
            this.treeViewEvaluation.AllowDrop = false;
            // DoDragDrop returns only when the drag ends.
            this.listViewProfiles0.DoDragDrop(items, DragDropEffects.Copy | DragDropEffects.Move);
        }
        /// <summary>
        /// Decides whether a drag over the filter tree may drop. Text payloads must start with P
        /// (profiles) or F (filter); an F payload may carry only one item. A payload that passes
        /// gets Copy over a level 0 or level 1 node and None elsewhere.
        /// </summary>
        private void treeViewFiltered_DragOver(object sender, DragEventArgs e)
        {
            TreeView tree=(TreeView)sender;
            // DragEventArgs gives screen coordinates, so they are converted before the node is
            // looked up.
            Point p = tree.PointToClient(new Point(e.X, e.Y));
            TreeNode tn = tree.GetNodeAt(p);
            if (e.Data.GetDataPresent(DataFormats.Text))
            {
                string str = (string)e.Data.GetData(DataFormats.Text);
                if (str.Length == 0) 
                {
                    e.Effect = DragDropEffects.None;
                    return;
                }
                // For F payloads the "F;" prefix is removed and the rest is split: "F;2" is
                // allowed, while "F;2;4" is refused.
                if (str.Substring(0, 1) == "F")
                {
                    str = str.Substring(2, str.Length - 2);
                    if (str.Split(new char[] { ';' }).Length > 1)
                    {
                        e.Effect = DragDropEffects.None;
                        return;
                    }
                }
                else if (str.Substring(0, 1) != "P")
                {
                    e.Effect = DragDropEffects.None;
                    return;
                }
            }
            // Non-text data skips the checks above and is judged only by the target node's level.
            if (tn != null && tn.Level == 0)
            {
                e.Effect = DragDropEffects.Copy;
            }
            else if (tn != null && tn.Level == 1)
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }
    }
}
