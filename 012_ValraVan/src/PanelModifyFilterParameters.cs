/*
 * Lets the user edit one AnalysisParameterFilter that belongs to a tree node, showing distances in
 * the user's big-distance unit and angles in degrees. Show wires in the parent panel, node and
 * parameter set, translates captions, sets the main form's close guard and fills every box. Name
 * and description are copied back when their boxes lose focus. Ok, Cancel and hiding through
 * Visible report to the owner through myEvent with a verb, the node and the parameter set. Save to
 * template validates every value and writes the set into the parent's filter list and its XML
 * file.
 */
using System;
using System.ComponentModel;
using Microsoft.VisualBasic;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Resources;
using SiReferences;
using ValraVan;
namespace ValraVan
{
    public partial class PanelModifyFilterParameters: UserControl
    {
        /// <summary>
        /// Prefix for the source node label; UpdateLanguage may replace it with a translation,
        /// which is why Show translates before it builds that label.
        /// </summary>
        private string txtNode = "Node";
        private AnalysisDataPanel parentAnalysis;
        private TreeNode node;
        /// <summary>
        /// CheckAllValues writes values into this object one at a time as each passes its check, so
        /// a failure halfway leaves the earlier fields already updated.
        /// </summary>
        private AnalysisParameterFilter filterParameters;
        
        public AnalysisParameterFilter FilterParameters {
            get { return filterParameters; }
            set { filterParameters = value; }
        }

        public TreeNode Node {
            get { return node; }
            set { node = value; }
        }

        public PanelModifyFilterParameters()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Use this overload rather than the plain Show, because every other method reads
        /// parentAnalysis and would throw a NullReferenceException before it is set. It installs a
        /// CloseHandling whose state is true, and only Ok and Cancel set that state back to false.
        /// </summary>
        public void Show(AnalysisDataPanel par, TreeNode nod, AnalysisParameterFilter pars)
        {
            parentAnalysis = par;
            node = nod;
            filterParameters = pars;
            UpdateLanguage();
            Show();
            parentAnalysis.Parent.AvoidClosing = new Form1.CloseHandling(true, parentAnalysis.txtPleaseCloseParameterWindow);
            textBoxName.Text = filterParameters.Name;
            labelSourceNode.Text = txtNode + ' ' + node.Text;
            textBoxDescription.Text = filterParameters.Description;
            // Stored distances are metric and are converted to the big-distance unit for display.
            // The decimal count passed here matches the one CheckAllValues uses when reading the
            // value back.
            textBoxDiluteGridSize.Text = parentAnalysis.UnitManager.BigDistanceUnit.GetValueAsString(filterParameters.DiluteGridSize, 4);
            textBoxDiluteMaxDist.Text = parentAnalysis.UnitManager.BigDistanceUnit.GetValueAsString(filterParameters.DiluteMaxDist, 1);
            // The angle is stored in radians and shown in degrees with three decimals. Commas are
            // turned into dots so the text reads the same under a decimal-comma culture.
            textBoxAngleRange.Text = SiAngle.DegFromRad(filterParameters.AngleRange).decPlaces(3).Replace(",", ".");
            textBoxMaxDistFirst.Text = parentAnalysis.UnitManager.BigDistanceUnit.GetValueAsString(filterParameters.MaxDistFirst, 3);
            textBoxMaxDistStraight.Text = parentAnalysis.UnitManager.BigDistanceUnit.GetValueAsString(filterParameters.MaxDistStraight, 4);
            textBoxScannerDq.Text = parentAnalysis.UnitManager.BigDistanceUnit.GetValueAsString(filterParameters.ScannerDq, 3);
            textBoxScannerDh.Text = parentAnalysis.UnitManager.BigDistanceUnit.GetValueAsString(filterParameters.ScannerDh, 3);

            labelDiluteGridSizeDim.Text = parentAnalysis.UnitManager.BigDistanceUnit.Extension;
            labelDiluteMaxDistdim.Text = parentAnalysis.UnitManager.BigDistanceUnit.Extension;
            labelDiluteMaxDistdim.Text = parentAnalysis.UnitManager.BigDistanceUnit.Extension;
            labelMaxDistFirstDim.Text = parentAnalysis.UnitManager.BigDistanceUnit.Extension;
            labelMaxDistStraighDim.Text = parentAnalysis.UnitManager.BigDistanceUnit.Extension;
            labelScannerDqDim.Text = parentAnalysis.UnitManager.BigDistanceUnit.Extension;
            labelScannerDhDim.Text = parentAnalysis.UnitManager.BigDistanceUnit.Extension;

        }

        /// <summary>
        /// Raised with "Close", "Save" or "Cancel". It is invoked without a null check, so the
        /// owner must subscribe before the panel is hidden or a button is pressed.
        /// </summary>
        public event PanelModifyFilterEventHandler myEvent;

        /// <summary>
        /// Hides Control.Visible so that going from shown to hidden through this property raises a
        /// Close event. The button handlers set base.Visible directly so they send only their own
        /// Save or Cancel event. Code that reaches the property through a Control reference
        /// bypasses this one.
        /// </summary>
        public new Boolean Visible
        {
            get { return base.Visible; }
            set
            {
                if (base.Visible == true && value == false)
                {
                    myEvent("Close", node, filterParameters);
                }
                base.Visible = value;
            }
        }

        /// <summary>
        /// Copied unchecked; Save to template uses this name to find an existing entry.
        /// </summary>
        private void textBoxName_Leave(object sender, EventArgs e)
        {
            filterParameters.Name=textBoxName.Text;
        }

        private void textBoxDescription_Leave(object sender, EventArgs e)
        {
            filterParameters.Description=textBoxDescription.Text;
        }

        /// <summary>
        /// Reads the box text in the big-distance unit, converts it to metric and passes it through
        /// decPlaces(dec). On a parse error, a zero when noZero is set, or a negative when noNeg is
        /// set, it focuses and selects the box and returns false. A parse error leaves val as it
        /// was.
        /// </summary>
        private bool CheckDouble(object sender, ref double val, int dec, bool noZero, bool noNeg)
        {
            TextBox tb = (TextBox)sender;
            try
            {
                val = parentAnalysis.UnitManager.BigDistanceUnit.GetMetricValue(tb.Text).decPlaces(dec).ToDouble();
            }
            catch (System.Exception)
            {
                tb.Focus();
                tb.SelectAll();
                return false;
            }
            if (noZero && val == 0)
            {
                tb.Focus();
                tb.SelectAll();
                return false;
            }
            if (noNeg && val < 0)
            {
                tb.Focus();
                tb.SelectAll();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Angles go through the parent's check instead of the distance unit, so the value stays in
        /// degrees and the caller converts it to radians.
        /// </summary>
        private bool CheckAngle(object sender, ref double val, int dec, bool noZero, bool noNeg)
        {
            return parentAnalysis.CheckAngle(sender, ref val, dec, noZero, noNeg);
        }

        /// <summary>
        /// Validates first, so only checked values reach the file. If the name already exists and
        /// the user agrees, every entry whose name matches ignoring case is replaced by this same
        /// object; otherwise the object is appended. Either way the whole list is rewritten to
        /// FileParameters, and declining writes nothing.
        /// </summary>
        private void buttonSaveToTemplate_Click(object sender, EventArgs e)
        {
            if (!this.CheckAllValues()) return;
            if (parentAnalysis.Parameters.FilterList.GetByName(filterParameters.Name) != null)
            {
                if (MessageBox.Show("Parameterlist already exists with other values, override?","Question",MessageBoxButtons.YesNo)==DialogResult.Yes)
                {
                    for (int n = 0; n < parentAnalysis.Parameters.FilterList.Count; n++)
                    {
                        if (String.Compare(parentAnalysis.Parameters.FilterList[n].Name, filterParameters.Name, true) == 0)
                        {
                            parentAnalysis.Parameters.FilterList[n] = filterParameters;
                        }
                    }
                    parentAnalysis.Parameters.SaveToXml(parentAnalysis.FileParameters);
                }
            }
            else
            {
                parentAnalysis.Parameters.FilterList.Add(filterParameters);
                parentAnalysis.Parameters.SaveToXml(parentAnalysis.FileParameters);
            }
        }

        /// <summary>
        /// Checks the boxes in screen order and stops at the first bad one, which keeps the focus.
        /// Each value is stored as soon as it passes. The hidden dilute grid size box is never read
        /// here, so that stored value never changes.
        /// </summary>
        private bool CheckAllValues()
        {
            // d is reused for every field. When a check fails, the method returns before d is
            // stored.
            double d = 0;
            int decim = 1;
            if (!CheckDouble(textBoxDiluteMaxDist, ref d, decim, true, true))
            {
                return false;
            }
            filterParameters.DiluteMaxDist = d;
            decim = 3;
            if (!CheckAngle(textBoxAngleRange, ref d, decim, true, true))
            {
                return false;
            }
            filterParameters.AngleRange = SiAngle.RadFromDeg(d);
            decim = 3;
            if (!CheckDouble(textBoxMaxDistFirst, ref d, decim, true, true))
            {
                return false;
            }
            filterParameters.MaxDistFirst = d;
            decim = 4;
            if (!CheckDouble(textBoxMaxDistStraight, ref d, decim, true, true))
            {
                return false;
            }
            filterParameters.MaxDistStraight = d;
            decim = 3;
            // The scanner offsets may be negative but not zero.
            if (!CheckDouble(textBoxScannerDq, ref d, decim, true, false))
            {
                return false;
            }
            filterParameters.ScannerDq = d;
            if (!CheckDouble(textBoxScannerDh, ref d, decim, true, false))
            {
                return false;
            }
            filterParameters.ScannerDh = d;
            return true;
        }

        /// <summary>
        /// Hides through base so the overridden Visible does not also raise Close, then clears the
        /// close guard, then reports Save.
        /// </summary>
        private void buttonSave_Click(object sender, EventArgs e)
        {
            if (!CheckAllValues()) return;
            base.Visible=false;
            parentAnalysis.Parent.AvoidClosing.state = false;
            myEvent("Save", node, filterParameters);
        }

        /// <summary>
        /// Reports Cancel with the same object; name and description edits made on leaving their
        /// boxes remain in it.
        /// </summary>
        private void buttonClose_Click(object sender, EventArgs e)
        {
            base.Visible = false;
            parentAnalysis.Parent.AvoidClosing.state = false;
            myEvent("Cancel", node, filterParameters);
        }

        // Update language in the dialog box.
        private void UpdateLanguage()
        {
            // All caption keys are read relative to the DataSet/FilterParameters node of the
            // parent's language document.
            Translater trans = new Translater(parentAnalysis.Parent.LanguageDoc.SelectSingleNode("DataSet/FilterParameters"));
            // Local captions.
            trans.Translate(labelTitle, "labelAnalysisFilterParameters");
            trans.Translate(labelName, "labelName");
            trans.Translate(labelDescription, "labelDescription");
            trans.Translate(labelDiluteGridSize, "labelDiluteGridSize");
            trans.Translate(labelMaximumPointDistance, "labelMaximumPointDistance");
            trans.Translate(labelAngleRange, "labelAngleRange");
            trans.Translate(labelPolylineSeparationDistance, "labelPolylineSeparationDistance");
            trans.Translate(labelStraightPolylineDeviation, "labelStraightPolylineDeviation");
            trans.Translate(labelScannerDq, "labelScannerDq");
            trans.Translate(labelScannerDh, "labelScannerDh");
            trans.Translate(buttonSaveToTemplate, "txtSaveToTemplate");
            trans.Translate(buttonSave, "txtOk");
            trans.Translate(buttonClose, "txtCancel");
            // Global captions.
            trans.Translate(ref txtNode, "txtNode");
        }
    }
}
