/*
 * The graph view of AnalysisDataPanel: a SiDraw UserGraphics drawing that shows the scan points
 * and the objects (polylines, clearance profile, dimensions) of one section. SetSectionToGraf
 * shows the section held by a tree node; the drawing keeps its own object list (GeoDatabase), so
 * edits in the view are copied back to the section at the end of each operation. UndoList1 holds
 * snapshots of the object list for undo. The tool strips start the interactive jobs: zoom home,
 * deactivate / reactivate the points in a window, add points, distance, area of interest,
 * automatic dimensions, and the draw and modify commands of the SiDraw drawing; which strips are
 * shown follows the profile state the panel sets.
 */
namespace ValraVan
{
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using SiDraw;
	using SiGraphic;
	using SiReferences;
	using ValraVan.Properties;
	using ZalvaVia;

	public class GraphControl : UserControl
	{
		/// <summary>
		/// Operation modes of the view; the automatic dimension modes are stored by number in the
		/// DXF parameters (DimensionOperations), Unbekannt (0) is no operation.
		/// </summary>
		public enum MyMode
		{
			Unbekannt = 0,
			DimAutoConstHorizontal,
			DimAutoConstVertical,
			DimAutoConstPerpend,
			DimAutoConstAbstNear,
			DimAutoConstRadial,
			DimAutoCornerNear,
			DimAutoCornerHalf,
			DimAutoAbsolutNear,
		}

		/// <summary>
		/// Jobs of this view that wait for a window or a point from the drawing.
		/// </summary>
		private enum PendingJob
		{
			None,
			Deactivate,
			Reactivate,
			AddPoints,
			AreaOfInterest,
			DimPointNear,
		}

		private UserGraphics userGraphics;
		private ToolStrip toolStripAnalysis;
		private ToolStrip toolStripDimension;
		private ToolStrip toolStripDraw;
		private ToolStrip toolStripModify;
		private ToolStripButton buttonAddPoints;
		private ToolStripButton buttonUndo;
		private ToolStripButton buttonRedo;
		private PendingJob pendingJob;
		private readonly List<SiGeoObjectList> undoList1 = new List<SiGeoObjectList>();
		private readonly List<SiGeoObjectList> redoList = new List<SiGeoObjectList>();
		private bool addPointsEnabled;
		private bool undoEnabled;
		private bool redoEnabled;
		private AnalysisDataPanel.ProfileState profileState;

		public GraphControl()
		{
			this.InitializeComponent();
			this.userGraphics.GraphicSelectWindowEvent += this.OnSelectWindow;
			this.userGraphics.GraphicsGetPointEvent += this.OnGetPoint;
			this.userGraphics.GraphicsEscapeOperationEvent += mode => this.pendingJob = PendingJob.None;
			this.userGraphics.GraphicsEndOfOperationEvent += (mode, added, removed) => this.CopyDrawingToSection();
			this.SetToolStrips(AnalysisDataPanel.ProfileState.None);
		}

		/// <summary>
		/// The section the view works on: the one of the shown tree node, else the panel's current
		/// (raw) section.
		/// </summary>
		private ClassSection Section
		{
			get
			{
				var section = this.Node == null ? null : this.Node.Tag as ClassSection;
				if (section == null && this.ParentAnalysis != null)
				{
					section = this.ParentAnalysis.Section;
				}

				return section;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public UserGraphics UserGraphics
		{
			get { return this.userGraphics; }
		}

		/// <summary>
		/// Objects of the drawing; a new list replaces the drawing's list (it is not copied).
		/// </summary>
		public SiGeoObjectList GeoDatabase
		{
			get { return this.userGraphics.GeoDatabase; }
			set { this.userGraphics.GeoDatabase = value ?? new SiGeoObjectList(); }
		}

		/// <summary>
		/// Tree node whose section is shown, or null for a raw profile.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public TreeNode Node { get; set; }

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public AnalysisDataPanel ParentAnalysis { get; set; }

		/// <summary>
		/// True once every point of the section is shown (no thinning).
		/// </summary>
		public bool AllPointsSet { get; set; }

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public SiBlock CurrentDimensionArrow
		{
			get
			{
				if (this.userGraphics.CurrentDimensionArrow == null)
				{
					this.userGraphics.CurrentDimensionArrow = SiGeoDimension.InitDimensionArrows()[0];
				}

				return this.userGraphics.CurrentDimensionArrow;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public List<SiGeoObjectList> UndoList1
		{
			get { return this.undoList1; }
		}

		public bool AddPointsEnabled
		{
			get { return this.addPointsEnabled; }
		}

		public bool UndoEnabled
		{
			get { return this.undoEnabled; }
		}

		public bool RedoEnabled
		{
			get { return this.redoEnabled; }
		}

		public AnalysisDataPanel.ProfileState ProfileState
		{
			get { return this.profileState; }
		}

		/// <summary>
		/// Starts the drawing for the given points (null: an empty drawing); the view size follows
		/// the points.
		/// </summary>
		public void Init(PointXYZCList plist)
		{
			this.userGraphics.Init(plist);
		}

		public void SetRegistry(SiRegistry registry)
		{
			this.userGraphics.Registry = registry;
		}

		/// <summary>
		/// Empties the drawing: no objects, no points, no section.
		/// </summary>
		public void ClearGrafik()
		{
			this.Node = null;
			if (this.userGraphics.GeoDatabase != null)
			{
				this.userGraphics.GeoDatabase.Clear();
			}

			this.SetPointList(null);
			this.RegenerateGraphic();
		}

		/// <summary>
		/// Shows the points to draw; null shows none.
		/// </summary>
		public void SetPointList(PointXYZCList plist)
		{
			if (this.userGraphics.Graf == null)
			{
				this.userGraphics.Init(plist);
				return;
			}

			this.userGraphics.Graf.OrgPliste = plist ?? new PointXYZCList();
		}

		/// <summary>
		/// Shows the section held by the node's Tag: its points, a copy of its objects and its layers.
		/// </summary>
		public void SetSectionToGraf(TreeNode node)
		{
			this.Node = node;
			var section = node == null ? null : node.Tag as ClassSection;
			if (section == null)
			{
				this.ClearGrafik();
				return;
			}

			this.SetPointList(section.OrgFullPliste);
			this.GeoDatabase = section.ObjectList.Clone();
			this.userGraphics.LayerList = section.LayerList;
			this.undoList1.Clear();
			this.redoList.Clear();
			this.SetUndoEnable(false);
			this.SetRedoEnable(false);
			this.RegenerateGraphic();
		}

		/// <summary>
		/// Shows the current node's section again, e.g. after its parameters changed.
		/// </summary>
		public void RedrawCurSection()
		{
			if (this.Node != null && this.Node.Tag is ClassSection)
			{
				this.SetSectionToGraf(this.Node);
			}
			else
			{
				this.RegenerateGraphic();
			}
		}

		public void ZoomExtend()
		{
			this.userGraphics.ZoomExtend();
			this.RegenerateGraphic();
		}

		public void RegenerateGraphic()
		{
			this.userGraphics.RegenerateGraphic();
		}

		public void HideTooltip()
		{
			this.userGraphics.HideTooltip();
		}

		public void EnableAddPoints(bool enable)
		{
			this.addPointsEnabled = enable;
			this.buttonAddPoints.Enabled = enable;
		}

		public void SetUndoEnable(bool enable)
		{
			this.undoEnabled = enable;
			this.buttonUndo.Enabled = enable;
		}

		public void SetRedoEnable(bool enable)
		{
			this.redoEnabled = enable;
			this.buttonRedo.Enabled = enable;
		}

		/// <summary>
		/// Raw profiles (Profile0) get the point jobs, DXF sections the dimension, draw and modify
		/// strips; every state keeps zoom home and distance.
		/// </summary>
		public void SetToolStrips(AnalysisDataPanel.ProfileState state)
		{
			this.profileState = state;
			this.pendingJob = PendingJob.None;
			var raw = state == AnalysisDataPanel.ProfileState.Profile0;
			var dxf = state == AnalysisDataPanel.ProfileState.Dxf;
			foreach (ToolStripItem item in this.toolStripAnalysis.Items)
			{
				var job = item.Tag as string;
				item.Visible = job == null || (job == "raw" && raw) || (job == "dxf" && dxf);
			}

			this.toolStripDimension.Visible = dxf;
			this.toolStripDraw.Visible = dxf;
			this.toolStripModify.Visible = dxf;
		}

		/// <summary>
		/// Gives the points of the shown section inside the window the deactivated colour.
		/// </summary>
		public void DeactivatePoints(SiGeoPolyline window)
		{
			this.ColorPointsInWindow(window, true);
		}

		/// <summary>
		/// Gives the deactivated points of the shown section inside the window the colour of the
		/// points layer again.
		/// </summary>
		public void ReactivatePoints(SiGeoPolyline window)
		{
			this.ColorPointsInWindow(window, false);
		}

		/// <summary>
		/// Adds a scan point to the shown raw section (kept in its AddedPliste, which the saved
		/// state stores).
		/// </summary>
		public void AddPoint(SiPoint p)
		{
			var section = this.Section;
			if (!this.addPointsEnabled || section == null)
			{
				return;
			}

			var point = new PointXYZC((float)p.X, (float)p.Y, 0, section.Parameters.Common.LayerPoints.Color);
			section.AddedPliste.Add(point);
			section.OrgFullPliste.Add(new PointXYZC(point));
			this.SetPointList(section.OrgFullPliste);
			this.PointsChanged();
		}

		/// <summary>
		/// Makes the window the section's only area of interest (a closed polyline on the area of
		/// interest layer), which limits the automatic dimensions.
		/// </summary>
		public void SetAreaOfInterest(SiGeoPolyline window)
		{
			var section = this.Section;
			if (section == null)
			{
				return;
			}

			this.PushUndo();
			var layer = section.Parameters.Common.LayerAreaOfInterest;
			var area = new SiGeoPolyline();
			SiPoint pmin, pmax;
			window.MinMaxPoint(out pmin, out pmax);
			area.Add(pmin.X, pmin.Y).Add(pmax.X, pmin.Y).Add(pmax.X, pmax.Y).Add(pmin.X, pmax.Y);
			area.IsClosed = true;
			area.Layer = layer.Name;
			area.Color = layer.Color;
			this.GeoDatabase.RemoveObjectsOfLayer(layer.Name);
			this.GeoDatabase.Add(area);
			this.CopyDrawingToSection();
		}

		/// <summary>
		/// Adds the automatic dimensions of one mode to the shown section.
		/// </summary>
		public void AddAutoDimensions(MyMode mode)
		{
			var section = this.Section;
			if (section == null)
			{
				return;
			}

			this.PushUndo();
			this.GeoDatabase.AddRange(new ClassCreateDimension(section, this.CurrentDimensionArrow, section.UnitManager).ExecuteAuto(mode));
			this.CopyDrawingToSection();
		}

		/// <summary>
		/// Removes every dimension (dimension layer) of the shown section.
		/// </summary>
		public void EraseDimensions()
		{
			var section = this.Section;
			if (section == null)
			{
				return;
			}

			this.PushUndo();
			this.GeoDatabase.RemoveObjectsOfLayer(section.Parameters.Common.LayerDimensions.Name);
			this.CopyDrawingToSection();
		}

		public void Undo()
		{
			this.Step(this.undoList1, this.redoList);
		}

		public void Redo()
		{
			this.Step(this.redoList, this.undoList1);
		}

		private void Step(List<SiGeoObjectList> from, List<SiGeoObjectList> to)
		{
			if (from.Count == 0)
			{
				return;
			}

			to.Add(this.GeoDatabase.Clone());
			this.GeoDatabase = from[from.Count - 1];
			from.RemoveAt(from.Count - 1);
			this.CopyDrawingToSection();
		}

		private void PushUndo()
		{
			this.undoList1.Add(this.GeoDatabase.Clone());
			this.redoList.Clear();
		}

		/// <summary>
		/// The objects of the drawing become the objects of the shown tree node's section; the
		/// view of a raw profile (no node) keeps its own objects.
		/// </summary>
		private void CopyDrawingToSection()
		{
			var section = this.Node == null ? null : this.Node.Tag as ClassSection;
			if (section != null)
			{
				section.ObjectList = this.GeoDatabase.Clone();
				this.PointsChanged();
			}

			this.SetUndoEnable(this.undoList1.Count > 0);
			this.SetRedoEnable(this.redoList.Count > 0);
			this.RegenerateGraphic();
		}

		private void PointsChanged()
		{
			if (this.ParentAnalysis != null)
			{
				this.ParentAnalysis.Modified = true;
			}

			this.RegenerateGraphic();
		}

		private void ColorPointsInWindow(SiGeoPolyline window, bool deactivate)
		{
			var section = this.Section;
			if (section == null)
			{
				return;
			}

			SiPoint pmin, pmax;
			window.MinMaxPoint(out pmin, out pmax);
			var deactivated = section.Parameters.Common.ColorDeactivated;
			var active = section.Parameters.Common.LayerPoints.Color;
			foreach (PointXYZC p in section.OrgFullPliste)
			{
				if (p.X < pmin.X || p.X > pmax.X || p.Y < pmin.Y || p.Y > pmax.Y)
				{
					continue;
				}

				if (deactivate)
				{
					p.C = deactivated;
				}
				else if (p.C == deactivated)
				{
					p.C = active;
				}
			}

			this.PointsChanged();
		}

		private void StartJob(PendingJob job, bool window)
		{
			this.pendingJob = job;
			this.userGraphics.OperationModeCmd = UserGraphics.OperationMode.None;
			if (window)
			{
				this.userGraphics.SelectWindow(null);
			}
			else
			{
				this.userGraphics.GetPoint(null, "", true);
			}
		}

		private void OnSelectWindow(SiGeoPolyline poly)
		{
			var job = this.pendingJob;
			this.pendingJob = PendingJob.None;
			switch (job)
			{
				case PendingJob.Deactivate: this.DeactivatePoints(poly); break;
				case PendingJob.Reactivate: this.ReactivatePoints(poly); break;
				case PendingJob.AreaOfInterest: this.SetAreaOfInterest(poly); break;
			}
		}

		private void OnGetPoint(SiPoint p)
		{
			if (this.pendingJob == PendingJob.AddPoints)
			{
				this.AddPoint(p);
				// Further points until the user escapes.
				this.userGraphics.GetPoint(null, "", true);
			}
			else if (this.pendingJob == PendingJob.DimPointNear)
			{
				this.pendingJob = PendingJob.None;
				var section = this.Section;
				if (section == null)
				{
					return;
				}

				var dimension = new ClassCreateDimension(section, this.CurrentDimensionArrow, section.UnitManager).DimensionManualPointNear(p);
				if (dimension != null)
				{
					this.PushUndo();
					this.GeoDatabase.Add(dimension);
					this.CopyDrawingToSection();
				}
			}
		}

		/// <summary>
		/// A drawing command of SiDraw; the object list before it is kept for undo.
		/// </summary>
		private void RunCommand(System.Action command)
		{
			this.pendingJob = PendingJob.None;
			this.PushUndo();
			command();
		}

		private static ToolStripButton Button(Image image, string text, System.EventHandler click, string tag = null)
		{
			return new ToolStripButton(text, image, click) { DisplayStyle = ToolStripItemDisplayStyle.Image, ToolTipText = text, Tag = tag };
		}

		private void CreateToolStrips()
		{
			this.buttonAddPoints = Button(Resources.TB_Analysis_AddPoints, "Add points", (s, e) => this.StartJob(PendingJob.AddPoints, false), "raw");
			this.buttonUndo = Button(Resources.TB_Misc_Undo, "Undo", (s, e) => this.Undo(), "dxf");
			this.buttonRedo = Button(Resources.TB_Misc_Redo, "Redo", (s, e) => this.Redo(), "dxf");
			this.toolStripAnalysis = new ToolStrip();
			this.toolStripAnalysis.Items.AddRange(new ToolStripItem[]
			{
				Button(Resources.TB_Analysis_Home, "Zoom home", (s, e) => this.ZoomExtend()),
				Button(Resources.TB_Analysis_Deactivate, "Deactivate points", (s, e) => this.StartJob(PendingJob.Deactivate, true), "raw"),
				Button(Resources.TB_Analysis_Reactivate, "Reactivate points", (s, e) => this.StartJob(PendingJob.Reactivate, true), "raw"),
				this.buttonAddPoints,
				Button(Resources.TB_Analysis_Distance, "Distance", (s, e) => { this.pendingJob = PendingJob.None; this.userGraphics.CmdDistance(); }),
				Button(Resources.TB_Misc_AreaOfInterest, "Area of interest", (s, e) => this.StartJob(PendingJob.AreaOfInterest, true), "dxf"),
				this.buttonUndo,
				this.buttonRedo,
			});
			this.toolStripDimension = new ToolStrip();
			this.toolStripDimension.Items.AddRange(new ToolStripItem[]
			{
				Button(Resources.TB_DimAuto_ConstHor, "Constant horizontal", (s, e) => this.AddAutoDimensions(MyMode.DimAutoConstHorizontal)),
				Button(Resources.TB_DimAuto_ConstVert, "Constant vertical", (s, e) => this.AddAutoDimensions(MyMode.DimAutoConstVertical)),
				Button(Resources.TB_DimAuto_ConstPerpend, "Constant perpendicular", (s, e) => this.AddAutoDimensions(MyMode.DimAutoConstPerpend)),
				Button(Resources.TB_DimAuto_ConstNear, "Constant nearest", (s, e) => this.AddAutoDimensions(MyMode.DimAutoConstAbstNear)),
				Button(Resources.TB_DimAuto_ConstRadial, "Radial", (s, e) => this.AddAutoDimensions(MyMode.DimAutoConstRadial)),
				Button(Resources.TB_DimAuto_CornerNear, "Corner nearest", (s, e) => this.AddAutoDimensions(MyMode.DimAutoCornerNear)),
				Button(Resources.TB_DimAuto_CornerHalf, "Corner half angle", (s, e) => this.AddAutoDimensions(MyMode.DimAutoCornerHalf)),
				Button(Resources.TB_DimAuto_AbsoluteNear, "Absolute nearest", (s, e) => this.AddAutoDimensions(MyMode.DimAutoAbsolutNear)),
				Button(Resources.TB_DimAuto_PointNear, "Dimension at a point", (s, e) => this.StartJob(PendingJob.DimPointNear, false)),
				Button(Resources.TB_DimAuto_Erase, "Erase dimensions", (s, e) => this.EraseDimensions()),
			});
			this.toolStripDraw = new ToolStrip();
			this.toolStripDraw.Items.AddRange(new ToolStripItem[]
			{
				Button(Resources.TB_Draw_Line, "Line", (s, e) => this.RunCommand(() => this.userGraphics.CmdLine(null))),
				Button(Resources.TB_Draw_Polyline, "Polyline", (s, e) => this.RunCommand(this.userGraphics.CmdPolyline)),
				Button(Resources.TB_Draw_Text, "Text", (s, e) => this.RunCommand(this.userGraphics.CmdText)),
				Button(Resources.TB_Draw_DimOrtho, "Orthogonal dimension", (s, e) => this.RunCommand(this.userGraphics.CmdDimOrtho)),
				Button(Resources.TB_Draw_DimAligned, "Aligned dimension", (s, e) => this.RunCommand(() => this.userGraphics.CmdDimAligned(null, null))),
			});
			this.toolStripModify = new ToolStrip();
			this.toolStripModify.Items.AddRange(new ToolStripItem[]
			{
				Button(Resources.TB_Modify_Erase, "Erase", (s, e) => this.RunCommand(this.userGraphics.CmdErase)),
				Button(Resources.TB_Modify_Move, "Move", (s, e) => this.RunCommand(this.userGraphics.CmdMove)),
				Button(Resources.TB_Modify_Rotate, "Rotate", (s, e) => this.RunCommand(this.userGraphics.CmdRotate)),
				Button(Resources.TB_Modify_Stretch, "Stretch", (s, e) => this.RunCommand(this.userGraphics.CmdStretch)),
				Button(Resources.TB_Modify_Trim, "Trim", (s, e) => this.RunCommand(this.userGraphics.CmdTrim)),
				Button(Resources.TB_Modify_Merge, "Merge", (s, e) => this.RunCommand(this.userGraphics.CmdMerge)),
				Button(Resources.TB_Modify_InsertVertex, "Insert vertex", (s, e) => this.RunCommand(this.userGraphics.CmdInsertVertex)),
				Button(Resources.TB_Modify_RemoveVertex, "Remove vertex", (s, e) => this.RunCommand(this.userGraphics.CmdRemoveVertex)),
				Button(Resources.TB_Modify_MoveDimText, "Move dimension text", (s, e) => this.RunCommand(this.userGraphics.CmdMoveDimText)),
				Button(Resources.TB_Modify_Properties, "Properties", (s, e) => this.RunCommand(this.userGraphics.CmdProperties)),
			});
			foreach (var strip in new[] { this.toolStripModify, this.toolStripDraw, this.toolStripDimension, this.toolStripAnalysis })
			{
				strip.Dock = DockStyle.Top;
				strip.GripStyle = ToolStripGripStyle.Hidden;
				this.Controls.Add(strip);
			}
		}

		private void InitializeComponent()
		{
			this.userGraphics = new UserGraphics();
			this.SuspendLayout();
			// 
			// userGraphics
			// 
			this.userGraphics.Dock = DockStyle.Fill;
			this.userGraphics.Name = "userGraphics";
			// 
			// GraphControl
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.userGraphics);
			this.CreateToolStrips();
			this.Name = "GraphControl";
			this.Size = new Size(669, 641);
			this.ResumeLayout(false);
		}
	}
}
