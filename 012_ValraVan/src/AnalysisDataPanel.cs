/*
 * Sets up a Windows Forms panel that loads analysis parameters, prepares the dimension and
 * evaluation-type lists and fills the project combo box from a base folder stored in the registry.
 * The constructor builds the controls and subscribes once to the change events of the
 * parameter-editing sub-panels. Show then does the work on every display, in a fixed order: it
 * takes a unit manager from the parent, translates texts, fills the lists from those texts, reads
 * or creates the parameter XML, patches missing values and builds a new section. Parent must be
 * set before Show, because Show and UpdateLanguage dereference it for the unit manager, registry,
 * language document and folders.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

using ValraVan.Forms.Analysis;
using Veldemex;

namespace ValraVan
{
	/// <summary>
	/// UserControl to handle section analysis and export to dxf
	/// </summary>
	public partial class AnalysisDataPanel : UserControl
	{
		/// <summary>
		/// Owning form that supplies the unit manager, registry, language document and application
		/// folders. Show uses it without any null check, so it has to be assigned through Parent
		/// first.
		/// </summary>
		private      Form1                parent;
		/// <summary>
		/// This initializer instance never lasts: the constructor replaces it with a default-unit
		/// manager, and every Show replaces that with a copy built from the parent's manager.
		/// </summary>
		private      Veldemex.Units.UnitManager unitManager = new Veldemex.Units.UnitManager();
		/// <summary>
		/// Loaded or created only inside Show while it is still null. A value assigned through
		/// Parameters beforehand therefore skips the XML reading and all the default patching.
		/// </summary>
		private      AnalysisParameters   parameters;
		/// <summary>
		/// Rebuilt as a new list on every Show, so a reference taken before a later Show still
		/// points to the previous list.
		/// </summary>
		public       AnalysisEvaluationTypeList evaluationTypeList;
		/// <summary>
		/// Rebuilt by every Show from the current unit manager and parameters, so changes made
		/// through the Section setter are lost on the next Show.
		/// </summary>
		private      ClassSection         section;
		/// <summary>
		/// Created only while null, so the loaded section lists survive when the panel is hidden
		/// and shown again.
		/// </summary>
		private      ClassSectionList     sectionList;
		private      ClassSectionList     sectionListFilter;
		/// <summary>
		/// English defaults for user-visible texts. UpdateLanguage passes each one by ref to the
		/// translater, which can replace it with the text from the language document.
		/// </summary>
		private      string               txtPleaseSelectBaseFolder = "Please select base folder";
		private      string               txtDirectoryDoesntExist   = "Directory doesn't exist!";
		private      string               txtNoProjectFoldersFound  = "No project folders found!";
		private      string               txtStation                = "Chainage";
		private      string               txtIndex                  = "Index";
		private      string               txtPoints                 = "Points";
		private      string               txtFilename               = "File name";
		private      string               txtAreYouSureToEraseAllSubsections  = "Are you sure to erase node and all subsections?";
		private      string               txtNewParametersCreated   = "New parameters created with default values!";
		private      string               txtProcessModifiedParameters  = "Process modyfied parameters to all subnodes?";
		private      string               txtSectionCannotBeChanged = "Section cannot be changed (missing original points)";
		private      string               txtErrorOnCreatingPolyline = "Error on creating Polylines";
		private      string               txtSaveModifiedParametersToNode = "Save modified parameters to node?";
		private      string               txtUnvalidSign  = "Unvalid sign";
		private      string               txtValueCannotBe0 = "Value cannot be 0";
		private      string               txtValueCannotBeNegative = "Value cannot be negative";
		private      string               txtTunnel = "Tunnel";
		private      string               txtPlatform = "Platform";
		private      string               txtUnvalidSaveFile  = "Unvalid save file";
		private      string               txtTemplateFile = "Template file";
		private      string               txtNotFound = "not found!";
		private      string               txtDxfFile = "Dxf File";
		private      string               txtDefineDxfFileForSaving = "Define DXF file for saving";
		private      string               txtMissingKeywordEntities = "Missing keyword ENTITIES at dxf template";
		/// <summary>
		/// Labels for the automatic dimension modes. Show reads them after UpdateLanguage has run,
		/// so the DimensionOperation entries take the translated wording.
		/// </summary>
		private      string               txtDimAutoConstHorizontal = "Const. dist horizontal";
		private      string               txtDimAutoConstVertical   = "Const. dist vertical";
		private      string               txtDimAutoConstPerpend    = "Const. dist perpend to segment";
		private      string               txtDimAutoConstAbstNear   = "Const. dist next point";
		private      string               txtDimAutoConstRadial     = "Const. radial";
		private      string               txtDimAutoCornerNear      = "From vertex to next Point";
		private      string               txtDimAutoCornerHalf      = "From vertex bisected";
		private      string               txtDimAutoAbsolutNear     = "Next point absolute";
		/// <summary>
		/// Display names of the Dxf and ClearRoute evaluation types; the WinLUE and Elronor names
		/// are fixed strings in Show and are never translated.
		/// </summary>
		private      string               txtDxfExport              = "Dxf-Export";
		private      string               txtClearRoute             = "ClearRoute";
		/// <summary>
		/// Public, so code outside the panel can show this message.
		/// </summary>
		public       string               txtPleaseCloseParameterWindow = "First close parameter window";

		/// <summary>
		/// Read from the registry key "FolderPC" on every Show, and shown in the folder text box.
		/// </summary>
		private      string               baseFolder         = "";
		private      string               analysisFolder     = "";
		private      string               saveFileName       = "";
		/// <summary>
		/// Path of the parameter XML. It is read from the registry, and when loading fails it is
		/// replaced by a file in the parent's AppData folder.
		/// </summary>
		private      string               fileParameters     = "";
		private      bool                 firstGraphShown;
		/// <summary>
		/// Read-only, so it is always the same instance. Show clears and refills it, which means
		/// any holder of ListDimensionOperation sees the refilled content.
		/// </summary>
		private readonly DimensionOperationList listDimensionOperation = new DimensionOperationList();
		private      bool                 editingFilterNode;
		private      bool                 editingEvaluationNode;
		private      bool                 modified;
		private      string               curVersion = "1.0.1";
		private      ProfileState         lastProfileState;
		private      ProfileState         currentProfileState;
		private      ListState            lastListState;
		private      ListState            currentListState;
		private      bool                 listSettingProfiles0;
		private      bool                 cancelLoad;
		private      bool                 dragDropFilterStart = false;
		private      bool                 dragDropEvaluationStart = false;
		private      int                  progressPercent;
		private      System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
		/// <summary>
		/// Must be assigned before Show or UpdateLanguage is called.
		/// </summary>
		public       Form1                Parent
		{
			get {return parent;}
			set {parent = value;}
		}
		/// <summary>
		/// A manager assigned here before Show is replaced when Show copies the parent's manager.
		/// </summary>
		public  Veldemex.Units.UnitManager    UnitManager
		{
			get {return unitManager;}
			set {unitManager = value;}
		}
		public       ClassSection         Section
		{
			get {return section;}
			set {section = value;}
		}
		public       ClassSectionList     SectionListFilter
		{
			get {return sectionListFilter;}
			set {sectionListFilter = value;}
		}
		public       string               FileParameters
		{
			get {return fileParameters;}
			set {fileParameters = value;}
		}
		/// <summary>
		/// Setting a non-null value before the first Show bypasses reading AnalysisParameters from
		/// XML, the creation of default files and the filling of empty lists.
		/// </summary>
		public       AnalysisParameters   Parameters
		{
			get {return parameters;}
			set {parameters = value;}
		}
		/// <summary>
		/// Exposes the single read-only instance that Show refills each time the panel is
		/// displayed.
		/// </summary>
		public       DimensionOperationList ListDimensionOperation
		{
			get
			{
				return listDimensionOperation;
			}
		}
		/// <summary>
		/// The constructor dereferences this field straight after InitializeComponent, so it must
		/// already be assigned at that point.
		/// </summary>
		private      GraphControl          graphControl;
		public       GraphControl          GraphControl
		{
			get {return graphControl;}
			set {graphControl = value;}
		}
		public       bool                 Modified
		{
			get {return modified;}
			set {modified = value;}
		}
		/// <summary>
		/// Read-only access to the filter tree view, for callers outside the panel.
		/// </summary>
		public       TreeView             TreeViewFiltered
		{
			get {return treeViewFiltered;}
		}
		/// <summary>
		/// Read-only access to the evaluation tree view, for callers outside the panel.
		/// </summary>
		public       TreeView             TreeViewEvaluation
		{
			get {return treeViewEvaluation;}
		}
		public       ProfileState         CurrentProfileState
		{
			get {return currentProfileState;}
			set {currentProfileState = value;}
		}
		public       ProfileState         LastProfileState
		{
			get {return lastProfileState;}
			set {lastProfileState = value;}
		}

		private const string              LegacyAnalysisFolderName = "ScanAnalysis";       // legacy subfolder for exported scanoff2 data
		private const string              ScanOff2AnalysisFolderName = "5_Profiles";       // subfolder for exported scanoff2 data

		private         SplitContainer                    splitContainer;
		private         TreeView                          treeViewFiltered;
		private         ContextMenuStrip                  contextMenuFilterAddParameter;
		private         ToolStripMenuItem                 toolStripItemFilterAddParameter;
		private         ComboBox                          comboBoxProjects;
		private         TreeView                          treeViewEvaluation;
		private         Label                             labelProjects;
		private         Label                             labelEvaluation;
		private         Label                             labelFilter;
		private         Label                             labelProfiles0;
		private         ListView                          listViewProfiles0;
		private         Label                             labelError;
		private         ToolTip                           toolTipGraphics;
		private         PanelModifyFilterParameters       panelModifyFilterParameters1;
		private         ContextMenuStrip                  contextMenuFilterNode;
		private         ToolStripMenuItem                 toolStripItemFilterModifyParameters;
		private         ToolStripMenuItem                 toolStripItemFilterErase;
		private         ContextMenuStrip                  contextMenuDxfN0;
		private         ToolStripMenuItem                 toolStripMenuItemDxfAddParameter;
		private         ContextMenuStrip                  contextMenuGenericN1;
		private         ToolStripMenuItem                 toolStripItemEvaluationModifyParameters;
		private         ToolStripMenuItem                 toolStripItemEvaluationErase;
		private         PanelModifyDxfParameters          panelModifyDxfParameters1;
		private         PanelModifyCommonParameters       panelModifyCommonParameters1;
		private         ContextMenuStrip                  contextMenuEvaluationType;
		private         ToolStripMenuItem                 toolStripItemEvaluationTypeDxfExport;
		private         ContextMenuStrip                  contextMenuClearRouteN0;
		private         ToolStripMenuItem                 toolStripMenuItem2;
		private         ContextMenuStrip                  contextMenuDxfN2;
		private         ToolStripMenuItem                 toolStripItemDxfSectionModifyParameters;
		private         ToolStripMenuItem                 toolStripItemDxfSectionUpdate;
		private         ToolStripMenuItem                 toolStripItemDxfSectionErase;
		private         ToolStripMenuItem                 toolStripItemDxfSectionExport;
		private         PanelModifyClearRouteParameters   panelModifyClearRouteParameters1;
		private         PanelModifyOverheadLinesParameters   panelModifyOverheadLinesParameters1;
		private         ContextMenuStrip                  contextMenuClearRouteN2;
		private         ToolStripMenuItem                 toolStripItemEvaluationClrExport;
		private         ToolStripMenuItem                 toolStripItemEvaluationClrErase;
		private         ToolStripMenuItem                 toolStripItemFilterRename;
		private         ToolStripMenuItem                 toolStripItemEvaluationRename;
		private         ToolTip                           toolTipFiltered;
		private         ContextMenuStrip                  contextMenuOverheadLinesN0;
		private         ToolStripMenuItem                 toolStripMenuItem3;
		private         ContextMenuStrip                  contextMenuOverheadLinesN2;
		private         ToolStripMenuItem                 toolStripItemOverheadLinesModifyParameters;
		private         ToolStripMenuItem                 toolStripItemOverheadLinesUpdate;
		private         ToolStripMenuItem                 toolStripItemOverheadLinesErase;
		private         ToolStripMenuItem                 toolStripItemOverheadLinesExport;
		private         ContextMenuStrip                  contextMenuWinlueN0;
		private         ToolStripMenuItem                 toolStripMenuItem4;
		private         ContextMenuStrip                  contextMenuPdfN0;
		private         ToolStripMenuItem                 toolStripMenuItem5;
		private         ContextMenuStrip                  contextMenuWinlueN2;
		private         ToolStripMenuItem                 toolStripItemWinLueModifyParameters;
		private         ToolStripMenuItem                 toolStripItemWinLueErase;
		private         ToolStripMenuItem                 toolStripItemWinLueExport;
		private         ContextMenuStrip                  contextMenuPdfN2;
		private         ToolStripMenuItem                 toolStripMenuItem10;
		private         ToolStripMenuItem                 toolStripMenuItem11;
		private         ToolStripMenuItem                 toolStripMenuItem12;
		private         ToolStripMenuItem                 toolStripMenuItem13;
		private         ImageList                         imageListTreeView;
		private         TextBox                           textBoxBaseFolder;
		private         Label                             labelFolder;
		private         Button                            buttonSelectFolder;
		private         ToolStripMenuItem                 toolStripItemDxfSectionExportWithoutTemplate;
		private         ProgressBar                       progressBar;
		private         ContextMenuStrip                  contextMenuProfile0;
		private         ToolStripMenuItem                 toolStripMenuItemLoadComplete;
		private         ToolStripMenuItem                 toolStripMenuItemLoadNormal;
		private         Button                            buttonCancel;
		private         ValraVan.Forms.Analysis.Lira.PanelModifyWinLueParameters panelModifyWinLueParameters;
		private  ContextMenuStrip contextMenuDxfN1;
		private  ToolStripMenuItem toolStripItemDxfModifyParameters;
		private    ToolStripMenuItem toolStripItemDxfRename;
		private    ToolStripMenuItem toolStripItemDxfErase;
		private    ToolStripMenuItem toolStripItemDxfBatchExport;
		private  ToolStripMenuItem toolStripItemDxfBatchExportMetadata;
		private  ContextMenuStrip contextMenuBanedanmarkN0;
		private  ContextMenuStrip contextMenuBanedanmarkN2;
		private  ValraVan.Forms.Analysis.Banedanmark.PanelModifyBanedanmarkParameters panelModifyBanedanmarkParameters;
		private  ToolStripMenuItem toolStripItemLorralorModifyParameter;
		private  ToolStripMenuItem toolStripItemLorralorErase;
		private  ContextMenuStrip contextMenuBanedanmarkN1;
		private  ToolStripMenuItem toolStripItemLorralorN1ModifyParameters;
		private  ToolStripMenuItem toolStripItemLorralorN1Rename;
		private  ToolStripMenuItem toolStripItemLorralorN1Erase;
		private  ToolStripMenuItem toolStripItemLorralorN1BatchExport;
		private  ContextMenuStrip contextMenuClearRouteN1;
		private  ContextMenuStrip contextMenuStrip1;
		private  ToolStripMenuItem toolStripItemClearRouteModifyParameters;
		private  ToolStripMenuItem toolStripItemClearRouteRename;
		private  ToolStripMenuItem toolStripItemClearRouteErase;
		private  ToolStripMenuItem toolStripItemClearRouteBatchExport;

		#region constructors
		/// <summary>
		/// Event subscriptions are made only here and never in Show, so showing the panel
		/// repeatedly does not attach the handlers more than once.
		/// </summary>
		public AnalysisDataPanel()
		{
			InitializeComponent();

			// Uses the zero value of DistEnum as a placeholder unit until Show copies the parent's
			// unit manager.
			unitManager = new Veldemex.Units.UnitManager(default(Veldemex.Units.DistEnum));

			// Routes the change notification of each parameter-editing sub-panel to its own
			// handler in this panel; WinLUE and Elronor each add a second subscription for their
			// template updates.
			panelModifyCommonParameters1.myEvent += new PanelModifyCommonParameters.PanelModifyCommonEventHandler(ModifyCommonParameterEvent);
			panelModifyFilterParameters1.myEvent += new PanelModifyFilterEventHandler(ModifyFilterParameterEvent);
			panelModifyDxfParameters1.DxfParamatersChanged += new PanelModifyDxfEventHandler(ModifyDxfParameterEvent);
			panelModifyClearRouteParameters1.myEvent += new PanelModifyClearRouteEventHandler(ModifyClearRouteParameterEvent);
			panelModifyOverheadLinesParameters1.myEvent += new PanelModifyOverheadLinesParameters.PanelModifyOverheadLinesEventHandler(ModifyOverheadLinesParameterEvent);
			panelModifyWinLueParameters.WinLueParametersModified += new EventHandler<ValraVan.Forms.Analysis.Lira.WinLueParametersModifiedEventArgs>(ModifyWinLueParameterEvent);
			panelModifyWinLueParameters.WinLueTemplatesUpdated += new EventHandler<ValraVan.Forms.Analysis.Lira.WinLueParametersEventArgs>(ModifyWinLueParametersOnWinLueTemplatesUpdated);
			panelModifyBanedanmarkParameters.LorralorParametersModified += new EventHandler<ValraVan.Forms.Analysis.Banedanmark.BanedanmarkParametersModifiedEventArgs>(ModifyLorralorParemterEvent);
			panelModifyBanedanmarkParameters.LorralorTemplatesUpdated += new EventHandler<ValraVan.Forms.Analysis.Banedanmark.BanedanmarkParametersEventArgs>(ModifyLorralorParameterOnTemplatesUpdated);

			// Gives the graph control a back-reference to this panel.
			graphControl.ParentAnalysis = this;
			graphControl.Visible = true;
			firstGraphShown = false;
		}
		#endregion

		/// <summary>
		/// Declared without override, this hides Control.Show. A caller holding the panel as
		/// Control or UserControl reaches only the base method and skips all the setup below.
		/// </summary>
		public void Show()
		{
			// Copies the parent's unit manager on every display, so a unit change made in the main
			// form takes effect the next time the panel is shown.
			unitManager = new Veldemex.Units.UnitManager(parent.UnitManager);

			// Must run before the lists are filled, because the DimensionOperation and
			// evaluation-type entries capture the txt strings as they stand at that moment.
			UpdateLanguage();

			// Clearing first keeps repeated Show calls from adding the eight modes a second time.
			listDimensionOperation.Clear();
			listDimensionOperation.Add(new DimensionOperation(GraphControl.MyMode.DimAutoConstHorizontal, true, txtDimAutoConstHorizontal, ""));
			listDimensionOperation.Add(new DimensionOperation(GraphControl.MyMode.DimAutoConstVertical, true, txtDimAutoConstVertical, ""));
			listDimensionOperation.Add(new DimensionOperation(GraphControl.MyMode.DimAutoConstPerpend, true, txtDimAutoConstPerpend, ""));
			listDimensionOperation.Add(new DimensionOperation(GraphControl.MyMode.DimAutoConstAbstNear, true, txtDimAutoConstAbstNear, ""));
			listDimensionOperation.Add(new DimensionOperation(GraphControl.MyMode.DimAutoConstRadial, true, txtDimAutoConstRadial, ""));
			listDimensionOperation.Add(new DimensionOperation(GraphControl.MyMode.DimAutoCornerNear, true, txtDimAutoCornerNear, ""));
			listDimensionOperation.Add(new DimensionOperation(GraphControl.MyMode.DimAutoCornerHalf, true, txtDimAutoCornerHalf, ""));
			listDimensionOperation.Add(new DimensionOperation(GraphControl.MyMode.DimAutoAbsolutNear, true, txtDimAutoAbsolutNear, ""));

			// Each entry receives its type, its display name, an empty string, three context menus
			// (N0, N1, N2) and a number. WinLUE uses the shared contextMenuGenericN1 as its middle
			// menu, while the other types have their own.
			evaluationTypeList = new AnalysisEvaluationTypeList();

			evaluationTypeList.Add(new AnalysisEvaluationType(EvaluationType.Dxf,              txtDxfExport, "", contextMenuDxfN0, contextMenuDxfN1, contextMenuDxfN2,  3));
			evaluationTypeList.Add(new AnalysisEvaluationType(EvaluationType.ClearRoute,       txtClearRoute, "", contextMenuClearRouteN0, contextMenuClearRouteN1, contextMenuClearRouteN2,  4));
			evaluationTypeList.Add(new AnalysisEvaluationType(EvaluationType.WinLUE,           "WinLUE", "", contextMenuWinlueN0, contextMenuGenericN1, contextMenuWinlueN2,  5));
			evaluationTypeList.Add(new AnalysisEvaluationType(EvaluationType.Banedanmark,      "Elronor", "", contextMenuBanedanmarkN0, contextMenuBanedanmarkN1, contextMenuBanedanmarkN2, 8));

			// Runs the base Control.Show only after the lists exist, so anything the display
			// triggers can already use them.
			base.Show();

			// Creates the lists only on first use, so profiles loaded in earlier displays are
			// kept.
			if (sectionList == null)
				sectionList = new ClassSectionList();
			if (sectionListFilter == null)
				sectionListFilter = new ClassSectionList();
			ActivatePanel(AnalysisActivePanel.GraphControl);
			// Hands the parent's registry to the graph control before any project data is loaded.
			graphControl.SetRegistry(Parent.Registry);
			// Cleared here; set at the end of Show when SetComboProjects reports an error (a
			// project that fails to load has already put its message here).
			labelError.Text = "";
			SetToolStrips(ListState.None, ProfileState.None);
			baseFolder = Parent.Registry.ReadKeyString ("FolderPC", "");
			textBoxBaseFolder.Text = baseFolder;
			// The cancel button starts disabled on every display.
			buttonCancel.Enabled = false;

			// Runs on the first Show only, unless Parameters is still null; on later displays the
			// parameters already in memory are reused.
			if (parameters == null)
			{
				#region read offset parameeter
				// Registry section "Analysis", key "FileParameters". An empty default means a
				// first start has no path to read.
				fileParameters = parent.Registry.ReadKeyString ("Analysis", "FileParameters", "");
				try
				{
					// Any exception thrown while reading, for any cause, sends control to the
					// catch block, which builds fresh defaults.
					parameters = AnalysisParameters.ReadFromXml(FileParameters);
				}
				catch(Exception)
				{
					// The next statements index DxfList[0], so this construction must yield at
					// least one Dxf entry. An exception raised inside this catch block leaves Show
					// unhandled.
					parameters = new AnalysisParameters(1);

					// set path of clearance profile
					string[] files = Directory.GetFiles (Path.Combine(Parent.FolderApplication, "ClearanceProfiles"), "*.dxf");
					if (files.Length != 0)
					{
						parameters.DxfList[0].ClearanceProfile = files[0];
					}
					// set path of template file
					files = Directory.GetFiles (Path.Combine(Parent.FolderApplication, "DxfTemplates"),"*.dxf");
					if (files.Length != 0)
					{
						parameters.DxfList[0].DxfTemplate = files[0];
					}
	
					// Runs after both DXF paths are set, on the freshly built parameter set.
					CreateDefaultParmeters(parameters);

					// The registry is pointed at the new file before the file is saved. If
					// SaveToXml throws, the next start reads a path that may hold no file and
					// falls back to defaults again.
					fileParameters = Path.Combine(parent.FolderAppData, "AnalysisParameters.xml");
					parent.Registry.WriteKeyString ("Analysis", "FileParameters", fileParameters);
					Parent.MessageBoxWarning(txtNewParametersCreated);
					parameters.SaveToXml(fileParameters);
				}
				// The checks below run for both loaded and freshly created parameters. For
				// example, a stored MaxPointsPerSection of 0 or -5 becomes 100000.
				if (parameters.Common.MaxPointsPerSection < 1)
				{
					parameters.Common.MaxPointsPerSection = 100000;
				}

				// Only an exact 0.0 is replaced, so negative or very small stored values pass
				// through unchanged.
				if (parameters.Common.ScannerDq == 0.0)
					parameters.Common.ScannerDq = 0.72;

				if (parameters.Common.ScannerDh == 0.0)
					parameters.Common.ScannerDh = 0.78;

				// Replacing null with an empty string lets later code use RailFigure as a string
				// without a null check.
				if (parameters.Common.RailFigure == null)
				{
					parameters.Common.RailFigure = "";
				}

				// After these checks every parameter list holds at least one entry, so code that
				// indexes element 0 of any of them can rely on it.
				if (parameters.FilterList.Count == 0)
				{
					parameters.FilterList.Add(new AnalysisParameterFilter());
				}
				if (parameters.DxfList.Count == 0)
				{
					parameters.DxfList.Add(new AnalysisParameterDxf());
				}
				if (parameters.ClearRouteList.Count == 0)
				{
					parameters.ClearRouteList.Add(new AnalysisParameterClearRoute());
				}
				if (parameters.WinlueList.Count == 0)
				{
					parameters.WinlueList.Add(new AnalysisParameterWinlue());
				}
				if (parameters.PdfList.Count == 0)
				{
					parameters.PdfList.Add(new AnalysisParameterPdf());
				}
				if (parameters.OverheadLinesList.Count == 0)
				{
					parameters.OverheadLinesList.Add(new AnalysisParameterOverheadLines());
				}
				#endregion
			}
			// Built only after the parameter block, so the section always receives non-null
			// parameters and the unit manager copied at the start of this Show.
			section = new ClassSection(unitManager, parameters);

			// Resets both editing flags on every display.
			editingFilterNode = false;
			editingEvaluationNode = false;

			{
				string txt = "";
				SetComboProjects(baseFolder, "", ref txt);
				if (txt.Length > 0) labelError.Text = txt;
			}
		}

		/// <summary>
		/// Also hides Control.Hide rather than overriding it; the graph control is hidden before
		/// the panel itself.
		/// </summary>
		public void Hide()
		{
			graphControl.Hide();
			base.Hide();
		}

		/// <summary>
		/// Translates the controls, then the txt strings by ref, using the "DataSet/Analysis" node
		/// of the parent's language document.
		/// </summary>
		public void UpdateLanguage()
		{
			try
			{
				SiReferences.Translater translater;
				// A null Parent or LanguageDoc throws here, and the catch below leaves every text
				// at its previous value. A NullReferenceException thrown partway through keeps the
				// translations already applied and skips the rest.
				translater = new SiReferences.Translater(Parent.LanguageDoc.SelectSingleNode("DataSet/Analysis"));
				translater.Translate (buttonCancel,                          "buttonCancel");
				translater.Translate (labelFolder,                           "labelFolder", ":");
				translater.Translate (labelProjects,                         "labelProjects", ":");
				translater.Translate (labelProfiles0,                        "labelProfiles0");
				// The language keys do not match the control names: labelFilter is looked up under
				// "labelProfiles1" and labelEvaluation under "labelEvaluatedProfiles".
				translater.Translate (labelFilter,                           "labelProfiles1");
				translater.Translate (labelEvaluation,                       "labelEvaluatedProfiles");

				translater.Translate (toolStripMenuItemLoadComplete,        "toolStripMenuItemLoadComplete");
				translater.Translate (toolStripMenuItemLoadNormal,          "toolStripMenuItemLoadNormal");
				// Several menu items share the generic keys txtModifyParameters, txtRename,
				// txtErase and txtExport, so one entry in the language document changes all of
				// them together.
				translater.Translate (toolStripItemFilterModifyParameters,  "txtModifyParameters");
				translater.Translate (toolStripItemFilterRename,            "txtRename");
				translater.Translate (toolStripItemFilterErase,             "txtErase");
				translater.Translate (toolStripItemEvaluationTypeDxfExport, "toolStripItemEvaluationTypeDxfExport");
				translater.Translate (toolStripItemEvaluationModifyParameters, "txtModifyParameters");
				translater.Translate (toolStripItemEvaluationRename ,       "txtRename");
				translater.Translate (toolStripItemEvaluationErase ,        "txtErase");
				translater.Translate (toolStripItemDxfModifyParameters,     "txtModifyParameters");
				translater.Translate (toolStripItemDxfRename,               "txtRename");
				translater.Translate (toolStripItemDxfErase ,               "txtErase");
				translater.Translate (toolStripItemDxfBatchExport ,         "txtDxfBatchExport");
				translater.Translate (toolStripItemDxfBatchExportMetadata ,"txtDxfBatchExportMetadata");
				translater.Translate (toolStripItemDxfSectionModifyParameters , "txtModifyParameters");
				translater.Translate (toolStripItemDxfSectionUpdate ,       "toolStripItemDxfSectionUpdate");
				translater.Translate (toolStripItemDxfSectionErase ,        "txtErase");
				translater.Translate (toolStripItemDxfSectionExport ,       "txtExport");
				translater.Translate (toolStripItemDxfSectionExportWithoutTemplate , "txtExportWithoutTemplate");
				translater.Translate (toolStripItemEvaluationClrExport ,       "txtExport");
				translater.Translate (toolStripItemEvaluationClrErase ,        "txtErase");
				translater.Translate (toolStripItemWinLueModifyParameters ,"txtModifyParameters");
				translater.Translate (toolStripItemWinLueErase ,           "txtErase");
				translater.Translate (toolStripItemWinLueExport ,      "txtExport");
				// From here on the ref overloads can overwrite the panel's string fields. The
				// fields that Show passes on to the DimensionOperation and evaluation-type entries
				// must be translated before those lists are built.
				translater.Translate (ref txtPleaseSelectBaseFolder ,"txtPleaseSelectBaseFolder");
				translater.Translate (ref txtDirectoryDoesntExist ,        "txtDirectoryDoesntExist");
				translater.Translate (ref txtNoProjectFoldersFound ,       "txtNoProjectFoldersFound");
				translater.Translate (ref txtStation,                      "txtStation");
				translater.Translate (ref txtIndex ,                       "txtIndex");
				translater.Translate (ref txtPoints ,                      "txtPoints");
				translater.Translate (ref txtFilename ,                    "txtFilename");
				translater.Translate (ref txtAreYouSureToEraseAllSubsections , "txtAreYouSureToEraseAllSubsections");
				translater.Translate (ref txtNewParametersCreated ,        "txtNewParametersCreated");
				translater.Translate (ref txtProcessModifiedParameters ,   "txtProcessModifiedParameters");
				translater.Translate (ref txtSectionCannotBeChanged ,      "txtSectionCannotBeChanged");
				translater.Translate (ref txtErrorOnCreatingPolyline ,     "txtErrorOnCreatingPolyline");
				translater.Translate (ref txtSaveModifiedParametersToNode ,"txtSaveModifiedParametersToNode");
				translater.Translate (ref txtUnvalidSign ,                 "txtUnvalidSign");
				translater.Translate (ref txtValueCannotBe0 ,              "txtValueCannotBe0");
				translater.Translate (ref txtValueCannotBeNegative ,       "txtValueCannotBeNegative");
				translater.Translate (ref txtTunnel ,                      "txtTunnel");
				translater.Translate (ref txtPlatform ,                    "txtPlatform");
				translater.Translate (ref txtUnvalidSaveFile ,             "txtUnvalidSaveFile");
				translater.Translate (ref txtTemplateFile ,                "txtTemplateFile");
				translater.Translate (ref txtNotFound ,                    "txtNotFound");
				translater.Translate (ref txtDxfFile ,                     "txtDxfFile");
				translater.Translate (ref txtDefineDxfFileForSaving ,      "txtDefineDxfFileForSaving");
				translater.Translate (ref txtMissingKeywordEntities ,      "txtMissingKeywordEntities");
				translater.Translate (ref txtDimAutoConstHorizontal ,      "txtDimAutoConstHorizontal");
				translater.Translate (ref txtDimAutoConstVertical   ,      "txtDimAutoConstVertical");
				translater.Translate (ref txtDimAutoConstPerpend    ,      "txtDimAutoConstPerpend");
				translater.Translate (ref txtDimAutoConstAbstNear   ,      "txtDimAutoConstAbstNear");
				translater.Translate (ref txtDimAutoConstRadial     ,      "txtDimAutoConstRadial");
				translater.Translate (ref txtDimAutoCornerNear      ,      "txtDimAutoCornerNear");
				translater.Translate (ref txtDimAutoCornerHalf      ,      "txtDimAutoCornerHalf");
				translater.Translate (ref txtDimAutoAbsolutNear     ,      "txtDimAutoAbsolutNear");
				// These two supply the display names of the Dxf and ClearRoute evaluation types.
				translater.Translate (ref txtDxfExport              ,      "txtDxfExport");
				translater.Translate (ref txtClearRoute              ,      "txtClearRoute");
				translater.Translate (ref txtPleaseCloseParameterWindow,    "txtPleaseCloseParameterWindow");
			}
			catch (NullReferenceException) {}
		}
	}
}
