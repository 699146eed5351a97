namespace ValraVan
{
    partial class PanelModifyFilterParameters
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.buttonClose = new System.Windows.Forms.Button();
            this.buttonSave = new System.Windows.Forms.Button();
            this.buttonSaveToTemplate = new System.Windows.Forms.Button();
            this.labelScannerDhDim = new System.Windows.Forms.Label();
            this.labelScannerDqDim = new System.Windows.Forms.Label();
            this.labelMaxDistStraighDim = new System.Windows.Forms.Label();
            this.labelMaxDistFirstDim = new System.Windows.Forms.Label();
            this.labelAngleRangeDim = new System.Windows.Forms.Label();
            this.labelDiluteMaxDistdim = new System.Windows.Forms.Label();
            this.labelDiluteGridSizeDim = new System.Windows.Forms.Label();
            this.textBoxScannerDh = new System.Windows.Forms.TextBox();
            this.labelScannerDh = new System.Windows.Forms.Label();
            this.textBoxScannerDq = new System.Windows.Forms.TextBox();
            this.labelScannerDq = new System.Windows.Forms.Label();
            this.textBoxMaxDistStraight = new System.Windows.Forms.TextBox();
            this.labelStraightPolylineDeviation = new System.Windows.Forms.Label();
            this.textBoxMaxDistFirst = new System.Windows.Forms.TextBox();
            this.labelPolylineSeparationDistance = new System.Windows.Forms.Label();
            this.textBoxAngleRange = new System.Windows.Forms.TextBox();
            this.labelAngleRange = new System.Windows.Forms.Label();
            this.textBoxDiluteMaxDist = new System.Windows.Forms.TextBox();
            this.labelMaximumPointDistance = new System.Windows.Forms.Label();
            this.textBoxDiluteGridSize = new System.Windows.Forms.TextBox();
            this.labelDiluteGridSize = new System.Windows.Forms.Label();
            this.textBoxDescription = new System.Windows.Forms.TextBox();
            this.labelDescription = new System.Windows.Forms.Label();
            this.textBoxName = new System.Windows.Forms.TextBox();
            this.labelName = new System.Windows.Forms.Label();
            this.labelSourceNode = new System.Windows.Forms.Label();
            this.labelTitle = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // buttonClose
            // 
            this.buttonClose.Location = new System.Drawing.Point(442, 386);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(70, 22);
            this.buttonClose.TabIndex = 61;
            this.buttonClose.Text = "Cancel";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // buttonSave
            // 
            this.buttonSave.Location = new System.Drawing.Point(366, 386);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(70, 22);
            this.buttonSave.TabIndex = 60;
            this.buttonSave.Text = "Ok";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // buttonSaveToTemplate
            // 
            this.buttonSaveToTemplate.Location = new System.Drawing.Point(21, 386);
            this.buttonSaveToTemplate.Name = "buttonSaveToTemplate";
            this.buttonSaveToTemplate.Size = new System.Drawing.Size(117, 22);
            this.buttonSaveToTemplate.TabIndex = 59;
            this.buttonSaveToTemplate.Text = "Save to template";
            this.buttonSaveToTemplate.UseVisualStyleBackColor = true;
            this.buttonSaveToTemplate.Click += new System.EventHandler(this.buttonSaveToTemplate_Click);
            // 
            // labelScannerDhDim
            // 
            this.labelScannerDhDim.AutoSize = true;
            this.labelScannerDhDim.Location = new System.Drawing.Point(499, 191);
            this.labelScannerDhDim.Name = "labelScannerDhDim";
            this.labelScannerDhDim.Size = new System.Drawing.Size(15, 13);
            this.labelScannerDhDim.TabIndex = 58;
            this.labelScannerDhDim.Text = "m";
            // 
            // labelScannerDqDim
            // 
            this.labelScannerDqDim.AutoSize = true;
            this.labelScannerDqDim.Location = new System.Drawing.Point(499, 158);
            this.labelScannerDqDim.Name = "labelScannerDqDim";
            this.labelScannerDqDim.Size = new System.Drawing.Size(15, 13);
            this.labelScannerDqDim.TabIndex = 57;
            this.labelScannerDqDim.Text = "m";
            // 
            // labelMaxDistStraighDim
            // 
            this.labelMaxDistStraighDim.AutoSize = true;
            this.labelMaxDistStraighDim.Location = new System.Drawing.Point(499, 125);
            this.labelMaxDistStraighDim.Name = "labelMaxDistStraighDim";
            this.labelMaxDistStraighDim.Size = new System.Drawing.Size(15, 13);
            this.labelMaxDistStraighDim.TabIndex = 56;
            this.labelMaxDistStraighDim.Text = "m";
            // 
            // labelMaxDistFirstDim
            // 
            this.labelMaxDistFirstDim.AutoSize = true;
            this.labelMaxDistFirstDim.Location = new System.Drawing.Point(231, 191);
            this.labelMaxDistFirstDim.Name = "labelMaxDistFirstDim";
            this.labelMaxDistFirstDim.Size = new System.Drawing.Size(15, 13);
            this.labelMaxDistFirstDim.TabIndex = 54;
            this.labelMaxDistFirstDim.Text = "m";
            // 
            // labelAngleRangeDim
            // 
            this.labelAngleRangeDim.AutoSize = true;
            this.labelAngleRangeDim.Location = new System.Drawing.Point(231, 158);
            this.labelAngleRangeDim.Name = "labelAngleRangeDim";
            this.labelAngleRangeDim.Size = new System.Drawing.Size(25, 13);
            this.labelAngleRangeDim.TabIndex = 53;
            this.labelAngleRangeDim.Text = "deg";
            // 
            // labelDiluteMaxDistdim
            // 
            this.labelDiluteMaxDistdim.AutoSize = true;
            this.labelDiluteMaxDistdim.Location = new System.Drawing.Point(231, 125);
            this.labelDiluteMaxDistdim.Name = "labelDiluteMaxDistdim";
            this.labelDiluteMaxDistdim.Size = new System.Drawing.Size(15, 13);
            this.labelDiluteMaxDistdim.TabIndex = 52;
            this.labelDiluteMaxDistdim.Text = "m";
            // 
            // labelDiluteGridSizeDim
            // 
            this.labelDiluteGridSizeDim.AutoSize = true;
            this.labelDiluteGridSizeDim.Location = new System.Drawing.Point(231, 284);
            this.labelDiluteGridSizeDim.Name = "labelDiluteGridSizeDim";
            this.labelDiluteGridSizeDim.Size = new System.Drawing.Size(15, 13);
            this.labelDiluteGridSizeDim.TabIndex = 51;
            this.labelDiluteGridSizeDim.Text = "m";
            this.labelDiluteGridSizeDim.Visible = false;
            // 
            // textBoxScannerDh
            // 
            this.textBoxScannerDh.Location = new System.Drawing.Point(442, 188);
            this.textBoxScannerDh.Name = "textBoxScannerDh";
            this.textBoxScannerDh.Size = new System.Drawing.Size(51, 20);
            this.textBoxScannerDh.TabIndex = 50;
            // 
            // labelScannerDh
            // 
            this.labelScannerDh.AutoSize = true;
            this.labelScannerDh.Location = new System.Drawing.Point(286, 191);
            this.labelScannerDh.Name = "labelScannerDh";
            this.labelScannerDh.Size = new System.Drawing.Size(98, 13);
            this.labelScannerDh.TabIndex = 49;
            this.labelScannerDh.Text = "ScannerDh (virtual)";
            // 
            // textBoxScannerDq
            // 
            this.textBoxScannerDq.Location = new System.Drawing.Point(442, 155);
            this.textBoxScannerDq.Name = "textBoxScannerDq";
            this.textBoxScannerDq.Size = new System.Drawing.Size(51, 20);
            this.textBoxScannerDq.TabIndex = 48;
            // 
            // labelScannerDq
            // 
            this.labelScannerDq.AutoSize = true;
            this.labelScannerDq.Location = new System.Drawing.Point(286, 158);
            this.labelScannerDq.Name = "labelScannerDq";
            this.labelScannerDq.Size = new System.Drawing.Size(98, 13);
            this.labelScannerDq.TabIndex = 47;
            this.labelScannerDq.Text = "ScannerDq (virtual)";
            // 
            // textBoxMaxDistStraight
            // 
            this.textBoxMaxDistStraight.Location = new System.Drawing.Point(442, 122);
            this.textBoxMaxDistStraight.Name = "textBoxMaxDistStraight";
            this.textBoxMaxDistStraight.Size = new System.Drawing.Size(51, 20);
            this.textBoxMaxDistStraight.TabIndex = 46;
            // 
            // labelStraightPolylineDeviation
            // 
            this.labelStraightPolylineDeviation.AutoSize = true;
            this.labelStraightPolylineDeviation.Location = new System.Drawing.Point(286, 125);
            this.labelStraightPolylineDeviation.Name = "labelStraightPolylineDeviation";
            this.labelStraightPolylineDeviation.Size = new System.Drawing.Size(127, 13);
            this.labelStraightPolylineDeviation.TabIndex = 45;
            this.labelStraightPolylineDeviation.Text = "Straight polyline deviation";
            // 
            // textBoxMaxDistFirst
            // 
            this.textBoxMaxDistFirst.Location = new System.Drawing.Point(174, 188);
            this.textBoxMaxDistFirst.Name = "textBoxMaxDistFirst";
            this.textBoxMaxDistFirst.Size = new System.Drawing.Size(51, 20);
            this.textBoxMaxDistFirst.TabIndex = 42;
            // 
            // labelPolylineSeparationDistance
            // 
            this.labelPolylineSeparationDistance.AutoSize = true;
            this.labelPolylineSeparationDistance.Location = new System.Drawing.Point(18, 191);
            this.labelPolylineSeparationDistance.Name = "labelPolylineSeparationDistance";
            this.labelPolylineSeparationDistance.Size = new System.Drawing.Size(138, 13);
            this.labelPolylineSeparationDistance.TabIndex = 41;
            this.labelPolylineSeparationDistance.Text = "Polyline separation distance";
            // 
            // textBoxAngleRange
            // 
            this.textBoxAngleRange.Location = new System.Drawing.Point(174, 155);
            this.textBoxAngleRange.Name = "textBoxAngleRange";
            this.textBoxAngleRange.Size = new System.Drawing.Size(51, 20);
            this.textBoxAngleRange.TabIndex = 40;
            // 
            // labelAngleRange
            // 
            this.labelAngleRange.AutoSize = true;
            this.labelAngleRange.Location = new System.Drawing.Point(18, 158);
            this.labelAngleRange.Name = "labelAngleRange";
            this.labelAngleRange.Size = new System.Drawing.Size(64, 13);
            this.labelAngleRange.TabIndex = 39;
            this.labelAngleRange.Text = "Angle range";
            // 
            // textBoxDiluteMaxDist
            // 
            this.textBoxDiluteMaxDist.Location = new System.Drawing.Point(174, 122);
            this.textBoxDiluteMaxDist.Name = "textBoxDiluteMaxDist";
            this.textBoxDiluteMaxDist.Size = new System.Drawing.Size(51, 20);
            this.textBoxDiluteMaxDist.TabIndex = 38;
            // 
            // labelMaximumPointDistance
            // 
            this.labelMaximumPointDistance.AutoSize = true;
            this.labelMaximumPointDistance.Location = new System.Drawing.Point(18, 125);
            this.labelMaximumPointDistance.Name = "labelMaximumPointDistance";
            this.labelMaximumPointDistance.Size = new System.Drawing.Size(120, 13);
            this.labelMaximumPointDistance.TabIndex = 37;
            this.labelMaximumPointDistance.Text = "Maximum point distance";
            // 
            // textBoxDiluteGridSize
            // 
            this.textBoxDiluteGridSize.Location = new System.Drawing.Point(174, 281);
            this.textBoxDiluteGridSize.Name = "textBoxDiluteGridSize";
            this.textBoxDiluteGridSize.Size = new System.Drawing.Size(51, 20);
            this.textBoxDiluteGridSize.TabIndex = 36;
            this.textBoxDiluteGridSize.Visible = false;
            // 
            // labelDiluteGridSize
            // 
            this.labelDiluteGridSize.AutoSize = true;
            this.labelDiluteGridSize.Location = new System.Drawing.Point(18, 284);
            this.labelDiluteGridSize.Name = "labelDiluteGridSize";
            this.labelDiluteGridSize.Size = new System.Drawing.Size(75, 13);
            this.labelDiluteGridSize.TabIndex = 35;
            this.labelDiluteGridSize.Text = "Dilute grid size";
            this.labelDiluteGridSize.Visible = false;
            // 
            // textBoxDescription
            // 
            this.textBoxDescription.Location = new System.Drawing.Point(174, 89);
            this.textBoxDescription.Name = "textBoxDescription";
            this.textBoxDescription.Size = new System.Drawing.Size(338, 20);
            this.textBoxDescription.TabIndex = 34;
            this.textBoxDescription.Leave += new System.EventHandler(this.textBoxDescription_Leave);
            // 
            // labelDescription
            // 
            this.labelDescription.AutoSize = true;
            this.labelDescription.Location = new System.Drawing.Point(18, 92);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(60, 13);
            this.labelDescription.TabIndex = 33;
            this.labelDescription.Text = "Description";
            // 
            // textBoxName
            // 
            this.textBoxName.Location = new System.Drawing.Point(174, 56);
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Size = new System.Drawing.Size(122, 20);
            this.textBoxName.TabIndex = 32;
            this.textBoxName.Leave += new System.EventHandler(this.textBoxName_Leave);
            // 
            // labelName
            // 
            this.labelName.AutoSize = true;
            this.labelName.Location = new System.Drawing.Point(18, 59);
            this.labelName.Name = "labelName";
            this.labelName.Size = new System.Drawing.Size(35, 13);
            this.labelName.TabIndex = 31;
            this.labelName.Text = "Name";
            // 
            // labelSourceNode
            // 
            this.labelSourceNode.AutoSize = true;
            this.labelSourceNode.Location = new System.Drawing.Point(302, 59);
            this.labelSourceNode.Name = "labelSourceNode";
            this.labelSourceNode.Size = new System.Drawing.Size(33, 13);
            this.labelSourceNode.TabIndex = 78;
            this.labelSourceNode.Text = "Node";
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Location = new System.Drawing.Point(209, 18);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(126, 13);
            this.labelTitle.TabIndex = 79;
            this.labelTitle.Text = "Analysis Filter Parameters";
            // 
            // PanelModifyFilterParameters
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.labelSourceNode);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.buttonSaveToTemplate);
            this.Controls.Add(this.labelScannerDhDim);
            this.Controls.Add(this.labelScannerDqDim);
            this.Controls.Add(this.labelMaxDistStraighDim);
            this.Controls.Add(this.labelMaxDistFirstDim);
            this.Controls.Add(this.labelAngleRangeDim);
            this.Controls.Add(this.labelDiluteMaxDistdim);
            this.Controls.Add(this.labelDiluteGridSizeDim);
            this.Controls.Add(this.textBoxScannerDh);
            this.Controls.Add(this.labelScannerDh);
            this.Controls.Add(this.textBoxScannerDq);
            this.Controls.Add(this.labelScannerDq);
            this.Controls.Add(this.textBoxMaxDistStraight);
            this.Controls.Add(this.labelStraightPolylineDeviation);
            this.Controls.Add(this.textBoxMaxDistFirst);
            this.Controls.Add(this.labelPolylineSeparationDistance);
            this.Controls.Add(this.textBoxAngleRange);
            this.Controls.Add(this.labelAngleRange);
            this.Controls.Add(this.textBoxDiluteMaxDist);
            this.Controls.Add(this.labelMaximumPointDistance);
            this.Controls.Add(this.textBoxDiluteGridSize);
            this.Controls.Add(this.labelDiluteGridSize);
            this.Controls.Add(this.textBoxDescription);
            this.Controls.Add(this.labelDescription);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.labelName);
            this.Name = "PanelModifyFilterParameters";
            this.Size = new System.Drawing.Size(532, 423);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.Button buttonSave;
        private System.Windows.Forms.Button buttonSaveToTemplate;
        private System.Windows.Forms.Label labelScannerDhDim;
        private System.Windows.Forms.Label labelScannerDqDim;
        private System.Windows.Forms.Label labelMaxDistStraighDim;
        private System.Windows.Forms.Label labelMaxDistFirstDim;
        private System.Windows.Forms.Label labelAngleRangeDim;
        private System.Windows.Forms.Label labelDiluteMaxDistdim;
        private System.Windows.Forms.Label labelDiluteGridSizeDim;
        private System.Windows.Forms.TextBox textBoxScannerDh;
        private System.Windows.Forms.Label labelScannerDh;
        private System.Windows.Forms.TextBox textBoxScannerDq;
        private System.Windows.Forms.Label labelScannerDq;
        private System.Windows.Forms.TextBox textBoxMaxDistStraight;
        private System.Windows.Forms.Label labelStraightPolylineDeviation;
        private System.Windows.Forms.TextBox textBoxMaxDistFirst;
        private System.Windows.Forms.Label labelPolylineSeparationDistance;
        private System.Windows.Forms.TextBox textBoxAngleRange;
        private System.Windows.Forms.Label labelAngleRange;
        private System.Windows.Forms.TextBox textBoxDiluteMaxDist;
        private System.Windows.Forms.Label labelMaximumPointDistance;
        private System.Windows.Forms.TextBox textBoxDiluteGridSize;
        private System.Windows.Forms.Label labelDiluteGridSize;
        private System.Windows.Forms.TextBox textBoxDescription;
        private System.Windows.Forms.Label labelDescription;
        private System.Windows.Forms.TextBox textBoxName;
        private System.Windows.Forms.Label labelName;
        private System.Windows.Forms.Label labelSourceNode;
        private System.Windows.Forms.Label labelTitle;
    }
}
