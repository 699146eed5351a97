/*
 * Edits the shared analysis parameters object in place and reports the user's decision through
 * myEvent. Show must be called first: it binds the parent panels and the parameter object,
 * translates the texts, fills every control from the parameters and builds the rail figure
 * preview. While the panel is open, colour picks, the points-per-section box and the rail figure
 * choice write into commonParameters immediately. Ok then validates and stores the distances and
 * layer names, the coordinate system and the registry chainage flag, and raises "Ok". Both Ok and
 * Cancel clear the parent's close guard before raising the event.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using ZalvaVia;
using SiGraphic;

namespace ValraVan
{
    public partial class PanelModifyCommonParameters : UserControl
    {
        /// <summary>
        /// Raised by the Ok and Cancel buttons with the text "Ok" or "Cancel"; the owner uses it to
        /// learn that the panel is finished.
        /// </summary>
        public delegate void PanelModifyCommonEventHandler(string msg);
        public event PanelModifyCommonEventHandler myEvent;

        /// <summary>
        /// Set in Show from parentAnalysis.Parent and used for language data, error boxes and the
        /// application folder.
        /// </summary>
        private Form1 parentForm1;
        private AnalysisDataPanel parentAnalysis;
        private AnalysisParameterCommon commonParameters;
        /// <summary>
        /// Captured from parentAnalysis.CurrentProfileState in Show; this class only stores it and
        /// exposes it through ProfileState.
        /// </summary>
        private AnalysisDataPanel.ProfileState profileState;

        public AnalysisDataPanel.ProfileState ProfileState
        {
            get { return profileState; }
            set { profileState = value; }
        }

        /// <summary>
        /// These English texts are fallbacks that UpdateLanguage overwrites through the
        /// translator's ref overload, so they must stay writable fields.
        /// </summary>
        private String txtOk = "Ok";
        private String txtCancel = "Cancel";

        private String txtSelectFolderContainingRailFigures = "Select folder containing rail figures";
        private String txtNone = "None";
        private String txtLayerNameNotEmpty = "Layername may not be empty";
        private String txtLayerInUse = "Layer is in use";
        private String txtLayernameMayNotContain = "Layername may not contain any of";
        private String txtRailFigure = "Rail figure";
        private String txtNotFound = "not found";
        private String txtLayernameAlreadyExists = "Layername already exists";

        /// <summary>
        /// Folder that the rail figure combo lists; an empty value makes SetComboRailFigures fall
        /// back to the application's RailFigures folder.
        /// </summary>
        private String folderRailFigures = "";

        public PanelModifyCommonParameters()
        {
            InitializeComponent();
        }

        public AnalysisParameterCommon CommonParameters
        {
            get { return commonParameters; }
            set { commonParameters = value; }
        }

        /// <summary>
        /// Must run before the user can interact: every event handler dereferences parentAnalysis,
        /// parentForm1 or commonParameters, which are only assigned here.
        /// </summary>
        public void Show(AnalysisDataPanel par, AnalysisParameterCommon pars)
        {
            parentAnalysis = par;
            parentForm1 = par.Parent;
            commonParameters = pars;
            profileState = parentAnalysis.CurrentProfileState;

            // Translation runs before any text is filled in, because later steps use the
            // translated txtNone, txtOk, txtCancel and error texts.
            UpdateLanguage();

            this.Show();

            // Installs a close guard on the main form with the translated reason; only
            // buttonOk_Click and buttonCancel_Click reset its state to false.
            parentAnalysis.Parent.AvoidClosing = new Form1.CloseHandling(true, parentAnalysis.txtPleaseCloseParameterWindow);


            // Basisgrössen
            textBoxNormGauge.Text = parentAnalysis.UnitManager.BigDistanceUnit.GetValueAsString(commonParameters.NormGauge, 3);
            // Each distance is shown in the current big distance unit with 3 decimals, and its
            // unit label is taken from the same unit so that value and label agree.
            labelNormGaugeDim.Text = parentAnalysis.UnitManager.BigDistanceUnit.Extension;
            textBoxCantBase.Text = parentAnalysis.UnitManager.BigDistanceUnit.GetValueAsString(commonParameters.CantBase, 3);
            labelCantBaseDim.Text = parentAnalysis.UnitManager.BigDistanceUnit.Extension;

            // Farben
            panelDeactivatedPoints.BackColor = commonParameters.ColorDeactivated;
            panelGraphicBackground.BackColor = commonParameters.ColorBackground;

            // Punkte pro Teilstück
            textBoxMaxPointsPerSection.Text = commonParameters.MaxPointsPerSection.ToString();

            // Scanner-Daten
            textBoxScannerDq.Text = parentAnalysis.UnitManager.BigDistanceUnit.GetValueAsString(commonParameters.ScannerDq, 3);
            labelScannerDqDim.Text = parentAnalysis.UnitManager.BigDistanceUnit.Extension;
            textBoxScannerDh.Text = parentAnalysis.UnitManager.BigDistanceUnit.GetValueAsString(commonParameters.ScannerDh, 3);
            labelScannerDhDim.Text = parentAnalysis.UnitManager.BigDistanceUnit.Extension;

            // Layer anzeigen
            textBoxLayer0.Text = commonParameters.Layer0.UserName;
            textBoxPoints.Text = commonParameters.LayerPoints.UserName;
            textBoxPolylineStraight.Text = commonParameters.LayerPolylineStraight.UserName;
            textBoxPolylineStraightVerteces.Text = commonParameters.LayerPolylineStraightVerteces.UserName;
            textBoxAreaOfInterest.Text = commonParameters.LayerAreaOfInterest.UserName;
            textBoxRailFigures.Text = commonParameters.LayerRailFigures.UserName;
            textBoxClearance.Text = commonParameters.LayerClearance.UserName;
            textBoxDimensions.Text = commonParameters.LayerDimensions.UserName;
            textBoxCollision.Text = commonParameters.LayerCollision.UserName;
            textBoxUser1.Text = commonParameters.LayerUser1.UserName;
            textBoxUser2.Text = commonParameters.LayerUser2.UserName;
            textBoxUser3.Text = commonParameters.LayerUser3.UserName;
            textBoxUser4.Text = commonParameters.LayerUser4.UserName;
            textBoxUser5.Text = commonParameters.LayerUser5.UserName;

            // The clearance layer is marked as locked every time the panel opens, whatever its
            // previous state was.
            commonParameters.LayerClearance.IsLocked = true;

            // Layerfarben anzeigen
            this.panelLayer0Color.BackColor = ((LayerListItem)commonParameters.Layer0).Color;
            this.panelPointsColor.BackColor = ((LayerListItem)commonParameters.LayerPoints).Color;
            this.panelPolylineStraightColor.BackColor = ((LayerListItem)commonParameters.LayerPolylineStraight).Color;
            this.panelPolylineStraightVertecesColor.BackColor = ((LayerListItem)commonParameters.LayerPolylineStraightVerteces).Color;
            this.panelAreaOfInterestColor.BackColor = ((LayerListItem)commonParameters.LayerAreaOfInterest).Color;
            this.panelRailFiguresColor.BackColor = ((LayerListItem)commonParameters.LayerRailFigures).Color;
            this.panelClearanceColor.BackColor = ((LayerListItem)commonParameters.LayerClearance).Color;
            this.panelDimensionsColor.BackColor = ((LayerListItem)commonParameters.LayerDimensions).Color;
            this.panelCollisionColor.BackColor = ((LayerListItem)commonParameters.LayerCollision).Color;
            this.panelUser1Color.BackColor = ((LayerListItem)commonParameters.LayerUser1).Color;
            this.panelUser2Color.BackColor = ((LayerListItem)commonParameters.LayerUser2).Color;
            this.panelUser3Color.BackColor = ((LayerListItem)commonParameters.LayerUser3).Color;
            this.panelUser4Color.BackColor = ((LayerListItem)commonParameters.LayerUser4).Color;
            this.panelUser5Color.BackColor = ((LayerListItem)commonParameters.LayerUser5).Color;

            // Anzeige benutzerdefinierte Layer, falls Name
            if (textBoxUser1.Text.Length > 0) { panelUser1Color.Visible = true; } else { panelUser1Color.Visible = false; }
            if (textBoxUser2.Text.Length > 0) { panelUser2Color.Visible = true; } else { panelUser2Color.Visible = false; }
            if (textBoxUser3.Text.Length > 0) { panelUser3Color.Visible = true; } else { panelUser3Color.Visible = false; }
            if (textBoxUser4.Text.Length > 0) { panelUser4Color.Visible = true; } else { panelUser4Color.Visible = false; }
            if (textBoxUser5.Text.Length > 0) { panelUser5Color.Visible = true; } else { panelUser5Color.Visible = false; }

            // gewähltes Koordinatensystem anzeigen
            if (CommonParameters.CoordSystem == 1)
            {
                this.radioButtonGlobalSystem.Checked = false;
                this.radioButtonRailSystem.Checked = true;
            }
            else
            {
                this.radioButtonGlobalSystem.Checked = true;
                this.radioButtonRailSystem.Checked = false;
            }

            // gewählte Chainage Format (nur wenn in Meter gemessen wird)
            if (parentAnalysis.UnitManager.BigDistanceUnit.Extension == "m")
            {
                this.groupBoxChainageDxfExport.Enabled = true;
                this.radioButtonChainageNormal.Enabled = true;
                this.radioButtonChainageDBStandard.Enabled = true;
             
                // A stored value greater than 0 under Analysis/DxfExportDBStandard selects DB
                // Standard; a missing value reads as 0 and gives Normal.
                if (parentAnalysis.Parent.Registry.ReadKeyDWord("Analysis","DxfExportDBStandard",0) > 0)
                {
                    this.radioButtonChainageNormal.Checked = false;
                    this.radioButtonChainageDBStandard.Checked = true;        
                }
                else
                {
                    this.radioButtonChainageNormal.Checked = true;
                    this.radioButtonChainageDBStandard.Checked = false;
                }
            }
            else
            {
                this.radioButtonChainageNormal.Checked = true;
                this.radioButtonChainageDBStandard.Checked = false;
                this.groupBoxChainageDxfExport.Enabled = false;
                this.radioButtonChainageNormal.Enabled = false;
                this.radioButtonChainageDBStandard.Enabled = false;
            }


            // Gleisbildanzeige
            if (commonParameters.RailFigure == null) { commonParameters.RailFigure = ""; }
            if (commonParameters.RailFigure.Length > 0)
            {
                // A stored figure whose file is gone resets the folder to the default and shows an
                // error; SetComboRailFigures then finds no matching entry, selects None and so
                // clears RailFigure.
                if (!File.Exists(commonParameters.RailFigure))
                {
                    folderRailFigures = "";
                    parentForm1.MessageBoxError(txtRailFigure + " " + commonParameters.RailFigure + " " + txtNotFound + "!");
                }
                else
                {
                    // An existing figure makes its own directory the listed folder, so the combo
                    // can find and preselect it.
                    folderRailFigures = Path.GetDirectoryName(commonParameters.RailFigure);
                }
            }
            // The preview is a small display only, so tooltips, axes and the command line are
            // turned off before Init.
            userGraphics1.Visible = true;
            userGraphics1.ToolTipEnabled = false;
            userGraphics1.AxisSettings.xAxisEnabled = false;
            userGraphics1.AxisSettings.yAxisEnabled = false;
            userGraphics1.CommandLineEnabled = false;
            userGraphics1.Init(null);

            // Must come after the preview is initialised, because filling the combo fires
            // SelectedIndexChanged, which draws into userGraphics1.
            SetComboRailFigures();

            buttonOk.Text = txtOk;
            buttonCancel.Text = txtCancel;
        }

        /// <summary>
        /// Hides the preview control first and then the panel itself.
        /// </summary>
        public void Hide()
        {
            userGraphics1.Hide();
            base.Hide();
        }

        /// <summary>
        /// Only clears the close guard and raises "Cancel"; values already written by the colour
        /// dialogs, the points box or the rail figure combo stay in commonParameters.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            parentAnalysis.Parent.AvoidClosing.state = false;
            myEvent.Invoke("Cancel");
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            // Values are checked before layer names, and each check returns on the first failure
            // with the offending box focused, leaving the panel open and the close guard set.
            if (!CheckAllValues()) { return; }

            if (!CheckAllLayers()) { return; }

            // Koordinatensystem
            if (radioButtonRailSystem.Checked)
            {
                // Stored as 1 for the rail system and 0 for the global system, which matches how
                // Show reads the value back.
                commonParameters.CoordSystem = 1;
            }
            else
            {
                commonParameters.CoordSystem = 0;
            }

            // Chainage-Anzeige
            if (parentAnalysis.UnitManager.BigDistanceUnit.Extension == "m")
            {
                if (radioButtonChainageDBStandard.Checked)
                {
                    parentAnalysis.Parent.Registry.WriteKeyDWord("Analysis", "DxfExportDBStandard", 1);
                }
                else
                {
                    parentAnalysis.Parent.Registry.WriteKeyDWord("Analysis", "DxfExportDBStandard", 0);
                }
            }

            // The guard is cleared before the event is raised, so a handler that closes the form
            // is not blocked by it.
            parentAnalysis.Parent.AvoidClosing.state = false;
            myEvent.Invoke("Ok");

        }

        #region Farben

        /// <summary>
        /// Shows a colour dialog seeded with the current colour; on OK the colour goes straight
        /// into commonParameters and onto the swatch, and on any other result nothing changes.
        /// </summary>
        private void panelDeactivatedColor_MouseUp(object sender, MouseEventArgs e)
        {
            ColorDialog cd = new ColorDialog();
            cd.Color = commonParameters.ColorDeactivated;
            if (cd.ShowDialog() != DialogResult.OK) { return; }
            commonParameters.ColorDeactivated = cd.Color;
            panelDeactivatedPoints.BackColor = cd.Color;
        }

        private void panelGraphicBackground_MouseUp(object sender, MouseEventArgs e)
        {
            ColorDialog cd = new ColorDialog();
            cd.Color = commonParameters.ColorBackground;
            if (cd.ShowDialog() != DialogResult.OK) { return; }
            commonParameters.ColorBackground = cd.Color;
            panelGraphicBackground.BackColor = cd.Color;
        }

        // Layerfarbe
        private void LayerColorDialog(Panel panel, SiLayer layer)
        {
            ColorDialog cd = new ColorDialog();
            cd.Color = ((LayerListItem)layer).Color;
            if (cd.ShowDialog() != DialogResult.OK) { return; }
            ((LayerListItem)layer).Color = cd.Color;
            panel.BackColor = cd.Color;
        }

        private void panelPointsColor_MouseUp(object sender, MouseEventArgs e)
        {
            // The sender is the clicked swatch panel, so the cast to Panel holds for every handler
            // wired to a panel MouseUp.
            LayerColorDialog((Panel)sender, commonParameters.LayerPoints);
        }

        private void panelPolylineStraightColor_MouseUp(object sender, MouseEventArgs e)
        {
            LayerColorDialog((Panel)sender, commonParameters.LayerPolylineStraight);
        }

        private void panelPolylineStraightVertecesColor_MouseUp(object sender, MouseEventArgs e)
        {
            LayerColorDialog((Panel)sender, commonParameters.LayerPolylineStraightVerteces);
        }

        private void panelAreaOfInterestColor_MouseUp(object sender, MouseEventArgs e)
        {
            LayerColorDialog((Panel)sender, commonParameters.LayerAreaOfInterest);
        }

        private void panelRailFiguresColor_MouseUp(object sender, MouseEventArgs e)
        {
            LayerColorDialog((Panel)sender, commonParameters.LayerRailFigures);
        }

        private void panelClearanceColor_MouseUp(object sender, MouseEventArgs e)
        {
            LayerColorDialog((Panel)sender, commonParameters.LayerClearance);
        }

        private void panelDimensionsColor_MouseUp(object sender, MouseEventArgs e)
        {
            LayerColorDialog((Panel)sender, commonParameters.LayerDimensions);
        }

        private void panelCollisionColor_MouseUp(object sender, MouseEventArgs e)
        {
            LayerColorDialog((Panel)sender, commonParameters.LayerCollision);
        }

        private void panelUser1Color_MouseUp(object sender, MouseEventArgs e)
        {
            LayerColorDialog((Panel)sender, commonParameters.LayerUser1);
        }

        private void panelUser2Color_MouseUp(object sender, MouseEventArgs e)
        {
            LayerColorDialog((Panel)sender, commonParameters.LayerUser2);
        }

        private void panelUser3Color_MouseUp(object sender, MouseEventArgs e)
        {
            LayerColorDialog((Panel)sender, commonParameters.LayerUser3);
        }

        private void panelUser4Color_MouseUp(object sender, MouseEventArgs e)
        {
            LayerColorDialog((Panel)sender, commonParameters.LayerUser4);
        }

        private void panelUser5Color_MouseUp(object sender, MouseEventArgs e)
        {
            LayerColorDialog((Panel)sender, commonParameters.LayerUser5);
        }

        private void panelLayer0color_MouseUp(object sender, MouseEventArgs e)
        {
            LayerColorDialog((Panel)sender, commonParameters.Layer0);
        }

        #endregion

        #region Layer

        /// <summary>
        /// Reports whether any section shown in the two tree views refers to the layer name. The
        /// filtered tree is walked two levels deep and the evaluation tree three levels deep, and
        /// every node at the last level must carry a ClassSection in its Tag.
        /// </summary>
        private bool LayerIsUsed(string name)
        {
            foreach (TreeNode nDate in parentAnalysis.TreeViewFiltered.Nodes)
            {
                foreach (TreeNode nAvail in nDate.Nodes)
                {
                    // Returns at the first section that uses the name, so the remaining sections
                    // are not visited.
                    if (((ClassSection)nAvail.Tag).LayerInUse(name)) { return true; }
                }
            }
            foreach (TreeNode nDate in parentAnalysis.TreeViewEvaluation.Nodes)
            {
                foreach (TreeNode nSet in nDate.Nodes)
                {
                    foreach (TreeNode nAvail in nSet.Nodes)
                    {
                        if (((ClassSection)nAvail.Tag).LayerInUse(name)) { return true; }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Der eingegebene Layername wird geprüft
        /// </summary>
        /// <returns>true, wenn der Layername gültig ist</returns>
        private bool CheckLetters(TextBox tb, SiLayer orglayer, bool enableEmpty)
        {
            if (tb.Text.Trim() == "" && !enableEmpty)
            {
                parentAnalysis.Parent.MessageBoxError(txtLayerNameNotEmpty);
                tb.Text = orglayer.UserName;
                tb.Focus();
                return false;
            }
            // Only reachable when enableEmpty is true, because the first check has already
            // returned for required layers. The lookup uses the layer's internal Name, not the
            // user name shown in the box.
            if (tb.Text.Trim() == "" && LayerIsUsed(((LayerListItem)orglayer).Name))
            {
                parentAnalysis.Parent.MessageBoxError(txtLayerInUse);
                tb.Text = orglayer.UserName;
                tb.Focus();
                return false;
            }
            // Besides the path characters, a space is also refused, so "User layer" fails while
            // "User_layer" passes.
            char[] forbidden = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' , ' '};
            if (tb.Text.IndexOfAny(forbidden) >= 0)
            {
                parentAnalysis.Parent.MessageBoxError(txtLayernameMayNotContain + ": \" : \\ / * ? < > |");
                tb.Focus();
                tb.SelectAll();
                return false;
            }
            // The box is compared with all fourteen layer boxes as they currently read, including
            // the disabled Layer0 box, so two unsaved edits can also collide.
            if (NameExist(tb, textBoxLayer0) ||
                NameExist(tb, textBoxPoints) ||
                NameExist(tb, textBoxPolylineStraight) ||
                NameExist(tb, textBoxPolylineStraightVerteces) ||
                NameExist(tb, textBoxAreaOfInterest) ||
                NameExist(tb, textBoxRailFigures) ||
                NameExist(tb, textBoxClearance) ||
                NameExist(tb, textBoxDimensions) ||
                NameExist(tb, textBoxCollision) ||
                NameExist(tb, textBoxUser1) ||
                NameExist(tb, textBoxUser2) ||
                NameExist(tb, textBoxUser3) ||
                NameExist(tb, textBoxUser4) ||
                NameExist(tb, textBoxUser5)

                )
            {
                //double entries
                parentAnalysis.Parent.MessageBoxError(txtLayernameAlreadyExists);
                tb.Focus();
                tb.SelectAll();
                return false;
            }

            return true;
        }

        /// <summary>
        /// The same box is skipped by comparing control names. An empty text never counts as a
        /// duplicate, so several empty user layers are allowed. The comparison ignores case, so
        /// "Points" and "points" count as equal.
        /// </summary>
        private bool NameExist(TextBox tb, TextBox tbvergl)
        {
            if (tb.Name == tbvergl.Name) return false; //don't compare with itself
            if (tb.Text == "") return false; //the user adds this, it is ok for it to have no name
            if (String.Compare(tb.Text, tbvergl.Text, true) == 0) return true; //difference in capital/small is irrelevant
            return false;
        }


        /// <summary>
        /// Shows the colour swatch only while the text box holds at least one character; whitespace
        /// alone still counts as a name here.
        /// </summary>
        private void EnaDisaUserColor(object sender, Panel panel)
        {
            if (((TextBox)sender).Text.Length > 0)
            {
                panel.Visible = true;
            }
            else
            {
                panel.Visible = false;
            }
        }

        private void textBoxUser1_TextChanged(object sender, EventArgs e)
        {
            EnaDisaUserColor(sender, panelUser1Color);
        }

        private void textBoxUser2_TextChanged(object sender, EventArgs e)
        {
            EnaDisaUserColor(sender, panelUser2Color);
        }

        private void textBoxUser3_TextChanged(object sender, EventArgs e)
        {
            EnaDisaUserColor(sender, panelUser3Color);
        }

        private void textBoxUser4_TextChanged(object sender, EventArgs e)
        {
            EnaDisaUserColor(sender, panelUser4Color);
        }

        private void textBoxUser5_TextChanged(object sender, EventArgs e)
        {
            EnaDisaUserColor(sender, panelUser5Color);
        }


        #endregion

        /// <summary>
        /// A thin pass-through to parentAnalysis.CheckBigDistance, which parses the box into val
        /// using dec decimals and applies the noZero and noNeg rules; the result is returned
        /// unchanged.
        /// </summary>
        private bool CheckDouble(object sender, ref double val, int dec, bool noZero, bool noNeg)
        {
            if (!parentAnalysis.CheckBigDistance(sender, ref val, dec, noZero, noNeg)) { return false; }
            return true;
        }



        /// <summary>
        /// All lookups come from the DataSet/CommonParameters node of the language document.
        /// Controls get their captions directly, and the ref overload replaces the fallback message
        /// strings used later by Show and the checks.
        /// </summary>
        private void UpdateLanguage()
        {
            SiReferences.Translater translater = new SiReferences.Translater(parentForm1.LanguageDoc.SelectSingleNode("DataSet/CommonParameters"));

            translater.Translate(labelTitle, "labelAnalysisCommonParameters");
            translater.Translate(labelProjectBasedParameters, "labelProjectBasedParameters");
            //layer
            translater.Translate(groupBoxLayer, "groupBoxLayers");
            translater.Translate(labelLayer0, "labelLayer0", ":");
            translater.Translate(labelPoints, "labelPoints", ":");
            translater.Translate(labelPolylineStraight, "labelPolylineStraight", ":");
            translater.Translate(labelPolylineStraightVerteces, "labelPolylineStraightVerteces", ":");
            translater.Translate(labelAreaOfInterest, "labelAreaOfInterest", ":");
            translater.Translate(labelRailFigures, "labelRailFigures", ":");
            translater.Translate(labelClearance, "labelClearance", ":");
            translater.Translate(labelDimensions, "labelDimensions", ":");
            translater.Translate(labelCollision, "labelCollision", ":");
            translater.Translate(labelUser1, "labelUser1", ":");
            translater.Translate(labelUser2, "labelUser2", ":");
            translater.Translate(labelUser3, "labelUser3", ":");
            translater.Translate(labelUser4, "labelUser4", ":");
            translater.Translate(labelUser5, "labelUser5", ":");
            //basevalue
            translater.Translate(groupBoxBaseValues, "groupBoxBaseValues");
            translater.Translate(labelNormGauge, "labelNormGauge", ":");
            translater.Translate(labelCantBase, "labelCantBase", ":");
            //colors
            translater.Translate(groupBoxColors, "groupBoxColors");
            translater.Translate(labelGraphicBackground, "labelGraphicsBackground", ":");
            translater.Translate(labelDeactivatedPoints, "labelDeactivatedPoints", ":");
            translater.Translate(labelMaxPointsPerSection, "labelMaxPointsPerSection", ":");
            // coordinatesystem
            translater.Translate(groupBoxCoordinateSystem, "groupBoxCoordinateSystem");
            translater.Translate(radioButtonGlobalSystem, "radioButtonGlobalSystem");
            translater.Translate(radioButtonRailSystem, "radioButtonRailSystem");
            // chainage format dxf export
            translater.Translate(groupBoxChainageDxfExport, "groupBoxChainageDxfExport");
            translater.Translate(radioButtonChainageNormal, "radioButtonChainageNormal");
            translater.Translate(radioButtonChainageDBStandard, "radioButtonChainageDBStandard");

            translater.Translate(labelComboRailFigures, "labelComboRailFigures");




            translater.Translate(ref txtOk, "txtOk");
            translater.Translate(ref txtCancel, "txtCancel");
            translater.Translate(ref txtSelectFolderContainingRailFigures, "txtSelectFolderContainingRailFigures");
            translater.Translate(ref txtNone, "txtNone");
            translater.Translate(ref txtLayerNameNotEmpty, "txtLayerNameNotEmpty");
            translater.Translate(ref txtLayerInUse, "txtLayerInUse");
            translater.Translate(ref txtLayernameMayNotContain, "txtLayernameMayNotContain");
            translater.Translate(ref txtRailFigure, "txtRailFigure");
            translater.Translate(ref txtNotFound, "txtNotFound");
            translater.Translate(ref txtLayernameAlreadyExists, "txtLayernameAlreadyExists");
            translater.Translate(this.labelScannerDq, "labelScannerDq");
            translater.Translate(this.labelScannerDh, "labelScannerDh");
        }

        /// <summary>
        /// Runs on every keystroke. Text that doesn't parse (such as an empty box, which makes
        /// Convert.ToInt32 throw) or a value below 1 only refocuses the box and keeps the stored
        /// value. A valid value is stored at once: typing "12" stores 1 and then 12.
        /// </summary>
        private void textBoxMaxPointsPerSection_TextChanged(object sender, EventArgs e)
        {
            int px;
            try
            {
                px = Convert.ToInt32(textBoxMaxPointsPerSection.Text);
            }
            catch (Exception)
            {
                textBoxMaxPointsPerSection.Focus();
                return;
            }

            if (px < 1)
            {
                textBoxMaxPointsPerSection.Focus();
                return;
            }

            this.commonParameters.MaxPointsPerSection = px;
        }

        /// <summary>
        /// val is reused for all four distances and is overwritten by each CheckDouble call. Each
        /// value is stored as soon as it passes, so a failure on a later box leaves the earlier
        /// values already changed.
        /// </summary>
        private bool CheckAllValues()
        {
            double val = 0;

            int dec = 3;
            // Normgauge
            if (!CheckDouble(textBoxNormGauge, ref val, dec, true, true)) { return false; }
            commonParameters.NormGauge = val;
            // CantBase
            if (!CheckDouble(textBoxCantBase, ref val, dec, true, true)) { return false; }
            commonParameters.CantBase = val;

            // ScannerDq
            if (!CheckDouble(textBoxScannerDq, ref val, dec, true, false)) { return false; }
            commonParameters.ScannerDq = val;

            // ScannerDh
            if (!CheckDouble(textBoxScannerDh, ref val, dec, true, false)) { return false; }
            commonParameters.ScannerDh = val;

            // Punkte pro Teilstück
            try
            {
                if (Convert.ToInt32(textBoxMaxPointsPerSection.Text) <= 0)
                {
                    textBoxMaxPointsPerSection.Focus();
                    textBoxMaxPointsPerSection.SelectAll();
                    return false;
                }
            }
            catch (Exception)
            {
                textBoxMaxPointsPerSection.Focus();
                textBoxMaxPointsPerSection.SelectAll();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Layer0 is not checked because its box is disabled. The eight fixed layers must have
        /// names, while the five user layers may be empty. Each name is written to its layer right
        /// after it passes, so a failure part way through keeps the names already written.
        /// </summary>
        private bool CheckAllLayers()
        {
            // Die Layernamen prüfen und übernehmen
            if (!CheckLetters(textBoxPoints, commonParameters.LayerPoints, false)) { return false; }
            commonParameters.LayerPoints.UserName = textBoxPoints.Text;

            if (!CheckLetters(textBoxPolylineStraight, commonParameters.LayerPolylineStraight, false)) { return false; }
            commonParameters.LayerPolylineStraight.UserName = textBoxPolylineStraight.Text;

            if (!CheckLetters(textBoxPolylineStraightVerteces, commonParameters.LayerPolylineStraightVerteces, false)) { return false; }
            commonParameters.LayerPolylineStraightVerteces.UserName = textBoxPolylineStraightVerteces.Text;

            if (!CheckLetters(textBoxAreaOfInterest, commonParameters.LayerAreaOfInterest, false)) { return false; }
            commonParameters.LayerAreaOfInterest.UserName = textBoxAreaOfInterest.Text;


            if (!CheckLetters(textBoxRailFigures, commonParameters.LayerRailFigures, false)) { return false; }
            commonParameters.LayerRailFigures.UserName = textBoxRailFigures.Text;

            if (!CheckLetters(textBoxClearance, commonParameters.LayerClearance, false)) { return false; }
            commonParameters.LayerClearance.UserName = textBoxClearance.Text;

            if (!CheckLetters(textBoxDimensions, commonParameters.LayerDimensions, false)) { return false; }
            commonParameters.LayerDimensions.UserName = textBoxDimensions.Text;

            if (!CheckLetters(textBoxCollision, commonParameters.LayerCollision, false)) { return false; }
            commonParameters.LayerCollision.UserName = textBoxCollision.Text;

            if (!CheckLetters(textBoxUser1, commonParameters.LayerUser1, true)) { return false; }
            commonParameters.LayerUser1.UserName = textBoxUser1.Text;
            // Re-syncs the swatch with the stored name, since CheckLetters may have put the old
            // name back into the box.
            EnaDisaUserColor(textBoxUser1, panelUser1Color); //enable/disable color if user left the box empty

            if (!CheckLetters(textBoxUser2, commonParameters.LayerUser2, true)) { return false; }
            commonParameters.LayerUser2.UserName = textBoxUser2.Text;
            //required to enable/disable color if user left the box empty
            EnaDisaUserColor(textBoxUser2, panelUser2Color);

            if (!CheckLetters(textBoxUser3, commonParameters.LayerUser3, true)) { return false; }
            commonParameters.LayerUser3.UserName = textBoxUser3.Text;
            //required to enable/disable color if user left the box empty
            EnaDisaUserColor(textBoxUser3, panelUser3Color);

            if (!CheckLetters(textBoxUser4, commonParameters.LayerUser4, true)) { return false; }
            commonParameters.LayerUser4.UserName = textBoxUser4.Text;
            //required to enable/disable color if user left the box empty
            EnaDisaUserColor(textBoxUser4, panelUser4Color);

            if (!CheckLetters(textBoxUser5, commonParameters.LayerUser5, true)) { return false; }
            commonParameters.LayerUser5.UserName = textBoxUser5.Text;
            //required to enable/disable color if user left the box empty
            EnaDisaUserColor(textBoxUser5, panelUser5Color);

            return true;
        }

        /// <summary>
        /// Clears the preview and refills the combo with the file names of all *.dxf files in
        /// folderRailFigures, followed by a final None entry. Setting SelectedIndex fires
        /// comboBoxRailFigures_SelectedIndexChanged, which loads the preview and writes RailFigure.
        /// </summary>
        private void SetComboRailFigures()
        {
            try
            {
                userGraphics1.GeoDatabase.Clear();
                userGraphics1.RegenerateGraphic();
                comboBoxRailFigures.Items.Clear();

                // An empty folder is replaced by the RailFigures folder under the application
                // folder and is kept, so later calls and the folder dialog start there.
                if (folderRailFigures.Length == 0)
                {
                    folderRailFigures = Path.Combine(parentForm1.FolderApplication, "RailFigures");
                }

                // A missing folder leaves the combo completely empty, with no None entry, and
                // RailFigure is not touched.
                if (!Directory.Exists(folderRailFigures))
                {
                    return;
                }

                string[] files = Directory.GetFiles(folderRailFigures, "*.dxf");

                int current = -1;
                for (int i = 0; i < files.Length; i++)
                {
                    comboBoxRailFigures.Items.Add(Path.GetFileName(files[i]));
                    // The full file path is compared with the stored figure, ignoring case, so a
                    // figure from another folder never matches.
                    if (String.Compare(files[i], commonParameters.RailFigure, true) == 0)
                    {
                        current = i;
                    }
                }
                comboBoxRailFigures.Items.Add(txtNone);

                // Example: files a.dxf and b.dxf with RailFigure pointing to b.dxf give items
                // [a.dxf, b.dxf, None] and select index 1; without a match, index 2 (None) is
                // selected.
                if (current >= 0)
                {
                    comboBoxRailFigures.SelectedIndex = current;
                }
                else
                {
                    comboBoxRailFigures.SelectedIndex = comboBoxRailFigures.Items.Count - 1;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the file system or the graphics control is shown with the
                // method tag, and the combo is left as far as it was filled.
                parentForm1.MessageBoxError(ex.Message + "(SetComboboxRailFigures)");
            }
        }

        /// <summary>
        /// The last item is always None, so only indices from 0 to Count-2 name a file. Any other
        /// selection leaves the preview empty and stores an empty RailFigure. Example: with three
        /// items, index 1 loads the second file and index 2 clears the figure.
        /// </summary>
        private void comboBoxRailFigures_SelectedIndexChanged(object sender, EventArgs e)
        {
            // zu zeichnende Datei ermitteln und Geometrie in der Grafik im Designer anzeigen
            string filename = "";
            userGraphics1.GeoDatabase.Clear();
            int index = comboBoxRailFigures.SelectedIndex;
            if (((index >= 0)) && (index < comboBoxRailFigures.Items.Count - 1))
            {
                // The path is rebuilt from the current folder plus the listed file name, so it
                // matches the form that SetComboRailFigures compares against.
                filename = Path.Combine(folderRailFigures, (string)comboBoxRailFigures.Items[index]);
                // The figure is read into the rail figures layer taken from
                // parentAnalysis.Parameters.Common, not from the commonParameters field, and
                // ZoomExtend then fits it into the small preview.
                SiGeoObjectList tmpListRailFigure = ValraVan.Core.RailFigureDxfReader.ReadObjListRailFigure(
                     filename, parentAnalysis.Parameters.Common.LayerRailFigures);
                userGraphics1.GeoDatabase.AddRange(tmpListRailFigure);
                userGraphics1.ZoomExtend();
            }
            userGraphics1.RegenerateGraphic();
            // Runs for every selection change, including the one made while filling the combo, so
            // opening the panel can already change RailFigure.
            commonParameters.RailFigure = filename;
        }

        private void buttonSelectRailFigureFolder_Click(object sender, EventArgs e)
        {
            try
            {
                // wählbares Gleisbild-Verzeichnis prüfen
                if (!Directory.Exists(folderRailFigures))
                {
                    folderRailFigures = "";
                }

                // Dialog anzeigen
                string textTreeView = txtSelectFolderContainingRailFigures;
                string folder = SiReferences.SiFile.SelectFolder(folderRailFigures, textTreeView);

                // Liste aktualisieren
                if (folder.Length > 0)
                {
                    folderRailFigures = folder;
                    SetComboRailFigures();
                }
            }
            catch (Exception ex)
            {
                parentForm1.MessageBoxError(ex.Message);
            }
        }

    }
}
