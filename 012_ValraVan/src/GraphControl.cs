/*
 * The graph view of AnalysisDataPanel: a SiDraw UserGraphics drawing that shows the scan points
 * and the objects (polylines, clearance profile, dimensions) of one section. SetSectionToGraf
 * shows the section held by a tree node; the drawing keeps its own object list (GeoDatabase), so
 * edits in the view reach the section only when the panel copies them back. UndoList1 holds
 * snapshots of the object list for undo.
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

		private UserGraphics userGraphics;
		private readonly List<SiGeoObjectList> undoList1 = new List<SiGeoObjectList>();
		private bool addPointsEnabled;
		private bool undoEnabled;
		private bool redoEnabled;
		private AnalysisDataPanel.ProfileState profileState;

		public GraphControl()
		{
			this.InitializeComponent();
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
		/// Shows the section held by the node's Tag: its points and a copy of its objects.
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
			this.undoList1.Clear();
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
		}

		public void SetUndoEnable(bool enable)
		{
			this.undoEnabled = enable;
		}

		public void SetRedoEnable(bool enable)
		{
			this.redoEnabled = enable;
		}

		public void SetToolStrips(AnalysisDataPanel.ProfileState state)
		{
			this.profileState = state;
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
			this.Name = "GraphControl";
			this.Size = new Size(669, 641);
			this.ResumeLayout(false);
		}
	}
}
