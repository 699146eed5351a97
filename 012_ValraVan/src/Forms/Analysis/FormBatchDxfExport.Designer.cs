namespace ValraVan.Forms.Analysis {
    partial class FormBatchDxfExport {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.textBoxExportFolder = new System.Windows.Forms.TextBox();
            this.buttonSelectExportFolder = new System.Windows.Forms.Button();
            this.listViewFileNames = new System.Windows.Forms.ListView();
            this.buttonExport = new System.Windows.Forms.Button();
            this.buttonExportWithoutTemplate = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonSelectAll = new System.Windows.Forms.Button();
            this.buttonUnselectAll = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.buttonExport3D = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // textBoxExportFolder
            // 
            this.textBoxExportFolder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxExportFolder.Location = new System.Drawing.Point(18, 24);
            this.textBoxExportFolder.Name = "textBoxExportFolder";
            this.textBoxExportFolder.Size = new System.Drawing.Size(409, 20);
            this.textBoxExportFolder.TabIndex = 0;
            this.textBoxExportFolder.Leave += new System.EventHandler(this.textBoxExportFolder_Leave);
            // 
            // buttonSelectExportFolder
            // 
            this.buttonSelectExportFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSelectExportFolder.Location = new System.Drawing.Point(433, 24);
            this.buttonSelectExportFolder.Name = "buttonSelectExportFolder";
            this.buttonSelectExportFolder.Size = new System.Drawing.Size(31, 21);
            this.buttonSelectExportFolder.TabIndex = 1;
            this.buttonSelectExportFolder.Text = "...";
            this.buttonSelectExportFolder.UseVisualStyleBackColor = true;
            this.buttonSelectExportFolder.Click += new System.EventHandler(this.buttonSelectExportFolder_Click);
            // 
            // listViewFileNames
            // 
            this.listViewFileNames.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listViewFileNames.CheckBoxes = true;
            this.listViewFileNames.HideSelection = false;
            this.listViewFileNames.Location = new System.Drawing.Point(18, 62);
            this.listViewFileNames.Name = "listViewFileNames";
            this.listViewFileNames.Size = new System.Drawing.Size(314, 188);
            this.listViewFileNames.TabIndex = 2;
            this.listViewFileNames.UseCompatibleStateImageBehavior = false;
            this.listViewFileNames.View = System.Windows.Forms.View.Details;
            this.listViewFileNames.ColumnWidthChanged += new System.Windows.Forms.ColumnWidthChangedEventHandler(this.listViewFileNames_ColumnWidthChanged);
            this.listViewFileNames.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.listViewFileNames_ItemChecked);
            // 
            // buttonExport
            // 
            this.buttonExport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonExport.Location = new System.Drawing.Point(338, 145);
            this.buttonExport.Name = "buttonExport";
            this.buttonExport.Size = new System.Drawing.Size(126, 21);
            this.buttonExport.TabIndex = 3;
            this.buttonExport.Text = "Export";
            this.buttonExport.UseVisualStyleBackColor = true;
            this.buttonExport.Click += new System.EventHandler(this.buttonExport_Click);
            // 
            // buttonExportWithoutTemplate
            // 
            this.buttonExportWithoutTemplate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonExportWithoutTemplate.Location = new System.Drawing.Point(338, 172);
            this.buttonExportWithoutTemplate.Name = "buttonExportWithoutTemplate";
            this.buttonExportWithoutTemplate.Size = new System.Drawing.Size(126, 21);
            this.buttonExportWithoutTemplate.TabIndex = 4;
            this.buttonExportWithoutTemplate.Text = "Export without template";
            this.buttonExportWithoutTemplate.UseVisualStyleBackColor = true;
            this.buttonExportWithoutTemplate.Click += new System.EventHandler(this.buttonExportWithoutTemplate_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(338, 229);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(126, 21);
            this.buttonCancel.TabIndex = 5;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonSelectAll
            // 
            this.buttonSelectAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSelectAll.Location = new System.Drawing.Point(338, 62);
            this.buttonSelectAll.Name = "buttonSelectAll";
            this.buttonSelectAll.Size = new System.Drawing.Size(126, 21);
            this.buttonSelectAll.TabIndex = 6;
            this.buttonSelectAll.Text = "Select all";
            this.buttonSelectAll.UseVisualStyleBackColor = true;
            this.buttonSelectAll.Click += new System.EventHandler(this.buttonSelectAll_Click);
            // 
            // buttonUnselectAll
            // 
            this.buttonUnselectAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonUnselectAll.Location = new System.Drawing.Point(338, 89);
            this.buttonUnselectAll.Name = "buttonUnselectAll";
            this.buttonUnselectAll.Size = new System.Drawing.Size(126, 21);
            this.buttonUnselectAll.TabIndex = 7;
            this.buttonUnselectAll.Text = "Unselect all";
            this.buttonUnselectAll.UseVisualStyleBackColor = true;
            this.buttonUnselectAll.Click += new System.EventHandler(this.buttonUnselectAll_Click);
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // buttonExport3D
            // 
            this.buttonExport3D.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonExport3D.Location = new System.Drawing.Point(338, 199);
            this.buttonExport3D.Name = "buttonExport3D";
            this.buttonExport3D.Size = new System.Drawing.Size(126, 23);
            this.buttonExport3D.TabIndex = 8;
            this.buttonExport3D.Text = "Export 3D DXF";
            this.buttonExport3D.UseVisualStyleBackColor = true;
            this.buttonExport3D.Click += new System.EventHandler(this.btnExport3D_Click);
            // 
            // FormBatchDxfExport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(484, 262);
            this.Controls.Add(this.buttonExport3D);
            this.Controls.Add(this.buttonUnselectAll);
            this.Controls.Add(this.buttonSelectAll);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonExportWithoutTemplate);
            this.Controls.Add(this.buttonExport);
            this.Controls.Add(this.listViewFileNames);
            this.Controls.Add(this.buttonSelectExportFolder);
            this.Controls.Add(this.textBoxExportFolder);
            this.MinimumSize = new System.Drawing.Size(300, 240);
            this.Name = "FormBatchDxfExport";
            this.Text = "Batch Dxf Export";
            this.Load += new System.EventHandler(this.FormBatchDxfExport_Load);
            this.LocationChanged += new System.EventHandler(this.FormBatchDxfExport_LocationChanged);
            this.SizeChanged += new System.EventHandler(this.FormBatchDxfExport_SizeChanged);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox textBoxExportFolder;
        private System.Windows.Forms.Button buttonSelectExportFolder;
        private System.Windows.Forms.ListView listViewFileNames;
        private System.Windows.Forms.Button buttonExport;
        private System.Windows.Forms.Button buttonExportWithoutTemplate;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonSelectAll;
        private System.Windows.Forms.Button buttonUnselectAll;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Button buttonExport3D;
    }
}
