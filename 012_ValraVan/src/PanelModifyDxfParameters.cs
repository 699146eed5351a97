/*
 * Edits one AnalysisParameterDxf tied to a tree node. Show fills the controls from that object
 * and, for level-2 nodes, from the node's section. Leave and SelectedIndexChanged handlers write
 * each edit straight back. OK, Cancel or hiding then reports through DxfParamatersChanged as
 * "Save", "Cancel" or "Close". The shared error flag keeps OK from closing while a distance or
 * pixel field holds bad text. The clearance and template combos list the *.dxf files of changeable
 * folders, and the chosen profile is drawn in userGraphics. The CSV and wagon loads use
 * TryPrepareForDynamicProfile to get profile and track, then store the throw at the section's
 * local station for UpdateDynamicClearanceUi to display.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ValraVan.Core;
using ValraVan.License;
using Veldemex;
using Veldemex.Units;
using Brimeto.Rw.Core.ClearanceProfiles;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Csv;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.IO.CsvFiles.ClearanceProfiles;
using Brimeto.Rw.IO.Scripting;
using Brimeto.Rw.IO.ClearanceProfiles.Dynamic.Composition;
using ZalvaVia;
using SiDraw;
using SiGraphic;
using SiReferences;
using Format = System.Format;
using Point = System.Drawing.Point;

namespace ValraVan
{
    public partial class PanelModifyDxfParameters : UserControl
    {
        /// <summary>
        /// Set only in Show; every handler dereferences these, so they assume Show has already run.
        /// </summary>
        private Form1 parentForm1;
        private AnalysisDataPanel parentAnalysis;
        /// <summary>
        /// The tree node being edited. Its Level (1 or 2) picks the button set and whether the
        /// per-scan template fields appear. For level 2, its Tag holds the ClassSection read by
        /// Show and by the dynamic throw code.
        /// </summary>
        private TreeNode node;
        /// <summary>
        /// The parameter object that every handler edits in place; Save to template and
        /// DxfParamatersChanged hand out this object.
        /// </summary>
        private AnalysisParameterDxf dxfParameters;
        /// <summary>
        /// Set by textBoxPixelWidth_Leave and CheckDouble when input is rejected, and cleared when
        /// it is accepted. buttonOk_Click returns early while it is true. The angle handlers do not
        /// touch it.
        /// </summary>
        private bool error;
        /// <summary>
        /// Per-user clearance folder under the roaming application data path; used only as the
        /// wagon dialog's starting folder, and only when it exists.
        /// </summary>
        private static readonly string AppdataClearanceProfiles = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"ExampleVendor\GedoScanOffice2\ClearanceProfiles");
        /// <summary>
        /// Machine-wide clearance folder under the common application data path. The constructor
        /// shows the custom-solution and second CSV buttons only when it exists, and the
        /// custom-solution dialog starts in it.
        /// </summary>
        private static readonly string ProgramdataClearanceProfiles = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"ExampleVendor\GedoScanOffice2\ClearanceProfiles");

        /// <summary>
        /// Raised with "Save", "Cancel" or "Close", the node and the parameters. It is invoked
        /// directly, so a handler must be attached before the panel is hidden or a button is
        /// pressed.
        /// </summary>
        public event PanelModifyDxfEventHandler DxfParamatersChanged;

        public AnalysisParameterDxf DxfParameters
        {
            get => dxfParameters;
            set => dxfParameters = value;
        }

        public TreeNode Node
        {
            get => node;
            set => node = value;
        }

        /// <summary>
        /// Folders whose *.dxf files fill the two combos. An empty value makes the combo builders
        /// fall back to the ClearanceProfiles or DxfTemplates subfolder of the application folder.
        /// </summary>
        private string folderClearance = "";
        private string folderDxfTemplates = "";

        /// <summary>
        /// English defaults for texts built in code. UpdateLanguage passes each to Translater by
        /// ref on every Show, so the values used afterwards come from Translater.
        /// </summary>
        private string txtNode = "Node";
        private string txtSave = "Save";
        private string txtOk = "Ok";
        private string txtCancel = "Cancel";
        private string txtNormGauge = "Norm gauge";
        private string txtCantBase = "Cant base";

        private string txtSelectFolderContainingClearanceProfiles = "Select folder containing clearance profiles";
        private string txtSelectFolderContainingDxfTemplates = "Select folder containing dxf templates";
        private string txtNone = "None";
        /// <summary>
        /// Prompt shown by TryPrepareForDynamicProfile when the section has no usable track; the
        /// user then picks a .track file.
        /// </summary>
        private string _txtNoTrackInLegcyData = "CLR track information is insufficient for dynamic throw calculation. Please select a track file.";

        /// <summary>
        /// Button visibility is fixed here once, from whether the common clearance folder exists
        /// and from AppArmor.Check results. Show does not revisit it, and
        /// buttonLoadDynamicCsv2_Click repeats its module check at click time.
        /// </summary>
        public PanelModifyDxfParameters()
        {
            InitializeComponent();

            if (new DirectoryInfo(ProgramdataClearanceProfiles).Exists)
            {
                // The custom-solution button appears if any one of the four modules passes.
                // ButtonLoadCustomSolution_Click later offers only the extensions whose own module
                // passes.
                var hasLicense = 
                    AppArmor.Check(ModuleID.Clearance2012) ||
                    AppArmor.Check(ModuleID.Clearance2018Switch) ||
                    AppArmor.Check(ModuleID.Clearance2018Customwagon);

                hasLicense |= AppArmor.Check(ModuleID.Clearance2019NovelTrackCoordinateBasedClearance);

                buttonLoadCustomSolution.Visible = hasLicense;

                buttonLoadDynamicCsv2.Visible = AppArmor.Check(ModuleID.Clearance2019NovelTrackCoordinateBasedClearance);
            }
            else
            {
                buttonLoadCustomSolution.Visible = false;
                buttonLoadDynamicCsv2.Visible = false;
            }
        }

        /// <summary>
        /// Binds the panel to a parent, node and parameter set, then fills every control. Order
        /// matters here. UpdateLanguage runs before the labels that mix translated text with
        /// values. The error flag is cleared so OK works. Folder fields are set before
        /// SetComboProfiles and SetComboDxfTemplates, whose SelectedIndexChanged handlers write the
        /// chosen file back into the parameters.
        /// </summary>
        public void Show(AnalysisDataPanel par, TreeNode nod, AnalysisParameterDxf pars)
        {
            parentAnalysis = par;
            parentForm1 = par.Parent;
            node = nod;
            DxfParameters = pars;

            UpdateLanguage();
            // Goes through the new Visible property; since the value is true, no "Close" event is
            // raised.
            Visible = true;
            error = false;

            // Keeps the main form from closing while the panel is open, using the parent's
            // message. buttonCancel_Click always resets its state, and buttonOk_Click resets it
            // only for level-2 nodes.
            parentAnalysis.Parent.AvoidClosing = new Form1.CloseHandling(true, parentAnalysis.txtPleaseCloseParameterWindow);

            textBoxName.Text = dxfParameters.Name;
            labelNodeText.Text = txtNode + @": " + node.Text;
            textBoxDescription.Text = dxfParameters.Description;
            textBoxPixelWidth.Text = dxfParameters.PixelWidthCollision.ToString();

            ((Control) userGraphics).Visible = true;
            userGraphics.ToolTipEnabled = false;
            userGraphics.AxisSettings.xAxisEnabled = false;
            userGraphics.AxisSettings.yAxisEnabled = false;
            userGraphics.CommandLineEnabled = false;
            // The cast tells the compiler which Init overload the null is meant for. The preview
            // starts empty and is filled when the clearance combo selects a file.
            userGraphics.Init((PointXYZCList) null);

            // An empty profile leaves folderClearance as it was from an earlier Show, since only
            // the template folder is reset below. A profile that is set but missing resets the
            // folder, so SetComboProfiles falls back to the application folder.
            if (dxfParameters.ClearanceProfile.Length > 0)
            {
                if (!File.Exists(dxfParameters.ClearanceProfile))
                {
                    folderClearance = "";
                    parentForm1.MessageBoxError("Clearance profile " + dxfParameters.ClearanceProfile + " not found!");
                }
                else
                {
                    folderClearance = Path.GetDirectoryName(dxfParameters.ClearanceProfile);
                }
            }
            SetComboProfiles();

            // Level 1 shows a Save button and no Cancel; level 2 shows OK and Cancel. Any other
            // level leaves the button texts and Cancel visibility from the previous Show.
            if (node.Level == 1)
            {
                buttonOk.Text = txtSave;
                buttonCancel.Visible = false;
            }
            else if (node.Level == 2)
            {
                buttonOk.Text = txtOk;
                buttonCancel.Text = txtCancel;
                buttonCancel.Visible = true;
            }

            // Combo entries follow ListDimensionOperation order, so buttonAdd_Click can map the
            // selected index back to an operation. Setting index 0 needs at least one operation;
            // an empty list makes it throw ArgumentOutOfRangeException.
            comboBoxDimensions.Items.Clear();
            foreach (DimensionOperation oper in parentAnalysis.ListDimensionOperation)
            {
                comboBoxDimensions.Items.Add(oper.text);
            }
            comboBoxDimensions.SelectedIndex = 0;
            SetDimensionList(dxfParameters.DimensionOperations);

            DistanceUnit unitBig = parentAnalysis.UnitManager.BigDistanceUnit;
            DistanceUnit unitSmall = parentAnalysis.UnitManager.SmallDistanceUnit;
            
            // Distances are stored in base units and shown in the big display unit with three
            // decimals; the unit extension goes into the matching label.
            textBoxConstDimensionValue.Text = unitBig.GetValueAsString(dxfParameters.ConstDistance, 3);
            labelConstDistanceValueDim.Text = unitBig.Extension;
            textBoxRadialCenterHeight.Text = unitBig.GetValueAsString(dxfParameters.RadialCenterHeight, 3);
            labelRadialCenterHeightDim.Text = unitBig.Extension;
            // Angles are stored in radians and shown in degrees with one decimal, with any decimal
            // comma replaced by a dot. Example: 0.7854 rad gives 45.0, which a culture using
            // commas would first format as "45,0".
            textBoxRadialAngle.Text = Format.decPlaces(SiReferences.SiAngle.DegFromRad(dxfParameters.RadialAngle), 1).Replace(',', '.');
            textBoxConstDistanceMinAngle.Text = Format.decPlaces(SiReferences.SiAngle.DegFromRad(dxfParameters.ConstDistanceMinAngle), 1).Replace(',', '.');

            folderDxfTemplates = "";
            // Same check as for the clearance profile: a missing template file is reported, and
            // its folder is dropped so the default template folder is listed.
            if (dxfParameters.DxfTemplate.Length > 0)
            {
                if (!File.Exists(dxfParameters.DxfTemplate))
                {
                    folderDxfTemplates = "";
                    parentForm1.MessageBoxError("Dxf template " + dxfParameters.DxfTemplate + " not found!");
                }
                else
                {
                    folderDxfTemplates = Path.GetDirectoryName(dxfParameters.DxfTemplate);
                }
            }
            SetComboDxfTemplates();

            // Any stored value other than Global selects Rail, so an unknown number shows as Rail
            // and is written back as Rail on OK.
            if (dxfParameters.CoordSystem == (int) AnalysisParameters.CoordinateSystem.GlobalSystem)
            {
                radioButtonGlobalSystem.Checked = true;
                radioButtonRailSystem.Checked = false;
            }
            else
            {
                radioButtonGlobalSystem.Checked = false;
                radioButtonRailSystem.Checked = true;
            }
            // Overwrites the text UpdateLanguage put on this label. txtNormGauge comes from the
            // same "labelNormGauge" key, so the translated caption is kept and the common norm
            // gauge is appended.
            labelNormGauge.Text = txtNormGauge + @": " +
                                  unitBig.GetValueAsString(parentAnalysis.Parameters.Common.NormGauge, 3) +
                                  @" " + unitBig.Extension;
            labelCantBase.Text = txtCantBase + @": " +
                                 unitBig.GetValueAsString(parentAnalysis.Parameters.Common.CantBase, 3) +
                                 @" " + unitBig.Extension;

            textBoxDxfTemplateClient.Text = dxfParameters.DxfTemplateClient;
            // An empty project falls back to the ProjectName registry value in the box only. The
            // parameter stays empty until the box is left, which then stores the shown name.
            if (dxfParameters.DxfTemplateProject.Length > 0)
            {
                textBoxDxfTemplateProject.Text = dxfParameters.DxfTemplateProject;
            }
            else
            {
                textBoxDxfTemplateProject.Text = parentAnalysis.Parent.Registry.ReadKeyString("ProjectName", "");
            }

            // For level-2 nodes, this value is replaced below by the section's own measure date.
            if (dxfParameters.DxfTemplateMeasureDate.Length > 0)
            {
                textBoxDxfTemplateMeasureDate.Text = dxfParameters.DxfTemplateMeasureDate;
            }
            else
            {
                textBoxDxfTemplateMeasureDate.Text = "";
            }

            // Level 1 hides the per-scan template fields; level 2 shows them and fills them from
            // the section in the node's Tag.
            if (node.Level == 1)
            {
                EnaDisaDxfTemplateValues(false);
                UpdateDynamicClearanceUi();
            }
            else if (node.Level == 2)
            {
                EnaDisaDxfTemplateValues(true);

                // Tag must be a ClassSection for level-2 nodes; any other object makes the cast
                // throw. Values are only read from the clone.
                ClassSection sect = ((ClassSection) node.Tag).Clone();
                textBoxDxfTemplateScanName.Text = sect.DxfTemplateScanName;
                textBoxDxfTemplateChainage.Text = unitBig.GetValueAsString(sect.Station, 3);
                // The station format applies only with a meter display unit and the
                // DxfExportDBStandard registry DWORD set to 1. It writes the chainage as a
                // formatted station, hides the unit label that EnaDisaDxfTemplateValues just
                // showed, and widens the box to the scan-name width. Otherwise the box is 21
                // pixels narrower to leave room for the label.
                if (unitBig.Extension == "m")
                {
                    if (parentAnalysis.Parent.Registry.ReadKeyDWord("Analysis", "DxfExportDBStandard", 0) == 1)
                    {
                        Station station = new Station(unitBig.GetMetricValue(sect.Station));
                        textBoxDxfTemplateChainage.Text = station.Format(
                            GlobalStationFormat.MainStationThenMeters,
                            new UnitDisplayStyle(Unit.Meter, 3),
                            NumberFormatInfo.InvariantInfo);
                        labelDxfTemplateChainageDim.Visible = false;
                        textBoxDxfTemplateChainage.Width = textBoxDxfTemplateScanName.Width;
                    }
                    else
                    {
                        labelDxfTemplateChainageDim.Visible = true;
                        textBoxDxfTemplateChainage.Width = textBoxDxfTemplateScanName.Width - 21;
                    }
                }
                labelDxfTemplateChainageDim.Text = unitBig.Extension;
                // Gauge is the rail distance of the first track set entry; for example, RightRail
                // 0.7175 minus LeftRail -0.7175 gives 1.435 in base units. TrackSet must hold at
                // least one entry.
                double gauge = sect.TrackSet[0].RightRail - sect.TrackSet[0].LeftRail;
                textBoxDxfTemplateGauge.Text = unitBig.GetValueAsString(gauge, 3);
                labelDxfTemplateGaugeDim.Text = unitBig.Extension;
                // Cant uses the small unit with no decimals, unlike the other values here.
                textBoxDxfTemplateCant.Text = unitSmall.GetValueAsString(sect.TrackSet[0].Cant, 0);
                labelDxfTemplateCantDim.Text = unitSmall.Extension;
                textBoxDxfTemplateMeasureDate.Text = sect.DxfTemplateMeasureDate;
                textBoxDxfTemplateDate.Text = sect.DxfTemplateDate;
                // East and North come from the centre line cast to SiPoint, and elevation from its
                // Z. All three use three decimals in the big unit.
                textBoxDxfTemplateEast.Text = unitBig.GetValueAsString(((SiPoint) sect.TrackSet[0].CenterLine).X, 3);
                labelDxfTemplateEastDim.Text = unitBig.Extension;
                textBoxDxfTemplateNorth.Text = unitBig.GetValueAsString(((SiPoint) sect.TrackSet[0].CenterLine).Y, 3);
                labelDxfTemplateNorthDim.Text = unitBig.Extension;
                textBoxDxfTemplateElevation.Text = unitBig.GetValueAsString(sect.TrackSet[0].CenterLine.Z, 3);
                labelDxfTemplateElevationDim.Text = unitBig.Extension;

                UpdateDynamicClearanceUi();
            }
        }

        /// <summary>
        /// Hides the inherited Hide for callers typed as this panel. base.Hide sets visibility
        /// through Control's own Visible, not the new property below, so this path hides the
        /// preview and the panel without raising "Close".
        /// </summary>
        public void Hide()
        {
            userGraphics.Hide();
            base.Hide();
        }

        /// <summary>
        /// Declared with new, so it hides Control.Visible rather than overriding it: only code
        /// holding a PanelModifyDxfParameters reference goes through it. Going from shown to hidden
        /// raises "Close". buttonOk_Click and buttonCancel_Click set base.Visible instead, so they
        /// raise only their own "Save" or "Cancel".
        /// </summary>
        public new bool Visible
        {
            get => base.Visible;

            set
            {
                if (base.Visible == true && value == false)
                {
                    DxfParamatersChanged("Close", node, dxfParameters);
                }
                base.Visible = value;
            }
        }

        /// <summary>
        /// Shows or hides every per-scan template field together with its label and unit label;
        /// true is passed for level-2 nodes. Client, project and measure date are not in this set
        /// and stay visible at both levels.
        /// </summary>
        private void EnaDisaDxfTemplateValues(bool leafNode)
        {
            labelDxfTemplateScanName.Visible = leafNode;
            labelDxfTemplateChainage.Visible = leafNode;
            labelDxfTemplateGauge.Visible = leafNode;
            labelDxfTemplateCant.Visible = leafNode;
            labelDxfTemplateDate.Visible = leafNode;
            labelDxfTemplateEast.Visible = leafNode;
            labelDxfTemplateNorth.Visible = leafNode;
            labelDxfTemplateElevation.Visible = leafNode;

            textBoxDxfTemplateScanName.Visible = leafNode;
            textBoxDxfTemplateChainage.Visible = leafNode;
            textBoxDxfTemplateGauge.Visible = leafNode;
            textBoxDxfTemplateCant.Visible = leafNode;
            textBoxDxfTemplateDate.Visible = leafNode;
            textBoxDxfTemplateEast.Visible = leafNode;
            textBoxDxfTemplateNorth.Visible = leafNode;
            textBoxDxfTemplateElevation.Visible = leafNode;

            labelDxfTemplateChainageDim.Visible = leafNode;
            labelDxfTemplateGaugeDim.Visible = leafNode;
            labelDxfTemplateCantDim.Visible = leafNode;
            labelDxfTemplateEastDim.Visible = leafNode;
            labelDxfTemplateNorthDim.Visible = leafNode;
            labelDxfTemplateElevationDim.Visible = leafNode;
        }

        /// <summary>
        /// Name edits go straight into the parameter object; buttonSaveToTemplate_Click matches on
        /// this name.
        /// </summary>
        private void textBoxName_Leave(object sender, EventArgs e)
        {
            dxfParameters.Name = textBoxName.Text;
        }

        private void textBoxDescription_Leave(object sender, EventArgs e)
        {
            dxfParameters.Description = textBoxDescription.Text;
        }

        /// <summary>
        /// Convert.ToInt32 throws on empty, non-numeric or out-of-range text such as "abc" or
        /// "3000000000". The caret then returns to the box, the old value is kept, and error blocks
        /// OK. "12" stores 12 and clears error.
        /// </summary>
        private void textBoxPixelWidth_Leave(object sender, EventArgs e)
        {
            int width;
            try
            {
                width = Convert.ToInt32(textBoxPixelWidth.Text);
            }
            catch (Exception)
            {
                textBoxPixelWidth.Focus();
                textBoxPixelWidth.SelectAll();
                error = true;
                return;
            }
            dxfParameters.PixelWidthCollision = width;
            error = false;
        }

        /// <summary>
        /// Wraps CheckBigDistance so that each distance field also updates the shared error flag.
        /// val comes back through the ref parameter, and dec, noZero and noNeg are passed through
        /// unchanged.
        /// </summary>
        private bool CheckDouble(object sender, ref double val, int dec, bool noZero, bool noNeg)
        {
            if (!parentAnalysis.CheckBigDistance(sender, ref val, dec, noZero, noNeg))
            {
                error = true;
                return false;
            }
            error = false;
            return true;
        }
        
        /// <summary>
        /// Writes the current set into DxfList by name and saves the whole parameter file to XML.
        /// If the name already exists, the user is asked first: on Yes, every entry whose name
        /// matches ignoring case is replaced; on No, nothing is saved. A new name is appended.
        /// </summary>
        private void buttonSaveToTemplate_Click(object sender, EventArgs e)
        {
            if (parentAnalysis.Parameters.DxfList.GetByName(dxfParameters.Name) != null)
            {
                if (MessageBox.Show("Parameterlist already exists with other values, override?", "Question",
                         MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    for (int i = 0; i < parentAnalysis.Parameters.DxfList.Count; i++)
                    {
                        if (string.Compare(parentAnalysis.Parameters.DxfList[i].Name, dxfParameters.Name, true) == 0)
                        {
                            parentAnalysis.Parameters.DxfList[i] = dxfParameters;
                        }
                    }
                    parentAnalysis.Parameters.SaveToXml(parentAnalysis.FileParameters);
                }
            }
            else
            {
                parentAnalysis.Parameters.DxfList.Add(dxfParameters);
                parentAnalysis.Parameters.SaveToXml(parentAnalysis.FileParameters);
            }
        }

        /// <summary>
        /// Commits the coordinate system, which has no handler of its own, then hides through
        /// base.Visible and raises "Save". With error set nothing happens at all, so the panel
        /// stays open on the bad field.
        /// </summary>
        private void buttonOk_Click(object sender, EventArgs e)
        {
            if (error)
            {
                return;
            }

            if (radioButtonGlobalSystem.Checked)
            {
                dxfParameters.CoordSystem = (int) AnalysisParameters.CoordinateSystem.GlobalSystem;
            }
            else
            {
                dxfParameters.CoordSystem = (int) AnalysisParameters.CoordinateSystem.RailSystem;
            }

            base.Visible = false;
            // Only level-2 nodes release the close guard set in Show; after a level-1 Save it
            // stays set.
            if (node.Level == 2)
            {
                parentAnalysis.Parent.AvoidClosing.state = false;
            }
            DxfParamatersChanged("Save", node, dxfParameters);
        }

        /// <summary>
        /// Cancel does not undo the edits already written into dxfParameters by the Leave and
        /// selection handlers. It only hides, releases the close guard and raises "Cancel" with the
        /// same object.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            base.Visible = false;
            parentAnalysis.Parent.AvoidClosing.state = false;
            DxfParamatersChanged("Cancel", node, dxfParameters);
        }

        /// <summary>
        /// Rebuilds the profile combo from the *.dxf files of folderClearance and clears the
        /// preview. Files are listed in Directory.GetFiles order, followed by a final None entry.
        /// The entry whose full path equals ClearanceProfile, ignoring case, is selected; if none
        /// matches, None is selected and its handler sets ClearanceProfile to an empty string.
        /// Example: a.dxf and b.dxf, with b matching, give items a, b, None and index 1. A missing
        /// folder leaves the combo empty.
        /// </summary>
        private void SetComboProfiles()
        {
            try
            {
                ((List<SiGeoObject>) userGraphics.GeoDatabase).Clear();
                userGraphics.RegenerateGraphic();
                comboBoxClearanceProfiles.Items.Clear();
                if (folderClearance.Length == 0)
                {
                    folderClearance = Path.Combine(parentForm1.FolderApplication, "ClearanceProfiles");
                }

                if (!Directory.Exists(folderClearance))
                {
                    return;
                }

                string[] files = Directory.GetFiles(folderClearance, "*.dxf");
                int selInx = -1;
                for (int i = 0; i < files.Length; i++)
                {
                    comboBoxClearanceProfiles.Items.Add(Path.GetFileName(files[i]));
                    if (string.Compare(files[i], dxfParameters.ClearanceProfile, true) == 0)
                    {
                        selInx = i;
                    }
                }

                comboBoxClearanceProfiles.Items.Add(txtNone);
                if (selInx >= 0)
                {
                    comboBoxClearanceProfiles.SelectedIndex = selInx;
                }
                else
                {
                    comboBoxClearanceProfiles.SelectedIndex = comboBoxClearanceProfiles.Items.Count - 1;
                }
            }
            catch (Exception ex)
            {
                parentForm1.MessageBoxError(ex.Message + @"(Analysis-5)");
            }
        }

        /// <summary>
        /// Any index except the final None entry loads that file into the preview with the
        /// clearance layer style and zooms to it; None or -1 only clears the preview. Either way,
        /// ClearanceProfile is set to the folder plus file name, or to an empty string.
        /// </summary>
        private void comboBoxClearanceProfiles_SelectedIndexChanged(object sender, EventArgs e)
        {
            string cp = "";
            ((List<SiGeoObject>) userGraphics.GeoDatabase).Clear();
            int i = comboBoxClearanceProfiles.SelectedIndex;
            if (i >= 0 && i < comboBoxClearanceProfiles.Items.Count - 1)
            {
                cp = Path.Combine(folderClearance, (string) comboBoxClearanceProfiles.Items[i]);

                SiGeoObjectList ol = ClearanceDxfReader.ReadObjListClearance(cp);
                ol.SetLayerProperties(parentAnalysis.Parameters.Common.LayerClearance);
                userGraphics.GeoDatabase.AddRange(ol);
                userGraphics.ZoomExtend();
            }
            userGraphics.RegenerateGraphic();
            dxfParameters.ClearanceProfile = cp;
        }

        /// <summary>
        /// When the current folder no longer exists, an empty folder string is handed to
        /// SelectFolder. An empty result leaves the folder and combo unchanged.
        /// </summary>
        private void buttonSelectClearanceFolder_Click(object sender, EventArgs e)
        {
            try
            {
                if (!Directory.Exists(folderClearance))
                {
                    folderClearance = "";
                }
                string txt = txtSelectFolderContainingClearanceProfiles;
                string folder = SiFile.SelectFolder(folderClearance, txt);
                if (folder.Length > 0)
                {
                    folderClearance = folder;
                    SetComboProfiles();
                }
            }
            catch (Exception ex)
            {
                parentForm1.MessageBoxError(ex.Message);
            }
        }

        /// <summary>
        /// Appends the chosen operation's mode as an int, so duplicates are allowed, then redraws
        /// the list from DimensionOperations.
        /// </summary>
        private void buttonAdd_Click(object sender, EventArgs e)
        {
            int i = comboBoxDimensions.SelectedIndex;
            if (i >= 0)
            {
                DimensionOperation oper = parentAnalysis.ListDimensionOperation[i];
                dxfParameters.DimensionOperations.Add((int)oper.mode);
                SetDimensionList(dxfParameters.DimensionOperations);
            }
        }

        /// <summary>
        /// Shows the text of each stored mode in stored order; a mode whose looked-up operation has
        /// mode 0 gets no line.
        /// </summary>
        private void SetDimensionList(List<int> li)
        {
            listBoxDimension.Items.Clear();
            foreach (int m in li)
            {
                DimensionOperation op = parentAnalysis.ListDimensionOperation.GetOperationByMode((GraphControl.MyMode)m);
                if (op.mode != 0)
                {
                    listBoxDimension.Items.Add(op.text);
                }
            }
        }

        /// <summary>
        /// Delete removes the stored mode at the selected list index and rebuilds the list; with
        /// nothing selected, it only rebuilds.
        /// </summary>
        private void listBoxDimension_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                int i = listBoxDimension.SelectedIndex;
                if (i >= 0)
                {
                    dxfParameters.DimensionOperations.RemoveAt(i);
                }
                SetDimensionList(dxfParameters.DimensionOperations);
            }
        }

        /// <summary>
        /// Zero and negative values are refused through the noZero and noNeg flags. An accepted
        /// value is stored and the box is rewritten with three decimals.
        /// </summary>
        private void textBoxConstDimensionValue_Leave(object sender, EventArgs e)
        {
            double val = 0;
            if (CheckDouble(sender, ref val, 3, true, true))
            {
                dxfParameters.ConstDistance = val;
                ((TextBox) sender).Text = SiBase.DoubleToString(val, 3);
            }
        }

        private void textBoxRadialCenterHeight_Leave(object sender, EventArgs e)
        {
            double val = 0;
            if (CheckDouble(sender, ref val, 3, true, true))
            {
                dxfParameters.RadialCenterHeight = val;
                ((TextBox) sender).Text = SiBase.DoubleToString(val, 3);
            }
        }

        /// <summary>
        /// Takes degrees and stores radians: typing 30 stores about 0.5236 and shows "30.0". The
        /// angle handlers use CheckAngle and leave the error flag unchanged.
        /// </summary>
        private void textBoxRadialAngle_Leave(object sender, EventArgs e)
        {
            double val = 0;
            if (parentAnalysis.CheckAngle(sender, ref val, 1, true, true))
            {
                dxfParameters.RadialAngle = SiReferences.SiAngle.RadFromDeg(val);
                ((TextBox) sender).Text = Format.decPlaces(val, 1).Replace(',', '.');
            }
        }

        /// <summary>
        /// Same as the radial angle, except that false is passed where the radial angle passes
        /// true, the position CheckDouble uses for noZero.
        /// </summary>
        private void textBoxConstDistanceMinAngle_Leave(object sender, EventArgs e)
        {
            double val = 0;
            if (parentAnalysis.CheckAngle(sender, ref val, 1, false, true))
            {
                dxfParameters.ConstDistanceMinAngle = SiReferences.SiAngle.RadFromDeg(val);
                ((TextBox) sender).Text = Format.decPlaces(val, 1).Replace(',', '.');
            }
        }

        /// <summary>
        /// Mirrors buttonSelectClearanceFolder_Click for the template folder and combo.
        /// </summary>
        private void buttonSelectDxfTemplateFolder_Click(object sender, EventArgs e)
        {
            try
            {
                if (!Directory.Exists(folderDxfTemplates))
                {
                    folderDxfTemplates = "";
                }
                string txt = txtSelectFolderContainingDxfTemplates;
                string folder = SiFile.SelectFolder(folderDxfTemplates, txt);
                if (folder.Length > 0)
                {
                    folderDxfTemplates = folder;
                    SetComboDxfTemplates();
                }
            }
            catch (Exception ex)
            {
                parentForm1.MessageBoxError(ex.Message);
            }
        }

        /// <summary>
        /// Fills the template combo from folderDxfTemplates, without a None entry. A file whose
        /// full path matches DxfTemplate, ignoring case, is selected. Otherwise Math.Min picks the
        /// first file, or -1 when the folder has no *.dxf: with 4 files, Min(3, 0) is 0; with none,
        /// Min(-1, 0) is -1. A nonnegative selection makes the handler write that file into
        /// DxfTemplate.
        /// </summary>
        private void SetComboDxfTemplates()
        {
            try
            {
                comboBoxDxfTemplate.Items.Clear();
                if (folderDxfTemplates.Length == 0)
                {
                    folderDxfTemplates = Path.Combine(parentForm1.FolderApplication, "DxfTemplates");
                }

                if (!Directory.Exists(folderDxfTemplates))
                {
                    return;
                }

                string[] files = Directory.GetFiles(folderDxfTemplates, "*.dxf");
                int selInx = -1;
                for (int i = 0; i < files.Length; i++)
                {
                    comboBoxDxfTemplate.Items.Add(Path.GetFileName(files[i]));
                    if (string.Compare(files[i], dxfParameters.DxfTemplate, true) == 0)
                    {
                        selInx = i;
                    }
                }
                if (selInx < 0)
                {
                    selInx = Math.Min(comboBoxDxfTemplate.Items.Count - 1, 0);
                }
                comboBoxDxfTemplate.SelectedIndex = selInx;
            }
            catch (Exception ex)
            {
                parentForm1.MessageBoxError(ex.Message + @"(Dxf-Template)");
            }
        }

        /// <summary>
        /// A selection of -1 leaves DxfTemplate as it was, so an empty folder keeps the old
        /// template path.
        /// </summary>
        private void comboBoxDxfTemplate_SelectedIndexChanged(object sender, EventArgs e)
        {
            int i = comboBoxDxfTemplate.SelectedIndex;
            if (i >= 0)
            {
                string t = Path.Combine(folderDxfTemplates, (string) comboBoxDxfTemplate.Items[i]);
                dxfParameters.DxfTemplate = t;
            }
        }

        private void textBoxDxfTemplateClient_Leave(object sender, EventArgs e)
        {
            dxfParameters.DxfTemplateClient = textBoxDxfTemplateClient.Text;
        }

        /// <summary>
        /// A cleared project box stores the empty string but then shows the ProjectName registry
        /// value; leaving the box again stores that value.
        /// </summary>
        private void textBoxDxfTemplateProject_Leave(object sender, EventArgs e)
        {
            dxfParameters.DxfTemplateProject = textBoxDxfTemplateProject.Text;
            if (dxfParameters.DxfTemplateProject.Length == 0)
            {
                textBoxDxfTemplateProject.Text = parentAnalysis.Parent.Registry.ReadKeyString("ProjectName", "");
            }
        }

        private void textBoxDxfTemplateScanName_Leave(object sender, EventArgs e)
        {
            dxfParameters.DxfTemplateScanName = textBoxDxfTemplateScanName.Text;
        }

        private void textBoxDxfTemplateMeasureDate_Leave(object sender, EventArgs e)
        {
            dxfParameters.DxfTemplateMeasureDate = textBoxDxfTemplateMeasureDate.Text;
        }

        /// <summary>
        /// An empty date is stored as empty, while the box then shows today's short date in the
        /// current culture; leaving the box again stores that shown date.
        /// </summary>
        private void textBoxDxfTemplateDate_Leave(object sender, EventArgs e)
        {
            dxfParameters.DxfTemplateDate = textBoxDxfTemplateDate.Text;
            if (dxfParameters.DxfTemplateDate.Length == 0)
            {
                textBoxDxfTemplateDate.Text = DateTime.Now.ToShortDateString();
            }
        }

        /// <summary>
        /// Reads every caption from the DataSet/DxfExportParameters node of the parent's language
        /// document. Control captions are translated in place and the txt fields through ref, so
        /// Show must call this before building labels from them.
        /// </summary>
        private void UpdateLanguage()
        {
            Translater tr = new Translater(parentAnalysis.Parent.LanguageDoc.
                SelectSingleNode(@"DataSet/DxfExportParameters"));
            tr.Translate(labelTitle, @"labelTitle");
            tr.Translate(labelName, @"labelName", ":");
            tr.Translate(labelDescription, @"labelDescription", ":");
            tr.Translate(labelPixelWidthCollision, @"labelPixelWidthCollision", ":");
            tr.Translate(groupBoxDimensions, @"groupBoxDimensions");
            tr.Translate(labelAutomaticDimensionModes, @"labelAutomaticDimensionModes");
            tr.Translate(buttonAdd, @"buttonAdd");
            tr.Translate(labelConstDistanceValue, @"labelConstDistanceValue", ":");
            tr.Translate(labelConstDistanceMinAngle, @"labelConstDistanceMinAngle", ":");
            tr.Translate(labelRadialCenterHeight, @"labelRadialCenterHeight", ":");
            tr.Translate(labelRadialAngle, @"labelRadialAngle", ":");
            tr.Translate(labelConstDistanceMinAngleDim, @"labelConstDistanceMinAngleDim");
            tr.Translate(labelRadialAngleDim, @"labelRadialAngleDim");
            tr.Translate(groupBoxClearanceProfile, @"groupBoxClearanceProfile");
            tr.Translate(labelComboClearanceProfiles, @"labelComboClearanceProfiles");
            tr.Translate(groupBoxDxfTemplate, @"groupBoxDxfTemplate");
            tr.Translate(labelComboDxfTemplates, @"labelComboDxfTemplates");
            tr.Translate(groupBoxBaseValues, @"groupBoxBaseValues");
            tr.Translate(labelNormGauge, @"labelNormGauge", ":");
            tr.Translate(labelCantBase, @"labelCantBase", ":");
            tr.Translate(groupBoxCoordinateSystem, @"groupBoxCoordinateSystem");
            tr.Translate(radioButtonGlobalSystem, @"radioButtonGlobalSystem");
            tr.Translate(radioButtonRailSystem, @"radioButtonRailSystem");
            tr.Translate(labelDxfTemplateClient, @"labelDxfTemplateClient", ":");
            tr.Translate(labelDxfTemplateProject, @"labelDxfTemplateProject", ":");
            tr.Translate(labelDxfTemplateScanName, @"labelDxfTemplateScanName", ":");
            tr.Translate(labelDxfTemplateChainage, @"labelDxfTemplateChainage", ":");
            tr.Translate(labelDxfTemplateGauge, @"labelDxfTemplateGauge", ":");
            tr.Translate(labelDxfTemplateCant, @"labelDxfTemplateCant", ":");
            tr.Translate(labelDxfTemplateMeasureDate, @"labelDxfTemplateMeasureDate", ":");
            tr.Translate(labelDxfTemplateDate, @"labelDxfTemplateDate", ":");
            tr.Translate(labelDxfTemplateEast, @"labelDxfTemplateEast", ":");
            tr.Translate(labelDxfTemplateNorth, @"labelDxfTemplateNorth", ":");
            tr.Translate(labelDxfTemplateElevation, @"labelDxfTemplateElevation", ":");
            tr.Translate(buttonSaveToTemplate, @"buttonSaveToTemplate");

            // Other dynamic language section getting constants for the application
            tr.Translate(ref txtNode, @"txtNode");
            tr.Translate(ref txtSave, @"txtSave");
            tr.Translate(ref txtOk, @"txtOk");
            tr.Translate(ref txtCancel, @"txtCancel");
            tr.Translate(ref txtNormGauge, @"labelNormGauge");
            tr.Translate(ref txtCantBase, @"labelCantBase");
            tr.Translate(ref txtSelectFolderContainingClearanceProfiles, @"txtSelectFolderContainingClearanceProfiles");
            tr.Translate(ref txtSelectFolderContainingDxfTemplates, @"txtSelectFolderContainingDxfTemplates");
            tr.Translate(ref txtNone, @"txtNone");

            // CLEARANCE THROW STRINGS
            tr.Translate(ref _txtNoTrackInLegcyData, @"txtNoTrackInLegcyData");
            tr.Translate(groupBoxDynamicThrow, @"groupBoxDynamicThrow");
            tr.Translate(labelThrowLeft, @"labelThrowLeft");
            tr.Translate(labelThrowRight, @"labelThrowRight");
            tr.Translate(labelThrowUp, @"labelThrowUp");
            // tpMsg is reused: after the first Translate it holds the first tooltip's text, which
            // becomes the starting value for the tooltipBtnLoadCsv2 lookup.
            string tpMsg = "Load dynamic profile (CSV file)";
            tr.Translate(ref tpMsg, @"tooltipBtnLoadCsv");
            Tooltip.SetToolTip(buttonLoadDynamicCsvThrow, tpMsg);
            tr.Translate(ref tpMsg, @"tooltipBtnLoadCsv2");
            Tooltip.SetToolTip(buttonLoadDynamicCsv2, tpMsg);
            tpMsg = "Load 3D Waggon";
            tr.Translate(ref tpMsg, @"tooltipBtnLoadWaggon3D");
            Tooltip.SetToolTip(buttonLoadWagon3dThrow, tpMsg);
        }

        /// <summary>
        /// Mode 0 reads a CSV throw table; mode 1 is the radius-based profile.
        /// </summary>
        private void buttonLoadDynamicCsvThrow_Click(object sender, EventArgs args)
        {
            LoadDynamicCsvClearance(0);
        }

        private void buttonLoadDynamicCsv2_Click(object sender, EventArgs e)
        {
            if (!AppArmor.Check(ModuleID.Clearance2019NovelTrackCoordinateBasedClearance))
            {
                return;
            }

            LoadDynamicCsvClearance(1);
        }

        /// <summary>
        /// Asks for a CSV file, then records its path, name and mode in the parameters, clears the
        /// old throw and refreshes the UI before the track check, so the choice is kept even when
        /// TryPrepareForDynamicProfile returns false. Mode 0 then computes and stores the throw;
        /// mode 1 only checks that the file loads against the track. All exceptions end in one
        /// error box titled with the exception type.
        /// </summary>
        private void LoadDynamicCsvClearance(int mode)
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = @"CSV Files|*.csv",
                CheckFileExists = true,
                Multiselect = false,
                RestoreDirectory = true
            };

            // Starts in the folder of the section's scan file when the node carries a ClassSection
            // whose file exists; otherwise the dialog's default folder is used.
            if (node.Tag is ClassSection tag && File.Exists(tag.FileName))
            {
                openFileDialog.InitialDirectory = Path.GetDirectoryName(tag.FileName);
            }

            if (openFileDialog.ShowDialog(Form.ActiveForm) != DialogResult.OK)
            {
                return;
            }

            var filename = openFileDialog.FileName;
            var name = Path.GetFileName(filename);

            try
            {
                DxfParameters.DynamicClearanceFilename = filename;
                DxfParameters.DynamicClearanceName = name;
                DxfParameters.DynamicClearanceType = mode;
                DxfParameters.DynamicClearanceExtension = null;
                UpdateDynamicClearanceUi();

                if (!TryPrepareForDynamicProfile(out var sect, out var innerProfile, out var track, out var trackInfo))
                    return;

                
                switch (mode)
                {
                    case 0:
                        CsvDynamicClearanceProfile profile =
                            CsvDynamicClearanceReader.Load(filename, innerProfile, track);
                        // The throw is taken at the section's local station and stored as Left,
                        // Right, Top, Bottom. Example: an offset of 0.03, 0.028, 0.01 and 0 is
                        // stored in that order, and UpdateDynamicClearanceUi shows the first
                        // three.
                        double filterChainage = trackInfo.LocalStation;
                        DynamicClearanceOffset offset = ((IDynamicClearanceProfile) profile).GetThrow(filterChainage);
                        DxfParameters.DynamicClearanceExtension = new[]
                            {offset.Left, offset.Right, offset.Top, offset.Bottom};

                        UpdateDynamicClearanceUi();

                        break;
                    case 1:
                        // The loaded profile is discarded. A file that does not load raises
                        // InvalidDataException with the file name as message.
                        if (!RadiusBasedDynamicClearanceProfile.TryLoad(filename, track, out IDynamicClearanceProfile _))
                            throw new InvalidDataException(filename);
                        break;
                    default:
                        // Only 0 and 1 come from the two buttons; any other mode throws and is
                        // reported by the catch.
                        throw new NotSupportedException(DxfParameters.DynamicClearanceType.ToString());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, ex.GetType().Name, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Loads a wagon composition, stores its file and name, and clears the old throw, then
        /// computes a new throw for the section. Load errors stop before the track check. Errors
        /// while computing the throw leave the name stored with the throw fields hidden.
        /// </summary>
        private void buttonLoadWagon3dThrow_Click(object sender, EventArgs args)
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = @"3D Wagon Parameters|*.wagon3D;*.wagcmp",
                CheckFileExists = true,
                Multiselect = false,
                RestoreDirectory = true
            };

            if (Directory.Exists(AppdataClearanceProfiles))
            {
                openFileDialog.InitialDirectory = AppdataClearanceProfiles;
            }

            if (openFileDialog.ShowDialog(Form.ActiveForm) != DialogResult.OK)
            {
                return;
            }

            WagonComposition wagonComposition;

            try
            {
                // The match is case-sensitive: an extension spelled differently, such as .WAGCMP,
                // hits default and returns with nothing changed.
                switch (Path.GetExtension(openFileDialog.FileName))
                {
                    case ".wagcmp":
                        wagonComposition = new WagonCompositionSerializer().Read(openFileDialog.FileName);
                        break;

                    // A single .wagon3D wagon is wrapped into a one-wagon composition named after
                    // the file without its extension.
                    case ".wagon3D":
                        Wagon wagon = new Wagon(Wagon3DParameterReader.Load(openFileDialog.FileName));
                        var filename = Path.GetFileNameWithoutExtension(openFileDialog.FileName);
                        wagonComposition = new WagonComposition(new[] { wagon }, filename);
                        break;
                    default:
                        return;
                }

                DxfParameters.DynamicClearanceFilename = openFileDialog.FileName;
                DxfParameters.DynamicClearanceName = wagonComposition.Name;
                // Cleared before the throw is computed, so the throw fields stay hidden if
                // preparation or computation fails.
                dxfParameters.DynamicClearanceExtension = null;
                UpdateDynamicClearanceUi();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, ex.GetType().Name, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (!TryPrepareForDynamicProfile(out var sect, out var innerProfile, out var track, out var trackInfo))
                return;

            try
            {
                double filterChainage = trackInfo.LocalStation;
                // The profile is built at the filter chainage and then queried at the same
                // station. If Create returns another type, the cast throws and the catch below
                // reports it.
                var dynProfile = (DynamicClearanceProfileBase) SimpleDynamicClearanceProfile.Create(openFileDialog.FileName, wagonComposition,
                    innerProfile, track, filterChainage);
                DynamicClearanceOffset offset = dynProfile.GetThrow(filterChainage);
                DxfParameters.DynamicClearanceExtension = new[]
                    {offset.Left, offset.Right, offset.Top, offset.Bottom};

                UpdateDynamicClearanceUi();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, ex.GetType().Name, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Builds the file filter from the modules that pass; for example, .norravia and .cis give
        /// "Custom Solutions|*.norravia;*.cis". Returns without a dialog when none pass. The file is
        /// only read to check it and get a name: the throw is cleared, not computed, and no track
        /// is needed.
        /// </summary>
        private void ButtonLoadCustomSolution_Click(object sender, EventArgs args)
        {
            var allowedExtensions =new List<string>();
            if (AppArmor.Check(ModuleID.Clearance2012)) allowedExtensions.Add(".norravia");
            if (AppArmor.Check(ModuleID.Clearance2018Switch)) allowedExtensions.Add(".sbb");
            if (AppArmor.Check(ModuleID.Clearance2018Customwagon)) allowedExtensions.Add(".cis");
            if (AppArmor.Check(ModuleID.Clearance2019NovelTrackCoordinateBasedClearance)) allowedExtensions.Add(".nouvlr");

            if (allowedExtensions.Count == 0)
            {
                return;
            }

            var openFileDialog = new OpenFileDialog
            {
                Filter = "Custom Solutions|" + string.Join(";", allowedExtensions.Select(s => "*" + s)),
                CheckFileExists = true,
                Multiselect = false,
                RestoreDirectory = true
            };

            if (Directory.Exists(ProgramdataClearanceProfiles))
            {
                openFileDialog.InitialDirectory = ProgramdataClearanceProfiles;
            }

            if (openFileDialog.ShowDialog(Form.ActiveForm) != DialogResult.OK)
            {
                return;
            }

            // The reading below blocks the UI thread, so the wait cursor shows until finally
            // resets it; null lets the control use its parent's cursor again.
            Cursor = Cursors.WaitCursor;

            try
            {
                string extension = Path.GetExtension(openFileDialog.FileName) ?? string.Empty;

                string dynName = null;
                // Extensions are compared ignoring case here, unlike in the wagon loader. A .norravia
                // file yields its loaded Name; the other types use the file name without
                // extension.
                if (string.Equals(extension, ".norravia", StringComparison.OrdinalIgnoreCase))
                {
                    dynName = NorraviaWagonParameterService.Load(openFileDialog.FileName).Name;
                }
                else if (string.Equals(extension, ".sbb", StringComparison.OrdinalIgnoreCase) ||
                         string.Equals(extension, ".cis", StringComparison.OrdinalIgnoreCase) ||
                         string.Equals(extension, ".nouvlr", StringComparison.OrdinalIgnoreCase))
                {
                    // Blocks the UI thread until LoadAsync finishes. Its result is discarded, so
                    // the call only checks that the file reads, and a read failure surfaces as an
                    // exception caught below.
                    CustomFunctionReader.LoadAsync(openFileDialog.FileName, CancellationToken.None).ConfigureAwait(false).GetAwaiter().GetResult();
                    dynName = Path.GetFileNameWithoutExtension(openFileDialog.FileName);
                }

                DxfParameters.DynamicClearanceFilename = openFileDialog.FileName;
                DxfParameters.DynamicClearanceName = dynName;
                dxfParameters.DynamicClearanceExtension = null;
                UpdateDynamicClearanceUi();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, ex.GetType().Name, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor = null;
            }
        }

        /// <summary>
        /// Gathers what a throw calculation needs: the ClassSection in the node's Tag, the
        /// parameters' clearance Profile, and the section's main track with its info at the
        /// station. Returns false with null outputs when the tag is not a section or Profile is
        /// null. With no track, it asks for a .track file and evaluates it at the section station;
        /// a cancelled dialog or failed evaluation returns false.
        /// </summary>
        private bool TryPrepareForDynamicProfile(out ClassSection sect, out IClearanceProfile innerProfile, out BSplineTrack track, out ITrackInfo trackInfo)
        {
            sect = node.Tag as ClassSection;
            if (sect == null)
            {
                innerProfile = null;
                track = null;
                trackInfo = null;
                return false;
            }

            // Only a warning: with HalfSectionThickness above 0.5, e.g. 0.6, the box appears and
            // preparation goes on.
            if (!double.IsNaN(sect.HalfSectionThickness) && sect.HalfSectionThickness > 0.5)
            {
                MessageBox.Show("Section too long for dynamic profiles.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }


            innerProfile = DxfParameters.Profile;
            if (innerProfile == null)
            {
                MessageBox.Show("Clearance profile not set or invalid.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                track = null;
                trackInfo = null;
                return false;
            }

            track = sect.MainTrack;
            trackInfo = sect.MainTrackInfo;

            if (track != null && trackInfo != null)
                return true;

            // The caption names the scan and station, so the user sees which section needs a
            // track.
            var message = _txtNoTrackInLegcyData;
            var caption = sect.ScanBaseName + @" " + sect.StationStr;
            if (MessageBox.Show(message, caption, MessageBoxButtons.OKCancel, MessageBoxIcon.Information) !=
                DialogResult.OK)
            {
                return false;
            }

            var openFileDialog = new OpenFileDialog
            {
                Filter = "GEDO Track Geometry|*.track",
                CheckFileExists = true,
                Multiselect = false,
                RestoreDirectory = true
            };

            if (openFileDialog.ShowDialog(Form.ActiveForm) != DialogResult.OK)
            {
                return false;
            }

            try
            {
                using (var stream = File.OpenRead(openFileDialog.FileName))
                {
                    track = BSplineTrack.FromStream(stream);
                    // The section's Station is read as a global station; outside the file's range
                    // the result is false and the range message below is shown.
                    var isSuccess = track.TryEvaluateAtGlobalStation(new Station(sect.Station), out trackInfo);

                    if (isSuccess)
                    {
                        // Update Track and TrackInfo so that future previews don't show the dialog again.
                        sect.TrackSet[0].Track = track;
                        sect.TrackSet[0].TrackInfo = trackInfo;
                    }
                    else
                    {
                        var distanceUnit = parentAnalysis.UnitManager.BigDistanceUnit;
                        MessageBox.Show($"Chainage {distanceUnit.GetValueAsString(sect.Station, 3, true)} is invalid for track from {distanceUnit.GetValueAsString(track.BeginStation.Value, 3, true)} to {distanceUnit.GetValueAsString(track.EndStation.Value, 3, true)}.", openFileDialog.FileName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                    // On false, the out track still holds the loaded file, so callers must check
                    // the result before using it.
                    return isSuccess;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, ex.GetType().Name, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Mirrors the stored dynamic clearance in the Throw group. The name box and clear button
        /// follow DynamicClearanceName, while the throw boxes follow DynamicClearanceExtension
        /// separately. After a wagon or custom-solution load, the name therefore shows while the
        /// throw stays hidden until computed. Values use the small unit with four decimals. Only
        /// indices 0 to 2 are shown; Bottom, at index 3, is kept but not displayed.
        /// </summary>
        private void UpdateDynamicClearanceUi()
        {
            AnalysisParameterDxf pars = DxfParameters;

            var dynNameVisible = !String.IsNullOrEmpty(pars.DynamicClearanceName);
            var throwVisible = pars.DynamicClearanceExtension != null;

            textBoxDynamicClearanceName.Visible = dynNameVisible;
            buttonClearDynamicThrow.Visible = dynNameVisible;

            textBoxThrowLeft.Visible = throwVisible;
            textBoxThrowRight.Visible = throwVisible;
            textBoxThrowUp.Visible = throwVisible;

            labelThrowLeft.Visible = throwVisible;
            labelThrowRight.Visible = throwVisible;
            labelThrowUp.Visible = throwVisible;
            labelThrowLeftUnit.Visible = throwVisible;
            labelThrowRightUnit.Visible = throwVisible;
            labelThrowUpUnit.Visible = throwVisible;

            textBoxDynamicClearanceName.Text = dynNameVisible ? pars.DynamicClearanceName : String.Empty;

            DistanceUnit dispUnits = parentAnalysis.UnitManager.SmallDistanceUnit;
            labelThrowLeftUnit.Text = dispUnits.Extension;
            labelThrowRightUnit.Text = dispUnits.Extension;
            labelThrowUpUnit.Text = dispUnits.Extension;

            if (throwVisible)
            {
                textBoxThrowLeft.Text = dispUnits.GetValueAsString(pars.DynamicClearanceExtension[0], 4);
                textBoxThrowRight.Text = dispUnits.GetValueAsString(pars.DynamicClearanceExtension[1], 4);
                textBoxThrowUp.Text = dispUnits.GetValueAsString(pars.DynamicClearanceExtension[2], 4);
            }
            else
            {
                textBoxThrowLeft.Text = String.Empty;
                textBoxThrowRight.Text = String.Empty;
                textBoxThrowUp.Text = String.Empty;
            }
        }

        /// <summary>
        /// Resets file, name and throw together, which empties and hides the Throw group's fields;
        /// DynamicClearanceType keeps its last value.
        /// </summary>
        private void buttonClearDynamicThrow_Click(object sender, EventArgs e)
        {
            DxfParameters.DynamicClearanceFilename = null;
            DxfParameters.DynamicClearanceName = null;
            DxfParameters.DynamicClearanceExtension = null;
            UpdateDynamicClearanceUi();
        }
    }
}
