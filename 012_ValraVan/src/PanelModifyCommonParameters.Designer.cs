namespace ValraVan {
    partial class PanelModifyCommonParameters {
        /// <summary> 
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && ( components != null )) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent() {
            this.buttonCancel = new System.Windows.Forms.Button();
            this.panelDeactivatedPoints = new System.Windows.Forms.Panel();
            this.labelDeactivatedPoints = new System.Windows.Forms.Label();
            this.groupBoxColors = new System.Windows.Forms.GroupBox();
            this.panelGraphicBackground = new System.Windows.Forms.Panel();
            this.labelGraphicBackground = new System.Windows.Forms.Label();
            this.buttonOk = new System.Windows.Forms.Button();
            this.groupBoxLayer = new System.Windows.Forms.GroupBox();
            this.labelLayer0 = new System.Windows.Forms.Label();
            this.textBoxLayer0 = new System.Windows.Forms.TextBox();
            this.panelLayer0Color = new System.Windows.Forms.Panel();
            this.labelPolylineStraightVerteces = new System.Windows.Forms.Label();
            this.panelPolylineStraightVertecesColor = new System.Windows.Forms.Panel();
            this.textBoxPolylineStraightVerteces = new System.Windows.Forms.TextBox();
            this.labelCollision = new System.Windows.Forms.Label();
            this.textBoxCollision = new System.Windows.Forms.TextBox();
            this.panelCollisionColor = new System.Windows.Forms.Panel();
            this.labelDimensions = new System.Windows.Forms.Label();
            this.textBoxDimensions = new System.Windows.Forms.TextBox();
            this.panelDimensionsColor = new System.Windows.Forms.Panel();
            this.labelClearance = new System.Windows.Forms.Label();
            this.textBoxClearance = new System.Windows.Forms.TextBox();
            this.panelClearanceColor = new System.Windows.Forms.Panel();
            this.labelRailFigures = new System.Windows.Forms.Label();
            this.textBoxRailFigures = new System.Windows.Forms.TextBox();
            this.panelRailFiguresColor = new System.Windows.Forms.Panel();
            this.labelAreaOfInterest = new System.Windows.Forms.Label();
            this.textBoxAreaOfInterest = new System.Windows.Forms.TextBox();
            this.panelAreaOfInterestColor = new System.Windows.Forms.Panel();
            this.labelPolylineStraight = new System.Windows.Forms.Label();
            this.textBoxPolylineStraight = new System.Windows.Forms.TextBox();
            this.panelPolylineStraightColor = new System.Windows.Forms.Panel();
            this.labelPoints = new System.Windows.Forms.Label();
            this.textBoxPoints = new System.Windows.Forms.TextBox();
            this.panelPointsColor = new System.Windows.Forms.Panel();
            this.labelUser5 = new System.Windows.Forms.Label();
            this.textBoxUser5 = new System.Windows.Forms.TextBox();
            this.panelUser5Color = new System.Windows.Forms.Panel();
            this.labelUser4 = new System.Windows.Forms.Label();
            this.textBoxUser4 = new System.Windows.Forms.TextBox();
            this.panelUser4Color = new System.Windows.Forms.Panel();
            this.labelUser3 = new System.Windows.Forms.Label();
            this.textBoxUser3 = new System.Windows.Forms.TextBox();
            this.panelUser3Color = new System.Windows.Forms.Panel();
            this.labelUser2 = new System.Windows.Forms.Label();
            this.textBoxUser2 = new System.Windows.Forms.TextBox();
            this.panelUser2Color = new System.Windows.Forms.Panel();
            this.labelUser1 = new System.Windows.Forms.Label();
            this.textBoxUser1 = new System.Windows.Forms.TextBox();
            this.panelUser1Color = new System.Windows.Forms.Panel();
            this.labelTitle = new System.Windows.Forms.Label();
            this.textBoxCantBase = new System.Windows.Forms.TextBox();
            this.labelCantBase = new System.Windows.Forms.Label();
            this.textBoxNormGauge = new System.Windows.Forms.TextBox();
            this.labelNormGauge = new System.Windows.Forms.Label();
            this.groupBoxBaseValues = new System.Windows.Forms.GroupBox();
            this.labelCantBaseDim = new System.Windows.Forms.Label();
            this.labelNormGaugeDim = new System.Windows.Forms.Label();
            this.textBoxMaxPointsPerSection = new System.Windows.Forms.TextBox();
            this.labelMaxPointsPerSection = new System.Windows.Forms.Label();
            this.labelScannerDhDim = new System.Windows.Forms.Label();
            this.labelScannerDqDim = new System.Windows.Forms.Label();
            this.textBoxScannerDh = new System.Windows.Forms.TextBox();
            this.labelScannerDh = new System.Windows.Forms.Label();
            this.textBoxScannerDq = new System.Windows.Forms.TextBox();
            this.labelScannerDq = new System.Windows.Forms.Label();
            this.groupBoxLayers1 = new System.Windows.Forms.GroupBox();
            this.labelProjectBasedParameters = new System.Windows.Forms.Label();
            this.groupBoxCoordinateSystem = new System.Windows.Forms.GroupBox();
            this.radioButtonRailSystem = new System.Windows.Forms.RadioButton();
            this.radioButtonGlobalSystem = new System.Windows.Forms.RadioButton();
            this.labelComboRailFigures = new System.Windows.Forms.Label();
            this.buttonSelectRailFigureFolder = new System.Windows.Forms.Button();
            this.comboBoxRailFigures = new System.Windows.Forms.ComboBox();
            this.userGraphics1 = new SiDraw.UserGraphics();
            this.groupBoxChainageDxfExport = new System.Windows.Forms.GroupBox();
            this.radioButtonChainageDBStandard = new System.Windows.Forms.RadioButton();
            this.radioButtonChainageNormal = new System.Windows.Forms.RadioButton();
            this.groupBoxColors.SuspendLayout();
            this.groupBoxLayer.SuspendLayout();
            this.groupBoxBaseValues.SuspendLayout();
            this.groupBoxLayers1.SuspendLayout();
            this.groupBoxCoordinateSystem.SuspendLayout();
            this.groupBoxChainageDxfExport.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(535, 560);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(70, 22);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // panelDeactivatedPoints
            // 
            this.panelDeactivatedPoints.Location = new System.Drawing.Point(163, 43);
            this.panelDeactivatedPoints.Name = "panelDeactivatedPoints";
            this.panelDeactivatedPoints.Size = new System.Drawing.Size(16, 16);
            this.panelDeactivatedPoints.TabIndex = 0;
            this.panelDeactivatedPoints.TabStop = true;
            this.panelDeactivatedPoints.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelDeactivatedColor_MouseUp);
            // 
            // labelDeactivatedPoints
            // 
            this.labelDeactivatedPoints.AutoSize = true;
            this.labelDeactivatedPoints.Location = new System.Drawing.Point(17, 45);
            this.labelDeactivatedPoints.Name = "labelDeactivatedPoints";
            this.labelDeactivatedPoints.Size = new System.Drawing.Size(99, 13);
            this.labelDeactivatedPoints.TabIndex = 64;
            this.labelDeactivatedPoints.Text = "Deactivated points:";
            // 
            // groupBoxColors
            // 
            this.groupBoxColors.Controls.Add(this.panelGraphicBackground);
            this.groupBoxColors.Controls.Add(this.labelGraphicBackground);
            this.groupBoxColors.Controls.Add(this.panelDeactivatedPoints);
            this.groupBoxColors.Controls.Add(this.labelDeactivatedPoints);
            this.groupBoxColors.Location = new System.Drawing.Point(389, 54);
            this.groupBoxColors.Name = "groupBoxColors";
            this.groupBoxColors.Size = new System.Drawing.Size(209, 78);
            this.groupBoxColors.TabIndex = 70;
            this.groupBoxColors.TabStop = false;
            this.groupBoxColors.Text = "Colors";
            // 
            // panelGraphicBackground
            // 
            this.panelGraphicBackground.Location = new System.Drawing.Point(163, 19);
            this.panelGraphicBackground.Name = "panelGraphicBackground";
            this.panelGraphicBackground.Size = new System.Drawing.Size(16, 16);
            this.panelGraphicBackground.TabIndex = 65;
            this.panelGraphicBackground.TabStop = true;
            this.panelGraphicBackground.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelGraphicBackground_MouseUp);
            // 
            // labelGraphicBackground
            // 
            this.labelGraphicBackground.AutoSize = true;
            this.labelGraphicBackground.Location = new System.Drawing.Point(17, 21);
            this.labelGraphicBackground.Name = "labelGraphicBackground";
            this.labelGraphicBackground.Size = new System.Drawing.Size(112, 13);
            this.labelGraphicBackground.TabIndex = 66;
            this.labelGraphicBackground.Text = "Graphics background:";
            // 
            // buttonOk
            // 
            this.buttonOk.Location = new System.Drawing.Point(459, 560);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(70, 22);
            this.buttonOk.TabIndex = 2;
            this.buttonOk.Text = "Ok";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // groupBoxLayer
            // 
            this.groupBoxLayer.Controls.Add(this.labelLayer0);
            this.groupBoxLayer.Controls.Add(this.textBoxLayer0);
            this.groupBoxLayer.Controls.Add(this.panelLayer0Color);
            this.groupBoxLayer.Controls.Add(this.labelPolylineStraightVerteces);
            this.groupBoxLayer.Controls.Add(this.panelPolylineStraightVertecesColor);
            this.groupBoxLayer.Controls.Add(this.textBoxPolylineStraightVerteces);
            this.groupBoxLayer.Controls.Add(this.labelCollision);
            this.groupBoxLayer.Controls.Add(this.textBoxCollision);
            this.groupBoxLayer.Controls.Add(this.panelCollisionColor);
            this.groupBoxLayer.Controls.Add(this.labelDimensions);
            this.groupBoxLayer.Controls.Add(this.textBoxDimensions);
            this.groupBoxLayer.Controls.Add(this.panelDimensionsColor);
            this.groupBoxLayer.Controls.Add(this.labelClearance);
            this.groupBoxLayer.Controls.Add(this.textBoxClearance);
            this.groupBoxLayer.Controls.Add(this.panelClearanceColor);
            this.groupBoxLayer.Controls.Add(this.labelRailFigures);
            this.groupBoxLayer.Controls.Add(this.textBoxRailFigures);
            this.groupBoxLayer.Controls.Add(this.panelRailFiguresColor);
            this.groupBoxLayer.Controls.Add(this.labelAreaOfInterest);
            this.groupBoxLayer.Controls.Add(this.textBoxAreaOfInterest);
            this.groupBoxLayer.Controls.Add(this.panelAreaOfInterestColor);
            this.groupBoxLayer.Controls.Add(this.labelPolylineStraight);
            this.groupBoxLayer.Controls.Add(this.textBoxPolylineStraight);
            this.groupBoxLayer.Controls.Add(this.panelPolylineStraightColor);
            this.groupBoxLayer.Controls.Add(this.labelPoints);
            this.groupBoxLayer.Controls.Add(this.textBoxPoints);
            this.groupBoxLayer.Controls.Add(this.panelPointsColor);
            this.groupBoxLayer.Location = new System.Drawing.Point(21, 49);
            this.groupBoxLayer.Name = "groupBoxLayer";
            this.groupBoxLayer.Size = new System.Drawing.Size(349, 247);
            this.groupBoxLayer.TabIndex = 78;
            this.groupBoxLayer.TabStop = false;
            this.groupBoxLayer.Text = "Layers";
            // 
            // labelLayer0
            // 
            this.labelLayer0.AutoSize = true;
            this.labelLayer0.Location = new System.Drawing.Point(6, 23);
            this.labelLayer0.Name = "labelLayer0";
            this.labelLayer0.Size = new System.Drawing.Size(45, 13);
            this.labelLayer0.TabIndex = 110;
            this.labelLayer0.Text = "Layer 0:";
            // 
            // textBoxLayer0
            // 
            this.textBoxLayer0.Enabled = false;
            this.textBoxLayer0.Location = new System.Drawing.Point(151, 20);
            this.textBoxLayer0.Name = "textBoxLayer0";
            this.textBoxLayer0.Size = new System.Drawing.Size(146, 20);
            this.textBoxLayer0.TabIndex = 108;
            // 
            // panelLayer0Color
            // 
            this.panelLayer0Color.Location = new System.Drawing.Point(317, 23);
            this.panelLayer0Color.Name = "panelLayer0Color";
            this.panelLayer0Color.Size = new System.Drawing.Size(16, 16);
            this.panelLayer0Color.TabIndex = 109;
            this.panelLayer0Color.TabStop = true;
            this.panelLayer0Color.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelLayer0color_MouseUp);
            // 
            // labelPolylineStraightVerteces
            // 
            this.labelPolylineStraightVerteces.AutoSize = true;
            this.labelPolylineStraightVerteces.Location = new System.Drawing.Point(6, 94);
            this.labelPolylineStraightVerteces.Name = "labelPolylineStraightVerteces";
            this.labelPolylineStraightVerteces.Size = new System.Drawing.Size(127, 13);
            this.labelPolylineStraightVerteces.TabIndex = 80;
            this.labelPolylineStraightVerteces.Text = "Polyline straight verteces:";
            // 
            // panelPolylineStraightVertecesColor
            // 
            this.panelPolylineStraightVertecesColor.Location = new System.Drawing.Point(317, 94);
            this.panelPolylineStraightVertecesColor.Name = "panelPolylineStraightVertecesColor";
            this.panelPolylineStraightVertecesColor.Size = new System.Drawing.Size(16, 16);
            this.panelPolylineStraightVertecesColor.TabIndex = 5;
            this.panelPolylineStraightVertecesColor.TabStop = true;
            this.panelPolylineStraightVertecesColor.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelPolylineStraightVertecesColor_MouseUp);
            // 
            // textBoxPolylineStraightVerteces
            // 
            this.textBoxPolylineStraightVerteces.Location = new System.Drawing.Point(151, 91);
            this.textBoxPolylineStraightVerteces.Name = "textBoxPolylineStraightVerteces";
            this.textBoxPolylineStraightVerteces.Size = new System.Drawing.Size(146, 20);
            this.textBoxPolylineStraightVerteces.TabIndex = 4;
            // 
            // labelCollision
            // 
            this.labelCollision.AutoSize = true;
            this.labelCollision.Location = new System.Drawing.Point(6, 214);
            this.labelCollision.Name = "labelCollision";
            this.labelCollision.Size = new System.Drawing.Size(48, 13);
            this.labelCollision.TabIndex = 92;
            this.labelCollision.Text = "Collision:";
            // 
            // textBoxCollision
            // 
            this.textBoxCollision.Location = new System.Drawing.Point(151, 211);
            this.textBoxCollision.Name = "textBoxCollision";
            this.textBoxCollision.Size = new System.Drawing.Size(146, 20);
            this.textBoxCollision.TabIndex = 14;
            // 
            // panelCollisionColor
            // 
            this.panelCollisionColor.Location = new System.Drawing.Point(317, 214);
            this.panelCollisionColor.Name = "panelCollisionColor";
            this.panelCollisionColor.Size = new System.Drawing.Size(16, 16);
            this.panelCollisionColor.TabIndex = 15;
            this.panelCollisionColor.TabStop = true;
            this.panelCollisionColor.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelCollisionColor_MouseUp);
            // 
            // labelDimensions
            // 
            this.labelDimensions.AutoSize = true;
            this.labelDimensions.Location = new System.Drawing.Point(6, 190);
            this.labelDimensions.Name = "labelDimensions";
            this.labelDimensions.Size = new System.Drawing.Size(64, 13);
            this.labelDimensions.TabIndex = 89;
            this.labelDimensions.Text = "Dimensions:";
            // 
            // textBoxDimensions
            // 
            this.textBoxDimensions.Location = new System.Drawing.Point(151, 187);
            this.textBoxDimensions.Name = "textBoxDimensions";
            this.textBoxDimensions.Size = new System.Drawing.Size(146, 20);
            this.textBoxDimensions.TabIndex = 12;
            // 
            // panelDimensionsColor
            // 
            this.panelDimensionsColor.Location = new System.Drawing.Point(317, 190);
            this.panelDimensionsColor.Name = "panelDimensionsColor";
            this.panelDimensionsColor.Size = new System.Drawing.Size(16, 16);
            this.panelDimensionsColor.TabIndex = 13;
            this.panelDimensionsColor.TabStop = true;
            this.panelDimensionsColor.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelDimensionsColor_MouseUp);
            // 
            // labelClearance
            // 
            this.labelClearance.AutoSize = true;
            this.labelClearance.Location = new System.Drawing.Point(6, 166);
            this.labelClearance.Name = "labelClearance";
            this.labelClearance.Size = new System.Drawing.Size(58, 13);
            this.labelClearance.TabIndex = 86;
            this.labelClearance.Text = "Clearance:";
            // 
            // textBoxClearance
            // 
            this.textBoxClearance.Location = new System.Drawing.Point(151, 163);
            this.textBoxClearance.Name = "textBoxClearance";
            this.textBoxClearance.Size = new System.Drawing.Size(146, 20);
            this.textBoxClearance.TabIndex = 10;
            // 
            // panelClearanceColor
            // 
            this.panelClearanceColor.Location = new System.Drawing.Point(317, 166);
            this.panelClearanceColor.Name = "panelClearanceColor";
            this.panelClearanceColor.Size = new System.Drawing.Size(16, 16);
            this.panelClearanceColor.TabIndex = 11;
            this.panelClearanceColor.TabStop = true;
            this.panelClearanceColor.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelClearanceColor_MouseUp);
            // 
            // labelRailFigures
            // 
            this.labelRailFigures.AutoSize = true;
            this.labelRailFigures.Location = new System.Drawing.Point(6, 142);
            this.labelRailFigures.Name = "labelRailFigures";
            this.labelRailFigures.Size = new System.Drawing.Size(62, 13);
            this.labelRailFigures.TabIndex = 83;
            this.labelRailFigures.Text = "Rail figures:";
            // 
            // textBoxRailFigures
            // 
            this.textBoxRailFigures.Location = new System.Drawing.Point(151, 139);
            this.textBoxRailFigures.Name = "textBoxRailFigures";
            this.textBoxRailFigures.Size = new System.Drawing.Size(146, 20);
            this.textBoxRailFigures.TabIndex = 8;
            // 
            // panelRailFiguresColor
            // 
            this.panelRailFiguresColor.Location = new System.Drawing.Point(317, 142);
            this.panelRailFiguresColor.Name = "panelRailFiguresColor";
            this.panelRailFiguresColor.Size = new System.Drawing.Size(16, 16);
            this.panelRailFiguresColor.TabIndex = 9;
            this.panelRailFiguresColor.TabStop = true;
            this.panelRailFiguresColor.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelRailFiguresColor_MouseUp);
            // 
            // labelAreaOfInterest
            // 
            this.labelAreaOfInterest.AutoSize = true;
            this.labelAreaOfInterest.Location = new System.Drawing.Point(6, 118);
            this.labelAreaOfInterest.Name = "labelAreaOfInterest";
            this.labelAreaOfInterest.Size = new System.Drawing.Size(81, 13);
            this.labelAreaOfInterest.TabIndex = 77;
            this.labelAreaOfInterest.Text = "Area of interest:";
            // 
            // textBoxAreaOfInterest
            // 
            this.textBoxAreaOfInterest.Location = new System.Drawing.Point(151, 115);
            this.textBoxAreaOfInterest.Name = "textBoxAreaOfInterest";
            this.textBoxAreaOfInterest.Size = new System.Drawing.Size(146, 20);
            this.textBoxAreaOfInterest.TabIndex = 6;
            // 
            // panelAreaOfInterestColor
            // 
            this.panelAreaOfInterestColor.Location = new System.Drawing.Point(317, 118);
            this.panelAreaOfInterestColor.Name = "panelAreaOfInterestColor";
            this.panelAreaOfInterestColor.Size = new System.Drawing.Size(16, 16);
            this.panelAreaOfInterestColor.TabIndex = 7;
            this.panelAreaOfInterestColor.TabStop = true;
            this.panelAreaOfInterestColor.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelAreaOfInterestColor_MouseUp);
            // 
            // labelPolylineStraight
            // 
            this.labelPolylineStraight.AutoSize = true;
            this.labelPolylineStraight.Location = new System.Drawing.Point(6, 70);
            this.labelPolylineStraight.Name = "labelPolylineStraight";
            this.labelPolylineStraight.Size = new System.Drawing.Size(83, 13);
            this.labelPolylineStraight.TabIndex = 74;
            this.labelPolylineStraight.Text = "Polyline straight:";
            // 
            // textBoxPolylineStraight
            // 
            this.textBoxPolylineStraight.Location = new System.Drawing.Point(151, 67);
            this.textBoxPolylineStraight.Name = "textBoxPolylineStraight";
            this.textBoxPolylineStraight.Size = new System.Drawing.Size(146, 20);
            this.textBoxPolylineStraight.TabIndex = 2;
            // 
            // panelPolylineStraightColor
            // 
            this.panelPolylineStraightColor.Location = new System.Drawing.Point(317, 70);
            this.panelPolylineStraightColor.Name = "panelPolylineStraightColor";
            this.panelPolylineStraightColor.Size = new System.Drawing.Size(16, 16);
            this.panelPolylineStraightColor.TabIndex = 3;
            this.panelPolylineStraightColor.TabStop = true;
            this.panelPolylineStraightColor.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelPolylineStraightColor_MouseUp);
            // 
            // labelPoints
            // 
            this.labelPoints.AutoSize = true;
            this.labelPoints.Location = new System.Drawing.Point(6, 46);
            this.labelPoints.Name = "labelPoints";
            this.labelPoints.Size = new System.Drawing.Size(39, 13);
            this.labelPoints.TabIndex = 71;
            this.labelPoints.Text = "Points:";
            // 
            // textBoxPoints
            // 
            this.textBoxPoints.Location = new System.Drawing.Point(151, 43);
            this.textBoxPoints.Name = "textBoxPoints";
            this.textBoxPoints.Size = new System.Drawing.Size(146, 20);
            this.textBoxPoints.TabIndex = 0;
            // 
            // panelPointsColor
            // 
            this.panelPointsColor.Location = new System.Drawing.Point(317, 46);
            this.panelPointsColor.Name = "panelPointsColor";
            this.panelPointsColor.Size = new System.Drawing.Size(16, 16);
            this.panelPointsColor.TabIndex = 1;
            this.panelPointsColor.TabStop = true;
            this.panelPointsColor.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelPointsColor_MouseUp);
            // 
            // labelUser5
            // 
            this.labelUser5.AutoSize = true;
            this.labelUser5.Location = new System.Drawing.Point(6, 124);
            this.labelUser5.Name = "labelUser5";
            this.labelUser5.Size = new System.Drawing.Size(38, 13);
            this.labelUser5.TabIndex = 107;
            this.labelUser5.Text = "User5:";
            // 
            // textBoxUser5
            // 
            this.textBoxUser5.Location = new System.Drawing.Point(151, 121);
            this.textBoxUser5.Name = "textBoxUser5";
            this.textBoxUser5.Size = new System.Drawing.Size(146, 20);
            this.textBoxUser5.TabIndex = 24;
            this.textBoxUser5.TextChanged += new System.EventHandler(this.textBoxUser5_TextChanged);
            // 
            // panelUser5Color
            // 
            this.panelUser5Color.Location = new System.Drawing.Point(317, 124);
            this.panelUser5Color.Name = "panelUser5Color";
            this.panelUser5Color.Size = new System.Drawing.Size(16, 16);
            this.panelUser5Color.TabIndex = 25;
            this.panelUser5Color.TabStop = true;
            this.panelUser5Color.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelUser5Color_MouseUp);
            // 
            // labelUser4
            // 
            this.labelUser4.AutoSize = true;
            this.labelUser4.Location = new System.Drawing.Point(6, 100);
            this.labelUser4.Name = "labelUser4";
            this.labelUser4.Size = new System.Drawing.Size(38, 13);
            this.labelUser4.TabIndex = 104;
            this.labelUser4.Text = "User4:";
            // 
            // textBoxUser4
            // 
            this.textBoxUser4.Location = new System.Drawing.Point(151, 97);
            this.textBoxUser4.Name = "textBoxUser4";
            this.textBoxUser4.Size = new System.Drawing.Size(146, 20);
            this.textBoxUser4.TabIndex = 22;
            this.textBoxUser4.TextChanged += new System.EventHandler(this.textBoxUser4_TextChanged);
            // 
            // panelUser4Color
            // 
            this.panelUser4Color.Location = new System.Drawing.Point(317, 100);
            this.panelUser4Color.Name = "panelUser4Color";
            this.panelUser4Color.Size = new System.Drawing.Size(16, 16);
            this.panelUser4Color.TabIndex = 23;
            this.panelUser4Color.TabStop = true;
            this.panelUser4Color.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelUser4Color_MouseUp);
            // 
            // labelUser3
            // 
            this.labelUser3.AutoSize = true;
            this.labelUser3.Location = new System.Drawing.Point(6, 76);
            this.labelUser3.Name = "labelUser3";
            this.labelUser3.Size = new System.Drawing.Size(38, 13);
            this.labelUser3.TabIndex = 101;
            this.labelUser3.Text = "User3:";
            // 
            // textBoxUser3
            // 
            this.textBoxUser3.Location = new System.Drawing.Point(151, 73);
            this.textBoxUser3.Name = "textBoxUser3";
            this.textBoxUser3.Size = new System.Drawing.Size(146, 20);
            this.textBoxUser3.TabIndex = 20;
            this.textBoxUser3.TextChanged += new System.EventHandler(this.textBoxUser3_TextChanged);
            // 
            // panelUser3Color
            // 
            this.panelUser3Color.Location = new System.Drawing.Point(317, 76);
            this.panelUser3Color.Name = "panelUser3Color";
            this.panelUser3Color.Size = new System.Drawing.Size(16, 16);
            this.panelUser3Color.TabIndex = 21;
            this.panelUser3Color.TabStop = true;
            this.panelUser3Color.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelUser3Color_MouseUp);
            // 
            // labelUser2
            // 
            this.labelUser2.AutoSize = true;
            this.labelUser2.Location = new System.Drawing.Point(6, 52);
            this.labelUser2.Name = "labelUser2";
            this.labelUser2.Size = new System.Drawing.Size(38, 13);
            this.labelUser2.TabIndex = 98;
            this.labelUser2.Text = "User2:";
            // 
            // textBoxUser2
            // 
            this.textBoxUser2.Location = new System.Drawing.Point(151, 49);
            this.textBoxUser2.Name = "textBoxUser2";
            this.textBoxUser2.Size = new System.Drawing.Size(146, 20);
            this.textBoxUser2.TabIndex = 18;
            this.textBoxUser2.TextChanged += new System.EventHandler(this.textBoxUser2_TextChanged);
            // 
            // panelUser2Color
            // 
            this.panelUser2Color.Location = new System.Drawing.Point(317, 52);
            this.panelUser2Color.Name = "panelUser2Color";
            this.panelUser2Color.Size = new System.Drawing.Size(16, 16);
            this.panelUser2Color.TabIndex = 19;
            this.panelUser2Color.TabStop = true;
            this.panelUser2Color.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelUser2Color_MouseUp);
            // 
            // labelUser1
            // 
            this.labelUser1.AutoSize = true;
            this.labelUser1.Location = new System.Drawing.Point(6, 28);
            this.labelUser1.Name = "labelUser1";
            this.labelUser1.Size = new System.Drawing.Size(38, 13);
            this.labelUser1.TabIndex = 95;
            this.labelUser1.Text = "User1:";
            // 
            // textBoxUser1
            // 
            this.textBoxUser1.Location = new System.Drawing.Point(151, 25);
            this.textBoxUser1.Name = "textBoxUser1";
            this.textBoxUser1.Size = new System.Drawing.Size(146, 20);
            this.textBoxUser1.TabIndex = 16;
            this.textBoxUser1.TextChanged += new System.EventHandler(this.textBoxUser1_TextChanged);
            // 
            // panelUser1Color
            // 
            this.panelUser1Color.Location = new System.Drawing.Point(317, 28);
            this.panelUser1Color.Name = "panelUser1Color";
            this.panelUser1Color.Size = new System.Drawing.Size(16, 16);
            this.panelUser1Color.TabIndex = 17;
            this.panelUser1Color.TabStop = true;
            this.panelUser1Color.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelUser1Color_MouseUp);
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Location = new System.Drawing.Point(225, 24);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.labelTitle.Size = new System.Drawing.Size(145, 13);
            this.labelTitle.TabIndex = 80;
            this.labelTitle.Text = "Analysis Common Parameters";
            // 
            // textBoxCantBase
            // 
            this.textBoxCantBase.Location = new System.Drawing.Point(132, 51);
            this.textBoxCantBase.Name = "textBoxCantBase";
            this.textBoxCantBase.Size = new System.Drawing.Size(47, 20);
            this.textBoxCantBase.TabIndex = 118;
            // 
            // labelCantBase
            // 
            this.labelCantBase.AutoSize = true;
            this.labelCantBase.Location = new System.Drawing.Point(17, 54);
            this.labelCantBase.Name = "labelCantBase";
            this.labelCantBase.Size = new System.Drawing.Size(58, 13);
            this.labelCantBase.TabIndex = 117;
            this.labelCantBase.Text = "Cant base:";
            // 
            // textBoxNormGauge
            // 
            this.textBoxNormGauge.Location = new System.Drawing.Point(132, 24);
            this.textBoxNormGauge.Name = "textBoxNormGauge";
            this.textBoxNormGauge.Size = new System.Drawing.Size(47, 20);
            this.textBoxNormGauge.TabIndex = 116;
            // 
            // labelNormGauge
            // 
            this.labelNormGauge.AutoSize = true;
            this.labelNormGauge.Location = new System.Drawing.Point(17, 27);
            this.labelNormGauge.Name = "labelNormGauge";
            this.labelNormGauge.Size = new System.Drawing.Size(68, 13);
            this.labelNormGauge.TabIndex = 115;
            this.labelNormGauge.Text = "Norm gauge:";
            // 
            // groupBoxBaseValues
            // 
            this.groupBoxBaseValues.Controls.Add(this.labelCantBaseDim);
            this.groupBoxBaseValues.Controls.Add(this.labelNormGaugeDim);
            this.groupBoxBaseValues.Controls.Add(this.textBoxCantBase);
            this.groupBoxBaseValues.Controls.Add(this.labelCantBase);
            this.groupBoxBaseValues.Controls.Add(this.textBoxNormGauge);
            this.groupBoxBaseValues.Controls.Add(this.labelNormGauge);
            this.groupBoxBaseValues.Location = new System.Drawing.Point(389, 343);
            this.groupBoxBaseValues.Name = "groupBoxBaseValues";
            this.groupBoxBaseValues.Size = new System.Drawing.Size(209, 87);
            this.groupBoxBaseValues.TabIndex = 119;
            this.groupBoxBaseValues.TabStop = false;
            this.groupBoxBaseValues.Text = "Base values";
            // 
            // labelCantBaseDim
            // 
            this.labelCantBaseDim.AutoSize = true;
            this.labelCantBaseDim.Location = new System.Drawing.Point(185, 54);
            this.labelCantBaseDim.Name = "labelCantBaseDim";
            this.labelCantBaseDim.Size = new System.Drawing.Size(15, 13);
            this.labelCantBaseDim.TabIndex = 120;
            this.labelCantBaseDim.Text = "m";
            // 
            // labelNormGaugeDim
            // 
            this.labelNormGaugeDim.AutoSize = true;
            this.labelNormGaugeDim.Location = new System.Drawing.Point(185, 26);
            this.labelNormGaugeDim.Name = "labelNormGaugeDim";
            this.labelNormGaugeDim.Size = new System.Drawing.Size(15, 13);
            this.labelNormGaugeDim.TabIndex = 119;
            this.labelNormGaugeDim.Text = "m";
            // 
            // textBoxMaxPointsPerSection
            // 
            this.textBoxMaxPointsPerSection.Location = new System.Drawing.Point(531, 438);
            this.textBoxMaxPointsPerSection.Name = "textBoxMaxPointsPerSection";
            this.textBoxMaxPointsPerSection.Size = new System.Drawing.Size(67, 20);
            this.textBoxMaxPointsPerSection.TabIndex = 122;
            this.textBoxMaxPointsPerSection.TextChanged += new System.EventHandler(this.textBoxMaxPointsPerSection_TextChanged);
            // 
            // labelMaxPointsPerSection
            // 
            this.labelMaxPointsPerSection.AutoSize = true;
            this.labelMaxPointsPerSection.Location = new System.Drawing.Point(386, 441);
            this.labelMaxPointsPerSection.Name = "labelMaxPointsPerSection";
            this.labelMaxPointsPerSection.Size = new System.Drawing.Size(119, 13);
            this.labelMaxPointsPerSection.TabIndex = 121;
            this.labelMaxPointsPerSection.Text = "Max. points per section:";
            // 
            // labelScannerDhDim
            // 
            this.labelScannerDhDim.AutoSize = true;
            this.labelScannerDhDim.Location = new System.Drawing.Point(588, 493);
            this.labelScannerDhDim.Name = "labelScannerDhDim";
            this.labelScannerDhDim.Size = new System.Drawing.Size(15, 13);
            this.labelScannerDhDim.TabIndex = 128;
            this.labelScannerDhDim.Text = "m";
            // 
            // labelScannerDqDim
            // 
            this.labelScannerDqDim.AutoSize = true;
            this.labelScannerDqDim.Location = new System.Drawing.Point(588, 467);
            this.labelScannerDqDim.Name = "labelScannerDqDim";
            this.labelScannerDqDim.Size = new System.Drawing.Size(15, 13);
            this.labelScannerDqDim.TabIndex = 127;
            this.labelScannerDqDim.Text = "m";
            // 
            // textBoxScannerDh
            // 
            this.textBoxScannerDh.Location = new System.Drawing.Point(531, 490);
            this.textBoxScannerDh.Name = "textBoxScannerDh";
            this.textBoxScannerDh.Size = new System.Drawing.Size(51, 20);
            this.textBoxScannerDh.TabIndex = 126;
            // 
            // labelScannerDh
            // 
            this.labelScannerDh.AutoSize = true;
            this.labelScannerDh.Location = new System.Drawing.Point(386, 493);
            this.labelScannerDh.Name = "labelScannerDh";
            this.labelScannerDh.Size = new System.Drawing.Size(98, 13);
            this.labelScannerDh.TabIndex = 125;
            this.labelScannerDh.Text = "ScannerDh (virtual)";
            // 
            // textBoxScannerDq
            // 
            this.textBoxScannerDq.Location = new System.Drawing.Point(531, 464);
            this.textBoxScannerDq.Name = "textBoxScannerDq";
            this.textBoxScannerDq.Size = new System.Drawing.Size(51, 20);
            this.textBoxScannerDq.TabIndex = 124;
            // 
            // labelScannerDq
            // 
            this.labelScannerDq.AutoSize = true;
            this.labelScannerDq.Location = new System.Drawing.Point(386, 467);
            this.labelScannerDq.Name = "labelScannerDq";
            this.labelScannerDq.Size = new System.Drawing.Size(98, 13);
            this.labelScannerDq.TabIndex = 123;
            this.labelScannerDq.Text = "ScannerDq (virtual)";
            // 
            // groupBoxLayers1
            // 
            this.groupBoxLayers1.Controls.Add(this.labelUser1);
            this.groupBoxLayers1.Controls.Add(this.panelUser2Color);
            this.groupBoxLayers1.Controls.Add(this.textBoxUser1);
            this.groupBoxLayers1.Controls.Add(this.panelUser1Color);
            this.groupBoxLayers1.Controls.Add(this.labelUser5);
            this.groupBoxLayers1.Controls.Add(this.textBoxUser2);
            this.groupBoxLayers1.Controls.Add(this.labelUser2);
            this.groupBoxLayers1.Controls.Add(this.textBoxUser5);
            this.groupBoxLayers1.Controls.Add(this.panelUser3Color);
            this.groupBoxLayers1.Controls.Add(this.textBoxUser3);
            this.groupBoxLayers1.Controls.Add(this.panelUser5Color);
            this.groupBoxLayers1.Controls.Add(this.labelUser3);
            this.groupBoxLayers1.Controls.Add(this.panelUser4Color);
            this.groupBoxLayers1.Controls.Add(this.labelUser4);
            this.groupBoxLayers1.Controls.Add(this.textBoxUser4);
            this.groupBoxLayers1.Location = new System.Drawing.Point(21, 343);
            this.groupBoxLayers1.Name = "groupBoxLayers1";
            this.groupBoxLayers1.Size = new System.Drawing.Size(349, 156);
            this.groupBoxLayers1.TabIndex = 129;
            this.groupBoxLayers1.TabStop = false;
            this.groupBoxLayers1.Text = "Layers";
            // 
            // labelProjectBasedParameters
            // 
            this.labelProjectBasedParameters.AutoSize = true;
            this.labelProjectBasedParameters.Location = new System.Drawing.Point(241, 316);
            this.labelProjectBasedParameters.Name = "labelProjectBasedParameters";
            this.labelProjectBasedParameters.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.labelProjectBasedParameters.Size = new System.Drawing.Size(129, 13);
            this.labelProjectBasedParameters.TabIndex = 130;
            this.labelProjectBasedParameters.Text = "Project Based Parameters";
            // 
            // groupBoxCoordinateSystem
            // 
            this.groupBoxCoordinateSystem.Controls.Add(this.radioButtonRailSystem);
            this.groupBoxCoordinateSystem.Controls.Add(this.radioButtonGlobalSystem);
            this.groupBoxCoordinateSystem.Location = new System.Drawing.Point(389, 138);
            this.groupBoxCoordinateSystem.Name = "groupBoxCoordinateSystem";
            this.groupBoxCoordinateSystem.Size = new System.Drawing.Size(209, 74);
            this.groupBoxCoordinateSystem.TabIndex = 71;
            this.groupBoxCoordinateSystem.TabStop = false;
            this.groupBoxCoordinateSystem.Text = "Coordinate system";
            // 
            // radioButtonRailSystem
            // 
            this.radioButtonRailSystem.AutoSize = true;
            this.radioButtonRailSystem.Location = new System.Drawing.Point(21, 43);
            this.radioButtonRailSystem.Name = "radioButtonRailSystem";
            this.radioButtonRailSystem.Size = new System.Drawing.Size(78, 17);
            this.radioButtonRailSystem.TabIndex = 1;
            this.radioButtonRailSystem.TabStop = true;
            this.radioButtonRailSystem.Text = "Rail system";
            this.radioButtonRailSystem.UseVisualStyleBackColor = true;
            // 
            // radioButtonGlobalSystem
            // 
            this.radioButtonGlobalSystem.AutoSize = true;
            this.radioButtonGlobalSystem.Location = new System.Drawing.Point(21, 20);
            this.radioButtonGlobalSystem.Name = "radioButtonGlobalSystem";
            this.radioButtonGlobalSystem.Size = new System.Drawing.Size(90, 17);
            this.radioButtonGlobalSystem.TabIndex = 0;
            this.radioButtonGlobalSystem.TabStop = true;
            this.radioButtonGlobalSystem.Text = "Global system";
            this.radioButtonGlobalSystem.UseVisualStyleBackColor = true;
            // 
            // labelComboRailFigures
            // 
            this.labelComboRailFigures.AutoSize = true;
            this.labelComboRailFigures.Location = new System.Drawing.Point(27, 502);
            this.labelComboRailFigures.Name = "labelComboRailFigures";
            this.labelComboRailFigures.Size = new System.Drawing.Size(59, 13);
            this.labelComboRailFigures.TabIndex = 133;
            this.labelComboRailFigures.Text = "Rail figures";
            // 
            // buttonSelectRailFigureFolder
            // 
            this.buttonSelectRailFigureFolder.Location = new System.Drawing.Point(228, 517);
            this.buttonSelectRailFigureFolder.Name = "buttonSelectRailFigureFolder";
            this.buttonSelectRailFigureFolder.Size = new System.Drawing.Size(26, 22);
            this.buttonSelectRailFigureFolder.TabIndex = 132;
            this.buttonSelectRailFigureFolder.Text = "...";
            this.buttonSelectRailFigureFolder.UseVisualStyleBackColor = true;
            this.buttonSelectRailFigureFolder.Click += new System.EventHandler(this.buttonSelectRailFigureFolder_Click);
            // 
            // comboBoxRailFigures
            // 
            this.comboBoxRailFigures.FormattingEnabled = true;
            this.comboBoxRailFigures.Location = new System.Drawing.Point(30, 518);
            this.comboBoxRailFigures.Name = "comboBoxRailFigures";
            this.comboBoxRailFigures.Size = new System.Drawing.Size(192, 21);
            this.comboBoxRailFigures.TabIndex = 131;
            this.comboBoxRailFigures.SelectedIndexChanged += new System.EventHandler(this.comboBoxRailFigures_SelectedIndexChanged);
            // 
            // userGraphics1
            // 
            this.userGraphics1.BackColorPanel = System.Drawing.Color.Black;
            this.userGraphics1.CommandLineEnabled = true;
            this.userGraphics1.CoordinatesEnabled = true;
            this.userGraphics1.EventsDisabled = false;
            this.userGraphics1.Location = new System.Drawing.Point(263, 518);
            this.userGraphics1.MouseWheelDirection = false;
            this.userGraphics1.Name = "userGraphics1";
            this.userGraphics1.PointSize = -1.5D;
            this.userGraphics1.PointStyle = 0;
            this.userGraphics1.RandLinks = 40;
            this.userGraphics1.RandOben = 10;
            this.userGraphics1.RandRechts = 10;
            this.userGraphics1.RandUnten = 20;
            this.userGraphics1.Size = new System.Drawing.Size(107, 64);
            this.userGraphics1.TabIndex = 134;
            this.userGraphics1.ToolTipEnabled = false;
            this.userGraphics1.View3DEnabled = false;
            // 
            // groupBoxChainageDxfExport
            // 
            this.groupBoxChainageDxfExport.Controls.Add(this.radioButtonChainageDBStandard);
            this.groupBoxChainageDxfExport.Controls.Add(this.radioButtonChainageNormal);
            this.groupBoxChainageDxfExport.Location = new System.Drawing.Point(389, 222);
            this.groupBoxChainageDxfExport.Name = "groupBoxChainageDxfExport";
            this.groupBoxChainageDxfExport.Size = new System.Drawing.Size(209, 74);
            this.groupBoxChainageDxfExport.TabIndex = 72;
            this.groupBoxChainageDxfExport.TabStop = false;
            this.groupBoxChainageDxfExport.Text = "Chainage format dxf export";
            // 
            // radioButtonChainageDBStandard
            // 
            this.radioButtonChainageDBStandard.AutoSize = true;
            this.radioButtonChainageDBStandard.Location = new System.Drawing.Point(21, 43);
            this.radioButtonChainageDBStandard.Name = "radioButtonChainageDBStandard";
            this.radioButtonChainageDBStandard.Size = new System.Drawing.Size(86, 17);
            this.radioButtonChainageDBStandard.TabIndex = 1;
            this.radioButtonChainageDBStandard.TabStop = true;
            this.radioButtonChainageDBStandard.Text = "DB Standard";
            this.radioButtonChainageDBStandard.UseVisualStyleBackColor = true;
            // 
            // radioButtonChainageNormal
            // 
            this.radioButtonChainageNormal.AutoSize = true;
            this.radioButtonChainageNormal.Location = new System.Drawing.Point(21, 20);
            this.radioButtonChainageNormal.Name = "radioButtonChainageNormal";
            this.radioButtonChainageNormal.Size = new System.Drawing.Size(58, 17);
            this.radioButtonChainageNormal.TabIndex = 0;
            this.radioButtonChainageNormal.TabStop = true;
            this.radioButtonChainageNormal.Text = "Normal";
            this.radioButtonChainageNormal.UseVisualStyleBackColor = true;
            // 
            // PanelModifyCommonParameters
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxChainageDxfExport);
            this.Controls.Add(this.userGraphics1);
            this.Controls.Add(this.labelComboRailFigures);
            this.Controls.Add(this.buttonSelectRailFigureFolder);
            this.Controls.Add(this.comboBoxRailFigures);
            this.Controls.Add(this.groupBoxCoordinateSystem);
            this.Controls.Add(this.labelProjectBasedParameters);
            this.Controls.Add(this.groupBoxLayers1);
            this.Controls.Add(this.labelScannerDhDim);
            this.Controls.Add(this.labelScannerDqDim);
            this.Controls.Add(this.textBoxScannerDh);
            this.Controls.Add(this.labelScannerDh);
            this.Controls.Add(this.textBoxScannerDq);
            this.Controls.Add(this.labelScannerDq);
            this.Controls.Add(this.textBoxMaxPointsPerSection);
            this.Controls.Add(this.groupBoxBaseValues);
            this.Controls.Add(this.labelMaxPointsPerSection);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.groupBoxLayer);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.groupBoxColors);
            this.Controls.Add(this.buttonCancel);
            this.Name = "PanelModifyCommonParameters";
            this.Size = new System.Drawing.Size(627, 604);
            this.groupBoxColors.ResumeLayout(false);
            this.groupBoxColors.PerformLayout();
            this.groupBoxLayer.ResumeLayout(false);
            this.groupBoxLayer.PerformLayout();
            this.groupBoxBaseValues.ResumeLayout(false);
            this.groupBoxBaseValues.PerformLayout();
            this.groupBoxLayers1.ResumeLayout(false);
            this.groupBoxLayers1.PerformLayout();
            this.groupBoxCoordinateSystem.ResumeLayout(false);
            this.groupBoxCoordinateSystem.PerformLayout();
            this.groupBoxChainageDxfExport.ResumeLayout(false);
            this.groupBoxChainageDxfExport.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion


        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Panel panelDeactivatedPoints;
        private System.Windows.Forms.Label labelDeactivatedPoints;
        private System.Windows.Forms.GroupBox groupBoxColors;
        private System.Windows.Forms.Button buttonOk;
        private System.Windows.Forms.GroupBox groupBoxLayer;
        private System.Windows.Forms.Label labelPoints;
        private System.Windows.Forms.TextBox textBoxPoints;
        private System.Windows.Forms.Panel panelPointsColor;
        private System.Windows.Forms.Label labelUser5;
        private System.Windows.Forms.TextBox textBoxUser5;
        private System.Windows.Forms.Panel panelUser5Color;
        private System.Windows.Forms.Label labelUser4;
        private System.Windows.Forms.TextBox textBoxUser4;
        private System.Windows.Forms.Panel panelUser4Color;
        private System.Windows.Forms.Label labelUser3;
        private System.Windows.Forms.TextBox textBoxUser3;
        private System.Windows.Forms.Panel panelUser3Color;
        private System.Windows.Forms.Label labelUser2;
        private System.Windows.Forms.TextBox textBoxUser2;
        private System.Windows.Forms.Panel panelUser2Color;
        private System.Windows.Forms.Label labelUser1;
        private System.Windows.Forms.TextBox textBoxUser1;
        private System.Windows.Forms.Panel panelUser1Color;
        private System.Windows.Forms.Label labelCollision;
        private System.Windows.Forms.TextBox textBoxCollision;
        private System.Windows.Forms.Panel panelCollisionColor;
        private System.Windows.Forms.Label labelDimensions;
        private System.Windows.Forms.TextBox textBoxDimensions;
        private System.Windows.Forms.Panel panelDimensionsColor;
        private System.Windows.Forms.Label labelClearance;
        private System.Windows.Forms.TextBox textBoxClearance;
        private System.Windows.Forms.Panel panelClearanceColor;
        private System.Windows.Forms.Label labelRailFigures;
        private System.Windows.Forms.TextBox textBoxRailFigures;
        private System.Windows.Forms.Panel panelRailFiguresColor;
        private System.Windows.Forms.Label labelPolylineStraightVerteces;
        private System.Windows.Forms.TextBox textBoxPolylineStraightVerteces;
        private System.Windows.Forms.Panel panelPolylineStraightVertecesColor;
        private System.Windows.Forms.Label labelAreaOfInterest;
        private System.Windows.Forms.TextBox textBoxAreaOfInterest;
        private System.Windows.Forms.Panel panelAreaOfInterestColor;
        private System.Windows.Forms.Label labelPolylineStraight;
        private System.Windows.Forms.TextBox textBoxPolylineStraight;
        private System.Windows.Forms.Panel panelPolylineStraightColor;
        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.Label labelLayer0;
        private System.Windows.Forms.TextBox textBoxLayer0;
        private System.Windows.Forms.Panel panelLayer0Color;
        private System.Windows.Forms.TextBox textBoxCantBase;
        private System.Windows.Forms.Label labelCantBase;
        private System.Windows.Forms.TextBox textBoxNormGauge;
        private System.Windows.Forms.Label labelNormGauge;
        private System.Windows.Forms.GroupBox groupBoxBaseValues;
        private System.Windows.Forms.Label labelCantBaseDim;
        private System.Windows.Forms.Label labelNormGaugeDim;
        private System.Windows.Forms.Panel panelGraphicBackground;
        private System.Windows.Forms.Label labelGraphicBackground;
        private System.Windows.Forms.TextBox textBoxMaxPointsPerSection;
        private System.Windows.Forms.Label labelMaxPointsPerSection;
        private System.Windows.Forms.Label labelScannerDhDim;
        private System.Windows.Forms.Label labelScannerDqDim;
        private System.Windows.Forms.TextBox textBoxScannerDh;
        private System.Windows.Forms.Label labelScannerDh;
        private System.Windows.Forms.TextBox textBoxScannerDq;
        private System.Windows.Forms.Label labelScannerDq;
        private System.Windows.Forms.GroupBox groupBoxLayers1;
        private System.Windows.Forms.Label labelProjectBasedParameters;
        private System.Windows.Forms.GroupBox groupBoxCoordinateSystem;
        private System.Windows.Forms.RadioButton radioButtonRailSystem;
        private System.Windows.Forms.RadioButton radioButtonGlobalSystem;
        private System.Windows.Forms.Label labelComboRailFigures;
        private System.Windows.Forms.Button buttonSelectRailFigureFolder;
        private System.Windows.Forms.ComboBox comboBoxRailFigures;
        private SiDraw.UserGraphics userGraphics1;
        private System.Windows.Forms.GroupBox groupBoxChainageDxfExport;
        private System.Windows.Forms.RadioButton radioButtonChainageDBStandard;
        private System.Windows.Forms.RadioButton radioButtonChainageNormal;


    }
}
