namespace ValraVan
{
    partial class PanelModifyClearRouteParameters
    {
        /// <summary>
        /// Designer variable used to keep track of non-visual components.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Disposes resources used by the control.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonSaveToTemplate = new System.Windows.Forms.Button();
            this.buttonOk = new System.Windows.Forms.Button();
            this.textBoxDescription = new System.Windows.Forms.TextBox();
            this.labelDescription = new System.Windows.Forms.Label();
            this.textBoxName = new System.Windows.Forms.TextBox();
            this.labelName = new System.Windows.Forms.Label();
            this.textBoxOutputFileName = new System.Windows.Forms.TextBox();
            this.labelOutputFileName = new System.Windows.Forms.Label();
            this.groupBoxExportClearRoute = new System.Windows.Forms.GroupBox();
            this.labelRightRail = new System.Windows.Forms.Label();
            this.labelLeftRail = new System.Windows.Forms.Label();
            this.textBoxMODE = new System.Windows.Forms.TextBox();
            this.labelMODE = new System.Windows.Forms.Label();
            this.textBoxDATE = new System.Windows.Forms.TextBox();
            this.labelDATE = new System.Windows.Forms.Label();
            this.labelTrackTTT = new System.Windows.Forms.Label();
            this.labelTrackCpJ = new System.Windows.Forms.Label();
            this.labelTrackCmJ = new System.Windows.Forms.Label();
            this.labelTrackRpJ = new System.Windows.Forms.Label();
            this.labelTrackRmJ = new System.Windows.Forms.Label();
            this.labelTrackLSP = new System.Windows.Forms.Label();
            this.labelTrackVRA = new System.Windows.Forms.Label();
            this.labelTrackRAD = new System.Windows.Forms.Label();
            this.labelTrackId = new System.Windows.Forms.Label();
            this.textBoxSYS = new System.Windows.Forms.TextBox();
            this.labelSYS = new System.Windows.Forms.Label();
            this.textBoxCUS = new System.Windows.Forms.TextBox();
            this.labelCUS = new System.Windows.Forms.Label();
            this.textBoxKEY = new System.Windows.Forms.TextBox();
            this.labelKEY = new System.Windows.Forms.Label();
            this.textBoxSYD = new System.Windows.Forms.TextBox();
            this.labelSYD = new System.Windows.Forms.Label();
            this.panelCearRouteTrack4 = new ValraVan.Forms.Analysis.PanelCearRouteTrack();
            this.panelCearRouteTrack3 = new ValraVan.Forms.Analysis.PanelCearRouteTrack();
            this.panelCearRouteTrack2 = new ValraVan.Forms.Analysis.PanelCearRouteTrack();
            this.panelCearRouteTrack1 = new ValraVan.Forms.Analysis.PanelCearRouteTrack();
            this.labelExportKm = new System.Windows.Forms.Label();
            this.labelExportNTK = new System.Windows.Forms.Label();
            this.textBoxExportDIST = new System.Windows.Forms.TextBox();
            this.textBoxExportNAME = new System.Windows.Forms.TextBox();
            this.labelFileExtension = new System.Windows.Forms.Label();
            this.numericUpDownExportNTK = new System.Windows.Forms.NumericUpDown();
            this.textBoxExportELR = new System.Windows.Forms.TextBox();
            this.labelExportDIST = new System.Windows.Forms.Label();
            this.labelExportNAME = new System.Windows.Forms.Label();
            this.comboBoxFileExtension = new System.Windows.Forms.ComboBox();
            this.labelELR = new System.Windows.Forms.Label();
            this.textBoxExportFolder = new System.Windows.Forms.TextBox();
            this.labelExportFolder = new System.Windows.Forms.Label();
            this.buttonExportFolder = new System.Windows.Forms.Button();
            this.labelNodeText = new System.Windows.Forms.Label();
            this.buttonExport = new System.Windows.Forms.Button();
            this.labelGaugeDim = new System.Windows.Forms.Label();
            this.textBoxGauge = new System.Windows.Forms.TextBox();
            this.labelGauge = new System.Windows.Forms.Label();
            this.labelCantBaseDim = new System.Windows.Forms.Label();
            this.textBoxCantBase = new System.Windows.Forms.TextBox();
            this.labelRailCentre = new System.Windows.Forms.Label();
            this.groupBoxExportClearRoute.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownExportNTK)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(496, 578);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(70, 22);
            this.buttonCancel.TabIndex = 61;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonSaveToTemplate
            // 
            this.buttonSaveToTemplate.Location = new System.Drawing.Point(20, 578);
            this.buttonSaveToTemplate.Name = "buttonSaveToTemplate";
            this.buttonSaveToTemplate.Size = new System.Drawing.Size(117, 22);
            this.buttonSaveToTemplate.TabIndex = 59;
            this.buttonSaveToTemplate.Text = "Save to template";
            this.buttonSaveToTemplate.UseVisualStyleBackColor = true;
            this.buttonSaveToTemplate.Click += new System.EventHandler(this.buttonSaveToTemplate_Click);
            // 
            // buttonOk
            // 
            this.buttonOk.Location = new System.Drawing.Point(420, 578);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(70, 22);
            this.buttonOk.TabIndex = 72;
            this.buttonOk.Text = "Ok";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // textBoxDescription
            // 
            this.textBoxDescription.Location = new System.Drawing.Point(111, 35);
            this.textBoxDescription.Name = "textBoxDescription";
            this.textBoxDescription.Size = new System.Drawing.Size(365, 20);
            this.textBoxDescription.TabIndex = 76;
            this.textBoxDescription.Leave += new System.EventHandler(this.textBoxDescription_Leave);
            // 
            // labelDescription
            // 
            this.labelDescription.AutoSize = true;
            this.labelDescription.Location = new System.Drawing.Point(18, 38);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(60, 13);
            this.labelDescription.TabIndex = 75;
            this.labelDescription.Text = "Description";
            // 
            // textBoxName
            // 
            this.textBoxName.Location = new System.Drawing.Point(111, 10);
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Size = new System.Drawing.Size(132, 20);
            this.textBoxName.TabIndex = 74;
            this.textBoxName.Leave += new System.EventHandler(this.textBoxName_Leave);
            // 
            // labelName
            // 
            this.labelName.AutoSize = true;
            this.labelName.Location = new System.Drawing.Point(18, 13);
            this.labelName.Name = "labelName";
            this.labelName.Size = new System.Drawing.Size(35, 13);
            this.labelName.TabIndex = 73;
            this.labelName.Text = "Name";
            // 
            // textBoxOutputFileName
            // 
            this.textBoxOutputFileName.Location = new System.Drawing.Point(141, 22);
            this.textBoxOutputFileName.Name = "textBoxOutputFileName";
            this.textBoxOutputFileName.Size = new System.Drawing.Size(172, 20);
            this.textBoxOutputFileName.TabIndex = 78;
            this.textBoxOutputFileName.Leave += new System.EventHandler(this.textBoxExportOutputFileName_Leave);
            // 
            // labelOutputFileName
            // 
            this.labelOutputFileName.AutoSize = true;
            this.labelOutputFileName.Location = new System.Drawing.Point(14, 25);
            this.labelOutputFileName.Name = "labelOutputFileName";
            this.labelOutputFileName.Size = new System.Drawing.Size(84, 13);
            this.labelOutputFileName.TabIndex = 77;
            this.labelOutputFileName.Text = "Output file name";
            // 
            // groupBoxExportClearRoute
            // 
            this.groupBoxExportClearRoute.Controls.Add(this.labelRightRail);
            this.groupBoxExportClearRoute.Controls.Add(this.labelLeftRail);
            this.groupBoxExportClearRoute.Controls.Add(this.textBoxMODE);
            this.groupBoxExportClearRoute.Controls.Add(this.labelMODE);
            this.groupBoxExportClearRoute.Controls.Add(this.textBoxDATE);
            this.groupBoxExportClearRoute.Controls.Add(this.labelDATE);
            this.groupBoxExportClearRoute.Controls.Add(this.labelTrackTTT);
            this.groupBoxExportClearRoute.Controls.Add(this.labelTrackCpJ);
            this.groupBoxExportClearRoute.Controls.Add(this.labelTrackCmJ);
            this.groupBoxExportClearRoute.Controls.Add(this.labelTrackRpJ);
            this.groupBoxExportClearRoute.Controls.Add(this.labelTrackRmJ);
            this.groupBoxExportClearRoute.Controls.Add(this.labelTrackLSP);
            this.groupBoxExportClearRoute.Controls.Add(this.labelTrackVRA);
            this.groupBoxExportClearRoute.Controls.Add(this.labelTrackRAD);
            this.groupBoxExportClearRoute.Controls.Add(this.labelTrackId);
            this.groupBoxExportClearRoute.Controls.Add(this.textBoxSYS);
            this.groupBoxExportClearRoute.Controls.Add(this.labelSYS);
            this.groupBoxExportClearRoute.Controls.Add(this.textBoxCUS);
            this.groupBoxExportClearRoute.Controls.Add(this.labelCUS);
            this.groupBoxExportClearRoute.Controls.Add(this.textBoxKEY);
            this.groupBoxExportClearRoute.Controls.Add(this.labelKEY);
            this.groupBoxExportClearRoute.Controls.Add(this.textBoxSYD);
            this.groupBoxExportClearRoute.Controls.Add(this.labelSYD);
            this.groupBoxExportClearRoute.Controls.Add(this.panelCearRouteTrack4);
            this.groupBoxExportClearRoute.Controls.Add(this.panelCearRouteTrack3);
            this.groupBoxExportClearRoute.Controls.Add(this.panelCearRouteTrack2);
            this.groupBoxExportClearRoute.Controls.Add(this.panelCearRouteTrack1);
            this.groupBoxExportClearRoute.Controls.Add(this.labelExportKm);
            this.groupBoxExportClearRoute.Controls.Add(this.labelExportNTK);
            this.groupBoxExportClearRoute.Controls.Add(this.textBoxExportDIST);
            this.groupBoxExportClearRoute.Controls.Add(this.textBoxExportNAME);
            this.groupBoxExportClearRoute.Controls.Add(this.labelFileExtension);
            this.groupBoxExportClearRoute.Controls.Add(this.numericUpDownExportNTK);
            this.groupBoxExportClearRoute.Controls.Add(this.textBoxExportELR);
            this.groupBoxExportClearRoute.Controls.Add(this.labelExportDIST);
            this.groupBoxExportClearRoute.Controls.Add(this.labelExportNAME);
            this.groupBoxExportClearRoute.Controls.Add(this.comboBoxFileExtension);
            this.groupBoxExportClearRoute.Controls.Add(this.labelELR);
            this.groupBoxExportClearRoute.Controls.Add(this.textBoxOutputFileName);
            this.groupBoxExportClearRoute.Controls.Add(this.labelOutputFileName);
            this.groupBoxExportClearRoute.Location = new System.Drawing.Point(3, 94);
            this.groupBoxExportClearRoute.Name = "groupBoxExportClearRoute";
            this.groupBoxExportClearRoute.Size = new System.Drawing.Size(646, 474);
            this.groupBoxExportClearRoute.TabIndex = 79;
            this.groupBoxExportClearRoute.TabStop = false;
            this.groupBoxExportClearRoute.Text = "Export ClearRoute";
            // 
            // labelRightRail
            // 
            this.labelRightRail.AutoSize = true;
            this.labelRightRail.Location = new System.Drawing.Point(15, 451);
            this.labelRightRail.Name = "labelRightRail";
            this.labelRightRail.Size = new System.Drawing.Size(48, 13);
            this.labelRightRail.TabIndex = 149;
            this.labelRightRail.Text = "Right rail";
            // 
            // labelLeftRail
            // 
            this.labelLeftRail.AutoSize = true;
            this.labelLeftRail.Location = new System.Drawing.Point(15, 428);
            this.labelLeftRail.Name = "labelLeftRail";
            this.labelLeftRail.Size = new System.Drawing.Size(41, 13);
            this.labelLeftRail.TabIndex = 148;
            this.labelLeftRail.Text = "Left rail";
            // 
            // textBoxMODE
            // 
            this.textBoxMODE.Location = new System.Drawing.Point(461, 147);
            this.textBoxMODE.Name = "textBoxMODE";
            this.textBoxMODE.Size = new System.Drawing.Size(172, 20);
            this.textBoxMODE.TabIndex = 147;
            this.textBoxMODE.Leave += new System.EventHandler(this.textBoxMODE_Leave);
            // 
            // labelMODE
            // 
            this.labelMODE.AutoSize = true;
            this.labelMODE.Location = new System.Drawing.Point(337, 150);
            this.labelMODE.Name = "labelMODE";
            this.labelMODE.Size = new System.Drawing.Size(118, 13);
            this.labelMODE.TabIndex = 146;
            this.labelMODE.Text = "Method of data capture";
            // 
            // textBoxDATE
            // 
            this.textBoxDATE.Location = new System.Drawing.Point(461, 47);
            this.textBoxDATE.Name = "textBoxDATE";
            this.textBoxDATE.Size = new System.Drawing.Size(172, 20);
            this.textBoxDATE.TabIndex = 145;
            this.textBoxDATE.Leave += new System.EventHandler(this.textBoxDATE_Leave);
            // 
            // labelDATE
            // 
            this.labelDATE.AutoSize = true;
            this.labelDATE.Location = new System.Drawing.Point(337, 50);
            this.labelDATE.Name = "labelDATE";
            this.labelDATE.Size = new System.Drawing.Size(72, 13);
            this.labelDATE.TabIndex = 144;
            this.labelDATE.Text = "Measure date";
            // 
            // labelTrackTTT
            // 
            this.labelTrackTTT.AutoSize = true;
            this.labelTrackTTT.Location = new System.Drawing.Point(15, 228);
            this.labelTrackTTT.Name = "labelTrackTTT";
            this.labelTrackTTT.Size = new System.Drawing.Size(55, 13);
            this.labelTrackTTT.TabIndex = 143;
            this.labelTrackTTT.Text = "Tolerance";
            // 
            // labelTrackCpJ
            // 
            this.labelTrackCpJ.AutoSize = true;
            this.labelTrackCpJ.Location = new System.Drawing.Point(16, 378);
            this.labelTrackCpJ.Name = "labelTrackCpJ";
            this.labelTrackCpJ.Size = new System.Drawing.Size(61, 13);
            this.labelTrackCpJ.TabIndex = 142;
            this.labelTrackCpJ.Text = "Cant + 10m";
            // 
            // labelTrackCmJ
            // 
            this.labelTrackCmJ.AutoSize = true;
            this.labelTrackCmJ.Location = new System.Drawing.Point(16, 353);
            this.labelTrackCmJ.Name = "labelTrackCmJ";
            this.labelTrackCmJ.Size = new System.Drawing.Size(58, 13);
            this.labelTrackCmJ.TabIndex = 141;
            this.labelTrackCmJ.Text = "Cant - 10m";
            // 
            // labelTrackRpJ
            // 
            this.labelTrackRpJ.AutoSize = true;
            this.labelTrackRpJ.Location = new System.Drawing.Point(15, 328);
            this.labelTrackRpJ.Name = "labelTrackRpJ";
            this.labelTrackRpJ.Size = new System.Drawing.Size(72, 13);
            this.labelTrackRpJ.TabIndex = 140;
            this.labelTrackRpJ.Text = "Radius + 10m";
            // 
            // labelTrackRmJ
            // 
            this.labelTrackRmJ.AutoSize = true;
            this.labelTrackRmJ.Location = new System.Drawing.Point(15, 303);
            this.labelTrackRmJ.Name = "labelTrackRmJ";
            this.labelTrackRmJ.Size = new System.Drawing.Size(69, 13);
            this.labelTrackRmJ.TabIndex = 139;
            this.labelTrackRmJ.Text = "Radius - 10m";
            // 
            // labelTrackLSP
            // 
            this.labelTrackLSP.AutoSize = true;
            this.labelTrackLSP.Location = new System.Drawing.Point(15, 253);
            this.labelTrackLSP.Name = "labelTrackLSP";
            this.labelTrackLSP.Size = new System.Drawing.Size(59, 13);
            this.labelTrackLSP.TabIndex = 138;
            this.labelTrackLSP.Text = "Line speed";
            // 
            // labelTrackVRA
            // 
            this.labelTrackVRA.AutoSize = true;
            this.labelTrackVRA.Location = new System.Drawing.Point(15, 403);
            this.labelTrackVRA.Name = "labelTrackVRA";
            this.labelTrackVRA.Size = new System.Drawing.Size(73, 13);
            this.labelTrackVRA.TabIndex = 137;
            this.labelTrackVRA.Text = "Vertical radius";
            // 
            // labelTrackRAD
            // 
            this.labelTrackRAD.AutoSize = true;
            this.labelTrackRAD.Location = new System.Drawing.Point(15, 278);
            this.labelTrackRAD.Name = "labelTrackRAD";
            this.labelTrackRAD.Size = new System.Drawing.Size(66, 13);
            this.labelTrackRAD.TabIndex = 136;
            this.labelTrackRAD.Text = "Curve radius";
            // 
            // labelTrackId
            // 
            this.labelTrackId.AutoSize = true;
            this.labelTrackId.Location = new System.Drawing.Point(15, 203);
            this.labelTrackId.Name = "labelTrackId";
            this.labelTrackId.Size = new System.Drawing.Size(46, 13);
            this.labelTrackId.TabIndex = 135;
            this.labelTrackId.Text = "Track id";
            // 
            // textBoxSYS
            // 
            this.textBoxSYS.Location = new System.Drawing.Point(461, 122);
            this.textBoxSYS.Name = "textBoxSYS";
            this.textBoxSYS.Size = new System.Drawing.Size(172, 20);
            this.textBoxSYS.TabIndex = 118;
            this.textBoxSYS.Leave += new System.EventHandler(this.textBoxSYS_Leave);
            // 
            // labelSYS
            // 
            this.labelSYS.AutoSize = true;
            this.labelSYS.Location = new System.Drawing.Point(337, 125);
            this.labelSYS.Name = "labelSYS";
            this.labelSYS.Size = new System.Drawing.Size(87, 13);
            this.labelSYS.TabIndex = 117;
            this.labelSYS.Text = "Unique system id";
            // 
            // textBoxCUS
            // 
            this.textBoxCUS.Location = new System.Drawing.Point(461, 97);
            this.textBoxCUS.Name = "textBoxCUS";
            this.textBoxCUS.Size = new System.Drawing.Size(172, 20);
            this.textBoxCUS.TabIndex = 116;
            this.textBoxCUS.Leave += new System.EventHandler(this.textBoxCUS_Leave);
            // 
            // labelCUS
            // 
            this.labelCUS.AutoSize = true;
            this.labelCUS.Location = new System.Drawing.Point(337, 100);
            this.labelCUS.Name = "labelCUS";
            this.labelCUS.Size = new System.Drawing.Size(62, 13);
            this.labelCUS.TabIndex = 115;
            this.labelCUS.Text = "Customer id";
            // 
            // textBoxKEY
            // 
            this.textBoxKEY.Location = new System.Drawing.Point(461, 72);
            this.textBoxKEY.Name = "textBoxKEY";
            this.textBoxKEY.Size = new System.Drawing.Size(172, 20);
            this.textBoxKEY.TabIndex = 114;
            this.textBoxKEY.Leave += new System.EventHandler(this.textBoxKEY_Leave);
            // 
            // labelKEY
            // 
            this.labelKEY.AutoSize = true;
            this.labelKEY.Location = new System.Drawing.Point(337, 75);
            this.labelKEY.Name = "labelKEY";
            this.labelKEY.Size = new System.Drawing.Size(72, 13);
            this.labelKEY.TabIndex = 113;
            this.labelKEY.Text = "System key id";
            // 
            // textBoxSYD
            // 
            this.textBoxSYD.Enabled = false;
            this.textBoxSYD.Location = new System.Drawing.Point(461, 22);
            this.textBoxSYD.Name = "textBoxSYD";
            this.textBoxSYD.Size = new System.Drawing.Size(172, 20);
            this.textBoxSYD.TabIndex = 112;
            this.textBoxSYD.Leave += new System.EventHandler(this.textBoxSYD_Leave);
            // 
            // labelSYD
            // 
            this.labelSYD.AutoSize = true;
            this.labelSYD.Location = new System.Drawing.Point(337, 25);
            this.labelSYD.Name = "labelSYD";
            this.labelSYD.Size = new System.Drawing.Size(65, 13);
            this.labelSYD.TabIndex = 111;
            this.labelSYD.Text = "System date";
            // 
            // panelCearRouteTrack4
            // 
            this.panelCearRouteTrack4.Location = new System.Drawing.Point(512, 175);
            this.panelCearRouteTrack4.Name = "panelCearRouteTrack4";
            this.panelCearRouteTrack4.Size = new System.Drawing.Size(128, 294);
            this.panelCearRouteTrack4.TabIndex = 110;
            // 
            // panelCearRouteTrack3
            // 
            this.panelCearRouteTrack3.Location = new System.Drawing.Point(376, 175);
            this.panelCearRouteTrack3.Name = "panelCearRouteTrack3";
            this.panelCearRouteTrack3.Size = new System.Drawing.Size(128, 294);
            this.panelCearRouteTrack3.TabIndex = 109;
            // 
            // panelCearRouteTrack2
            // 
            this.panelCearRouteTrack2.Location = new System.Drawing.Point(240, 175);
            this.panelCearRouteTrack2.Name = "panelCearRouteTrack2";
            this.panelCearRouteTrack2.Size = new System.Drawing.Size(128, 294);
            this.panelCearRouteTrack2.TabIndex = 108;
            // 
            // panelCearRouteTrack1
            // 
            this.panelCearRouteTrack1.Location = new System.Drawing.Point(104, 175);
            this.panelCearRouteTrack1.Name = "panelCearRouteTrack1";
            this.panelCearRouteTrack1.Size = new System.Drawing.Size(128, 294);
            this.panelCearRouteTrack1.TabIndex = 107;
            // 
            // labelExportKm
            // 
            this.labelExportKm.AutoSize = true;
            this.labelExportKm.Location = new System.Drawing.Point(246, 125);
            this.labelExportKm.Name = "labelExportKm";
            this.labelExportKm.Size = new System.Drawing.Size(21, 13);
            this.labelExportKm.TabIndex = 106;
            this.labelExportKm.Text = "km";
            // 
            // labelExportNTK
            // 
            this.labelExportNTK.AutoSize = true;
            this.labelExportNTK.Location = new System.Drawing.Point(14, 150);
            this.labelExportNTK.Name = "labelExportNTK";
            this.labelExportNTK.Size = new System.Drawing.Size(88, 13);
            this.labelExportNTK.TabIndex = 89;
            this.labelExportNTK.Text = "Number of tracks";
            // 
            // textBoxExportDIST
            // 
            this.textBoxExportDIST.Location = new System.Drawing.Point(141, 122);
            this.textBoxExportDIST.Name = "textBoxExportDIST";
            this.textBoxExportDIST.Size = new System.Drawing.Size(99, 20);
            this.textBoxExportDIST.TabIndex = 88;
            this.textBoxExportDIST.Leave += new System.EventHandler(this.textBoxExportDIST_Leave);
            // 
            // textBoxExportNAME
            // 
            this.textBoxExportNAME.Location = new System.Drawing.Point(141, 97);
            this.textBoxExportNAME.Name = "textBoxExportNAME";
            this.textBoxExportNAME.Size = new System.Drawing.Size(172, 20);
            this.textBoxExportNAME.TabIndex = 87;
            this.textBoxExportNAME.Leave += new System.EventHandler(this.textBoxExportNAME_Leave);
            // 
            // labelFileExtension
            // 
            this.labelFileExtension.AutoSize = true;
            this.labelFileExtension.Location = new System.Drawing.Point(14, 50);
            this.labelFileExtension.Name = "labelFileExtension";
            this.labelFileExtension.Size = new System.Drawing.Size(71, 13);
            this.labelFileExtension.TabIndex = 86;
            this.labelFileExtension.Text = "File extension";
            // 
            // numericUpDownExportNTK
            // 
            this.numericUpDownExportNTK.Location = new System.Drawing.Point(141, 147);
            this.numericUpDownExportNTK.Maximum = new decimal(new int[] {
            4,
            0,
            0,
            0});
            this.numericUpDownExportNTK.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownExportNTK.Name = "numericUpDownExportNTK";
            this.numericUpDownExportNTK.Size = new System.Drawing.Size(58, 20);
            this.numericUpDownExportNTK.TabIndex = 85;
            this.numericUpDownExportNTK.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownExportNTK.ValueChanged += new System.EventHandler(this.numericUpDownExportNTK_ValueChanged);
            // 
            // textBoxExportELR
            // 
            this.textBoxExportELR.Location = new System.Drawing.Point(141, 72);
            this.textBoxExportELR.Name = "textBoxExportELR";
            this.textBoxExportELR.Size = new System.Drawing.Size(172, 20);
            this.textBoxExportELR.TabIndex = 84;
            this.textBoxExportELR.Leave += new System.EventHandler(this.textBoxExportELR_Leave);
            // 
            // labelExportDIST
            // 
            this.labelExportDIST.AutoSize = true;
            this.labelExportDIST.Location = new System.Drawing.Point(14, 125);
            this.labelExportDIST.Name = "labelExportDIST";
            this.labelExportDIST.Size = new System.Drawing.Size(49, 13);
            this.labelExportDIST.TabIndex = 83;
            this.labelExportDIST.Text = "Distance";
            // 
            // labelExportNAME
            // 
            this.labelExportNAME.AutoSize = true;
            this.labelExportNAME.Location = new System.Drawing.Point(14, 100);
            this.labelExportNAME.Name = "labelExportNAME";
            this.labelExportNAME.Size = new System.Drawing.Size(111, 13);
            this.labelExportNAME.TabIndex = 81;
            this.labelExportNAME.Text = "Description, keywords";
            // 
            // comboBoxFileExtension
            // 
            this.comboBoxFileExtension.FormattingEnabled = true;
            this.comboBoxFileExtension.Location = new System.Drawing.Point(141, 47);
            this.comboBoxFileExtension.Name = "comboBoxFileExtension";
            this.comboBoxFileExtension.Size = new System.Drawing.Size(172, 21);
            this.comboBoxFileExtension.TabIndex = 80;
            this.comboBoxFileExtension.SelectedIndexChanged += new System.EventHandler(this.comboBoxExportFileExtension_SelectedIndexChanged);
            // 
            // labelELR
            // 
            this.labelELR.AutoSize = true;
            this.labelELR.Location = new System.Drawing.Point(14, 75);
            this.labelELR.Name = "labelELR";
            this.labelELR.Size = new System.Drawing.Size(121, 13);
            this.labelELR.TabIndex = 79;
            this.labelELR.Text = "Engineers line reference";
            // 
            // textBoxExportFolder
            // 
            this.textBoxExportFolder.Location = new System.Drawing.Point(111, 60);
            this.textBoxExportFolder.Name = "textBoxExportFolder";
            this.textBoxExportFolder.Size = new System.Drawing.Size(365, 20);
            this.textBoxExportFolder.TabIndex = 81;
            // 
            // labelExportFolder
            // 
            this.labelExportFolder.AutoSize = true;
            this.labelExportFolder.Location = new System.Drawing.Point(18, 63);
            this.labelExportFolder.Name = "labelExportFolder";
            this.labelExportFolder.Size = new System.Drawing.Size(66, 13);
            this.labelExportFolder.TabIndex = 80;
            this.labelExportFolder.Text = "Export folder";
            // 
            // buttonExportFolder
            // 
            this.buttonExportFolder.Location = new System.Drawing.Point(482, 58);
            this.buttonExportFolder.Name = "buttonExportFolder";
            this.buttonExportFolder.Size = new System.Drawing.Size(25, 22);
            this.buttonExportFolder.TabIndex = 82;
            this.buttonExportFolder.Text = "...";
            this.buttonExportFolder.UseVisualStyleBackColor = true;
            this.buttonExportFolder.Click += new System.EventHandler(this.buttonExportFolder_Click);
            // 
            // labelNodeText
            // 
            this.labelNodeText.AutoSize = true;
            this.labelNodeText.Location = new System.Drawing.Point(249, 13);
            this.labelNodeText.Name = "labelNodeText";
            this.labelNodeText.Size = new System.Drawing.Size(36, 13);
            this.labelNodeText.TabIndex = 83;
            this.labelNodeText.Text = "Node:";
            // 
            // buttonExport
            // 
            this.buttonExport.Location = new System.Drawing.Point(572, 578);
            this.buttonExport.Name = "buttonExport";
            this.buttonExport.Size = new System.Drawing.Size(70, 22);
            this.buttonExport.TabIndex = 84;
            this.buttonExport.Text = "Export";
            this.buttonExport.UseVisualStyleBackColor = true;
            this.buttonExport.Click += new System.EventHandler(this.buttonExport_Click);
            // 
            // labelGaugeDim
            // 
            this.labelGaugeDim.AutoSize = true;
            this.labelGaugeDim.Location = new System.Drawing.Point(639, 13);
            this.labelGaugeDim.Name = "labelGaugeDim";
            this.labelGaugeDim.Size = new System.Drawing.Size(15, 13);
            this.labelGaugeDim.TabIndex = 150;
            this.labelGaugeDim.Text = "m";
            // 
            // textBoxGauge
            // 
            this.textBoxGauge.Location = new System.Drawing.Point(585, 10);
            this.textBoxGauge.Name = "textBoxGauge";
            this.textBoxGauge.Size = new System.Drawing.Size(51, 20);
            this.textBoxGauge.TabIndex = 149;
            this.textBoxGauge.Leave += new System.EventHandler(this.textBoxGauge_Leave);
            // 
            // labelGauge
            // 
            this.labelGauge.AutoSize = true;
            this.labelGauge.Location = new System.Drawing.Point(528, 13);
            this.labelGauge.Name = "labelGauge";
            this.labelGauge.Size = new System.Drawing.Size(39, 13);
            this.labelGauge.TabIndex = 148;
            this.labelGauge.Text = "Gauge";
            // 
            // labelCantBaseDim
            // 
            this.labelCantBaseDim.AutoSize = true;
            this.labelCantBaseDim.Location = new System.Drawing.Point(639, 38);
            this.labelCantBaseDim.Name = "labelCantBaseDim";
            this.labelCantBaseDim.Size = new System.Drawing.Size(15, 13);
            this.labelCantBaseDim.TabIndex = 153;
            this.labelCantBaseDim.Text = "m";
            // 
            // textBoxCantBase
            // 
            this.textBoxCantBase.Location = new System.Drawing.Point(585, 35);
            this.textBoxCantBase.Name = "textBoxCantBase";
            this.textBoxCantBase.Size = new System.Drawing.Size(51, 20);
            this.textBoxCantBase.TabIndex = 152;
            this.textBoxCantBase.Leave += new System.EventHandler(this.textBoxCantBase_Leave);
            // 
            // labelRailCentre
            // 
            this.labelRailCentre.AutoSize = true;
            this.labelRailCentre.Location = new System.Drawing.Point(528, 38);
            this.labelRailCentre.Name = "labelRailCentre";
            this.labelRailCentre.Size = new System.Drawing.Size(55, 13);
            this.labelRailCentre.TabIndex = 151;
            this.labelRailCentre.Text = "Cant base";
            // 
            // PanelModifyClearRouteParameters
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelCantBaseDim);
            this.Controls.Add(this.textBoxCantBase);
            this.Controls.Add(this.labelRailCentre);
            this.Controls.Add(this.labelGaugeDim);
            this.Controls.Add(this.buttonExport);
            this.Controls.Add(this.textBoxGauge);
            this.Controls.Add(this.labelGauge);
            this.Controls.Add(this.labelNodeText);
            this.Controls.Add(this.buttonExportFolder);
            this.Controls.Add(this.textBoxExportFolder);
            this.Controls.Add(this.labelExportFolder);
            this.Controls.Add(this.groupBoxExportClearRoute);
            this.Controls.Add(this.textBoxDescription);
            this.Controls.Add(this.labelDescription);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.labelName);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonSaveToTemplate);
            this.Name = "PanelModifyClearRouteParameters";
            this.Size = new System.Drawing.Size(664, 609);
            this.groupBoxExportClearRoute.ResumeLayout(false);
            this.groupBoxExportClearRoute.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownExportNTK)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonSaveToTemplate;
        private System.Windows.Forms.Button buttonOk;
        private System.Windows.Forms.TextBox textBoxDescription;
        private System.Windows.Forms.Label labelDescription;
        private System.Windows.Forms.TextBox textBoxName;
        private System.Windows.Forms.Label labelName;
        private System.Windows.Forms.TextBox textBoxOutputFileName;
        private System.Windows.Forms.Label labelOutputFileName;
        private System.Windows.Forms.GroupBox groupBoxExportClearRoute;
        private System.Windows.Forms.TextBox textBoxExportELR;
        private System.Windows.Forms.Label labelExportDIST;
        private System.Windows.Forms.Label labelExportNAME;
        private System.Windows.Forms.ComboBox comboBoxFileExtension;
        private System.Windows.Forms.Label labelELR;
        private System.Windows.Forms.Label labelExportNTK;
        private System.Windows.Forms.TextBox textBoxExportDIST;
        private System.Windows.Forms.TextBox textBoxExportNAME;
        private System.Windows.Forms.Label labelFileExtension;
        private System.Windows.Forms.NumericUpDown numericUpDownExportNTK;
        private System.Windows.Forms.TextBox textBoxExportFolder;
        private System.Windows.Forms.Label labelExportFolder;
        private System.Windows.Forms.Button buttonExportFolder;
        private System.Windows.Forms.Label labelExportKm;
        private System.Windows.Forms.Label labelNodeText;
        private ValraVan.Forms.Analysis.PanelCearRouteTrack panelCearRouteTrack1;
        private ValraVan.Forms.Analysis.PanelCearRouteTrack panelCearRouteTrack4;
        private ValraVan.Forms.Analysis.PanelCearRouteTrack panelCearRouteTrack3;
        private ValraVan.Forms.Analysis.PanelCearRouteTrack panelCearRouteTrack2;
        private System.Windows.Forms.TextBox textBoxSYS;
        private System.Windows.Forms.Label labelSYS;
        private System.Windows.Forms.TextBox textBoxCUS;
        private System.Windows.Forms.Label labelCUS;
        private System.Windows.Forms.TextBox textBoxKEY;
        private System.Windows.Forms.Label labelKEY;
        private System.Windows.Forms.TextBox textBoxSYD;
        private System.Windows.Forms.Label labelSYD;
        private System.Windows.Forms.Label labelTrackTTT;
        private System.Windows.Forms.Label labelTrackCpJ;
        private System.Windows.Forms.Label labelTrackCmJ;
        private System.Windows.Forms.Label labelTrackRpJ;
        private System.Windows.Forms.Label labelTrackRmJ;
        private System.Windows.Forms.Label labelTrackLSP;
        private System.Windows.Forms.Label labelTrackVRA;
        private System.Windows.Forms.Label labelTrackRAD;
        private System.Windows.Forms.Label labelTrackId;
        private System.Windows.Forms.TextBox textBoxDATE;
        private System.Windows.Forms.Label labelDATE;
        private System.Windows.Forms.TextBox textBoxMODE;
        private System.Windows.Forms.Label labelMODE;
        private System.Windows.Forms.Button buttonExport;
        private System.Windows.Forms.Label labelGaugeDim;
        private System.Windows.Forms.TextBox textBoxGauge;
        private System.Windows.Forms.Label labelGauge;
        private System.Windows.Forms.Label labelCantBaseDim;
        private System.Windows.Forms.TextBox textBoxCantBase;
        private System.Windows.Forms.Label labelRailCentre;
        private System.Windows.Forms.Label labelRightRail;
        private System.Windows.Forms.Label labelLeftRail;
    }
}
