/*
 * Drives the right-hand side of the evaluation tree: depending on the selected node it shows a
 * parameter editor or the graph view, and its tool-strip handlers export either one section or
 * every section under an evaluation. Handlers read the tree by level. Level-0 tags are cast to
 * EvaluationType, level-1 tags hold AnalysisParameters and their child nodes are the sections, and
 * level-2 tags hold one ClassSection, so each handler checks the level before it casts.
 * SwitchToGraphicMode stores the shown section in the shared section field, which UpdateDxfSection
 * later edits in place. DXF export reads a template, puts the section's geometry first in the
 * template's ENTITIES section, replaces placeholder lines with section values and rewrites the
 * handle seed.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ZalvaVia;

namespace ValraVan
{
    #region Using Directives

    using System;

    using Forms.Analysis;
    using Forms.Analysis.Banedanmark;
    using Forms.Analysis.Lira;
    using System.ServiceModel;

    using Core;
    using Core.UI;
    using PriviRio;
    using UI.LiraExport;
    using Brimeto.Rw.Core.Track;
    using Brimeto.Rw.Core.Track.Geometry;

    #endregion

    public partial class AnalysisDataPanel : UserControl
    {
        #region Methods

        /// <summary>
        /// Opens the clear-route parameter editor for an evaluation node (level 1) or a section
        /// node (level 2); other levels are ignored. Level 1 takes the parameters from the node tag
        /// and level 2 from the section's Parameters. Both are direct casts, so a tag of another
        /// type throws. The panel is created on first use, activated, and then filled with Clone()
        /// of the parameters rather than the instance held by the node.
        /// </summary>
        private void SwitchToEvaluationClearRouteParameterMode(TreeNode node)
        {
            if (node.Level < 1 || node.Level > 2)
            {
                return;
            }

            // Hide the graph and switch the tool strips to the evaluated-profiles state with no
            // profile mode, as every editor switch here does.
            graphControl.Hide();
            SetToolStrips(ListState.EvaluatedProfiles, ProfileState.None);
            AnalysisParameters parametersFromNode = null;
            if (node.Level == 1)
            {
                parametersFromNode = (AnalysisParameters)node.Tag;
            }
            else if (node.Level == 2)
            {
                var classSectionFromNode = (ClassSection)node.Tag;
                parametersFromNode = classSectionFromNode.Parameters;
            }

            if (panelModifyClearRouteParameters1 == null)
            {
                panelModifyClearRouteParameters1 = new PanelModifyClearRouteParameters();
            }

            ActivatePanel(AnalysisActivePanel.ModifyClearRouteParameter);
            // With null parameters the editor panel is still activated but not filled.
            if (parametersFromNode != null)
            {
                this.panelModifyClearRouteParameters1.Show(this, node, parametersFromNode.Clone());
            }
        }

        /// <summary>
        /// Opens the WinLue editor. Unlike the clear-route switch, tags are tested with 'as'. A
        /// wrong tag type or null parameters returns after the graph is hidden and the tool strips
        /// are switched, but before any panel is activated.
        /// </summary>
        private void SwitchToEvaluationWinLueParameterMode(TreeNode node)
        {
            if (node.Level < 1 || node.Level > 2)
            {
                return;
            }

            graphControl.Hide();
            SetToolStrips(ListState.EvaluatedProfiles, ProfileState.None);

            AnalysisParameters parametersFromNode = null;

            // Knoten auf Root-Ebene (alle Profile)
            if (node.Level == 1)
            {
                parametersFromNode = node.Tag as AnalysisParameters;
            }
            // Knoten auf Profil-Ebene
            else if (node.Level == 2)
            {
                var section = node.Tag as ClassSection;
                if (section != null)
                {
                    parametersFromNode = section.Parameters;
                }
            }

            if (parametersFromNode == null)
            {
                return;
            }

            // Node and a clone of the first WinlueList entry are set before activation; an empty
            // WinlueList throws at the index.
            this.panelModifyWinLueParameters.Node = node;
            var lira = parametersFromNode.WinlueList[0].Clone();
            this.panelModifyWinLueParameters.WinLueParameters = lira;

            ActivatePanel(AnalysisActivePanel.ModifyWinLueParameter);
        }

        /// <summary>
        /// Same flow as the WinLue switch, filling the editor with a clone of the first entry of
        /// the matching parameter list; an empty list throws at the index.
        /// </summary>
        private void SwitchToEvaluationBanedanmarkParameterMode(TreeNode node)
        {
            if (node.Level < 1 || node.Level > 2)
            {
                return;
            }

            graphControl.Hide();
            SetToolStrips(ListState.EvaluatedProfiles, ProfileState.None);

            AnalysisParameters parametersFromNode = null;

            // Knoten auf Root-Ebene (alle Profile)
            if (node.Level == 1)
            {
                parametersFromNode = node.Tag as AnalysisParameters;
            }
            // Knoten auf Profil-Ebene
            else if (node.Level == 2)
            {
                var section = node.Tag as ClassSection;
                if (section != null)
                {
                    parametersFromNode = section.Parameters;
                }
            }

            if (parametersFromNode == null)
            {
                return;
            }

            // IsExport is true only for a section node (level 2); an evaluation-level node opens
            // the editor with it false.
            panelModifyBanedanmarkParameters.IsExport = node.Level == 2;
            panelModifyBanedanmarkParameters.Node = node;
            panelModifyBanedanmarkParameters.LorralorParameters = parametersFromNode.BanedanmarkList[0].Clone();

            ActivatePanel(AnalysisActivePanel.ModifyBanedanmarkParameter);
        }

        /// <summary>
        /// Mirrors the clear-route switch for overhead lines: direct casts, a panel created on
        /// first use, activation before filling, and a clone of the first OverheadLinesList entry,
        /// which throws if that list is empty.
        /// </summary>
        private void SwitchToEvaluationOverheadLinesParameterMode(TreeNode node)
        {
            if (node.Level < 1 || node.Level > 2)
            {
                return;
            }

            graphControl.Hide();
            SetToolStrips(ListState.EvaluatedProfiles, ProfileState.None);
            AnalysisParameters parametersFromNode = null;
            if (node.Level == 1)
            {
                parametersFromNode = (AnalysisParameters)node.Tag;
            }
            else if (node.Level == 2)
            {
                var classSectionFromNode = (ClassSection)node.Tag;
                parametersFromNode = classSectionFromNode.Parameters;
            }

            if (panelModifyOverheadLinesParameters1 == null)
            {
                panelModifyOverheadLinesParameters1 = new PanelModifyOverheadLinesParameters();
            }

            ActivatePanel(AnalysisActivePanel.ModifyOverheadLinesParameter);
            if (parametersFromNode != null)
            {
                this.panelModifyOverheadLinesParameters1.Show(this, node, parametersFromNode.OverheadLinesList[0].Clone());
            }
        }

        /// <summary>
        /// Shows one section in the graph and accepts only section nodes (level 2). It stores the
        /// section in the shared section field that UpdateDxfSection works on, and it clears
        /// sectionListFilter.
        /// </summary>
        private void SwitchToGraphicMode(TreeNode node, ProfileState state)
        {
            if (node.Level != 2)
            {
                return;
            }

            SetToolStrips(ListState.EvaluatedProfiles, state);
            section = (ClassSection)node.Tag;
            sectionListFilter.Clear();

            // Only on the first display is the control initialised and, after the section is set,
            // zoomed to its extent. Later sections are drawn into the existing view, so the user's
            // zoom is kept.
            if (!firstGraphShown)
            {
                graphControl.Init(null);
            }
            graphControl.SetSectionToGraf(node);

            if (!firstGraphShown)
            {
                graphControl.ZoomExtend();

                // Mark flag to avoid marking this as first use.
                firstGraphShown = true;
            }

            graphControl.Show();
            ActivatePanel(AnalysisActivePanel.GraphControl);
        }

        /// <summary>
        /// Recomputes the dimensions of the section last shown by SwitchToGraphicMode, changing it
        /// in place. Objects on the dimension layer are removed first, so the new automatic
        /// dimensions replace the old ones instead of piling up. The collision check runs before
        /// dimensioning.
        /// </summary>
        private void UpdateDxfSection()
        {
            section.ObjectList.RemoveObjectsOfLayer(section.Parameters.Common.LayerDimensions.Name);
            section.CheckAboutCollisions();
            section.RunAutoDimensions(graphControl.CurrentDimensionArrow);
        }

        /// <summary>
        /// Recomputes dimensions and redraws the current graph node, only for DXF evaluations. The
        /// type is read two levels up, which matches the tag layout of a section node.
        /// </summary>
        private void toolStripItemUpdateDxfSection_Click(object sender, EventArgs e)
        {
            TreeNode node = treeViewEvaluation.SelectedNode;
            if (node == null || node.Level != 2)
            {
                return;
            }

            if ((EvaluationType)node.Parent.Parent.Tag == EvaluationType.Dxf)
            {
                UpdateDxfSection();
                /*Einfaches update, soll wohl nichts neu ausgewählt werden */
                graphControl.SetSectionToGraf(graphControl.Node);
            }
        }

        /// <summary>
        /// Exports the selected section with its configured DXF template. Only section nodes of a
        /// DXF evaluation are handled.
        /// </summary>
        private void toolStripItemDxfExport_Click(object sender, EventArgs e)
        {
            TreeNode node = treeViewEvaluation.SelectedNode;
            if (node == null)
            {
                return;
            }

            if (node.Level != 2)
            {
                return;
            }

            if ((EvaluationType)node.Parent.Parent.Tag == EvaluationType.Dxf)
            {
                // A clone is exported, so the rotations below never turn the section held by the
                // tree. When the section's and the template's coordinate systems differ it is
                // rotated by the cant angle at 0: by minus the angle for Project to Local, and by
                // plus the angle for Local to Project. When both match, it is not rotated.
                var section = ((ClassSection)node.Tag).Clone();

                // check if orientation azimuth matches dxf template
                if (section.Parameters.Common.CoordSystem == CoordinateSystems.Project
                    && section.Parameters.DxfList[0].CoordSystem == CoordinateSystems.Local)
                {
                    // Rotate Section into Local, as the template needs it
                    var cantAngle = section.CantAngle(0);
                    section.RotateAboutAxis(-cantAngle);
                }
                else if (section.Parameters.Common.CoordSystem == CoordinateSystems.Local
                         && section.Parameters.DxfList[0].CoordSystem == CoordinateSystems.Project)
                {
                    // Rotate Section into Project Systems, as the template needs it
                    var cantAngle = section.CantAngle(0);
                    section.RotateAboutAxis(cantAngle);
                }

                // false makes DxfExportSingle use the template path from the section's first
                // DxfList entry.
                DxfExportSingle(this, section, false);
            }
        }

        /// <summary>
        /// Exports the selected section with default.dxf from the application's Resources folder
        /// instead of a configured template.
        /// </summary>
        private void toolStripItemDxfExportWithoutTemplate_Click(object sender, EventArgs e)
        {
            TreeNode node = treeViewEvaluation.SelectedNode;
            if (node == null)
            {
                return;
            }

            if (node.Level != 2)
            {
                return;
            }

            if ((EvaluationType)node.Parent.Parent.Tag == EvaluationType.Dxf)
            {
                // When the registry value DxfExportCanted is above 0, a clone rotated by minus its
                // cant angle is exported. With the default 0, the section object from the tree is
                // passed as it is.
                if (parent.Registry.ReadKeyDWord("Analysis", "DxfExportCanted", 0) > 0)
                {
                    var section = ((ClassSection)node.Tag).Clone();
                    // rotate cloned section for export
                    section.RotateAboutAxis(-section.CantAngle(0));
                    DxfExportSingle(this, section, true);
                }
                else
                {
                    DxfExportSingle(this, (ClassSection)node.Tag, true);
                }
            }
        }

        /// <summary>
        /// Opens the batch DXF form for an evaluation node (level 1) of a DXF evaluation. The
        /// form's size and position are read from the registry before it is shown (defaults 500 by
        /// 300 at 100,100) and written back after it closes, whatever the result.
        /// </summary>
        private void toolStripItemDxfBatchExport_Click(object sender, EventArgs e)
        {
            TreeNode node = treeViewEvaluation.SelectedNode;
            if (node == null)
            {
                return;
            }

            if (node.Level != 1)
            {
                return;
            }

            if ((EvaluationType)node.Parent.Tag == EvaluationType.Dxf)
            {
                Forms.Analysis.FormBatchDxfExport formBatchDxfExport = new Forms.Analysis.FormBatchDxfExport(this, node);

                formBatchDxfExport.LastWidth = Parent.Registry.ReadKeyDWord("Analysis", "FormBatchDxfWidth", 500);
                formBatchDxfExport.LastHeight = Parent.Registry.ReadKeyDWord("Analysis", "FormBatchDxfHeight", 300);
                List<int> xyLocation = new List<int>();
                xyLocation.Add(100);
                xyLocation.Add(100);
                xyLocation = Parent.Registry.ReadKeyListInt("Analysis", "FormBatchDxfLocation", xyLocation);
                formBatchDxfExport.LastLocationX = xyLocation[0];
                formBatchDxfExport.LastLocationY = xyLocation[1];

                var result = formBatchDxfExport.ShowDialog();

                // OK reports success and Cancel stays silent. Any other result shows every
                // ErrorList entry on its own line.
                if (result == DialogResult.OK)
                {
                    parent.MessageBoxMessage("Export successfull");
                }
                else if (result != DialogResult.Cancel)
                {
                    string errorText = "Error on Dxf export\n";
                    foreach (var error in formBatchDxfExport.ErrorList)
                    {
                        errorText += error + "\n";
                    }
                    parent.MessageBoxError(errorText);
                }

                Parent.Registry.WriteKeyDWord("Analysis", "FormBatchDxfWidth", formBatchDxfExport.LastWidth);
                Parent.Registry.WriteKeyDWord("Analysis", "FormBatchDxfHeight", formBatchDxfExport.LastHeight);
                xyLocation[0] = formBatchDxfExport.LastLocationX;
                xyLocation[1] = formBatchDxfExport.LastLocationY;
                Parent.Registry.WriteKeyListInt("Analysis", "FormBatchDxfLocation", xyLocation);
            }
        }


        /// <summary>
        /// Writes metadata for all sections of a DXF evaluation node into one CSV file chosen by
        /// the user, starting in the folder used last.
        /// </summary>
        private void toolStripItemDxfBatchExportMeta_Click(object sender, EventArgs e)
        {
            TreeNode node = treeViewEvaluation.SelectedNode;
            if (node == null || node.Level != 1)
            {
                return;
            }

            var evalType = (EvaluationType)node.Parent.Tag;
            if (evalType != EvaluationType.Dxf)
            {
                return;
            }

            // Restore last folder name
            string directory = Parent.Registry.ReadKeyString("Analysis", "FolderBatchDxfExport", string.Empty);

            var sfd = new SaveFileDialog
            {
                InitialDirectory = directory,
                CheckPathExists = true,
                Filter = "CSV Files|*.csv",
                DefaultExt = ".csv",
                AddExtension = true,
                OverwritePrompt = true,
                ValidateNames = true,
            };

            if (sfd.ShowDialog(Form.ActiveForm) == DialogResult.OK)
            {
                var filename = sfd.FileName;
                directory = Path.GetDirectoryName(filename);
                var exporter = new AnalysisBatchMetadataExport(node);
                exporter.Export(filename, this.UnitManager);
                // Stored only after Export returns, so a cancelled dialog or an exception from
                // Export leaves the remembered folder unchanged.
                Parent.Registry.WriteKeyString("Analysis", "FolderBatchDxfExport", directory);
            }
        }


        /// <summary>
        /// Asks for a target file and writes one section as DXF. withoutTemplate selects
        /// default.dxf in the application's Resources folder; otherwise the section's configured
        /// template is used. If the template file is missing, an error is shown and no save dialog
        /// opens.
        /// </summary>
        private static void DxfExportSingle(AnalysisDataPanel panelAnalysis, ClassSection sect, bool withoutTemplate)
        {
            Form1 parent = panelAnalysis.Parent;

            string dxfTemplateFilename;
            if (withoutTemplate)
            {
                dxfTemplateFilename = System.IO.Path.Combine(panelAnalysis.parent.FolderApplication, "Resources", "default.dxf");
            }
            else
            {
                dxfTemplateFilename = sect.Parameters.DxfList[0].DxfTemplate;
            }

            if (!File.Exists(dxfTemplateFilename))
            {
                parent.MessageBoxError(panelAnalysis.txtTemplateFile + " " + dxfTemplateFilename + " " + panelAnalysis.txtNotFound);
                return;
            }

            SaveFileDialog sfd = new SaveFileDialog
            {
                DefaultExt = "dxf",
                Filter = panelAnalysis.txtDxfFile + "|*.dxf",
                Title = panelAnalysis.txtDefineDxfFileForSaving,
            };

            // Presets the dialog to the folder of the last saved DXF file and proposes the section
            // name. Any exception here is ignored and the dialog opens with its own defaults.
            try
            {
                string lastDxfExportFilename = parent.Registry.ReadKeyString("Analysis", "SaveDxf", "");
                sfd.InitialDirectory = Path.GetDirectoryName(lastDxfExportFilename);
                sfd.FileName = sect.Name + ".dxf";
            }
            catch (Exception)
            {
            }

            if (sfd.ShowDialog() != DialogResult.OK || sfd.FileName.Length == 0)
            {
                return;
            }

            // Saved before the content is built, so the chosen path is remembered even if building
            // or writing fails.
            parent.Registry.WriteKeyString("Analysis", "SaveDxf", sfd.FileName);

            var lines = CreateDxfStringList(panelAnalysis, sect, dxfTemplateFilename);
            // null means the template had no ENTITIES marker; CreateDxfStringList has already
            // shown that error.
            if(lines == null)
                return;
            
            // Write failures, such as a locked or read-only file, are shown as a message instead
            // of propagating.
            try
            {
                File.WriteAllLines(sfd.FileName, lines.ToArray());
            }
            catch (Exception e)
            {
                parent.MessageBoxError(e.Message);
            }
        }

        /// <summary>
        /// Builds the full DXF text for a section from a template's lines. The template is cut
        /// after the line that follows a "2"/"ENTITIES" pair. The output is the head up to that
        /// point, then the section's generated entities, then the rest of the template, so the new
        /// entities come first in the ENTITIES section. New entities take handles counted up from
        /// the template's $HANDSEED. Lines that equal a placeholder are then replaced, and
        /// $HANDSEED is finally set past the last handle used. Returns null after showing an error
        /// if the marker is missing.
        /// </summary>
        public static List<string> CreateDxfStringList(AnalysisDataPanel panelAnalysis, ClassSection sect, string template)
        {
            Form1 parent = panelAnalysis.Parent;
            var FullDxfData = new List<string>(File.ReadAllLines(template));

            var newLines = new List<string>();
            var indexEntInsertBegin = -1;
            // DXF alternates group-code lines and value lines, and group code 2 followed by
            // ENTITIES names the entities section. Both lines go into the head, and copying stops
            // there.
            for (var index = 0; index < FullDxfData.Count; index++)
            {
                newLines.Add(FullDxfData[index]);
                if (FullDxfData[index].Trim() == "2" && FullDxfData[index + 1].Trim() == "ENTITIES")
                {
                    //-- da es so  ist, soll auch der Wert geholt werden
                    newLines.Add(FullDxfData[index + 1]);
                    indexEntInsertBegin = index + 2;
                    break;
                }
            }

            if (indexEntInsertBegin < 0)
            {
                parent.MessageBoxError(panelAnalysis.txtMissingKeywordEntities);
                return null;
            }
            
            var newLinesAfterEnd= new List<string>();

            // Everything after the marker, including the template's own entities and the end of
            // the section, is kept to follow the generated entities.
            for(var index = indexEntInsertBegin; index < FullDxfData.Count; index++)
                newLinesAfterEnd.Add(FullDxfData[index]);

            // This start handle is kept when the template has no $HANDSEED or its value fails to
            // parse. The value after the "9", "$HANDSEED", "5" lines is read as hexadecimal; for
            // example, "1F4" gives 500.
            long dwordHandle = 100000;
            for (int index = 0; index < FullDxfData.Count; index++)
            {
                if (FullDxfData[index].Trim() == "9" && 
                    FullDxfData[index + 1].Trim() == "$HANDSEED" &&
                    FullDxfData[index + 2].Trim() == "5")
                {
                    try
                    {
                        dwordHandle = long.Parse(FullDxfData[index + 3].Trim(), System.Globalization.NumberStyles.AllowHexSpecifier);;
                    }
                    catch (Exception) { }
                    break;
                }
            }

            var unit = parent.UnitManager.BigDistanceUnit;
            var newLinesTmp = new List<string>();
            // Each object is exported under its layer's UserName. The name is swapped on the
            // section's own object and restored right after, so the section keeps its internal
            // layer names.
            foreach (SiGeoObject obj in sect.ObjectList)
            {
                var layer = sect.LayerList.GetByName(obj.Layer);
                // Don't export invisible layers and the area of interest
                if (layer == null || !(layer).IsOn || layer.IsTheSame(sect.Parameters.Common.LayerAreaOfInterest))
                {
                    continue;
                }

                obj.Layer = layer.UserName;
                AddDxfObject(newLinesTmp, obj, unit, ref dwordHandle);
                obj.Layer = layer.Name;
            }

            // When the straight-polyline vertex layer is on, UpdateVertexObjects fills a new
            // SiGeoObjectList and every vertex in it is exported as a point on that layer's
            // UserName.
            var layerPoints = sect.LayerList.GetByName(sect.Parameters.Common.LayerPolylineStraightVerteces.Name);
            if (layerPoints != null && layerPoints.IsOn)
            {
                SiGeoObjectList list = new SiGeoObjectList();
                sect.UpdateVertexObjects(list);
                foreach (SiVertex point in list.Cast<SiGeoVertexList>().SelectMany(s => s.VertexList))
                {
                    var p = new SiGeoPoint(point) { Layer = layerPoints.UserName };
                    AddDxfObject(newLinesTmp, p, unit, ref dwordHandle);
                }
            }

            // Raw scan points from OrgFullPliste are exported only when the graph control reports
            // AllPointsSet and the points layer is on; only X and Y are used.
            var layerVertices = sect.LayerList.GetByName(sect.Parameters.Common.LayerPoints.Name);
            if (panelAnalysis.GraphControl.AllPointsSet && layerVertices != null && layerVertices.IsOn)
            {
                foreach (SiGraphic.PointXYZC point in sect.OrgFullPliste)
                {
                    var p = new SiGeoPoint(point.X, point.Y) { Layer = layerVertices.UserName };
                    AddDxfObject(newLinesTmp, p, unit, ref dwordHandle);
                }
            }
            // Reassemble the output as template head, generated entities, template tail.
            FullDxfData.Clear();
            FullDxfData.AddRange(newLines);
            FullDxfData.AddRange(newLinesTmp);
            FullDxfData.AddRange(newLinesAfterEnd);

            // Explicit variables for the overhead line lookup
            var track = sect.MainTrack;
            var trackInfo = sect.MainTrackInfo;
            // The overhead lines are loaded once, so every overhead-line placeholder below looks
            // them up in the same array.
            var overheadLines = sect.LoadOverheadLines().ToArray();
            var overheadLineContext = new OverheadLineContext { overheadLines = overheadLines, track = track, trackInfo = trackInfo, sect = sect };

            // Placeholders match only a whole line, without trimming, so a placeholder with
            // surrounding spaces is left in the output unchanged.
            for (int index = 0; index < FullDxfData.Count; index++)
            {
                if (FullDxfData[index] == "_client_")
                {
                    FullDxfData[index] = sect.Parameters.DxfList[0].DxfTemplateClient;
                }
                else if (FullDxfData[index] == "_project_")
                {
                    FullDxfData[index] = sect.DxfTemplateProject;
                }
                else if (FullDxfData[index] == "_name_")
                {
                    FullDxfData[index] = sect.DxfTemplateScanName;
                }
                else if (FullDxfData[index] == "_chainage_")
                {
                    // Although we request km/m here, the Station will be exported in meters, 
                    // except when selecting Dxf-Standard.
                    if (unit.Extension == "m" && parent.Registry.ReadKeyDWord("Analysis", "DxfExportDBStandard", 0) == 1)
                    {
                        // DB DE Standard: The Station requested is in kilometers and will convert it back to meters.
                        var station = new Station(unit.GetMetricValue(sect.Station));
                        // Station receives the metric value and is formatted as
                        // GlobalStationFormat.Kilometers, with metres at three decimals and the
                        // invariant number format.
                        FullDxfData[index] = station.Format(GlobalStationFormat.Kilometers, new Brimeto.Rw.Core.Units.UnitDisplayStyle(Brimeto.Rw.Core.Units.Unit.Meter, 3), System.Globalization.NumberFormatInfo.InvariantInfo, false);
                    }
                    else
                    {
                        // Otherwise the station is written in the current big-distance unit with
                        // three decimals.
                        FullDxfData[index] = unit.GetValueAsString(sect.Station, 3, true);
                    }
                }
                else if (FullDxfData[index] == "_gauge_")
                {
                    // Gauge is the first track's right rail minus its left rail position, e.g.
                    // 0.7175 - (-0.7175) = 1.435 in metres.
                    FullDxfData[index] = unit.GetValueAsString(sect.TrackSet[0].RightRail - sect.TrackSet[0].LeftRail, 3, true);
                }
                else if (FullDxfData[index] == "_cant_")
                {
                    FullDxfData[index] = unit.GetValueAsString(sect.TrackSet[0].Cant, 3, true);
                }
                else if (FullDxfData[index] == "_measdate_")
                {
                    FullDxfData[index] = sect.DxfTemplateMeasureDate;
                }
                else if (FullDxfData[index] == "_date_")
                {
                    FullDxfData[index] = sect.DxfTemplateDate;
                }
                else if (FullDxfData[index] == "_east_")
                {
                    FullDxfData[index] = unit.GetValueAsString(sect.TrackSet[0].CenterLine.X, 3, true);
                }
                else if (FullDxfData[index] == "_north_")
                {
                    FullDxfData[index] = unit.GetValueAsString(sect.TrackSet[0].CenterLine.Y, 3, true);
                }
                else if (FullDxfData[index] == "_elev_")
                {
                    FullDxfData[index] = unit.GetValueAsString(sect.TrackSet[0].CenterLine.Z, 3, true);
                }
                else if (FullDxfData[index] == "_estimatedRadius_")
                {
                    // Use local track here, not project system.
                    if (track == null)
                    {
                        // Without a main track no curvature can be estimated, so N/A is written
                        // and continue skips to the next line.
                        FullDxfData[index] = "N/A";
                        continue;
                    }

                    // Sample both sides by 10 meters and estimate curvature between samples.
                    var curvature = track.LocalTrack.EstimateCurvatureAtLocalChainage(sect.MainTrackInfo.LocalStation, 10);

                    // 0.0 indicates no curvature. We can never have 0 as a divisor, hence
                    // I recommend sanity checking the radius with respect to an absolute limit, say 50000 meters.
                    double radius = 1.0 / curvature;
                    // A radius above 50000 in magnitude is written as 0. A curvature of 0 gives an
                    // infinite double radius and also ends as 0. For example, curvature 0.002
                    // gives 500, while 0.00001 gives 100000 and so 0.
                    radius = Math.Abs(radius) > 50000 ? 0 : radius;
                    FullDxfData[index] = unit.GetValueAsString(radius, 3, true);
                }
                else if (FullDxfData[index] == "_ohlHeight_")
                {
                    CoordinateOffset offset;
                    // Both overhead-line placeholders call TryGetSingleHeightAndStagger. When it
                    // returns false, N/A is written; otherwise the offset's Height is used here
                    // and its Lateral value for the stagger.
                    FullDxfData[index] = TryGetSingleHeightAndStagger(out offset, ref overheadLineContext) ? unit.GetValueAsString(offset.Height, 3, true) : "N/A";
                }
                else if (FullDxfData[index] == "_ohlStagger_")
                {
                    CoordinateOffset offset;
                    FullDxfData[index] = TryGetSingleHeightAndStagger(out offset, ref overheadLineContext) ? unit.GetValueAsString(offset.Lateral, 3, true) : "N/A";
                }
            }

            // Sets the header $HANDSEED to one above the handle counter left by the entity
            // writers, in uppercase hex; a counter at 0x1F9 writes 1FA. It still grows by one when
            // no entity was added, and nothing changes if the template has no $HANDSEED.
            for (int index = 0; index < FullDxfData.Count; index++)
            {
                if (FullDxfData[index].Trim() == "9" && 
                    FullDxfData[index + 1].Trim() == "$HANDSEED" &&
                    FullDxfData[index + 2].Trim() == "5")
                {
                    FullDxfData[index + 3] = String.Format("{0:X}", ++dwordHandle); 
                    break;
                }
            }

            return FullDxfData;
        }

        /// <summary>
        /// Appends DXF lines for one object if its GeoType is one of the listed kinds; other types
        /// are skipped without notice. The object is cloned before it is scaled about the origin by
        /// the unit's ConversionFactor, so the section keeps its own coordinates. DxfStringList
        /// gets the shared handle counter by ref.
        /// </summary>
        private static void AddDxfObject(List<string> list, SiGeoObject obj, Veldemex.Units.DistanceUnit unit, ref long refwert)
        {
            switch (obj.GeoType)
            {
                case SiGeoObject.ObjType.Point:
                case SiGeoObject.ObjType.LineSegment:
                case SiGeoObject.ObjType.Bow:
                case SiGeoObject.ObjType.Polyline:
                case SiGeoObject.ObjType.Rectangle:
                case SiGeoObject.ObjType.BSpline:
                case SiGeoObject.ObjType.Text:
                    obj = obj.Clone();
                    obj.Scale(new SiPoint(), unit.ConversionFactor);

                    var strList = obj.DxfStringList(ref refwert);
                    list.AddRange(strList);
                    break;
            }
        }

        /// <summary>
        /// Writes one ClearRoute file per section under the selected node into a folder chosen
        /// once. The folder dialog opens while the first section is handled, preset to that
        /// section's ExportFolder. Cancelling it ends the export before any file is written.
        /// </summary>
        private void ToolStripItemClearRouteBatchExport_Click(object sender, EventArgs args)
        {
            var selectedNode = treeViewEvaluation.SelectedNode;
            if (selectedNode == null || selectedNode.Nodes.Count == 0)
            {
                return;
            }

            string targetPath = null;
            // Holds the full paths already written. A later section producing the same
            // GeneratedFilename is reported as a duplicate and not written, so the final count is
            // the number of distinct files.
            var filenameResult = new HashSet<string>();
            try
            {
                foreach (var sectionNode in selectedNode.Nodes)
                {
                    var section = (ClassSection)((TreeNode)sectionNode).Tag;
                    var parameter = section.Parameters.ClearRouteList[0].Clone();
                    var export = new Forms.Analysis.ClearRoute.ClearRouteExport(section, parameter);
                    if (targetPath == null)
                    {
                        var fbd = new FolderBrowserDialog { SelectedPath = parameter.ExportFolder };
                        if (fbd.ShowDialog(Parent) != DialogResult.OK)
                        {
                            return;
                        }

                        targetPath = fbd.SelectedPath;
                    }

                    var fileName = Path.Combine(targetPath, export.GeneratedFilename);
                    if (filenameResult.Add(fileName))
                        File.WriteAllLines(fileName, export.EnumerateLines());
                    else
                        Parent.MessageBoxError($"Duplicate: {fileName}");
                }

                Parent.MessageBoxMessage($"{filenameResult.Count} ClearRoute files saved.");
            }
            catch (Exception ex)
            {
                Parent.MessageBoxError(ex.Message);
            }
        }
        /// <summary>
        /// Runs the LIRA export of one section through LiraExportDialog. It proceeds only for a
        /// section node of a WinLUE evaluation whose parameters have at least one WinlueList entry.
        /// </summary>
        private void toolStripItemWinLueExport_Click(object sender, EventArgs e)
        {
            var node = treeViewEvaluation.SelectedNode;

            if (node == null || node.Level != 2)
            {
                return;
            }

            var evalType = (EvaluationType)node.Parent.Parent.Tag;
            if (evalType != EvaluationType.WinLUE)
            {
                return;
            }

            var section = node.Tag as ClassSection;
            if (section == null)
            {
                return;
            }

            if (!section.Parameters.WinlueList.Any())
            {
                return;
            }

            // Export the first WinLUE parameter (all have the same values at this time).
            var lira = section.Parameters.WinlueList[0].Clone();
            // Polylines on the straight-polyline layer; more than one only triggers a warning, and
            // all of them are passed on.
            var straightLines = section.ObjectList.OfType<SiGeoPolyline>().Where(w => w.Layer == parameters.Common.LayerPolylineStraight.Name).ToList();
            if (straightLines.Count > 1)
            {
                MessageBox.Show(
                    this.ParentForm,
                    "Es werden mehrere Polylinien exportiert.",
                    "WinLUE - Mehrere Polylinien",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }

            var verticesOriginal = section.OrgFullPliste;
            var sectionTrackSet = section.TrackSet[0];
            // Chainage comes from MainTrackInfo.InternalStation, or from the section's Station
            // when MainTrackInfo is null.
            var chainage = section.MainTrackInfo?.InternalStation ?? section.Station;
            var cutHeight = section.HalfSectionThickness;
            var cant = sectionTrackSet.Cant;
            var gauge = sectionTrackSet.RightRail - sectionTrackSet.LeftRail;
            var east = sectionTrackSet.CenterLine.X;
            var north = sectionTrackSet.CenterLine.Y;
            var azimuth = sectionTrackSet.AzimuthAngle;
            // The using block disposes the dialog on every path, including when the user cancels.
            using (var dialog = new LiraExportDialog())
            {
                // Setup WinLUE parameters.
                dialog.SetWinLueParameters(lira);

                // Setup data for export.
                dialog.InitializeData(
                    straightLines,
                    verticesOriginal,
                    chainage,
                    cutHeight,
                    cant,
                    gauge,
                    section.MainTrack);

                // Setup current location, gauge and azimuth of track.
                dialog.SetGeoLocation(east, north, azimuth);

                // Show errors if necessary.
                dialog.ShowValidationErrors();

                // Show Lira export dialog.
                if (dialog.ShowDialog(this.ParentForm) == DialogResult.OK)
                {
                    // Update lira parameter.
                    var newParameters = new WinLueParametersModifiedEventArgs(node, dialog.GetWinLueParameters(), EventAction.Apply);
                    // The edited parameters are sent through ModifyWinLueParameterEvent with Apply
                    // before Export runs, whether or not the export then succeeds. A failure shows
                    // the full exception text.
                    this.ModifyWinLueParameterEvent(this, newParameters);

                    try
                    {
                        dialog.Export();
                    }
                    catch (Exception error)
                    {
                        var message = error.ToString();
                        MessageBox.Show(this, message, "LIRA Export Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Writes datasets for all sections under an evaluation node of the matching type into one
        /// text file. If no section yields a dataset, no save dialog opens.
        /// </summary>
        private void toolStripItemLorralorN1BatchExport_Click(object sender, EventArgs e)
        {
            var node = treeViewEvaluation.SelectedNode;
            if (node == null || node.Level != 1)
            {
                return;
            }

            var evalType = (EvaluationType)node.Parent.Tag;
            if (evalType != EvaluationType.Banedanmark)
            {
                return;
            }

            List<PriviRioData> dataList = LorralorCreateDataSets(node);
            if (dataList.Count == 0)
            {
                return;
            }

            // Save all datasets into one file.
            var sfd = new SaveFileDialog
            {
                CheckPathExists = true,
                Filter = "Text File|*.txt",
                DefaultExt = ".txt",
                AddExtension = true,
            };

            if (sfd.ShowDialog(Form.ActiveForm) != DialogResult.OK)
            {
                return;
            }

            var lorralorFilename = sfd.FileName;
            // LorralorExport takes the chosen path and writes all datasets in one call.
            var lorralor = new LorralorExport(lorralorFilename);
            lorralor.Write(dataList);
        }

        /// <summary>
        /// Collects one dataset per section node, in tree order. Sections for which
        /// LorralorCreateSingleDataSet returns null are left out, so the result can be empty but is
        /// never null.
        /// </summary>
        private List<PriviRioData> LorralorCreateDataSets(TreeNode nodeLevel1)
        {
            var result = new List<PriviRioData>();
            foreach (TreeNode sectionNode in nodeLevel1.Nodes)
            {
                var section = (ClassSection)sectionNode.Tag;
                var dataSet = LorralorCreateSingleDataSet(section);
                if (dataSet == null)
                {
                    continue;
                }

                result.Add(dataSet);
            }

            return result;
        }
        #endregion
    }
}
