namespace ValraVan
{
    partial class PanelModifyDxfParameters
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PanelModifyDxfParameters));
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOk = new System.Windows.Forms.Button();
            this.buttonSaveToTemplate = new System.Windows.Forms.Button();
            this.textBoxPixelWidth = new System.Windows.Forms.TextBox();
            this.labelPixelWidthCollision = new System.Windows.Forms.Label();
            this.textBoxDescription = new System.Windows.Forms.TextBox();
            this.labelDescription = new System.Windows.Forms.Label();
            this.textBoxName = new System.Windows.Forms.TextBox();
            this.labelName = new System.Windows.Forms.Label();
            this.comboBoxDimensions = new System.Windows.Forms.ComboBox();
            this.buttonAdd = new System.Windows.Forms.Button();
            this.labelAutomaticDimensionModes = new System.Windows.Forms.Label();
            this.listBoxDimension = new System.Windows.Forms.ListBox();
            this.textBoxConstDimensionValue = new System.Windows.Forms.TextBox();
            this.labelConstDistanceValue = new System.Windows.Forms.Label();
            this.labelConstDistanceValueDim = new System.Windows.Forms.Label();
            this.labelNodeText = new System.Windows.Forms.Label();
            this.labelRadialCenterHeightDim = new System.Windows.Forms.Label();
            this.textBoxRadialCenterHeight = new System.Windows.Forms.TextBox();
            this.labelRadialCenterHeight = new System.Windows.Forms.Label();
            this.labelRadialAngleDim = new System.Windows.Forms.Label();
            this.textBoxRadialAngle = new System.Windows.Forms.TextBox();
            this.labelRadialAngle = new System.Windows.Forms.Label();
            this.labelConstDistanceMinAngleDim = new System.Windows.Forms.Label();
            this.textBoxConstDistanceMinAngle = new System.Windows.Forms.TextBox();
            this.labelConstDistanceMinAngle = new System.Windows.Forms.Label();
            this.labelComboDxfTemplates = new System.Windows.Forms.Label();
            this.buttonSelectDxfTemplateFolder = new System.Windows.Forms.Button();
            this.comboBoxDxfTemplate = new System.Windows.Forms.ComboBox();
            this.textBoxDxfTemplateClient = new System.Windows.Forms.TextBox();
            this.labelDxfTemplateClient = new System.Windows.Forms.Label();
            this.labelDxfTemplateScanName = new System.Windows.Forms.Label();
            this.textBoxDxfTemplateScanName = new System.Windows.Forms.TextBox();
            this.textBoxDxfTemplateProject = new System.Windows.Forms.TextBox();
            this.labelDxfTemplateProject = new System.Windows.Forms.Label();
            this.textBoxDxfTemplateCant = new System.Windows.Forms.TextBox();
            this.labelDxfTemplateGauge = new System.Windows.Forms.Label();
            this.textBoxDxfTemplateElevation = new System.Windows.Forms.TextBox();
            this.labelDxfTemplateElevation = new System.Windows.Forms.Label();
            this.textBoxDxfTemplateEast = new System.Windows.Forms.TextBox();
            this.labelDxfTemplateEast = new System.Windows.Forms.Label();
            this.textBoxDxfTemplateNorth = new System.Windows.Forms.TextBox();
            this.labelDxfTemplateNorth = new System.Windows.Forms.Label();
            this.textBoxDxfTemplateGauge = new System.Windows.Forms.TextBox();
            this.labelDxfTemplateCant = new System.Windows.Forms.Label();
            this.labelNormGauge = new System.Windows.Forms.Label();
            this.labelCantBase = new System.Windows.Forms.Label();
            this.labelDxfTemplateGaugeDim = new System.Windows.Forms.Label();
            this.labelDxfTemplateCantDim = new System.Windows.Forms.Label();
            this.labelDxfTemplateNorthDim = new System.Windows.Forms.Label();
            this.labelDxfTemplateEastDim = new System.Windows.Forms.Label();
            this.labelDxfTemplateElevationDim = new System.Windows.Forms.Label();
            this.labelDxfTemplateMeasureDate = new System.Windows.Forms.Label();
            this.textBoxDxfTemplateMeasureDate = new System.Windows.Forms.TextBox();
            this.textBoxDxfTemplateChainage = new System.Windows.Forms.TextBox();
            this.labelDxfTemplateChainage = new System.Windows.Forms.Label();
            this.labelDxfTemplateDate = new System.Windows.Forms.Label();
            this.textBoxDxfTemplateDate = new System.Windows.Forms.TextBox();
            this.labelDxfTemplateChainageDim = new System.Windows.Forms.Label();
            this.groupBoxDxfTemplate = new System.Windows.Forms.GroupBox();
            this.groupBoxBaseValues = new System.Windows.Forms.GroupBox();
            this.groupBoxCoordinateSystem = new System.Windows.Forms.GroupBox();
            this.radioButtonRailSystem = new System.Windows.Forms.RadioButton();
            this.radioButtonGlobalSystem = new System.Windows.Forms.RadioButton();
            this.groupBoxDimensions = new System.Windows.Forms.GroupBox();
            this.buttonSelectClearanceFolder = new System.Windows.Forms.Button();
            this.comboBoxClearanceProfiles = new System.Windows.Forms.ComboBox();
            this.labelComboClearanceProfiles = new System.Windows.Forms.Label();
            this.groupBoxClearanceProfile = new System.Windows.Forms.GroupBox();
            this.userGraphics = new SiDraw.UserGraphics();
            this.labelThrowLeft = new System.Windows.Forms.Label();
            this.buttonLoadDynamicCsvThrow = new System.Windows.Forms.Button();
            this.buttonClearDynamicThrow = new System.Windows.Forms.Button();
            this.labelTitle = new System.Windows.Forms.Label();
            this.buttonLoadWagon3dThrow = new System.Windows.Forms.Button();
            this.groupBoxDynamicThrow = new System.Windows.Forms.GroupBox();
            this.buttonLoadCustomSolution = new System.Windows.Forms.Button();
            this.textBoxDynamicClearanceName = new System.Windows.Forms.TextBox();
            this.textBoxThrowLeft = new System.Windows.Forms.TextBox();
            this.labelThrowLeftUnit = new System.Windows.Forms.Label();
            this.labelThrowRight = new System.Windows.Forms.Label();
            this.textBoxThrowRight = new System.Windows.Forms.TextBox();
            this.labelThrowRightUnit = new System.Windows.Forms.Label();
            this.labelThrowUp = new System.Windows.Forms.Label();
            this.textBoxThrowUp = new System.Windows.Forms.TextBox();
            this.labelThrowUpUnit = new System.Windows.Forms.Label();
            this.Tooltip = new System.Windows.Forms.ToolTip(this.components);
            this.buttonLoadDynamicCsv2 = new System.Windows.Forms.Button();
            this.groupBoxDxfTemplate.SuspendLayout();
            this.groupBoxBaseValues.SuspendLayout();
            this.groupBoxCoordinateSystem.SuspendLayout();
            this.groupBoxDimensions.SuspendLayout();
            this.groupBoxClearanceProfile.SuspendLayout();
            this.groupBoxDynamicThrow.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(420, 602);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(70, 22);
            this.buttonCancel.TabIndex = 61;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonOk
            // 
            this.buttonOk.Location = new System.Drawing.Point(344, 602);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(70, 22);
            this.buttonOk.TabIndex = 60;
            this.buttonOk.Text = "Ok";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // buttonSaveToTemplate
            // 
            this.buttonSaveToTemplate.Location = new System.Drawing.Point(14, 602);
            this.buttonSaveToTemplate.Name = "buttonSaveToTemplate";
            this.buttonSaveToTemplate.Size = new System.Drawing.Size(117, 22);
            this.buttonSaveToTemplate.TabIndex = 59;
            this.buttonSaveToTemplate.Text = "Save to template";
            this.buttonSaveToTemplate.UseVisualStyleBackColor = true;
            this.buttonSaveToTemplate.Click += new System.EventHandler(this.buttonSaveToTemplate_Click);
            // 
            // textBoxPixelWidth
            // 
            this.textBoxPixelWidth.Location = new System.Drawing.Point(174, 75);
            this.textBoxPixelWidth.Name = "textBoxPixelWidth";
            this.textBoxPixelWidth.Size = new System.Drawing.Size(51, 20);
            this.textBoxPixelWidth.TabIndex = 50;
            this.textBoxPixelWidth.Leave += new System.EventHandler(this.textBoxPixelWidth_Leave);
            // 
            // labelPixelWidthCollision
            // 
            this.labelPixelWidthCollision.AutoSize = true;
            this.labelPixelWidthCollision.Location = new System.Drawing.Point(18, 78);
            this.labelPixelWidthCollision.Name = "labelPixelWidthCollision";
            this.labelPixelWidthCollision.Size = new System.Drawing.Size(100, 13);
            this.labelPixelWidthCollision.TabIndex = 49;
            this.labelPixelWidthCollision.Text = "Pixel width collision:";
            // 
            // textBoxDescription
            // 
            this.textBoxDescription.Location = new System.Drawing.Point(174, 49);
            this.textBoxDescription.Name = "textBoxDescription";
            this.textBoxDescription.Size = new System.Drawing.Size(323, 20);
            this.textBoxDescription.TabIndex = 34;
            this.textBoxDescription.Leave += new System.EventHandler(this.textBoxDescription_Leave);
            // 
            // labelDescription
            // 
            this.labelDescription.AutoSize = true;
            this.labelDescription.Location = new System.Drawing.Point(18, 52);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(63, 13);
            this.labelDescription.TabIndex = 33;
            this.labelDescription.Text = "Description:";
            // 
            // textBoxName
            // 
            this.textBoxName.Location = new System.Drawing.Point(174, 24);
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Size = new System.Drawing.Size(122, 20);
            this.textBoxName.TabIndex = 32;
            this.textBoxName.Leave += new System.EventHandler(this.textBoxName_Leave);
            // 
            // labelName
            // 
            this.labelName.AutoSize = true;
            this.labelName.Location = new System.Drawing.Point(18, 27);
            this.labelName.Name = "labelName";
            this.labelName.Size = new System.Drawing.Size(38, 13);
            this.labelName.TabIndex = 31;
            this.labelName.Text = "Name:";
            // 
            // comboBoxDimensions
            // 
            this.comboBoxDimensions.FormattingEnabled = true;
            this.comboBoxDimensions.Location = new System.Drawing.Point(9, 39);
            this.comboBoxDimensions.Name = "comboBoxDimensions";
            this.comboBoxDimensions.Size = new System.Drawing.Size(201, 21);
            this.comboBoxDimensions.TabIndex = 75;
            // 
            // buttonAdd
            // 
            this.buttonAdd.Location = new System.Drawing.Point(219, 39);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(38, 22);
            this.buttonAdd.TabIndex = 76;
            this.buttonAdd.Text = "Add";
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
            // 
            // labelAutomaticDimensionModes
            // 
            this.labelAutomaticDimensionModes.AutoSize = true;
            this.labelAutomaticDimensionModes.Location = new System.Drawing.Point(6, 23);
            this.labelAutomaticDimensionModes.Name = "labelAutomaticDimensionModes";
            this.labelAutomaticDimensionModes.Size = new System.Drawing.Size(138, 13);
            this.labelAutomaticDimensionModes.TabIndex = 77;
            this.labelAutomaticDimensionModes.Text = "Automatic dimension modes";
            // 
            // listBoxDimension
            // 
            this.listBoxDimension.FormattingEnabled = true;
            this.listBoxDimension.Location = new System.Drawing.Point(9, 67);
            this.listBoxDimension.Name = "listBoxDimension";
            this.listBoxDimension.Size = new System.Drawing.Size(248, 82);
            this.listBoxDimension.TabIndex = 78;
            this.listBoxDimension.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listBoxDimension_KeyDown);
            // 
            // textBoxConstDimensionValue
            // 
            this.textBoxConstDimensionValue.Location = new System.Drawing.Point(181, 158);
            this.textBoxConstDimensionValue.Name = "textBoxConstDimensionValue";
            this.textBoxConstDimensionValue.Size = new System.Drawing.Size(51, 20);
            this.textBoxConstDimensionValue.TabIndex = 80;
            this.textBoxConstDimensionValue.Leave += new System.EventHandler(this.textBoxConstDimensionValue_Leave);
            // 
            // labelConstDistanceValue
            // 
            this.labelConstDistanceValue.AutoSize = true;
            this.labelConstDistanceValue.Location = new System.Drawing.Point(7, 161);
            this.labelConstDistanceValue.Name = "labelConstDistanceValue";
            this.labelConstDistanceValue.Size = new System.Drawing.Size(124, 13);
            this.labelConstDistanceValue.TabIndex = 79;
            this.labelConstDistanceValue.Text = "Constant distance value:";
            // 
            // labelConstDistanceValueDim
            // 
            this.labelConstDistanceValueDim.AutoSize = true;
            this.labelConstDistanceValueDim.Location = new System.Drawing.Point(238, 162);
            this.labelConstDistanceValueDim.Name = "labelConstDistanceValueDim";
            this.labelConstDistanceValueDim.Size = new System.Drawing.Size(15, 13);
            this.labelConstDistanceValueDim.TabIndex = 81;
            this.labelConstDistanceValueDim.Text = "m";
            // 
            // labelNodeText
            // 
            this.labelNodeText.AutoSize = true;
            this.labelNodeText.Location = new System.Drawing.Point(302, 27);
            this.labelNodeText.Name = "labelNodeText";
            this.labelNodeText.Size = new System.Drawing.Size(36, 13);
            this.labelNodeText.TabIndex = 82;
            this.labelNodeText.Text = "Node:";
            // 
            // labelRadialCenterHeightDim
            // 
            this.labelRadialCenterHeightDim.AutoSize = true;
            this.labelRadialCenterHeightDim.Location = new System.Drawing.Point(238, 212);
            this.labelRadialCenterHeightDim.Name = "labelRadialCenterHeightDim";
            this.labelRadialCenterHeightDim.Size = new System.Drawing.Size(15, 13);
            this.labelRadialCenterHeightDim.TabIndex = 85;
            this.labelRadialCenterHeightDim.Text = "m";
            // 
            // textBoxRadialCenterHeight
            // 
            this.textBoxRadialCenterHeight.Location = new System.Drawing.Point(181, 208);
            this.textBoxRadialCenterHeight.Name = "textBoxRadialCenterHeight";
            this.textBoxRadialCenterHeight.Size = new System.Drawing.Size(51, 20);
            this.textBoxRadialCenterHeight.TabIndex = 84;
            this.textBoxRadialCenterHeight.Leave += new System.EventHandler(this.textBoxRadialCenterHeight_Leave);
            // 
            // labelRadialCenterHeight
            // 
            this.labelRadialCenterHeight.AutoSize = true;
            this.labelRadialCenterHeight.Location = new System.Drawing.Point(7, 211);
            this.labelRadialCenterHeight.Name = "labelRadialCenterHeight";
            this.labelRadialCenterHeight.Size = new System.Drawing.Size(105, 13);
            this.labelRadialCenterHeight.TabIndex = 83;
            this.labelRadialCenterHeight.Text = "Radial center height:";
            // 
            // labelRadialAngleDim
            // 
            this.labelRadialAngleDim.AutoSize = true;
            this.labelRadialAngleDim.Location = new System.Drawing.Point(238, 238);
            this.labelRadialAngleDim.Name = "labelRadialAngleDim";
            this.labelRadialAngleDim.Size = new System.Drawing.Size(25, 13);
            this.labelRadialAngleDim.TabIndex = 88;
            this.labelRadialAngleDim.Text = "deg";
            // 
            // textBoxRadialAngle
            // 
            this.textBoxRadialAngle.Location = new System.Drawing.Point(181, 234);
            this.textBoxRadialAngle.Name = "textBoxRadialAngle";
            this.textBoxRadialAngle.Size = new System.Drawing.Size(51, 20);
            this.textBoxRadialAngle.TabIndex = 87;
            this.textBoxRadialAngle.Leave += new System.EventHandler(this.textBoxRadialAngle_Leave);
            // 
            // labelRadialAngle
            // 
            this.labelRadialAngle.AutoSize = true;
            this.labelRadialAngle.Location = new System.Drawing.Point(7, 237);
            this.labelRadialAngle.Name = "labelRadialAngle";
            this.labelRadialAngle.Size = new System.Drawing.Size(88, 13);
            this.labelRadialAngle.TabIndex = 86;
            this.labelRadialAngle.Text = "Radial angle dist:";
            // 
            // labelConstDistanceMinAngleDim
            // 
            this.labelConstDistanceMinAngleDim.AutoSize = true;
            this.labelConstDistanceMinAngleDim.Location = new System.Drawing.Point(238, 187);
            this.labelConstDistanceMinAngleDim.Name = "labelConstDistanceMinAngleDim";
            this.labelConstDistanceMinAngleDim.Size = new System.Drawing.Size(25, 13);
            this.labelConstDistanceMinAngleDim.TabIndex = 91;
            this.labelConstDistanceMinAngleDim.Text = "deg";
            // 
            // textBoxConstDistanceMinAngle
            // 
            this.textBoxConstDistanceMinAngle.Location = new System.Drawing.Point(181, 183);
            this.textBoxConstDistanceMinAngle.Name = "textBoxConstDistanceMinAngle";
            this.textBoxConstDistanceMinAngle.Size = new System.Drawing.Size(51, 20);
            this.textBoxConstDistanceMinAngle.TabIndex = 90;
            this.textBoxConstDistanceMinAngle.Leave += new System.EventHandler(this.textBoxConstDistanceMinAngle_Leave);
            // 
            // labelConstDistanceMinAngle
            // 
            this.labelConstDistanceMinAngle.AutoSize = true;
            this.labelConstDistanceMinAngle.Location = new System.Drawing.Point(7, 186);
            this.labelConstDistanceMinAngle.Name = "labelConstDistanceMinAngle";
            this.labelConstDistanceMinAngle.Size = new System.Drawing.Size(146, 13);
            this.labelConstDistanceMinAngle.TabIndex = 89;
            this.labelConstDistanceMinAngle.Text = "Constant distance min. angle:";
            // 
            // labelComboDxfTemplates
            // 
            this.labelComboDxfTemplates.AutoSize = true;
            this.labelComboDxfTemplates.Location = new System.Drawing.Point(5, 23);
            this.labelComboDxfTemplates.Name = "labelComboDxfTemplates";
            this.labelComboDxfTemplates.Size = new System.Drawing.Size(56, 13);
            this.labelComboDxfTemplates.TabIndex = 94;
            this.labelComboDxfTemplates.Text = "Templates";
            // 
            // buttonSelectDxfTemplateFolder
            // 
            this.buttonSelectDxfTemplateFolder.Location = new System.Drawing.Point(184, 38);
            this.buttonSelectDxfTemplateFolder.Name = "buttonSelectDxfTemplateFolder";
            this.buttonSelectDxfTemplateFolder.Size = new System.Drawing.Size(26, 22);
            this.buttonSelectDxfTemplateFolder.TabIndex = 93;
            this.buttonSelectDxfTemplateFolder.Text = "...";
            this.buttonSelectDxfTemplateFolder.UseVisualStyleBackColor = true;
            this.buttonSelectDxfTemplateFolder.Click += new System.EventHandler(this.buttonSelectDxfTemplateFolder_Click);
            // 
            // comboBoxDxfTemplate
            // 
            this.comboBoxDxfTemplate.FormattingEnabled = true;
            this.comboBoxDxfTemplate.Location = new System.Drawing.Point(8, 39);
            this.comboBoxDxfTemplate.Name = "comboBoxDxfTemplate";
            this.comboBoxDxfTemplate.Size = new System.Drawing.Size(164, 21);
            this.comboBoxDxfTemplate.TabIndex = 92;
            this.comboBoxDxfTemplate.SelectedIndexChanged += new System.EventHandler(this.comboBoxDxfTemplate_SelectedIndexChanged);
            // 
            // textBoxDxfTemplateClient
            // 
            this.textBoxDxfTemplateClient.Location = new System.Drawing.Point(79, 101);
            this.textBoxDxfTemplateClient.Name = "textBoxDxfTemplateClient";
            this.textBoxDxfTemplateClient.Size = new System.Drawing.Size(131, 20);
            this.textBoxDxfTemplateClient.TabIndex = 96;
            this.textBoxDxfTemplateClient.Leave += new System.EventHandler(this.textBoxDxfTemplateClient_Leave);
            // 
            // labelDxfTemplateClient
            // 
            this.labelDxfTemplateClient.AutoSize = true;
            this.labelDxfTemplateClient.Location = new System.Drawing.Point(4, 104);
            this.labelDxfTemplateClient.Name = "labelDxfTemplateClient";
            this.labelDxfTemplateClient.Size = new System.Drawing.Size(36, 13);
            this.labelDxfTemplateClient.TabIndex = 95;
            this.labelDxfTemplateClient.Text = "Client:";
            // 
            // labelDxfTemplateScanName
            // 
            this.labelDxfTemplateScanName.AutoSize = true;
            this.labelDxfTemplateScanName.Location = new System.Drawing.Point(4, 155);
            this.labelDxfTemplateScanName.Name = "labelDxfTemplateScanName";
            this.labelDxfTemplateScanName.Size = new System.Drawing.Size(64, 13);
            this.labelDxfTemplateScanName.TabIndex = 97;
            this.labelDxfTemplateScanName.Text = "Scan name:";
            // 
            // textBoxDxfTemplateScanName
            // 
            this.textBoxDxfTemplateScanName.Location = new System.Drawing.Point(79, 152);
            this.textBoxDxfTemplateScanName.Name = "textBoxDxfTemplateScanName";
            this.textBoxDxfTemplateScanName.Size = new System.Drawing.Size(131, 20);
            this.textBoxDxfTemplateScanName.TabIndex = 98;
            this.textBoxDxfTemplateScanName.Leave += new System.EventHandler(this.textBoxDxfTemplateScanName_Leave);
            // 
            // textBoxDxfTemplateProject
            // 
            this.textBoxDxfTemplateProject.Location = new System.Drawing.Point(79, 126);
            this.textBoxDxfTemplateProject.Name = "textBoxDxfTemplateProject";
            this.textBoxDxfTemplateProject.Size = new System.Drawing.Size(131, 20);
            this.textBoxDxfTemplateProject.TabIndex = 100;
            this.textBoxDxfTemplateProject.Leave += new System.EventHandler(this.textBoxDxfTemplateProject_Leave);
            // 
            // labelDxfTemplateProject
            // 
            this.labelDxfTemplateProject.AutoSize = true;
            this.labelDxfTemplateProject.Location = new System.Drawing.Point(4, 129);
            this.labelDxfTemplateProject.Name = "labelDxfTemplateProject";
            this.labelDxfTemplateProject.Size = new System.Drawing.Size(43, 13);
            this.labelDxfTemplateProject.TabIndex = 99;
            this.labelDxfTemplateProject.Text = "Project:";
            // 
            // textBoxDxfTemplateCant
            // 
            this.textBoxDxfTemplateCant.Enabled = false;
            this.textBoxDxfTemplateCant.Location = new System.Drawing.Point(297, 126);
            this.textBoxDxfTemplateCant.Name = "textBoxDxfTemplateCant";
            this.textBoxDxfTemplateCant.Size = new System.Drawing.Size(45, 20);
            this.textBoxDxfTemplateCant.TabIndex = 102;
            // 
            // labelDxfTemplateGauge
            // 
            this.labelDxfTemplateGauge.AutoSize = true;
            this.labelDxfTemplateGauge.Location = new System.Drawing.Point(219, 104);
            this.labelDxfTemplateGauge.Name = "labelDxfTemplateGauge";
            this.labelDxfTemplateGauge.Size = new System.Drawing.Size(42, 13);
            this.labelDxfTemplateGauge.TabIndex = 101;
            this.labelDxfTemplateGauge.Text = "Gauge:";
            // 
            // textBoxDxfTemplateElevation
            // 
            this.textBoxDxfTemplateElevation.Enabled = false;
            this.textBoxDxfTemplateElevation.Location = new System.Drawing.Point(464, 152);
            this.textBoxDxfTemplateElevation.Name = "textBoxDxfTemplateElevation";
            this.textBoxDxfTemplateElevation.Size = new System.Drawing.Size(80, 20);
            this.textBoxDxfTemplateElevation.TabIndex = 110;
            // 
            // labelDxfTemplateElevation
            // 
            this.labelDxfTemplateElevation.AutoSize = true;
            this.labelDxfTemplateElevation.Location = new System.Drawing.Point(410, 155);
            this.labelDxfTemplateElevation.Name = "labelDxfTemplateElevation";
            this.labelDxfTemplateElevation.Size = new System.Drawing.Size(54, 13);
            this.labelDxfTemplateElevation.TabIndex = 109;
            this.labelDxfTemplateElevation.Text = "Elevation:";
            // 
            // textBoxDxfTemplateEast
            // 
            this.textBoxDxfTemplateEast.Enabled = false;
            this.textBoxDxfTemplateEast.Location = new System.Drawing.Point(464, 101);
            this.textBoxDxfTemplateEast.Name = "textBoxDxfTemplateEast";
            this.textBoxDxfTemplateEast.Size = new System.Drawing.Size(80, 20);
            this.textBoxDxfTemplateEast.TabIndex = 108;
            // 
            // labelDxfTemplateEast
            // 
            this.labelDxfTemplateEast.AutoSize = true;
            this.labelDxfTemplateEast.Location = new System.Drawing.Point(410, 104);
            this.labelDxfTemplateEast.Name = "labelDxfTemplateEast";
            this.labelDxfTemplateEast.Size = new System.Drawing.Size(31, 13);
            this.labelDxfTemplateEast.TabIndex = 107;
            this.labelDxfTemplateEast.Text = "East:";
            // 
            // textBoxDxfTemplateNorth
            // 
            this.textBoxDxfTemplateNorth.Enabled = false;
            this.textBoxDxfTemplateNorth.Location = new System.Drawing.Point(464, 127);
            this.textBoxDxfTemplateNorth.Name = "textBoxDxfTemplateNorth";
            this.textBoxDxfTemplateNorth.Size = new System.Drawing.Size(80, 20);
            this.textBoxDxfTemplateNorth.TabIndex = 106;
            // 
            // labelDxfTemplateNorth
            // 
            this.labelDxfTemplateNorth.AutoSize = true;
            this.labelDxfTemplateNorth.Location = new System.Drawing.Point(410, 130);
            this.labelDxfTemplateNorth.Name = "labelDxfTemplateNorth";
            this.labelDxfTemplateNorth.Size = new System.Drawing.Size(36, 13);
            this.labelDxfTemplateNorth.TabIndex = 105;
            this.labelDxfTemplateNorth.Text = "North:";
            // 
            // textBoxDxfTemplateGauge
            // 
            this.textBoxDxfTemplateGauge.Enabled = false;
            this.textBoxDxfTemplateGauge.Location = new System.Drawing.Point(297, 101);
            this.textBoxDxfTemplateGauge.Name = "textBoxDxfTemplateGauge";
            this.textBoxDxfTemplateGauge.Size = new System.Drawing.Size(45, 20);
            this.textBoxDxfTemplateGauge.TabIndex = 104;
            // 
            // labelDxfTemplateCant
            // 
            this.labelDxfTemplateCant.AutoSize = true;
            this.labelDxfTemplateCant.Location = new System.Drawing.Point(219, 130);
            this.labelDxfTemplateCant.Name = "labelDxfTemplateCant";
            this.labelDxfTemplateCant.Size = new System.Drawing.Size(32, 13);
            this.labelDxfTemplateCant.TabIndex = 103;
            this.labelDxfTemplateCant.Text = "Cant:";
            // 
            // labelNormGauge
            // 
            this.labelNormGauge.AutoSize = true;
            this.labelNormGauge.Location = new System.Drawing.Point(17, 20);
            this.labelNormGauge.Name = "labelNormGauge";
            this.labelNormGauge.Size = new System.Drawing.Size(68, 13);
            this.labelNormGauge.TabIndex = 111;
            this.labelNormGauge.Text = "Norm gauge:";
            // 
            // labelCantBase
            // 
            this.labelCantBase.AutoSize = true;
            this.labelCantBase.Location = new System.Drawing.Point(17, 45);
            this.labelCantBase.Name = "labelCantBase";
            this.labelCantBase.Size = new System.Drawing.Size(58, 13);
            this.labelCantBase.TabIndex = 113;
            this.labelCantBase.Text = "Cant base:";
            // 
            // labelDxfTemplateGaugeDim
            // 
            this.labelDxfTemplateGaugeDim.AutoSize = true;
            this.labelDxfTemplateGaugeDim.Location = new System.Drawing.Point(348, 104);
            this.labelDxfTemplateGaugeDim.Name = "labelDxfTemplateGaugeDim";
            this.labelDxfTemplateGaugeDim.Size = new System.Drawing.Size(15, 13);
            this.labelDxfTemplateGaugeDim.TabIndex = 114;
            this.labelDxfTemplateGaugeDim.Text = "m";
            // 
            // labelDxfTemplateCantDim
            // 
            this.labelDxfTemplateCantDim.AutoSize = true;
            this.labelDxfTemplateCantDim.Location = new System.Drawing.Point(348, 129);
            this.labelDxfTemplateCantDim.Name = "labelDxfTemplateCantDim";
            this.labelDxfTemplateCantDim.Size = new System.Drawing.Size(15, 13);
            this.labelDxfTemplateCantDim.TabIndex = 115;
            this.labelDxfTemplateCantDim.Text = "m";
            // 
            // labelDxfTemplateNorthDim
            // 
            this.labelDxfTemplateNorthDim.AutoSize = true;
            this.labelDxfTemplateNorthDim.Location = new System.Drawing.Point(550, 129);
            this.labelDxfTemplateNorthDim.Name = "labelDxfTemplateNorthDim";
            this.labelDxfTemplateNorthDim.Size = new System.Drawing.Size(15, 13);
            this.labelDxfTemplateNorthDim.TabIndex = 117;
            this.labelDxfTemplateNorthDim.Text = "m";
            // 
            // labelDxfTemplateEastDim
            // 
            this.labelDxfTemplateEastDim.AutoSize = true;
            this.labelDxfTemplateEastDim.Location = new System.Drawing.Point(550, 104);
            this.labelDxfTemplateEastDim.Name = "labelDxfTemplateEastDim";
            this.labelDxfTemplateEastDim.Size = new System.Drawing.Size(15, 13);
            this.labelDxfTemplateEastDim.TabIndex = 116;
            this.labelDxfTemplateEastDim.Text = "m";
            // 
            // labelDxfTemplateElevationDim
            // 
            this.labelDxfTemplateElevationDim.AutoSize = true;
            this.labelDxfTemplateElevationDim.Location = new System.Drawing.Point(550, 155);
            this.labelDxfTemplateElevationDim.Name = "labelDxfTemplateElevationDim";
            this.labelDxfTemplateElevationDim.Size = new System.Drawing.Size(15, 13);
            this.labelDxfTemplateElevationDim.TabIndex = 118;
            this.labelDxfTemplateElevationDim.Text = "m";
            // 
            // labelDxfTemplateMeasureDate
            // 
            this.labelDxfTemplateMeasureDate.AutoSize = true;
            this.labelDxfTemplateMeasureDate.Location = new System.Drawing.Point(219, 155);
            this.labelDxfTemplateMeasureDate.Name = "labelDxfTemplateMeasureDate";
            this.labelDxfTemplateMeasureDate.Size = new System.Drawing.Size(75, 13);
            this.labelDxfTemplateMeasureDate.TabIndex = 120;
            this.labelDxfTemplateMeasureDate.Text = "Measure date:";
            // 
            // textBoxDxfTemplateMeasureDate
            // 
            this.textBoxDxfTemplateMeasureDate.Location = new System.Drawing.Point(297, 151);
            this.textBoxDxfTemplateMeasureDate.Name = "textBoxDxfTemplateMeasureDate";
            this.textBoxDxfTemplateMeasureDate.Size = new System.Drawing.Size(104, 20);
            this.textBoxDxfTemplateMeasureDate.TabIndex = 119;
            this.textBoxDxfTemplateMeasureDate.Leave += new System.EventHandler(this.textBoxDxfTemplateMeasureDate_Leave);
            // 
            // textBoxDxfTemplateChainage
            // 
            this.textBoxDxfTemplateChainage.Enabled = false;
            this.textBoxDxfTemplateChainage.Location = new System.Drawing.Point(79, 178);
            this.textBoxDxfTemplateChainage.Name = "textBoxDxfTemplateChainage";
            this.textBoxDxfTemplateChainage.Size = new System.Drawing.Size(110, 20);
            this.textBoxDxfTemplateChainage.TabIndex = 122;
            // 
            // labelDxfTemplateChainage
            // 
            this.labelDxfTemplateChainage.AutoSize = true;
            this.labelDxfTemplateChainage.Location = new System.Drawing.Point(4, 181);
            this.labelDxfTemplateChainage.Name = "labelDxfTemplateChainage";
            this.labelDxfTemplateChainage.Size = new System.Drawing.Size(55, 13);
            this.labelDxfTemplateChainage.TabIndex = 121;
            this.labelDxfTemplateChainage.Text = "Chainage:";
            // 
            // labelDxfTemplateDate
            // 
            this.labelDxfTemplateDate.AutoSize = true;
            this.labelDxfTemplateDate.Location = new System.Drawing.Point(219, 181);
            this.labelDxfTemplateDate.Name = "labelDxfTemplateDate";
            this.labelDxfTemplateDate.Size = new System.Drawing.Size(33, 13);
            this.labelDxfTemplateDate.TabIndex = 124;
            this.labelDxfTemplateDate.Text = "Date:";
            // 
            // textBoxDxfTemplateDate
            // 
            this.textBoxDxfTemplateDate.Location = new System.Drawing.Point(297, 177);
            this.textBoxDxfTemplateDate.Name = "textBoxDxfTemplateDate";
            this.textBoxDxfTemplateDate.Size = new System.Drawing.Size(104, 20);
            this.textBoxDxfTemplateDate.TabIndex = 123;
            this.textBoxDxfTemplateDate.Leave += new System.EventHandler(this.textBoxDxfTemplateDate_Leave);
            // 
            // labelDxfTemplateChainageDim
            // 
            this.labelDxfTemplateChainageDim.AutoSize = true;
            this.labelDxfTemplateChainageDim.Location = new System.Drawing.Point(195, 181);
            this.labelDxfTemplateChainageDim.Name = "labelDxfTemplateChainageDim";
            this.labelDxfTemplateChainageDim.Size = new System.Drawing.Size(15, 13);
            this.labelDxfTemplateChainageDim.TabIndex = 125;
            this.labelDxfTemplateChainageDim.Text = "m";
            // 
            // groupBoxDxfTemplate
            // 
            this.groupBoxDxfTemplate.Controls.Add(this.groupBoxBaseValues);
            this.groupBoxDxfTemplate.Controls.Add(this.groupBoxCoordinateSystem);
            this.groupBoxDxfTemplate.Controls.Add(this.labelDxfTemplateChainageDim);
            this.groupBoxDxfTemplate.Controls.Add(this.labelDxfTemplateElevationDim);
            this.groupBoxDxfTemplate.Controls.Add(this.labelDxfTemplateDate);
            this.groupBoxDxfTemplate.Controls.Add(this.labelDxfTemplateNorthDim);
            this.groupBoxDxfTemplate.Controls.Add(this.textBoxDxfTemplateDate);
            this.groupBoxDxfTemplate.Controls.Add(this.labelDxfTemplateEastDim);
            this.groupBoxDxfTemplate.Controls.Add(this.textBoxDxfTemplateChainage);
            this.groupBoxDxfTemplate.Controls.Add(this.labelDxfTemplateChainage);
            this.groupBoxDxfTemplate.Controls.Add(this.labelDxfTemplateMeasureDate);
            this.groupBoxDxfTemplate.Controls.Add(this.textBoxDxfTemplateMeasureDate);
            this.groupBoxDxfTemplate.Controls.Add(this.labelDxfTemplateCantDim);
            this.groupBoxDxfTemplate.Controls.Add(this.labelDxfTemplateGaugeDim);
            this.groupBoxDxfTemplate.Controls.Add(this.textBoxDxfTemplateElevation);
            this.groupBoxDxfTemplate.Controls.Add(this.labelDxfTemplateElevation);
            this.groupBoxDxfTemplate.Controls.Add(this.textBoxDxfTemplateEast);
            this.groupBoxDxfTemplate.Controls.Add(this.labelDxfTemplateEast);
            this.groupBoxDxfTemplate.Controls.Add(this.textBoxDxfTemplateNorth);
            this.groupBoxDxfTemplate.Controls.Add(this.labelDxfTemplateNorth);
            this.groupBoxDxfTemplate.Controls.Add(this.textBoxDxfTemplateGauge);
            this.groupBoxDxfTemplate.Controls.Add(this.labelDxfTemplateCant);
            this.groupBoxDxfTemplate.Controls.Add(this.textBoxDxfTemplateCant);
            this.groupBoxDxfTemplate.Controls.Add(this.labelDxfTemplateGauge);
            this.groupBoxDxfTemplate.Controls.Add(this.textBoxDxfTemplateProject);
            this.groupBoxDxfTemplate.Controls.Add(this.labelDxfTemplateProject);
            this.groupBoxDxfTemplate.Controls.Add(this.textBoxDxfTemplateScanName);
            this.groupBoxDxfTemplate.Controls.Add(this.labelDxfTemplateScanName);
            this.groupBoxDxfTemplate.Controls.Add(this.textBoxDxfTemplateClient);
            this.groupBoxDxfTemplate.Controls.Add(this.labelDxfTemplateClient);
            this.groupBoxDxfTemplate.Controls.Add(this.labelComboDxfTemplates);
            this.groupBoxDxfTemplate.Controls.Add(this.buttonSelectDxfTemplateFolder);
            this.groupBoxDxfTemplate.Controls.Add(this.comboBoxDxfTemplate);
            this.groupBoxDxfTemplate.Location = new System.Drawing.Point(14, 373);
            this.groupBoxDxfTemplate.Name = "groupBoxDxfTemplate";
            this.groupBoxDxfTemplate.Size = new System.Drawing.Size(573, 212);
            this.groupBoxDxfTemplate.TabIndex = 126;
            this.groupBoxDxfTemplate.TabStop = false;
            this.groupBoxDxfTemplate.Text = "Dxf template";
            // 
            // groupBoxBaseValues
            // 
            this.groupBoxBaseValues.Controls.Add(this.labelCantBase);
            this.groupBoxBaseValues.Controls.Add(this.labelNormGauge);
            this.groupBoxBaseValues.Location = new System.Drawing.Point(389, 23);
            this.groupBoxBaseValues.Name = "groupBoxBaseValues";
            this.groupBoxBaseValues.Size = new System.Drawing.Size(170, 68);
            this.groupBoxBaseValues.TabIndex = 127;
            this.groupBoxBaseValues.TabStop = false;
            this.groupBoxBaseValues.Text = "Base values";
            // 
            // groupBoxCoordinateSystem
            // 
            this.groupBoxCoordinateSystem.Controls.Add(this.radioButtonRailSystem);
            this.groupBoxCoordinateSystem.Controls.Add(this.radioButtonGlobalSystem);
            this.groupBoxCoordinateSystem.Location = new System.Drawing.Point(222, 23);
            this.groupBoxCoordinateSystem.Name = "groupBoxCoordinateSystem";
            this.groupBoxCoordinateSystem.Size = new System.Drawing.Size(161, 68);
            this.groupBoxCoordinateSystem.TabIndex = 126;
            this.groupBoxCoordinateSystem.TabStop = false;
            this.groupBoxCoordinateSystem.Text = "Export coordinate system";
            // 
            // radioButtonRailSystem
            // 
            this.radioButtonRailSystem.AutoSize = true;
            this.radioButtonRailSystem.Location = new System.Drawing.Point(21, 43);
            this.radioButtonRailSystem.Name = "radioButtonRailSystem";
            this.radioButtonRailSystem.Size = new System.Drawing.Size(43, 17);
            this.radioButtonRailSystem.TabIndex = 1;
            this.radioButtonRailSystem.TabStop = true;
            this.radioButtonRailSystem.Text = "Rail";
            this.radioButtonRailSystem.UseVisualStyleBackColor = true;
            // 
            // radioButtonGlobalSystem
            // 
            this.radioButtonGlobalSystem.AutoSize = true;
            this.radioButtonGlobalSystem.Location = new System.Drawing.Point(21, 20);
            this.radioButtonGlobalSystem.Name = "radioButtonGlobalSystem";
            this.radioButtonGlobalSystem.Size = new System.Drawing.Size(55, 17);
            this.radioButtonGlobalSystem.TabIndex = 0;
            this.radioButtonGlobalSystem.TabStop = true;
            this.radioButtonGlobalSystem.Text = "Global";
            this.radioButtonGlobalSystem.UseVisualStyleBackColor = true;
            // 
            // groupBoxDimensions
            // 
            this.groupBoxDimensions.Controls.Add(this.labelConstDistanceMinAngleDim);
            this.groupBoxDimensions.Controls.Add(this.textBoxConstDistanceMinAngle);
            this.groupBoxDimensions.Controls.Add(this.labelConstDistanceMinAngle);
            this.groupBoxDimensions.Controls.Add(this.labelRadialAngleDim);
            this.groupBoxDimensions.Controls.Add(this.textBoxRadialAngle);
            this.groupBoxDimensions.Controls.Add(this.labelRadialAngle);
            this.groupBoxDimensions.Controls.Add(this.labelRadialCenterHeightDim);
            this.groupBoxDimensions.Controls.Add(this.textBoxRadialCenterHeight);
            this.groupBoxDimensions.Controls.Add(this.labelRadialCenterHeight);
            this.groupBoxDimensions.Controls.Add(this.labelConstDistanceValueDim);
            this.groupBoxDimensions.Controls.Add(this.textBoxConstDimensionValue);
            this.groupBoxDimensions.Controls.Add(this.labelConstDistanceValue);
            this.groupBoxDimensions.Controls.Add(this.listBoxDimension);
            this.groupBoxDimensions.Controls.Add(this.labelAutomaticDimensionModes);
            this.groupBoxDimensions.Controls.Add(this.buttonAdd);
            this.groupBoxDimensions.Controls.Add(this.comboBoxDimensions);
            this.groupBoxDimensions.Location = new System.Drawing.Point(14, 100);
            this.groupBoxDimensions.Name = "groupBoxDimensions";
            this.groupBoxDimensions.Size = new System.Drawing.Size(268, 267);
            this.groupBoxDimensions.TabIndex = 127;
            this.groupBoxDimensions.TabStop = false;
            this.groupBoxDimensions.Text = "Dimensions";
            // 
            // buttonSelectClearanceFolder
            // 
            this.buttonSelectClearanceFolder.Location = new System.Drawing.Point(256, 232);
            this.buttonSelectClearanceFolder.Name = "buttonSelectClearanceFolder";
            this.buttonSelectClearanceFolder.Size = new System.Drawing.Size(26, 22);
            this.buttonSelectClearanceFolder.TabIndex = 73;
            this.buttonSelectClearanceFolder.Text = "...";
            this.buttonSelectClearanceFolder.UseVisualStyleBackColor = true;
            this.buttonSelectClearanceFolder.Click += new System.EventHandler(this.buttonSelectClearanceFolder_Click);
            // 
            // comboBoxClearanceProfiles
            // 
            this.comboBoxClearanceProfiles.FormattingEnabled = true;
            this.comboBoxClearanceProfiles.Location = new System.Drawing.Point(14, 233);
            this.comboBoxClearanceProfiles.Name = "comboBoxClearanceProfiles";
            this.comboBoxClearanceProfiles.Size = new System.Drawing.Size(236, 21);
            this.comboBoxClearanceProfiles.TabIndex = 72;
            this.comboBoxClearanceProfiles.SelectedIndexChanged += new System.EventHandler(this.comboBoxClearanceProfiles_SelectedIndexChanged);
            // 
            // labelComboClearanceProfiles
            // 
            this.labelComboClearanceProfiles.AutoSize = true;
            this.labelComboClearanceProfiles.Location = new System.Drawing.Point(11, 217);
            this.labelComboClearanceProfiles.Name = "labelComboClearanceProfiles";
            this.labelComboClearanceProfiles.Size = new System.Drawing.Size(91, 13);
            this.labelComboClearanceProfiles.TabIndex = 74;
            this.labelComboClearanceProfiles.Text = "Clearance profiles";
            // 
            // groupBoxClearanceProfile
            // 
            this.groupBoxClearanceProfile.Controls.Add(this.labelComboClearanceProfiles);
            this.groupBoxClearanceProfile.Controls.Add(this.buttonSelectClearanceFolder);
            this.groupBoxClearanceProfile.Controls.Add(this.comboBoxClearanceProfiles);
            this.groupBoxClearanceProfile.Controls.Add(this.userGraphics);
            this.groupBoxClearanceProfile.Location = new System.Drawing.Point(291, 100);
            this.groupBoxClearanceProfile.Name = "groupBoxClearanceProfile";
            this.groupBoxClearanceProfile.Size = new System.Drawing.Size(296, 267);
            this.groupBoxClearanceProfile.TabIndex = 128;
            this.groupBoxClearanceProfile.TabStop = false;
            this.groupBoxClearanceProfile.Text = "Clearance profile";
            // 
            // userGraphics
            // 
            ((System.Windows.Forms.Control) this.userGraphics).BackColor = System.Drawing.Color.Black;
            this.userGraphics.BackColorPanel = System.Drawing.Color.Black;
            this.userGraphics.CommandLineEnabled = true;
            this.userGraphics.CoordinatesEnabled = true;
            this.userGraphics.EventsDisabled = false;
            ((System.Windows.Forms.Control) this.userGraphics).Location = new System.Drawing.Point(14, 23);
            this.userGraphics.MouseWheelDirection = false;
            ((System.Windows.Forms.Control) this.userGraphics).Name = "userGraphics";
            this.userGraphics.PointSize = -1.5;
            this.userGraphics.PointStyle = 0;
            this.userGraphics.RandLinks = 30;
            this.userGraphics.RandOben = 10;
            this.userGraphics.RandRechts = 10;
            this.userGraphics.RandUnten = 20;
            ((System.Windows.Forms.Control) this.userGraphics).Size = new System.Drawing.Size(268, 186);
            ((System.Windows.Forms.Control) this.userGraphics).TabIndex = 71;
            this.userGraphics.ToolTipEnabled = true;
            this.userGraphics.View3DEnabled = false;
            this.userGraphics.XToYConst = true;
            // 
            // labelThrowLeft
            // 
            this.labelThrowLeft.AutoSize = true;
            this.labelThrowLeft.Location = new System.Drawing.Point(6, 84);
            this.labelThrowLeft.Name = "labelThrowLeft";
            this.labelThrowLeft.Size = new System.Drawing.Size(25, 13);
            this.labelThrowLeft.TabIndex = 75;
            this.labelThrowLeft.Text = "Left";
            // 
            // buttonLoadDynamicCsvThrow
            // 
            this.buttonLoadDynamicCsvThrow.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("buttonLoadDynamicCsvThrow.BackgroundImage")));
            this.buttonLoadDynamicCsvThrow.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.buttonLoadDynamicCsvThrow.Location = new System.Drawing.Point(6, 19);
            this.buttonLoadDynamicCsvThrow.Name = "buttonLoadDynamicCsvThrow";
            this.buttonLoadDynamicCsvThrow.Size = new System.Drawing.Size(26, 26);
            this.buttonLoadDynamicCsvThrow.TabIndex = 77;
            this.buttonLoadDynamicCsvThrow.UseVisualStyleBackColor = true;
            this.buttonLoadDynamicCsvThrow.Click += new System.EventHandler(this.buttonLoadDynamicCsvThrow_Click);
            // 
            // buttonClearDynamicThrow
            // 
            this.buttonClearDynamicThrow.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("buttonClearDynamicThrow.BackgroundImage")));
            this.buttonClearDynamicThrow.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.buttonClearDynamicThrow.Location = new System.Drawing.Point(140, 19);
            this.buttonClearDynamicThrow.Name = "buttonClearDynamicThrow";
            this.buttonClearDynamicThrow.Padding = new System.Windows.Forms.Padding(2);
            this.buttonClearDynamicThrow.Size = new System.Drawing.Size(26, 26);
            this.buttonClearDynamicThrow.TabIndex = 79;
            this.buttonClearDynamicThrow.UseVisualStyleBackColor = true;
            this.buttonClearDynamicThrow.Click += new System.EventHandler(this.buttonClearDynamicThrow_Click);
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Location = new System.Drawing.Point(258, 3);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(79, 13);
            this.labelTitle.TabIndex = 129;
            this.labelTitle.Text = "Dxf Parameters";
            // 
            // buttonLoadWagon3dThrow
            // 
            this.buttonLoadWagon3dThrow.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("buttonLoadWagon3dThrow.BackgroundImage")));
            this.buttonLoadWagon3dThrow.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.buttonLoadWagon3dThrow.Location = new System.Drawing.Point(70, 19);
            this.buttonLoadWagon3dThrow.Name = "buttonLoadWagon3dThrow";
            this.buttonLoadWagon3dThrow.Size = new System.Drawing.Size(26, 26);
            this.buttonLoadWagon3dThrow.TabIndex = 78;
            this.buttonLoadWagon3dThrow.UseVisualStyleBackColor = true;
            this.buttonLoadWagon3dThrow.Click += new System.EventHandler(this.buttonLoadWagon3dThrow_Click);
            // 
            // groupBoxDynamicThrow
            // 
            this.groupBoxDynamicThrow.Controls.Add(this.buttonLoadDynamicCsv2);
            this.groupBoxDynamicThrow.Controls.Add(this.buttonLoadCustomSolution);
            this.groupBoxDynamicThrow.Controls.Add(this.buttonLoadDynamicCsvThrow);
            this.groupBoxDynamicThrow.Controls.Add(this.buttonLoadWagon3dThrow);
            this.groupBoxDynamicThrow.Controls.Add(this.buttonClearDynamicThrow);
            this.groupBoxDynamicThrow.Controls.Add(this.textBoxDynamicClearanceName);
            this.groupBoxDynamicThrow.Controls.Add(this.labelThrowLeft);
            this.groupBoxDynamicThrow.Controls.Add(this.textBoxThrowLeft);
            this.groupBoxDynamicThrow.Controls.Add(this.labelThrowLeftUnit);
            this.groupBoxDynamicThrow.Controls.Add(this.labelThrowRight);
            this.groupBoxDynamicThrow.Controls.Add(this.textBoxThrowRight);
            this.groupBoxDynamicThrow.Controls.Add(this.labelThrowRightUnit);
            this.groupBoxDynamicThrow.Controls.Add(this.labelThrowUp);
            this.groupBoxDynamicThrow.Controls.Add(this.textBoxThrowUp);
            this.groupBoxDynamicThrow.Controls.Add(this.labelThrowUpUnit);
            this.groupBoxDynamicThrow.Location = new System.Drawing.Point(594, 100);
            this.groupBoxDynamicThrow.Name = "groupBoxDynamicThrow";
            this.groupBoxDynamicThrow.Size = new System.Drawing.Size(174, 267);
            this.groupBoxDynamicThrow.TabIndex = 130;
            this.groupBoxDynamicThrow.TabStop = false;
            this.groupBoxDynamicThrow.Text = "Throw";
            // 
            // buttonLoadCustomSolution
            // 
            this.buttonLoadCustomSolution.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("buttonLoadCustomSolution.BackgroundImage")));
            this.buttonLoadCustomSolution.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.buttonLoadCustomSolution.Location = new System.Drawing.Point(102, 19);
            this.buttonLoadCustomSolution.Name = "buttonLoadCustomSolution";
            this.buttonLoadCustomSolution.Size = new System.Drawing.Size(26, 26);
            this.buttonLoadCustomSolution.TabIndex = 89;
            this.buttonLoadCustomSolution.UseVisualStyleBackColor = true;
            this.buttonLoadCustomSolution.Click += new System.EventHandler(this.ButtonLoadCustomSolution_Click);
            // 
            // textBoxDynamicClearanceName
            // 
            this.textBoxDynamicClearanceName.Location = new System.Drawing.Point(6, 51);
            this.textBoxDynamicClearanceName.Name = "textBoxDynamicClearanceName";
            this.textBoxDynamicClearanceName.ReadOnly = true;
            this.textBoxDynamicClearanceName.Size = new System.Drawing.Size(160, 20);
            this.textBoxDynamicClearanceName.TabIndex = 88;
            // 
            // textBoxThrowLeft
            // 
            this.textBoxThrowLeft.Location = new System.Drawing.Point(6, 100);
            this.textBoxThrowLeft.Name = "textBoxThrowLeft";
            this.textBoxThrowLeft.ReadOnly = true;
            this.textBoxThrowLeft.Size = new System.Drawing.Size(100, 20);
            this.textBoxThrowLeft.TabIndex = 80;
            // 
            // labelThrowLeftUnit
            // 
            this.labelThrowLeftUnit.AutoSize = true;
            this.labelThrowLeftUnit.Location = new System.Drawing.Point(112, 103);
            this.labelThrowLeftUnit.Name = "labelThrowLeftUnit";
            this.labelThrowLeftUnit.Size = new System.Drawing.Size(23, 13);
            this.labelThrowLeftUnit.TabIndex = 81;
            this.labelThrowLeftUnit.Text = "mm";
            // 
            // labelThrowRight
            // 
            this.labelThrowRight.AutoSize = true;
            this.labelThrowRight.Location = new System.Drawing.Point(6, 123);
            this.labelThrowRight.Name = "labelThrowRight";
            this.labelThrowRight.Size = new System.Drawing.Size(32, 13);
            this.labelThrowRight.TabIndex = 82;
            this.labelThrowRight.Text = "Right";
            // 
            // textBoxThrowRight
            // 
            this.textBoxThrowRight.Location = new System.Drawing.Point(6, 139);
            this.textBoxThrowRight.Name = "textBoxThrowRight";
            this.textBoxThrowRight.ReadOnly = true;
            this.textBoxThrowRight.Size = new System.Drawing.Size(100, 20);
            this.textBoxThrowRight.TabIndex = 83;
            // 
            // labelThrowRightUnit
            // 
            this.labelThrowRightUnit.AutoSize = true;
            this.labelThrowRightUnit.Location = new System.Drawing.Point(112, 142);
            this.labelThrowRightUnit.Name = "labelThrowRightUnit";
            this.labelThrowRightUnit.Size = new System.Drawing.Size(23, 13);
            this.labelThrowRightUnit.TabIndex = 84;
            this.labelThrowRightUnit.Text = "mm";
            // 
            // labelThrowUp
            // 
            this.labelThrowUp.AutoSize = true;
            this.labelThrowUp.Location = new System.Drawing.Point(6, 162);
            this.labelThrowUp.Name = "labelThrowUp";
            this.labelThrowUp.Size = new System.Drawing.Size(26, 13);
            this.labelThrowUp.TabIndex = 85;
            this.labelThrowUp.Text = "Top";
            // 
            // textBoxThrowUp
            // 
            this.textBoxThrowUp.Location = new System.Drawing.Point(6, 178);
            this.textBoxThrowUp.Name = "textBoxThrowUp";
            this.textBoxThrowUp.ReadOnly = true;
            this.textBoxThrowUp.Size = new System.Drawing.Size(100, 20);
            this.textBoxThrowUp.TabIndex = 86;
            // 
            // labelThrowUpUnit
            // 
            this.labelThrowUpUnit.AutoSize = true;
            this.labelThrowUpUnit.Location = new System.Drawing.Point(112, 181);
            this.labelThrowUpUnit.Name = "labelThrowUpUnit";
            this.labelThrowUpUnit.Size = new System.Drawing.Size(23, 13);
            this.labelThrowUpUnit.TabIndex = 87;
            this.labelThrowUpUnit.Text = "mm";
            // 
            // buttonLoadDynamicCsv2
            // 
            this.buttonLoadDynamicCsv2.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("buttonLoadDynamicCsv2.BackgroundImage")));
            this.buttonLoadDynamicCsv2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.buttonLoadDynamicCsv2.Location = new System.Drawing.Point(38, 19);
            this.buttonLoadDynamicCsv2.Name = "buttonLoadDynamicCsv2";
            this.buttonLoadDynamicCsv2.Size = new System.Drawing.Size(26, 26);
            this.buttonLoadDynamicCsv2.TabIndex = 90;
            this.buttonLoadDynamicCsv2.UseVisualStyleBackColor = true;
            this.buttonLoadDynamicCsv2.Click += new System.EventHandler(this.buttonLoadDynamicCsv2_Click);
            // 
            // PanelModifyDxfParameters
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxDynamicThrow);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.groupBoxClearanceProfile);
            this.Controls.Add(this.groupBoxDimensions);
            this.Controls.Add(this.groupBoxDxfTemplate);
            this.Controls.Add(this.labelNodeText);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.buttonSaveToTemplate);
            this.Controls.Add(this.textBoxPixelWidth);
            this.Controls.Add(this.labelPixelWidthCollision);
            this.Controls.Add(this.textBoxDescription);
            this.Controls.Add(this.labelDescription);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.labelName);
            this.Name = "PanelModifyDxfParameters";
            this.Size = new System.Drawing.Size(813, 640);
            this.groupBoxDxfTemplate.ResumeLayout(false);
            this.groupBoxDxfTemplate.PerformLayout();
            this.groupBoxBaseValues.ResumeLayout(false);
            this.groupBoxBaseValues.PerformLayout();
            this.groupBoxCoordinateSystem.ResumeLayout(false);
            this.groupBoxCoordinateSystem.PerformLayout();
            this.groupBoxDimensions.ResumeLayout(false);
            this.groupBoxDimensions.PerformLayout();
            this.groupBoxClearanceProfile.ResumeLayout(false);
            this.groupBoxClearanceProfile.PerformLayout();
            this.groupBoxDynamicThrow.ResumeLayout(false);
            this.groupBoxDynamicThrow.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonOk;
        private System.Windows.Forms.Button buttonSaveToTemplate;
        private System.Windows.Forms.TextBox textBoxPixelWidth;
        private System.Windows.Forms.Label labelPixelWidthCollision;
        private System.Windows.Forms.TextBox textBoxDescription;
        private System.Windows.Forms.Label labelDescription;
        private System.Windows.Forms.TextBox textBoxName;
        private System.Windows.Forms.Label labelName;
        private System.Windows.Forms.ComboBox comboBoxDimensions;
        private System.Windows.Forms.Button buttonAdd;
        private System.Windows.Forms.Label labelAutomaticDimensionModes;
        private System.Windows.Forms.ListBox listBoxDimension;
        private System.Windows.Forms.TextBox textBoxConstDimensionValue;
        private System.Windows.Forms.Label labelConstDistanceValue;
        private System.Windows.Forms.Label labelConstDistanceValueDim;
        private System.Windows.Forms.Label labelNodeText;
        private System.Windows.Forms.Label labelRadialCenterHeightDim;
        private System.Windows.Forms.TextBox textBoxRadialCenterHeight;
        private System.Windows.Forms.Label labelRadialCenterHeight;
        private System.Windows.Forms.Label labelRadialAngleDim;
        private System.Windows.Forms.TextBox textBoxRadialAngle;
        private System.Windows.Forms.Label labelRadialAngle;
        private System.Windows.Forms.Label labelConstDistanceMinAngleDim;
        private System.Windows.Forms.TextBox textBoxConstDistanceMinAngle;
        private System.Windows.Forms.Label labelConstDistanceMinAngle;
        private System.Windows.Forms.Label labelComboDxfTemplates;
        private System.Windows.Forms.Button buttonSelectDxfTemplateFolder;
        private System.Windows.Forms.ComboBox comboBoxDxfTemplate;
        private System.Windows.Forms.TextBox textBoxDxfTemplateClient;
        private System.Windows.Forms.Label labelDxfTemplateClient;
        private System.Windows.Forms.Label labelDxfTemplateScanName;
        private System.Windows.Forms.TextBox textBoxDxfTemplateScanName;
        private System.Windows.Forms.TextBox textBoxDxfTemplateProject;
        private System.Windows.Forms.Label labelDxfTemplateProject;
        private System.Windows.Forms.TextBox textBoxDxfTemplateCant;
        private System.Windows.Forms.Label labelDxfTemplateGauge;
        private System.Windows.Forms.TextBox textBoxDxfTemplateElevation;
        private System.Windows.Forms.Label labelDxfTemplateElevation;
        private System.Windows.Forms.TextBox textBoxDxfTemplateEast;
        private System.Windows.Forms.Label labelDxfTemplateEast;
        private System.Windows.Forms.TextBox textBoxDxfTemplateNorth;
        private System.Windows.Forms.Label labelDxfTemplateNorth;
        private System.Windows.Forms.TextBox textBoxDxfTemplateGauge;
        private System.Windows.Forms.Label labelDxfTemplateCant;
        private System.Windows.Forms.Label labelNormGauge;
        private System.Windows.Forms.Label labelCantBase;
        private System.Windows.Forms.Label labelDxfTemplateGaugeDim;
        private System.Windows.Forms.Label labelDxfTemplateCantDim;
        private System.Windows.Forms.Label labelDxfTemplateNorthDim;
        private System.Windows.Forms.Label labelDxfTemplateEastDim;
        private System.Windows.Forms.Label labelDxfTemplateElevationDim;
        private System.Windows.Forms.Label labelDxfTemplateMeasureDate;
        private System.Windows.Forms.TextBox textBoxDxfTemplateMeasureDate;
        private System.Windows.Forms.TextBox textBoxDxfTemplateChainage;
        private System.Windows.Forms.Label labelDxfTemplateChainage;
        private System.Windows.Forms.Label labelDxfTemplateDate;
        private System.Windows.Forms.TextBox textBoxDxfTemplateDate;
        private System.Windows.Forms.Label labelDxfTemplateChainageDim;
        private System.Windows.Forms.GroupBox groupBoxDxfTemplate;
        private System.Windows.Forms.GroupBox groupBoxDimensions;
        private SiDraw.UserGraphics userGraphics;
        private System.Windows.Forms.Button buttonSelectClearanceFolder;
        private System.Windows.Forms.ComboBox comboBoxClearanceProfiles;
        private System.Windows.Forms.Label labelComboClearanceProfiles;
        private System.Windows.Forms.GroupBox groupBoxClearanceProfile;
        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.GroupBox groupBoxCoordinateSystem;
        private System.Windows.Forms.RadioButton radioButtonRailSystem;
        private System.Windows.Forms.RadioButton radioButtonGlobalSystem;
        private System.Windows.Forms.GroupBox groupBoxBaseValues;
        private System.Windows.Forms.Label labelThrowLeft;
        private System.Windows.Forms.Button buttonLoadDynamicCsvThrow;
        private System.Windows.Forms.Button buttonClearDynamicThrow;
        private System.Windows.Forms.Button buttonLoadWagon3dThrow;
        private System.Windows.Forms.GroupBox groupBoxDynamicThrow;
        private System.Windows.Forms.TextBox textBoxThrowUp;
        private System.Windows.Forms.Label labelThrowUp;
        private System.Windows.Forms.Label labelThrowRightUnit;
        private System.Windows.Forms.TextBox textBoxThrowRight;
        private System.Windows.Forms.Label labelThrowRight;
        private System.Windows.Forms.Label labelThrowLeftUnit;
        private System.Windows.Forms.TextBox textBoxThrowLeft;
        private System.Windows.Forms.Label labelThrowUpUnit;
        private System.Windows.Forms.TextBox textBoxDynamicClearanceName;
        private System.Windows.Forms.ToolTip Tooltip;
        private System.Windows.Forms.Button buttonLoadCustomSolution;
        private System.Windows.Forms.Button buttonLoadDynamicCsv2;
    }
}
