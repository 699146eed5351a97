using System;
using System.Windows.Forms;
using Brimeto.Rw.IO;

namespace ValraVan
{
    partial class PanelModifyOverheadLinesParameters : UserControl
    {
        private AnalysisDataPanel parentAnalysis = null;
        private TreeNode node = null;
        private AnalysisParameterOverheadLines overheadLinesParameters = null;
        private TextBox errorTb = null;

        public TextBox ErrorTb { get => errorTb; set => errorTb = value; }
        public AnalysisParameterOverheadLines OverheadLinesParameters { get => overheadLinesParameters; set => overheadLinesParameters = value; }
        public TreeNode Node { get => node; set => node = value; }

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public delegate void PanelModifyOverheadLinesEventHandler(string msg, TreeNode node, AnalysisParameterOverheadLines lines);
        public event PanelModifyOverheadLinesEventHandler myEvent = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))

            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonClose = new System.Windows.Forms.Button();
            this.buttonSave = new System.Windows.Forms.Button();
            this.buttonSaveToTemplate = new System.Windows.Forms.Button();
            this.textBoxDescription = new System.Windows.Forms.TextBox();
            this.labelDescription = new System.Windows.Forms.Label();
            this.textBoxName = new System.Windows.Forms.TextBox();
            this.labelName = new System.Windows.Forms.Label();
            this.labelNodeText = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // buttonClose
            // 
            this.buttonClose.Location = new System.Drawing.Point(417, 393);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(70, 22);
            this.buttonClose.TabIndex = 61;
            this.buttonClose.Text = "Cancel";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonSave
            // 
            this.buttonSave.Location = new System.Drawing.Point(341, 393);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(70, 22);
            this.buttonSave.TabIndex = 60;
            this.buttonSave.Text = "Ok";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // buttonSaveToTemplate
            // 
            this.buttonSaveToTemplate.Location = new System.Drawing.Point(21, 393);
            this.buttonSaveToTemplate.Name = "buttonSaveToTemplate";
            this.buttonSaveToTemplate.Size = new System.Drawing.Size(117, 22);
            this.buttonSaveToTemplate.TabIndex = 59;
            this.buttonSaveToTemplate.Text = "Save to template";
            this.buttonSaveToTemplate.UseVisualStyleBackColor = true;
            this.buttonSaveToTemplate.Click += new System.EventHandler(this.buttonSaveToTemplate_Click);
            // 
            // textBoxDescription
            // 
            this.textBoxDescription.Location = new System.Drawing.Point(174, 44);
            this.textBoxDescription.Name = "textBoxDescription";
            this.textBoxDescription.Size = new System.Drawing.Size(313, 20);
            this.textBoxDescription.TabIndex = 34;
            this.textBoxDescription.Leave += new System.EventHandler(this.textBoxDescription_Leave);
            // 
            // labelDescription
            // 
            this.labelDescription.AutoSize = true;
            this.labelDescription.Location = new System.Drawing.Point(18, 47);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(63, 13);
            this.labelDescription.TabIndex = 33;
            this.labelDescription.Text = "Description:";
            // 
            // textBoxName
            // 
            this.textBoxName.Location = new System.Drawing.Point(174, 15);
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Size = new System.Drawing.Size(122, 20);
            this.textBoxName.TabIndex = 32;
            this.textBoxName.Leave += new System.EventHandler(this.textBoxName_Leave);
            // 
            // labelName
            // 
            this.labelName.AutoSize = true;
            this.labelName.Location = new System.Drawing.Point(18, 18);
            this.labelName.Name = "labelName";
            this.labelName.Size = new System.Drawing.Size(38, 13);
            this.labelName.TabIndex = 31;
            this.labelName.Text = "Name:";
            // 
            // labelNodeText
            // 
            this.labelNodeText.AutoSize = true;
            this.labelNodeText.Location = new System.Drawing.Point(302, 18);
            this.labelNodeText.Name = "labelNodeText";
            this.labelNodeText.Size = new System.Drawing.Size(36, 13);
            this.labelNodeText.TabIndex = 82;
            this.labelNodeText.Text = "Node:";
            // 
            // PanelModifyOverheadLinesParameters
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelNodeText);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.buttonSaveToTemplate);
            this.Controls.Add(this.textBoxDescription);
            this.Controls.Add(this.labelDescription);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.labelName);
            this.Name = "PanelModifyOverheadLinesParameters";
            this.Size = new System.Drawing.Size(508, 430);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.Button buttonSave;
        private System.Windows.Forms.Button buttonSaveToTemplate;
        private System.Windows.Forms.TextBox textBoxDescription;
        private System.Windows.Forms.Label labelDescription;
        private System.Windows.Forms.TextBox textBoxName;
        private System.Windows.Forms.Label labelName;
        private System.Windows.Forms.Label labelNodeText;
    }
}
