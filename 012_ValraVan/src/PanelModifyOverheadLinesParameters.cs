/*
 * Edits the name and description of one overhead-line parameter set attached to a tree node, and
 * reports the outcome through myEvent. Show stores the parent panel, node and parameter object and
 * fills the controls. Each text box writes its value straight into that object when it loses
 * focus. Ok, Cancel and hiding through Visible each raise myEvent with a different sender string:
 * "Save", "Cancel" or "Close". Save to template instead puts the object into the parent's
 * overhead-line list and writes the parameter file.
 */
using System;
using System.Windows.Forms;
using Brimeto.Rw.IO;

namespace ValraVan
{
    public partial class PanelModifyOverheadLinesParameters : UserControl
    {
        public PanelModifyOverheadLinesParameters()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Show must run before any handler fires, because every handler uses the fields set here.
        /// </summary>
        public void Show(AnalysisDataPanel par, TreeNode nod, AnalysisParameterOverheadLines pars)
        {
            parentAnalysis = par;
            node = nod;
            overheadLinesParameters = pars;

            base.Show();

            this.textBoxName.Text = overheadLinesParameters.Name;
            this.labelNodeText.Text = "Node: " + node.Text ;
            this.textBoxDescription.Text = overheadLinesParameters.Description;
            this.buttonSave.Text = "Ok";
            this.buttonClose.Text = "Cancel";
            this.buttonClose.Visible = true;
        }

        public void Hide()
        {
            base.Hide();
        }

        /// <summary>
        /// Setting Visible to false while the panel is shown raises myEvent with "Close" before
        /// hiding. The Hide method calls base.Hide directly and does not raise it.
        /// </summary>
        public new bool Visible { 
            get
            { 
                return base.Visible;
            }
            set
            {
                if (base.Visible && (value == false))
                {
                    myEvent("Close", node, overheadLinesParameters);
                }
                base.Visible = value;
            }
        }
        public void SetErrorTbToFocus()
        {
            if (errorTb != null)
            {
                errorTb.Focus();
                errorTb.SelectAll();
            }
        }

        private void textBoxName_Leave(object sender, EventArgs e)
        {
            overheadLinesParameters.Name = textBoxName.Text;           
        }

        private void textBoxDescription_Leave(object sender, EventArgs e)
        {
            overheadLinesParameters.Description = textBoxDescription.Text;
        }

        private void buttonSaveToTemplate_Click(object sender, EventArgs e)
        {
            // A non-null errorTb blocks saving; focus moves to that box with its text selected.
            if (errorTb != null)
            {
                SetErrorTbToFocus();
                return;
            }
            if (parentAnalysis.Parameters.OverheadLinesList.GetByName(overheadLinesParameters.Name) != null)
            {
                if (MessageBox.Show("Parameterlist already exists with other values, override?", "Question", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    for (int i = 0; i < parentAnalysis.Parameters.OverheadLinesList.Count; i++)
                    {
                        // Names are compared ignoring case, so every entry whose name matches,
                        // such as "Line1" and "LINE1", is replaced by this same object.
                        if (String.Compare(parentAnalysis.Parameters.OverheadLinesList[i].Name, overheadLinesParameters.Name, true) == 0)
                            parentAnalysis.Parameters.OverheadLinesList[i] = overheadLinesParameters;
                    }
                    // The file is written only after the user answers Yes.
                    parentAnalysis.Parameters.SaveToXml(parentAnalysis.FileParameters);
                }
            }
            else
            {
                parentAnalysis.Parameters.OverheadLinesList.Add(overheadLinesParameters);
                parentAnalysis.Parameters.SaveToXml(parentAnalysis.FileParameters);
            }
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            if (errorTb != null)
            {
                SetErrorTbToFocus();
                return;
            }
            myEvent("Save", node, overheadLinesParameters);
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            myEvent("Cancel", node, overheadLinesParameters);
        }

    }
}
