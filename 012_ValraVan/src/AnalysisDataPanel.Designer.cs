namespace ValraVan
{
    partial class AnalysisDataPanel
    {
        /// <summary> 
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Vom Komponenten-Designer generierter Code

        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ValraVan.AnalysisDataPanel));
            this.labelError = new System.Windows.Forms.Label();
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.labelFolder = new System.Windows.Forms.Label();
            this.textBoxBaseFolder = new System.Windows.Forms.TextBox();
            this.buttonSelectFolder = new System.Windows.Forms.Button();
            this.labelProjects = new System.Windows.Forms.Label();
            this.comboBoxProjects = new System.Windows.Forms.ComboBox();
            this.labelProfiles0 = new System.Windows.Forms.Label();
            this.listViewProfiles0 = new System.Windows.Forms.ListView();
            this.contextMenuProfile0 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemLoadComplete = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemLoadNormal = new System.Windows.Forms.ToolStripMenuItem();
            this.labelFilter = new System.Windows.Forms.Label();
            this.treeViewFiltered = new System.Windows.Forms.TreeView();
            this.contextMenuFilterAddParameter = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripItemFilterAddParameter = new System.Windows.Forms.ToolStripMenuItem();
            this.imageListTreeView = new System.Windows.Forms.ImageList(this.components);
            this.labelEvaluation = new System.Windows.Forms.Label();
            this.treeViewEvaluation = new System.Windows.Forms.TreeView();
            this.contextMenuEvaluationType = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripItemEvaluationTypeDxfExport = new System.Windows.Forms.ToolStripMenuItem();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.graphControl = new ValraVan.GraphControl();
            this.panelModifyDxfParameters1 = new ValraVan.PanelModifyDxfParameters();
            this.panelModifyFilterParameters1 = new ValraVan.PanelModifyFilterParameters();
            this.panelModifyClearRouteParameters1 = new ValraVan.PanelModifyClearRouteParameters();
            this.panelModifyOverheadLinesParameters1 = new ValraVan.PanelModifyOverheadLinesParameters();
            this.panelModifyCommonParameters1 = new ValraVan.PanelModifyCommonParameters();
            this.panelModifyWinLueParameters = new ValraVan.Forms.Analysis.Lira.PanelModifyWinLueParameters();
            this.panelModifyBanedanmarkParameters = new ValraVan.Forms.Analysis.Banedanmark.PanelModifyBanedanmarkParameters();
            this.contextMenuDxfN0 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemDxfAddParameter = new System.Windows.Forms.ToolStripMenuItem();
            this.toolTipGraphics = new System.Windows.Forms.ToolTip(this.components);
            this.contextMenuFilterNode = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripItemFilterModifyParameters = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripItemFilterRename = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripItemFilterErase = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuGenericN1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripItemEvaluationModifyParameters = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripItemEvaluationRename = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripItemEvaluationErase = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuClearRouteN0 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuDxfN2 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripItemDxfSectionModifyParameters = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripItemDxfSectionUpdate = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripItemDxfSectionErase = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripItemDxfSectionExport = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripItemDxfSectionExportWithoutTemplate = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuClearRouteN2 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripItemEvaluationClrExport = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripItemEvaluationClrErase = new System.Windows.Forms.ToolStripMenuItem();
            this.toolTipFiltered = new System.Windows.Forms.ToolTip(this.components);
            this.contextMenuOverheadLinesN0 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuOverheadLinesN2 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripItemOverheadLinesModifyParameters = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripItemOverheadLinesUpdate = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripItemOverheadLinesErase = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripItemOverheadLinesExport = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuWinlueN0 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuPdfN0 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuWinlueN2 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripItemWinLueModifyParameters = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripItemWinLueErase = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripItemWinLueExport = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuPdfN2 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem10 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem11 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem12 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem13 = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuDxfN1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripItemDxfModifyParameters = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripItemDxfRename = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripItemDxfErase = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripItemDxfBatchExport = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripItemDxfBatchExportMetadata = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuBanedanmarkN0 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.contextMenuBanedanmarkN2 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripItemLorralorModifyParameter = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripItemLorralorErase = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuBanedanmarkN1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripItemLorralorN1ModifyParameters = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripItemLorralorN1Rename = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripItemLorralorN1Erase = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripItemLorralorN1BatchExport = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuClearRouteN1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripItemClearRouteModifyParameters = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripItemClearRouteRename = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripItemClearRouteErase = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripItemClearRouteBatchExport = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.contextMenuProfile0.SuspendLayout();
            this.contextMenuFilterAddParameter.SuspendLayout();
            this.contextMenuEvaluationType.SuspendLayout();
            this.contextMenuDxfN0.SuspendLayout();
            this.contextMenuFilterNode.SuspendLayout();
            this.contextMenuGenericN1.SuspendLayout();
            this.contextMenuClearRouteN0.SuspendLayout();
            this.contextMenuDxfN2.SuspendLayout();
            this.contextMenuClearRouteN2.SuspendLayout();
            this.contextMenuOverheadLinesN0.SuspendLayout();
            this.contextMenuOverheadLinesN2.SuspendLayout();
            this.contextMenuWinlueN0.SuspendLayout();
            this.contextMenuPdfN0.SuspendLayout();
            this.contextMenuWinlueN2.SuspendLayout();
            this.contextMenuPdfN2.SuspendLayout();
            this.contextMenuDxfN1.SuspendLayout();
            this.contextMenuBanedanmarkN2.SuspendLayout();
            this.contextMenuBanedanmarkN1.SuspendLayout();
            this.contextMenuClearRouteN1.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelError
            // 
            this.labelError.AutoSize = true;
            this.labelError.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.labelError.ForeColor = System.Drawing.Color.Red;
            this.labelError.Location = new System.Drawing.Point(0, 647);
            this.labelError.Name = "labelError";
            this.labelError.Size = new System.Drawing.Size(29, 13);
            this.labelError.TabIndex = 7;
            this.labelError.Text = "Error";
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer.Location = new System.Drawing.Point(0, 0);
            this.splitContainer.Name = "splitContainer";
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.labelFolder);
            this.splitContainer.Panel1.Controls.Add(this.textBoxBaseFolder);
            this.splitContainer.Panel1.Controls.Add(this.buttonSelectFolder);
            this.splitContainer.Panel1.Controls.Add(this.labelProjects);
            this.splitContainer.Panel1.Controls.Add(this.comboBoxProjects);
            this.splitContainer.Panel1.Controls.Add(this.labelProfiles0);
            this.splitContainer.Panel1.Controls.Add(this.listViewProfiles0);
            this.splitContainer.Panel1.Controls.Add(this.labelFilter);
            this.splitContainer.Panel1.Controls.Add(this.treeViewFiltered);
            this.splitContainer.Panel1.Controls.Add(this.labelEvaluation);
            this.splitContainer.Panel1.Controls.Add(this.treeViewEvaluation);
            this.splitContainer.Panel1.Controls.Add(this.progressBar);
            this.splitContainer.Panel1.Controls.Add(this.buttonCancel);
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.graphControl);
            this.splitContainer.Panel2.Controls.Add(this.panelModifyDxfParameters1);
            this.splitContainer.Panel2.Controls.Add(this.panelModifyFilterParameters1);
            this.splitContainer.Panel2.Controls.Add(this.panelModifyClearRouteParameters1);
            this.splitContainer.Panel2.Controls.Add(this.panelModifyOverheadLinesParameters1);
            this.splitContainer.Panel2.Controls.Add(this.panelModifyCommonParameters1);
            this.splitContainer.Panel2.Controls.Add(this.panelModifyWinLueParameters);
            this.splitContainer.Panel2.Controls.Add(this.panelModifyBanedanmarkParameters);
            this.splitContainer.Size = new System.Drawing.Size(960, 647);
            this.splitContainer.SplitterDistance = 281;
            this.splitContainer.TabIndex = 0;
            // 
            // labelFolder
            // 
            this.labelFolder.AutoSize = true;
            this.labelFolder.Location = new System.Drawing.Point(3, 8);
            this.labelFolder.Name = "labelFolder";
            this.labelFolder.Size = new System.Drawing.Size(63, 13);
            this.labelFolder.TabIndex = 32;
            this.labelFolder.Text = "Base folder:";
            // 
            // textBoxBaseFolder
            // 
            this.textBoxBaseFolder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxBaseFolder.Location = new System.Drawing.Point(89, 5);
            this.textBoxBaseFolder.Name = "textBoxBaseFolder";
            this.textBoxBaseFolder.Size = new System.Drawing.Size(160, 20);
            this.textBoxBaseFolder.TabIndex = 0;
            // 
            // buttonSelectFolder
            // 
            this.buttonSelectFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSelectFolder.Location = new System.Drawing.Point(253, 2);
            this.buttonSelectFolder.Name = "buttonSelectFolder";
            this.buttonSelectFolder.Size = new System.Drawing.Size(24, 23);
            this.buttonSelectFolder.TabIndex = 1;
            this.buttonSelectFolder.Text = "...";
            this.buttonSelectFolder.UseVisualStyleBackColor = true;
            this.buttonSelectFolder.Click += new System.EventHandler(this.buttonSelectBaseFolder_Click);
            // 
            // labelProjects
            // 
            this.labelProjects.AutoSize = true;
            this.labelProjects.Location = new System.Drawing.Point(3, 33);
            this.labelProjects.Name = "labelProjects";
            this.labelProjects.Size = new System.Drawing.Size(48, 13);
            this.labelProjects.TabIndex = 7;
            this.labelProjects.Text = "Projects:";
            // 
            // comboBoxProjects
            // 
            this.comboBoxProjects.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBoxProjects.FormattingEnabled = true;
            this.comboBoxProjects.Location = new System.Drawing.Point(89, 30);
            this.comboBoxProjects.Name = "comboBoxProjects";
            this.comboBoxProjects.Size = new System.Drawing.Size(188, 21);
            this.comboBoxProjects.TabIndex = 2;
            this.comboBoxProjects.SelectedIndexChanged += new System.EventHandler(this.comboBoxProjects_SelectedIndexChanged);
            // 
            // labelProfiles0
            // 
            this.labelProfiles0.AutoSize = true;
            this.labelProfiles0.Location = new System.Drawing.Point(3, 55);
            this.labelProfiles0.Name = "labelProfiles0";
            this.labelProfiles0.Size = new System.Drawing.Size(65, 13);
            this.labelProfiles0.TabIndex = 4;
            this.labelProfiles0.Text = "Raw profiles";
            // 
            // listViewProfiles0
            // 
            this.listViewProfiles0.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listViewProfiles0.ContextMenuStrip = this.contextMenuProfile0;
            this.listViewProfiles0.FullRowSelect = true;
            this.listViewProfiles0.GridLines = true;
            this.listViewProfiles0.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listViewProfiles0.HideSelection = false;
            this.listViewProfiles0.Location = new System.Drawing.Point(3, 71);
            this.listViewProfiles0.Name = "listViewProfiles0";
            this.listViewProfiles0.Size = new System.Drawing.Size(275, 158);
            this.listViewProfiles0.TabIndex = 3;
            this.listViewProfiles0.UseCompatibleStateImageBehavior = false;
            this.listViewProfiles0.View = System.Windows.Forms.View.Details;
            this.listViewProfiles0.ColumnWidthChanged += new System.Windows.Forms.ColumnWidthChangedEventHandler(this.listViewProfiles0_ColumnWidthChanged);
            this.listViewProfiles0.Click += new System.EventHandler(this.listViewProfiles0_Click);
            this.listViewProfiles0.MouseEnter += new System.EventHandler(this.listViewProfiles0_MouseEnter);
            this.listViewProfiles0.MouseHover += new System.EventHandler(this.listViewProfiles0_MouseHover);
            this.listViewProfiles0.MouseMove += new System.Windows.Forms.MouseEventHandler(this.listViewProfiles0_MouseMove);
            // 
            // contextMenuProfile0
            // 
            this.contextMenuProfile0.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemLoadComplete,
            this.toolStripMenuItemLoadNormal});
            this.contextMenuProfile0.Name = "contextMenuProfile0";
            this.contextMenuProfile0.Size = new System.Drawing.Size(154, 48);
            // 
            // toolStripMenuItemLoadComplete
            // 
            this.toolStripMenuItemLoadComplete.Name = "toolStripMenuItemLoadComplete";
            this.toolStripMenuItemLoadComplete.Size = new System.Drawing.Size(153, 22);
            this.toolStripMenuItemLoadComplete.Text = "Load complete";
            this.toolStripMenuItemLoadComplete.Click += new System.EventHandler(this.toolStripMenuItemLoadComplete_Click);
            // 
            // toolStripMenuItemLoadNormal
            // 
            this.toolStripMenuItemLoadNormal.Name = "toolStripMenuItemLoadNormal";
            this.toolStripMenuItemLoadNormal.Size = new System.Drawing.Size(153, 22);
            this.toolStripMenuItemLoadNormal.Text = "Load normal";
            this.toolStripMenuItemLoadNormal.Click += new System.EventHandler(this.loadNormalToolStripMenuItem_Click);
            // 
            // labelFilter
            // 
            this.labelFilter.AutoSize = true;
            this.labelFilter.Location = new System.Drawing.Point(3, 242);
            this.labelFilter.Name = "labelFilter";
            this.labelFilter.Size = new System.Drawing.Size(77, 13);
            this.labelFilter.TabIndex = 5;
            this.labelFilter.Text = "Filtered profiles";
            // 
            // treeViewFiltered
            // 
            this.treeViewFiltered.AllowDrop = true;
            this.treeViewFiltered.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.treeViewFiltered.ContextMenuStrip = this.contextMenuFilterAddParameter;
            this.treeViewFiltered.ImageIndex = 0;
            this.treeViewFiltered.ImageList = this.imageListTreeView;
            this.treeViewFiltered.LabelEdit = true;
            this.treeViewFiltered.Location = new System.Drawing.Point(3, 258);
            this.treeViewFiltered.Name = "treeViewFiltered";
            this.treeViewFiltered.SelectedImageIndex = 0;
            this.treeViewFiltered.Size = new System.Drawing.Size(275, 169);
            this.treeViewFiltered.TabIndex = 4;
            this.treeViewFiltered.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.treeViewFiltered_BeforeLabelEdit);
            this.treeViewFiltered.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.treeViewFiltered_AfterLabelEdit);
            this.treeViewFiltered.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewFiltered_AfterSelect);
            this.treeViewFiltered.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeViewFiltered_NodeMouseClick);
            this.treeViewFiltered.DragDrop += new System.Windows.Forms.DragEventHandler(this.treeViewFiltered_DragDrop);
            this.treeViewFiltered.DragOver += new System.Windows.Forms.DragEventHandler(this.treeViewFiltered_DragOver);
            this.treeViewFiltered.KeyDown += new System.Windows.Forms.KeyEventHandler(this.treeViewFiltered_KeyDown);
            this.treeViewFiltered.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeViewFiltered_MouseDown);
            this.treeViewFiltered.MouseLeave += new System.EventHandler(this.treeViewFiltered_MouseLeave);
            this.treeViewFiltered.MouseHover += new System.EventHandler(this.treeViewFiltered_MouseHover);
            this.treeViewFiltered.MouseMove += new System.Windows.Forms.MouseEventHandler(this.treeViewFiltered_MouseMove);
            this.treeViewFiltered.MouseUp += new System.Windows.Forms.MouseEventHandler(this.treeViewFiltered_MouseUp);
            // 
            // contextMenuFilterAddParameter
            // 
            this.contextMenuFilterAddParameter.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripItemFilterAddParameter});
            this.contextMenuFilterAddParameter.Name = "contextMenuStrip2";
            this.contextMenuFilterAddParameter.Size = new System.Drawing.Size(129, 26);
            // 
            // toolStripItemFilterAddParameter
            // 
            this.toolStripItemFilterAddParameter.Name = "toolStripItemFilterAddParameter";
            this.toolStripItemFilterAddParameter.Size = new System.Drawing.Size(128, 22);
            this.toolStripItemFilterAddParameter.Text = "Parameter";
            // 
            // imageListTreeView
            // 
            this.imageListTreeView.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListTreeView.ImageStream")));
            this.imageListTreeView.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListTreeView.Images.SetKeyName(0, "TV_EvaluationType.bmp");
            this.imageListTreeView.Images.SetKeyName(1, "TV_Parameter.bmp");
            this.imageListTreeView.Images.SetKeyName(2, "TV_FilterSection.bmp");
            this.imageListTreeView.Images.SetKeyName(3, "TV_DxfSection.bmp");
            this.imageListTreeView.Images.SetKeyName(4, "TV_ClearRouteSection.bmp");
            this.imageListTreeView.Images.SetKeyName(5, "TV_WinlueSection.bmp");
            this.imageListTreeView.Images.SetKeyName(6, "TV_PdfSection.bmp");
            this.imageListTreeView.Images.SetKeyName(7, "TV_OverheadLinesSection.bmp");
            // 
            // labelEvaluation
            // 
            this.labelEvaluation.AutoSize = true;
            this.labelEvaluation.Location = new System.Drawing.Point(3, 430);
            this.labelEvaluation.Name = "labelEvaluation";
            this.labelEvaluation.Size = new System.Drawing.Size(71, 13);
            this.labelEvaluation.TabIndex = 6;
            this.labelEvaluation.Text = "Export modes";
            // 
            // treeViewEvaluation
            // 
            this.treeViewEvaluation.AllowDrop = true;
            this.treeViewEvaluation.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.treeViewEvaluation.ContextMenuStrip = this.contextMenuEvaluationType;
            this.treeViewEvaluation.ImageIndex = 0;
            this.treeViewEvaluation.ImageList = this.imageListTreeView;
            this.treeViewEvaluation.LabelEdit = true;
            this.treeViewEvaluation.Location = new System.Drawing.Point(3, 446);
            this.treeViewEvaluation.Name = "treeViewEvaluation";
            this.treeViewEvaluation.SelectedImageIndex = 0;
            this.treeViewEvaluation.Size = new System.Drawing.Size(275, 173);
            this.treeViewEvaluation.TabIndex = 5;
            this.treeViewEvaluation.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.treeViewEvaluation_BeforeLabelEdit);
            this.treeViewEvaluation.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.treeViewEvaluation_AfterLabelEdit);
            this.treeViewEvaluation.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewEvaluation_AfterSelect);
            this.treeViewEvaluation.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeViewEvaluation_NodeMouseClick);
            this.treeViewEvaluation.DragDrop += new System.Windows.Forms.DragEventHandler(this.treeViewEvaluation_DragDrop);
            this.treeViewEvaluation.DragOver += new System.Windows.Forms.DragEventHandler(this.treeViewEvaluation_DragOver);
            this.treeViewEvaluation.KeyDown += new System.Windows.Forms.KeyEventHandler(this.treeViewEvaluation_KeyDown);
            this.treeViewEvaluation.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeViewEvaluation_MouseDown);
            this.treeViewEvaluation.MouseLeave += new System.EventHandler(this.treeViewEvaluation_MouseLeave);
            this.treeViewEvaluation.MouseHover += new System.EventHandler(this.treeViewEvaluation_MouseHover);
            this.treeViewEvaluation.MouseMove += new System.Windows.Forms.MouseEventHandler(this.treeViewEvaluation_MouseMove);
            this.treeViewEvaluation.MouseUp += new System.Windows.Forms.MouseEventHandler(this.treeViewEvaluation_MouseUp);
            // 
            // contextMenuEvaluationType
            // 
            this.contextMenuEvaluationType.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripItemEvaluationTypeDxfExport});
            this.contextMenuEvaluationType.Name = "contextMenuEvaluationType";
            this.contextMenuEvaluationType.Size = new System.Drawing.Size(127, 26);
            // 
            // toolStripItemEvaluationTypeDxfExport
            // 
            this.toolStripItemEvaluationTypeDxfExport.Name = "toolStripItemEvaluationTypeDxfExport";
            this.toolStripItemEvaluationTypeDxfExport.Size = new System.Drawing.Size(126, 22);
            this.toolStripItemEvaluationTypeDxfExport.Text = "DxfExport";
            // 
            // progressBar
            // 
            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar.Location = new System.Drawing.Point(3, 621);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(187, 22);
            this.progressBar.TabIndex = 33;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.Location = new System.Drawing.Point(196, 621);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(81, 23);
            this.buttonCancel.TabIndex = 34;
            this.buttonCancel.Text = "Abbrechen";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // graphControl
            // 
            this.graphControl.AllPointsSet = false;
            this.graphControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.graphControl.GeoDatabase = ((ZalvaVia.SiGeoObjectList)(resources.GetObject("graphControl.GeoDatabase")));
            this.graphControl.Location = new System.Drawing.Point(3, 3);
            this.graphControl.Name = "graphControl";
            this.graphControl.Node = null;
            this.graphControl.ParentAnalysis = null;
            this.graphControl.Size = new System.Drawing.Size(669, 641);
            this.graphControl.TabIndex = 6;
            // 
            // panelModifyDxfParameters1
            // 
            this.panelModifyDxfParameters1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelModifyDxfParameters1.DxfParameters = null;
            this.panelModifyDxfParameters1.Location = new System.Drawing.Point(3, 28);
            this.panelModifyDxfParameters1.Name = "panelModifyDxfParameters1";
            this.panelModifyDxfParameters1.Node = null;
            this.panelModifyDxfParameters1.Size = new System.Drawing.Size(669, 616);
            this.panelModifyDxfParameters1.TabIndex = 5;
            // 
            // panelModifyFilterParameters1
            // 
            this.panelModifyFilterParameters1.FilterParameters = null;
            this.panelModifyFilterParameters1.Location = new System.Drawing.Point(3, 28);
            this.panelModifyFilterParameters1.Name = "panelModifyFilterParameters1";
            this.panelModifyFilterParameters1.Node = null;
            this.panelModifyFilterParameters1.Size = new System.Drawing.Size(664, 589);
            this.panelModifyFilterParameters1.TabIndex = 4;
            // 
            // panelModifyClearRouteParameters1
            // 
            this.panelModifyClearRouteParameters1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelModifyClearRouteParameters1.ClearRouteParameters = null;
            this.panelModifyClearRouteParameters1.Location = new System.Drawing.Point(3, 28);
            this.panelModifyClearRouteParameters1.Name = "panelModifyClearRouteParameters1";
            this.panelModifyClearRouteParameters1.Node = null;
            this.panelModifyClearRouteParameters1.Size = new System.Drawing.Size(669, 616);
            this.panelModifyClearRouteParameters1.TabIndex = 2;
            // 
            // panelModifyOverheadLinesParameters1
            // 
            this.panelModifyOverheadLinesParameters1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelModifyOverheadLinesParameters1.ErrorTb = null;
            this.panelModifyOverheadLinesParameters1.Location = new System.Drawing.Point(3, 28);
            this.panelModifyOverheadLinesParameters1.Name = "panelModifyOverheadLinesParameters1";
            this.panelModifyOverheadLinesParameters1.Node = null;
            this.panelModifyOverheadLinesParameters1.OverheadLinesParameters = null;
            this.panelModifyOverheadLinesParameters1.Size = new System.Drawing.Size(669, 616);
            this.panelModifyOverheadLinesParameters1.TabIndex = 1;
            // 
            // panelModifyCommonParameters1
            // 
            this.panelModifyCommonParameters1.CommonParameters = null;
            this.panelModifyCommonParameters1.Location = new System.Drawing.Point(3, 28);
            this.panelModifyCommonParameters1.Name = "panelModifyCommonParameters1";
            this.panelModifyCommonParameters1.ProfileState = ValraVan.AnalysisDataPanel.ProfileState.None;
            this.panelModifyCommonParameters1.Size = new System.Drawing.Size(664, 589);
            this.panelModifyCommonParameters1.TabIndex = 10;
            // 
            // panelModifyWinLueParameters
            // 
            this.panelModifyWinLueParameters.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelModifyWinLueParameters.AutoScroll = true;
            this.panelModifyWinLueParameters.Location = new System.Drawing.Point(3, 3);
            this.panelModifyWinLueParameters.Name = "panelModifyWinLueParameters";
            this.panelModifyWinLueParameters.Size = new System.Drawing.Size(669, 637);
            this.panelModifyWinLueParameters.TabIndex = 11;
            this.panelModifyWinLueParameters.Visible = false;
            // 
            // panelModifyBanedanmarkParameters
            // 
            this.panelModifyBanedanmarkParameters.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelModifyBanedanmarkParameters.AutoScroll = true;
            this.panelModifyBanedanmarkParameters.Location = new System.Drawing.Point(3, 3);
            this.panelModifyBanedanmarkParameters.Name = "panelModifyBanedanmarkParameters";
            this.panelModifyBanedanmarkParameters.Size = new System.Drawing.Size(669, 637);
            this.panelModifyBanedanmarkParameters.TabIndex = 12;
            this.panelModifyBanedanmarkParameters.Visible = false;
            // 
            // contextMenuDxfN0
            // 
            this.contextMenuDxfN0.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemDxfAddParameter});
            this.contextMenuDxfN0.Name = "contextMenuStrip2";
            this.contextMenuDxfN0.Size = new System.Drawing.Size(129, 26);
            // 
            // toolStripMenuItemDxfAddParameter
            // 
            this.toolStripMenuItemDxfAddParameter.Name = "toolStripMenuItemDxfAddParameter";
            this.toolStripMenuItemDxfAddParameter.Size = new System.Drawing.Size(128, 22);
            this.toolStripMenuItemDxfAddParameter.Text = "Parameter";
            // 
            // contextMenuFilterNode
            // 
            this.contextMenuFilterNode.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripItemFilterModifyParameters,
            this.toolStripItemFilterRename,
            this.toolStripItemFilterErase});
            this.contextMenuFilterNode.Name = "contextMenuStrip2";
            this.contextMenuFilterNode.Size = new System.Drawing.Size(175, 70);
            // 
            // toolStripItemFilterModifyParameters
            // 
            this.toolStripItemFilterModifyParameters.Name = "toolStripItemFilterModifyParameters";
            this.toolStripItemFilterModifyParameters.Size = new System.Drawing.Size(174, 22);
            this.toolStripItemFilterModifyParameters.Text = "Modify parameters";
            this.toolStripItemFilterModifyParameters.Click += new System.EventHandler(this.toolStripItemModifyFilterParameters_Click);
            // 
            // toolStripItemFilterRename
            // 
            this.toolStripItemFilterRename.Name = "toolStripItemFilterRename";
            this.toolStripItemFilterRename.Size = new System.Drawing.Size(174, 22);
            this.toolStripItemFilterRename.Text = "Rename";
            this.toolStripItemFilterRename.Click += new System.EventHandler(this.renameToolStripMenuItem_Click);
            // 
            // toolStripItemFilterErase
            // 
            this.toolStripItemFilterErase.Name = "toolStripItemFilterErase";
            this.toolStripItemFilterErase.Size = new System.Drawing.Size(174, 22);
            this.toolStripItemFilterErase.Text = "Erase";
            this.toolStripItemFilterErase.Click += new System.EventHandler(this.toolStripItemFilterErase_Click);
            // 
            // contextMenuGenericN1
            // 
            this.contextMenuGenericN1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripItemEvaluationModifyParameters,
            this.toolStripItemEvaluationRename,
            this.toolStripItemEvaluationErase});
            this.contextMenuGenericN1.Name = "contextMenuStrip2";
            this.contextMenuGenericN1.Size = new System.Drawing.Size(175, 70);
            // 
            // toolStripItemEvaluationModifyParameters
            // 
            this.toolStripItemEvaluationModifyParameters.Name = "toolStripItemEvaluationModifyParameters";
            this.toolStripItemEvaluationModifyParameters.Size = new System.Drawing.Size(174, 22);
            this.toolStripItemEvaluationModifyParameters.Text = "Modify parameters";
            this.toolStripItemEvaluationModifyParameters.Click += new System.EventHandler(this.toolStripItemModifyParameters_Click);
            // 
            // toolStripItemEvaluationRename
            // 
            this.toolStripItemEvaluationRename.Name = "toolStripItemEvaluationRename";
            this.toolStripItemEvaluationRename.Size = new System.Drawing.Size(174, 22);
            this.toolStripItemEvaluationRename.Text = "Rename";
            this.toolStripItemEvaluationRename.Click += new System.EventHandler(this.ToolStripItemRename_Click);
            // 
            // toolStripItemEvaluationErase
            // 
            this.toolStripItemEvaluationErase.Name = "toolStripItemEvaluationErase";
            this.toolStripItemEvaluationErase.Size = new System.Drawing.Size(174, 22);
            this.toolStripItemEvaluationErase.Text = "Erase";
            this.toolStripItemEvaluationErase.Click += new System.EventHandler(this.toolStripItemEvaluationErase_Click);
            // 
            // contextMenuClearRouteN0
            // 
            this.contextMenuClearRouteN0.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem2});
            this.contextMenuClearRouteN0.Name = "contextMenuStrip2";
            this.contextMenuClearRouteN0.Size = new System.Drawing.Size(129, 26);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(128, 22);
            this.toolStripMenuItem2.Text = "Parameter";
            // 
            // contextMenuDxfN2
            // 
            this.contextMenuDxfN2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripItemDxfSectionModifyParameters,
            this.toolStripItemDxfSectionUpdate,
            this.toolStripItemDxfSectionErase,
            this.toolStripItemDxfSectionExport,
            this.toolStripItemDxfSectionExportWithoutTemplate});
            this.contextMenuDxfN2.Name = "contextMenuStrip2";
            this.contextMenuDxfN2.Size = new System.Drawing.Size(203, 114);
            // 
            // toolStripItemDxfSectionModifyParameters
            // 
            this.toolStripItemDxfSectionModifyParameters.Name = "toolStripItemDxfSectionModifyParameters";
            this.toolStripItemDxfSectionModifyParameters.Size = new System.Drawing.Size(202, 22);
            this.toolStripItemDxfSectionModifyParameters.Text = "Modify parameters";
            this.toolStripItemDxfSectionModifyParameters.Click += new System.EventHandler(this.toolStripItemModifyParameters_Click);
            // 
            // toolStripItemDxfSectionUpdate
            // 
            this.toolStripItemDxfSectionUpdate.Name = "toolStripItemDxfSectionUpdate";
            this.toolStripItemDxfSectionUpdate.Size = new System.Drawing.Size(202, 22);
            this.toolStripItemDxfSectionUpdate.Text = "Update";
            this.toolStripItemDxfSectionUpdate.Click += new System.EventHandler(this.toolStripItemUpdateDxfSection_Click);
            // 
            // toolStripItemDxfSectionErase
            // 
            this.toolStripItemDxfSectionErase.Name = "toolStripItemDxfSectionErase";
            this.toolStripItemDxfSectionErase.Size = new System.Drawing.Size(202, 22);
            this.toolStripItemDxfSectionErase.Text = "Erase";
            this.toolStripItemDxfSectionErase.Click += new System.EventHandler(this.toolStripItemEvaluationErase_Click);
            // 
            // toolStripItemDxfSectionExport
            // 
            this.toolStripItemDxfSectionExport.Name = "toolStripItemDxfSectionExport";
            this.toolStripItemDxfSectionExport.Size = new System.Drawing.Size(202, 22);
            this.toolStripItemDxfSectionExport.Text = "Export";
            this.toolStripItemDxfSectionExport.Click += new System.EventHandler(this.toolStripItemDxfExport_Click);
            // 
            // toolStripItemDxfSectionExportWithoutTemplate
            // 
            this.toolStripItemDxfSectionExportWithoutTemplate.Name = "toolStripItemDxfSectionExportWithoutTemplate";
            this.toolStripItemDxfSectionExportWithoutTemplate.Size = new System.Drawing.Size(202, 22);
            this.toolStripItemDxfSectionExportWithoutTemplate.Text = "Export without template";
            this.toolStripItemDxfSectionExportWithoutTemplate.Click += new System.EventHandler(this.toolStripItemDxfExportWithoutTemplate_Click);
            // 
            // contextMenuClearRouteN2
            // 
            this.contextMenuClearRouteN2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripItemEvaluationClrExport,
            this.toolStripItemEvaluationClrErase});
            this.contextMenuClearRouteN2.Name = "contextMenuStrip2";
            this.contextMenuClearRouteN2.Size = new System.Drawing.Size(109, 48);
            // 
            // toolStripItemEvaluationClrExport
            // 
            this.toolStripItemEvaluationClrExport.Name = "toolStripItemEvaluationClrExport";
            this.toolStripItemEvaluationClrExport.Size = new System.Drawing.Size(108, 22);
            this.toolStripItemEvaluationClrExport.Text = "Export";
            this.toolStripItemEvaluationClrExport.Click += new System.EventHandler(this.toolStripItemEvaluationClrExport_Click);
            // 
            // toolStripItemEvaluationClrErase
            // 
            this.toolStripItemEvaluationClrErase.Name = "toolStripItemEvaluationClrErase";
            this.toolStripItemEvaluationClrErase.Size = new System.Drawing.Size(108, 22);
            this.toolStripItemEvaluationClrErase.Text = "Erase";
            this.toolStripItemEvaluationClrErase.Click += new System.EventHandler(this.toolStripItemEvaluationErase_Click);
            // 
            // contextMenuOverheadLinesN0
            // 
            this.contextMenuOverheadLinesN0.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem3});
            this.contextMenuOverheadLinesN0.Name = "contextMenuStrip2";
            this.contextMenuOverheadLinesN0.Size = new System.Drawing.Size(129, 26);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(128, 22);
            this.toolStripMenuItem3.Text = "Parameter";
            // 
            // contextMenuOverheadLinesN2
            // 
            this.contextMenuOverheadLinesN2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripItemOverheadLinesModifyParameters,
            this.toolStripItemOverheadLinesUpdate,
            this.toolStripItemOverheadLinesErase,
            this.toolStripItemOverheadLinesExport});
            this.contextMenuOverheadLinesN2.Name = "contextMenuStrip2";
            this.contextMenuOverheadLinesN2.Size = new System.Drawing.Size(175, 92);
            // 
            // toolStripItemOverheadLinesModifyParameters
            // 
            this.toolStripItemOverheadLinesModifyParameters.Name = "toolStripItemOverheadLinesModifyParameters";
            this.toolStripItemOverheadLinesModifyParameters.Size = new System.Drawing.Size(174, 22);
            this.toolStripItemOverheadLinesModifyParameters.Text = "Modify parameters";
            this.toolStripItemOverheadLinesModifyParameters.Click += new System.EventHandler(this.toolStripItemModifyParameters_Click);
            // 
            // toolStripItemOverheadLinesUpdate
            // 
            this.toolStripItemOverheadLinesUpdate.Enabled = false;
            this.toolStripItemOverheadLinesUpdate.Name = "toolStripItemOverheadLinesUpdate";
            this.toolStripItemOverheadLinesUpdate.Size = new System.Drawing.Size(174, 22);
            this.toolStripItemOverheadLinesUpdate.Text = "Update";
            // 
            // toolStripItemOverheadLinesErase
            // 
            this.toolStripItemOverheadLinesErase.Name = "toolStripItemOverheadLinesErase";
            this.toolStripItemOverheadLinesErase.Size = new System.Drawing.Size(174, 22);
            this.toolStripItemOverheadLinesErase.Text = "Erase";
            this.toolStripItemOverheadLinesErase.Click += new System.EventHandler(this.toolStripItemEvaluationErase_Click);
            // 
            // toolStripItemOverheadLinesExport
            // 
            this.toolStripItemOverheadLinesExport.Enabled = false;
            this.toolStripItemOverheadLinesExport.Name = "toolStripItemOverheadLinesExport";
            this.toolStripItemOverheadLinesExport.Size = new System.Drawing.Size(174, 22);
            this.toolStripItemOverheadLinesExport.Text = "Export";
            // 
            // contextMenuWinlueN0
            // 
            this.contextMenuWinlueN0.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem4});
            this.contextMenuWinlueN0.Name = "contextMenuStrip2";
            this.contextMenuWinlueN0.Size = new System.Drawing.Size(129, 26);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            this.toolStripMenuItem4.Size = new System.Drawing.Size(128, 22);
            this.toolStripMenuItem4.Text = "Parameter";
            // 
            // contextMenuPdfN0
            // 
            this.contextMenuPdfN0.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem5});
            this.contextMenuPdfN0.Name = "contextMenuStrip2";
            this.contextMenuPdfN0.Size = new System.Drawing.Size(129, 26);
            // 
            // toolStripMenuItem5
            // 
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            this.toolStripMenuItem5.Size = new System.Drawing.Size(128, 22);
            this.toolStripMenuItem5.Text = "Parameter";
            // 
            // contextMenuWinlueN2
            // 
            this.contextMenuWinlueN2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripItemWinLueModifyParameters,
            this.toolStripItemWinLueErase,
            this.toolStripItemWinLueExport});
            this.contextMenuWinlueN2.Name = "contextMenuStrip2";
            this.contextMenuWinlueN2.Size = new System.Drawing.Size(175, 70);
            // 
            // toolStripItemWinLueModifyParameters
            // 
            this.toolStripItemWinLueModifyParameters.Name = "toolStripItemWinLueModifyParameters";
            this.toolStripItemWinLueModifyParameters.Size = new System.Drawing.Size(174, 22);
            this.toolStripItemWinLueModifyParameters.Text = "Modify parameters";
            this.toolStripItemWinLueModifyParameters.Visible = false;
            // 
            // toolStripItemWinLueErase
            // 
            this.toolStripItemWinLueErase.Name = "toolStripItemWinLueErase";
            this.toolStripItemWinLueErase.Size = new System.Drawing.Size(174, 22);
            this.toolStripItemWinLueErase.Text = "Erase";
            this.toolStripItemWinLueErase.Click += new System.EventHandler(this.toolStripItemEvaluationErase_Click);
            // 
            // toolStripItemWinLueExport
            // 
            this.toolStripItemWinLueExport.Name = "toolStripItemWinLueExport";
            this.toolStripItemWinLueExport.Size = new System.Drawing.Size(174, 22);
            this.toolStripItemWinLueExport.Text = "Export";
            this.toolStripItemWinLueExport.Click += new System.EventHandler(this.toolStripItemWinLueExport_Click);
            // 
            // contextMenuPdfN2
            // 
            this.contextMenuPdfN2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem10,
            this.toolStripMenuItem11,
            this.toolStripMenuItem12,
            this.toolStripMenuItem13});
            this.contextMenuPdfN2.Name = "contextMenuStrip2";
            this.contextMenuPdfN2.Size = new System.Drawing.Size(175, 92);
            // 
            // toolStripMenuItem10
            // 
            this.toolStripMenuItem10.Name = "toolStripMenuItem10";
            this.toolStripMenuItem10.Size = new System.Drawing.Size(174, 22);
            this.toolStripMenuItem10.Text = "Modify parameters";
            // 
            // toolStripMenuItem11
            // 
            this.toolStripMenuItem11.Name = "toolStripMenuItem11";
            this.toolStripMenuItem11.Size = new System.Drawing.Size(174, 22);
            this.toolStripMenuItem11.Text = "Update";
            // 
            // toolStripMenuItem12
            // 
            this.toolStripMenuItem12.Name = "toolStripMenuItem12";
            this.toolStripMenuItem12.Size = new System.Drawing.Size(174, 22);
            this.toolStripMenuItem12.Text = "Erase";
            // 
            // toolStripMenuItem13
            // 
            this.toolStripMenuItem13.Name = "toolStripMenuItem13";
            this.toolStripMenuItem13.Size = new System.Drawing.Size(174, 22);
            this.toolStripMenuItem13.Text = "Export";
            // 
            // contextMenuDxfN1
            // 
            this.contextMenuDxfN1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripItemDxfModifyParameters,
            this.toolStripItemDxfRename,
            this.toolStripItemDxfErase,
            this.toolStripItemDxfBatchExport,
            this.toolStripItemDxfBatchExportMetadata});
            this.contextMenuDxfN1.Name = "contextMenuStrip2";
            this.contextMenuDxfN1.Size = new System.Drawing.Size(195, 114);
            // 
            // toolStripItemDxfModifyParameters
            // 
            this.toolStripItemDxfModifyParameters.Name = "toolStripItemDxfModifyParameters";
            this.toolStripItemDxfModifyParameters.Size = new System.Drawing.Size(194, 22);
            this.toolStripItemDxfModifyParameters.Text = "Modify parameters";
            this.toolStripItemDxfModifyParameters.Click += new System.EventHandler(this.toolStripItemModifyParameters_Click);
            // 
            // toolStripItemDxfRename
            // 
            this.toolStripItemDxfRename.Name = "toolStripItemDxfRename";
            this.toolStripItemDxfRename.Size = new System.Drawing.Size(194, 22);
            this.toolStripItemDxfRename.Text = "Rename";
            this.toolStripItemDxfRename.Click += new System.EventHandler(this.ToolStripItemRename_Click);
            // 
            // toolStripItemDxfErase
            // 
            this.toolStripItemDxfErase.Name = "toolStripItemDxfErase";
            this.toolStripItemDxfErase.Size = new System.Drawing.Size(194, 22);
            this.toolStripItemDxfErase.Text = "Erase";
            this.toolStripItemDxfErase.Click += new System.EventHandler(this.toolStripItemEvaluationErase_Click);
            // 
            // toolStripItemDxfBatchExport
            // 
            this.toolStripItemDxfBatchExport.Name = "toolStripItemDxfBatchExport";
            this.toolStripItemDxfBatchExport.Size = new System.Drawing.Size(194, 22);
            this.toolStripItemDxfBatchExport.Text = "Batch export";
            this.toolStripItemDxfBatchExport.Click += new System.EventHandler(this.toolStripItemDxfBatchExport_Click);
            // 
            // toolStripItemDxfBatchExportMetadata
            // 
            this.toolStripItemDxfBatchExportMetadata.Name = "toolStripItemDxfBatchExportMetadata";
            this.toolStripItemDxfBatchExportMetadata.Size = new System.Drawing.Size(194, 22);
            this.toolStripItemDxfBatchExportMetadata.Text = "Batch Export Metadata";
            this.toolStripItemDxfBatchExportMetadata.Click += new System.EventHandler(this.toolStripItemDxfBatchExportMeta_Click);
            // 
            // contextMenuBanedanmarkN0
            // 
            this.contextMenuBanedanmarkN0.Name = "contextMenuBanedanmarkAddParameter";
            this.contextMenuBanedanmarkN0.Size = new System.Drawing.Size(61, 4);
            // 
            // contextMenuBanedanmarkN2
            // 
            this.contextMenuBanedanmarkN2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripItemLorralorModifyParameter,
            this.toolStripItemLorralorErase});
            this.contextMenuBanedanmarkN2.Name = "contextMenuBanedanmarkSection";
            this.contextMenuBanedanmarkN2.Size = new System.Drawing.Size(175, 48);
            // 
            // toolStripItemLorralorModifyParameter
            // 
            this.toolStripItemLorralorModifyParameter.Name = "toolStripItemLorralorModifyParameter";
            this.toolStripItemLorralorModifyParameter.Size = new System.Drawing.Size(174, 22);
            this.toolStripItemLorralorModifyParameter.Text = "Modify Parameters";
            this.toolStripItemLorralorModifyParameter.Click += new System.EventHandler(this.toolStripItemModifyParameters_Click);
            // 
            // toolStripItemLorralorErase
            // 
            this.toolStripItemLorralorErase.Name = "toolStripItemLorralorErase";
            this.toolStripItemLorralorErase.Size = new System.Drawing.Size(174, 22);
            this.toolStripItemLorralorErase.Text = "Erase";
            this.toolStripItemLorralorErase.Click += new System.EventHandler(this.toolStripItemEvaluationErase_Click);
            // 
            // contextMenuBanedanmarkN1
            // 
            this.contextMenuBanedanmarkN1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripItemLorralorN1ModifyParameters,
            this.toolStripItemLorralorN1Rename,
            this.toolStripItemLorralorN1Erase,
            this.toolStripItemLorralorN1BatchExport});
            this.contextMenuBanedanmarkN1.Name = "contextMenuStrip2";
            this.contextMenuBanedanmarkN1.Size = new System.Drawing.Size(175, 92);
            // 
            // toolStripItemLorralorN1ModifyParameters
            // 
            this.toolStripItemLorralorN1ModifyParameters.Name = "toolStripItemLorralorN1ModifyParameters";
            this.toolStripItemLorralorN1ModifyParameters.Size = new System.Drawing.Size(174, 22);
            this.toolStripItemLorralorN1ModifyParameters.Text = "Modify parameters";
            this.toolStripItemLorralorN1ModifyParameters.Click += new System.EventHandler(this.toolStripItemModifyParameters_Click);
            // 
            // toolStripItemLorralorN1Rename
            // 
            this.toolStripItemLorralorN1Rename.Name = "toolStripItemLorralorN1Rename";
            this.toolStripItemLorralorN1Rename.Size = new System.Drawing.Size(174, 22);
            this.toolStripItemLorralorN1Rename.Text = "Rename";
            this.toolStripItemLorralorN1Rename.Click += new System.EventHandler(this.ToolStripItemRename_Click);
            // 
            // toolStripItemLorralorN1Erase
            // 
            this.toolStripItemLorralorN1Erase.Name = "toolStripItemLorralorN1Erase";
            this.toolStripItemLorralorN1Erase.Size = new System.Drawing.Size(174, 22);
            this.toolStripItemLorralorN1Erase.Text = "Erase";
            this.toolStripItemLorralorN1Erase.Click += new System.EventHandler(this.toolStripItemEvaluationErase_Click);
            // 
            // toolStripItemLorralorN1BatchExport
            // 
            this.toolStripItemLorralorN1BatchExport.Name = "toolStripItemLorralorN1BatchExport";
            this.toolStripItemLorralorN1BatchExport.Size = new System.Drawing.Size(174, 22);
            this.toolStripItemLorralorN1BatchExport.Text = "Batch export";
            this.toolStripItemLorralorN1BatchExport.Click += new System.EventHandler(this.toolStripItemLorralorN1BatchExport_Click);
            // 
            // contextMenuClearRouteN1
            // 
            this.contextMenuClearRouteN1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripItemClearRouteModifyParameters,
            this.toolStripItemClearRouteRename,
            this.toolStripItemClearRouteErase,
            this.toolStripItemClearRouteBatchExport});
            this.contextMenuClearRouteN1.Name = "contextMenuClearRouteN1";
            this.contextMenuClearRouteN1.Size = new System.Drawing.Size(175, 92);
            // 
            // toolStripItemClearRouteModifyParameters
            // 
            this.toolStripItemClearRouteModifyParameters.Name = "toolStripItemClearRouteModifyParameters";
            this.toolStripItemClearRouteModifyParameters.Size = new System.Drawing.Size(174, 22);
            this.toolStripItemClearRouteModifyParameters.Text = "Modify Parameters";
            this.toolStripItemClearRouteModifyParameters.Click += new System.EventHandler(this.toolStripItemModifyParameters_Click);
            // 
            // toolStripItemClearRouteRename
            // 
            this.toolStripItemClearRouteRename.Name = "toolStripItemClearRouteRename";
            this.toolStripItemClearRouteRename.Size = new System.Drawing.Size(174, 22);
            this.toolStripItemClearRouteRename.Text = "Rename";
            this.toolStripItemClearRouteRename.Click += new System.EventHandler(this.ToolStripItemRename_Click);
            // 
            // toolStripItemClearRouteErase
            // 
            this.toolStripItemClearRouteErase.Name = "toolStripItemClearRouteErase";
            this.toolStripItemClearRouteErase.Size = new System.Drawing.Size(174, 22);
            this.toolStripItemClearRouteErase.Text = "Erase";
            this.toolStripItemClearRouteErase.Click += new System.EventHandler(this.toolStripItemEvaluationErase_Click);
            // 
            // toolStripItemClearRouteBatchExport
            // 
            this.toolStripItemClearRouteBatchExport.Name = "toolStripItemClearRouteBatchExport";
            this.toolStripItemClearRouteBatchExport.Size = new System.Drawing.Size(174, 22);
            this.toolStripItemClearRouteBatchExport.Text = "Batch Export";
            this.toolStripItemClearRouteBatchExport.Click += new System.EventHandler(this.ToolStripItemClearRouteBatchExport_Click);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(61, 4);
            // 
            // AnalysisDataPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer);
            this.Controls.Add(this.labelError);
            this.Name = "AnalysisDataPanel";
            this.Size = new System.Drawing.Size(960, 660);
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel1.PerformLayout();
            this.splitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
            this.splitContainer.ResumeLayout(false);
            this.contextMenuProfile0.ResumeLayout(false);
            this.contextMenuFilterAddParameter.ResumeLayout(false);
            this.contextMenuEvaluationType.ResumeLayout(false);
            this.contextMenuDxfN0.ResumeLayout(false);
            this.contextMenuFilterNode.ResumeLayout(false);
            this.contextMenuGenericN1.ResumeLayout(false);
            this.contextMenuClearRouteN0.ResumeLayout(false);
            this.contextMenuDxfN2.ResumeLayout(false);
            this.contextMenuClearRouteN2.ResumeLayout(false);
            this.contextMenuOverheadLinesN0.ResumeLayout(false);
            this.contextMenuOverheadLinesN2.ResumeLayout(false);
            this.contextMenuWinlueN0.ResumeLayout(false);
            this.contextMenuPdfN0.ResumeLayout(false);
            this.contextMenuWinlueN2.ResumeLayout(false);
            this.contextMenuPdfN2.ResumeLayout(false);
            this.contextMenuDxfN1.ResumeLayout(false);
            this.contextMenuBanedanmarkN2.ResumeLayout(false);
            this.contextMenuBanedanmarkN1.ResumeLayout(false);
            this.contextMenuClearRouteN1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
