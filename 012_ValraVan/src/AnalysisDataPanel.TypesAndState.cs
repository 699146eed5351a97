/*
 * Keeps the analysis panel's evaluation tree and its saved state. Nested enums tag tree nodes and
 * pick their icons. Label-edit handlers rename parameter and section nodes, and pass renamed
 * parameter sets on through the Modify...ParameterEvent handlers. SaveCurrentState and
 * LoadCurrentState write and read the whole state as one binary-serialised SaveClassAnalysis, and
 * the memoryStream field holds the bytes of the last saved or loaded state as the baseline for the
 * next save. Loading must rebuild sectionList before the trees are filled, because each restored
 * section is matched by file name to a freshly built section for PostDeserializationFixes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using System.Xml.Serialization;
using ValraVan.PriviRio;
using ValraVan.Core;
using ValraVan.Core.UI;
using ValraVan.Forms;
using ValraVan.Forms.Analysis.Banedanmark;
using ValraVan.Forms.Analysis.Lira;
using ValraVan.Forms.Common;
using ValraVan.License;
using ValraVan.Properties;
using ValraVan.UI.LiraExport;
using Veldemex.Units;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Lines;
using Brimeto.Rw.IO;

namespace ValraVan
{
	public partial class AnalysisDataPanel: UserControl
	{
    	#region TreeViewIcon
    	
		/// <summary>
		/// The member order sets the numbers cast into ImageIndex (EvaluationType is 0, Parameter
		/// 1, FilterSection 2), so reordering members changes which image each tree node shows.
		/// </summary>
		public enum TreeViewIcon
		{
			EvaluationType,
			Parameter,
			FilterSection,
			DxfSection,
			ClearRouteSection,
			WinlueSection,
			PdfSection,
			OverheadLinesSection,
			BanedanmarkSection,
		}
		
		#endregion
		
		#region ListState

		public enum ListState
		{
			None,
			Profiles,
			FilteredProfiles,
			EvaluatedProfiles,
		}
		
		#endregion

		#region EvaluationType

		// Record evaluation calculation steps applied
		public enum EvaluationType
		{
			/// <summary>
			/// Top-level evaluation tree nodes store one of these values as their Tag. Label
			/// editing and loading cast that Tag back and look up the matching
			/// AnalysisEvaluationType by it.
			/// </summary>
			None,
			Filter,
			Dxf,
			ClearRoute,
			Pdf,
			WinLUE,
			OverHeadLines,
			Banedanmark,
		}

		#endregion

		#region ProfileState

		public enum ProfileState
		{
			None,
			Profile0,
			Filtered,
			Dxf,
			ClearRoute,
			Pdf,
			WinLUE,
			OverHeadLines,
			Banedanmark,
		}

		#endregion


		#region Export to External File Formats

		/// <summary>
		/// Builds one export data set from a section's straight polylines and the first entry of
		/// its BanedanmarkList parameters. It tells the user and returns null when no polyline is
		/// found or the data rejects a value, so callers must handle null.
		/// </summary>
		PriviRioData LorralorCreateSingleDataSet(ClassSection sect)
		{
			var lpr = sect.Parameters.BanedanmarkList[0];

			/* *\
			    NOTE: The polyline layer used to define the route alignment is 
			          defined by the Banedanmark analysis parameters! BUT they
			          come with a default value pointing to some layer, and
			          this layer may actually not be the one that contains the
			          polylines you need! 
                      That's why we check for the layer directly and not
			          trust our ClassSectionLaserProfiles.lpr.RouteName !
			\* */

			var layer_polylines_straight = parameters.Common.LayerPolylineStraight.Name;
			var polylines = sect.ObjectList.OfType<ZalvaVia.SiGeoPolyline>().Where(w => w.Layer == layer_polylines_straight).ToList();
			// Several polylines only raise a warning, and export goes on with all of them. For
			// example, two polylines of 5 and 3 vertices yield one 8-point offset array in list
			// order.
			if (polylines.Count > 1)
			{
				MessageBox.Show(
					ParentForm,
					sect.Name + ": multiple polylines will be exported.",
					"Banedanmark - Multiple Polylines",
					MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			else if (polylines.Count == 0)
			{
				MessageBox.Show(
					ParentForm,
					sect.Name + ": no polyline to export.",
					"Banedanmark - No Polyline",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				// With no polyline there is nothing to export; null tells the caller to skip this
				// section.
				return null;
			}

			// take all vertices of all observed polylines
			var coord_offset = polylines
				.SelectMany(s => s.VertexList)
				.Select(s => new CoordinateOffset(s.X, s.Y))
				.ToArray();

			// The constructor or a metadata setter may throw ArgumentException on an invalid
			// value, and its ParamName goes into the dialog caption.
			try
			{
				// The form Metadata = { ... } sets properties on the Metadata object the
				// constructor made rather than assigning a new one. An empty Issuer becomes a
				// constant placeholder and a null Comment becomes an empty string.
				return new PriviRioData(coord_offset)
				{
					Metadata =
						{
							Chainage = sect.Station,
							TrackSectionId = lpr.RouteId,
							Section = lpr.Section,
							TrackNumber = lpr.TrackNumber, 
							Issuer = string.IsNullOrEmpty(lpr.Issuer) ? "?????" : lpr.Issuer,
							Date = lpr.Date,
							Code = lpr.Code,
							Comment = lpr.Comment ?? string.Empty,
						},
				};
			}
			catch (ArgumentException thrown)
			{
				var caption = "Banedanmark - Invalid " + thrown.ParamName;
				var message = sect.Name + " contains invalid value.\r\n\r\n" + thrown.Message;
				MessageBox.Show(
					ParentForm,
					message, caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return null;
			}
		}

		#endregion

		#region separate Event functions for right click-menus addding new nodes

		/// <summary>
		/// F2 opens the label editor on the selected node, and Delete calls
		/// toolStripItemEvaluationErase_Click with null arguments, so that handler must not rely on
		/// sender or e. Other keys, and a missing selection, do nothing.
		/// </summary>
		private void treeViewEvaluation_KeyDown(object sender, KeyEventArgs e)
		{
			TreeNode selectedNode = treeViewEvaluation.SelectedNode;
			if (selectedNode == null) return;

			if (e.KeyCode == Keys.F2)
			{
				this.editingEvaluationNode = true;
				selectedNode.BeginEdit();
				return;
			}
			
			if (e.KeyCode == Keys.Delete)
			{
				// remove the parameters item from the tree
				this.toolStripItemEvaluationErase_Click(null, null);
				return;
			}
		}

		/// <summary>
		/// Menu counterpart of the F2 key: marks an edit in progress and opens the label editor on
		/// the selected node.
		/// </summary>
		void ToolStripItemRename_Click(object sender, EventArgs e)
		{
			TreeNode selectedNode = treeViewEvaluation.SelectedNode;
			if (selectedNode == null) return;
			this.editingEvaluationNode = true;
			selectedNode.BeginEdit();
		}

		// kun label tulee editoitavaksi, niin aina subNode muutetaan parametrien editoinniksi

		private void treeViewEvaluation_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			// Top-level nodes, which name an evaluation type, are never renamed: their edit is
			// ended and cancelled at once. Deeper nodes go through SwitchToNextEvaluationNode
			// before the edit flag is set.
			TreeNode selectedNode = treeViewEvaluation.SelectedNode;
			if (selectedNode == null) return;

			if (selectedNode.Level == 0)
			{
				selectedNode.EndEdit(true);
				return;
			}

			this.SwitchToNextEvaluationNode(selectedNode);
			
			this.editingEvaluationNode = true;
		}

		/// <summary>
		/// Applies a finished rename. WinForms gives a null Label when the edit is cancelled or
		/// left unchanged; an empty label is treated the same way, so the text stays as it was.
		/// Level 1 nodes are parameter sets and level 2 nodes are sections whose ClassSection Tag
		/// is renamed in place.
		/// </summary>
		private void treeViewEvaluation_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			if (String.IsNullOrEmpty(e.Label)) 
			{
				this.editingEvaluationNode = false;
				// Cancelataan editointi
				e.Node.EndEdit(true);
				return;
			}

			if (e.Node.Level == 1)
			{
				e.Node.Text = e.Label;

				this.editingEvaluationNode = false;
				e.Node.EndEdit(false);

				// muokataan node			
				AnalysisParameters par = ((AnalysisParameters)e.Node.Tag).Clone();
				AnalysisDataPanel.EvaluationType evType = (AnalysisDataPanel.EvaluationType)e.Node.Parent.Tag;
				// Pdf, and any type without a case here such as Filter or Banedanmark, only
				// changes the node text; no parameter event is raised.
				switch(evType)
				{
					case AnalysisDataPanel.EvaluationType.Pdf:
						break;
						
					case AnalysisDataPanel.EvaluationType.Dxf:
						par.DxfList[0].Name = e.Node.Text;
						this.ModifyDxfParameterEvent("Save", e.Node, par.DxfList[0]);
						break;
						
					case AnalysisDataPanel.EvaluationType.ClearRoute:
						par.ClearRouteList[0].Name = e.Node.Text;
						this.ModifyClearRouteParameterEvent("Save", e.Node, par.ClearRouteList[0]);
						break;
						
					case AnalysisDataPanel.EvaluationType.WinLUE:
						par.WinlueList[0].Name = e.Node.Text;
						WinLueParametersModifiedEventArgs wa = new WinLueParametersModifiedEventArgs(e.Node, par.WinlueList[0], EventAction.Save);
						this.ModifyWinLueParameterEvent(this, wa);
						break;
						
					case AnalysisDataPanel.EvaluationType.OverHeadLines:
						par.OverheadLinesList[0].Name = e.Node.Text;
						this.ModifyOverheadLinesParameterEvent("Save", e.Node, par.OverheadLinesList[0]);
						break;
				}

			}
			else if (e.Node.Level == 2)
			{
				e.Node.Text = e.Label;				
				((ClassSection)e.Node.Tag).Name = e.Node.Text;

				this.editingEvaluationNode = false;
				e.Node.EndEdit(false);
			}
		}

		#endregion

		#region UpdateAndLoadCurrentState

		/// <summary>
		/// Writes only when a save file name is set and its folder exists. Any exception while
		/// resolving the folder skips the save without a message.
		/// </summary>
		public void SaveCurrentState()
		{
			if (this.saveFileName.Length == 0) return;
			
			try
			{
				var dir = Path.GetDirectoryName(saveFileName);
				if (!Directory.Exists(dir)) return;
			}
			catch (Exception)
			{
				return;
			}

			MemoryStream mem;
			try
			{
				// A serialisation error is shown to the user and nothing is written.
				mem = this.CreateMemoryStream();
			}
			catch (Exception f)
			{
				MessageBox.Show(f.Message);
				return;
			}

			// Saves when the modified flag is set or the new bytes differ in length from the last
			// snapshot. Only the length is compared, so same-length content with the flag clear is
			// not written.
			if(this.modified || mem.Length != this.memoryStream.Length)
			{
				// The flag is cleared before writing, so a failed write below does not leave it
				// set.
				this.modified = false;
				var savePath = this.saveFileName;
				// The backup name replaces the last three characters of the save name, so
				// "analysis.sav" gives "analysis.bak".
				var backupPath = this.saveFileName.Substring(0, this.saveFileName.Length-3)+ @"bak";
				try
				{
					//dump the old save file to backup if it exists...
					// and if it was edited more than ten minutes after the backup
					if(File.Exists(savePath))
					{
						if(!File.Exists(backupPath))
						{
							// Without an existing backup, the save file is simply moved to become
							// the backup.
							File.Move(savePath, backupPath);

						}
						else
						{
							var bakTime = File.GetLastWriteTime(backupPath);
							var savTime = File.GetLastWriteTime(savePath);
							// Worked example: minuteTicks is 600,000,000 (60 s of 10,000,000
							// ticks), so the limit is 6,000,000,000 ticks. A save file written
							// exactly ten minutes after the backup does not pass it and the backup
							// is kept; one written eleven minutes after replaces it.
							var minutesDiff = savTime.Ticks - bakTime.Ticks; 
							const long minuteTicks = 60*10L*1000L*1000L;  // 1 minute =  60*10,000,000 ticks
							if(minutesDiff > minuteTicks*10)
							{
								File.Delete(backupPath);
								File.Move(savePath, backupPath);
							}
						}
					}

				}
				catch(Exception g)
				{
					MessageBox.Show(g.Message);
				}

				try
				{
                    
					// FileMode.Create creates or truncates the file. memoryStream becomes the new
					// snapshot only after WriteTo returns, so a failed write keeps the old
					// baseline.
					using (var f=new FileStream(savePath, FileMode.Create))
					{
						mem.WriteTo(f);
						this.memoryStream = mem;
					}
				}
				catch (Exception g)
				{
					MessageBox.Show(g.Message);
				}
			}
		}

		/// <summary>
		/// Serialises the common parameters, the section list, both trees and curVersion into a new
		/// stream. The result serves both as the bytes to write and as the comparison snapshot.
		/// </summary>
		private MemoryStream CreateMemoryStream()
		{
			var mem = new MemoryStream();
			var data = new SaveClassAnalysis(parameters.Common,this.sectionList, this.treeViewFiltered, this.treeViewEvaluation);
			data.version = curVersion;
			BinaryFormatter bin = new BinaryFormatter();
			mem.SetLength(0);
			bin.Serialize(mem,data);
			return mem;
		}

		/// <summary>
		/// Clears the views and rebuilds them from the save file. Without a save file, only the
		/// section list is built from the analysis folder and the trees stay empty.
		/// </summary>
		private void LoadCurrentState()
		{
			this.listViewProfiles0.Items.Clear();
			this.treeViewFiltered.Nodes.Clear();
			this.treeViewEvaluation.Nodes.Clear();
			this.sectionList.Clear();

			if (!File.Exists(this.saveFileName)) 
			{
				// Create initial view from Files in list 
				this.sectionList = this.CreateSectionList(analysisFolder, this.unitManager, this.parameters);
				return;
			}
				
			try
			{
				SaveClassAnalysis save;
				
				using (FileStream file = new FileStream(this.saveFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					BinaryFormatter bin = new BinaryFormatter();
					// SaveFileBinder limits which types the file may name. A file naming any other
					// type makes Deserialize throw, which lands in the recovery branch below.
					bin.Binder = new SaveFileBinder();
					save = (SaveClassAnalysis)bin.Deserialize(file);					
				}
                
				// Common parameters are restored first because CreateSectionList reads
				// this.parameters.
				this.parameters.Common=save.parametersCommon;
				this.sectionList = this.CreateSectionList(analysisFolder, this.unitManager, this.parameters);
				
				//do this after the sectionList is initialized and before inserting nodes in the trees
				save.Deserialize(this, this.sectionList, this.treeViewFiltered, this.treeViewEvaluation);
				
				// A file of another version stops here. Its trees are filled, but their nodes get
				// no context menus or icons, no PostDeserializationFixes calls run and
				// memoryStream is not refreshed.
				if (save.version != curVersion) return;
                
				#region context menu
				// the context menus are not saved, so create them now

				this.CreateContextMenuFilterAddParameter();				
				this.CreateContextMenuDxfAddParameter();
				this.CreateContextMenuClearRouteAddParameter();
				this.CreateContextMenuOverheadLinesAddParameter();
				this.CreateContextMenuWinlueAddParameter();
				this.CreateContextMenuBanedanmarkAddParameter();
				this.CreateContextMenuEvaluationType();
				
				// In the filter tree, level 0 nodes are parameter sets and level 1 nodes are
				// sections. Each restored section is passed to PostDeserializationFixes with the
				// sectionList entry of the same file name.
				foreach (TreeNode node0 in this.treeViewFiltered.Nodes)
				{
					node0.ContextMenuStrip = this.contextMenuFilterNode;
					node0.ImageIndex = (int)TreeViewIcon.Parameter;
					node0.SelectedImageIndex = node0.ImageIndex;

					foreach (TreeNode node1 in node0.Nodes)
					{
						node1.ContextMenuStrip = this.contextMenuFilterNode;
						node1.ImageIndex = (int)TreeViewIcon.FilterSection;
						node1.SelectedImageIndex = node1.ImageIndex;
						
						ClassSection sect = (ClassSection)node1.Tag;
						ClassSection reference = this.sectionList.GetByFileName(sect.FileName);
						sect.PostDeserializationFixes(reference, EvaluationType.Filter);
					}
				}

				foreach (TreeNode parentNode in this.treeViewEvaluation.Nodes)
				{
					// GetByType's result is used without a null check, so every Tag value in this
					// tree needs an entry in evaluationTypeList.
					AnalysisEvaluationType evType = this.evaluationTypeList.GetByType((AnalysisDataPanel.EvaluationType)parentNode.Tag);
					// A failed license check for WinLUE (203), ClearRoute (204) or the Banedanmark
					// type (206) shows a dialog but does not stop these nodes from loading.
					switch (evType.Type)
					{
						case AnalysisDataPanel.EvaluationType.WinLUE:
							if (!AppArmor.Check(203))
							{
								LicenseErrorDialog.Show(203, this.parent.LanguageDoc, this);
							}
							break;

						case AnalysisDataPanel.EvaluationType.ClearRoute:
							if (!AppArmor.Check(204))
							{
								LicenseErrorDialog.Show(204, this.parent.LanguageDoc, this);
							}
							break;
							
						case AnalysisDataPanel.EvaluationType.Banedanmark:
							if (!AppArmor.Check(206))
							{
								LicenseErrorDialog.Show(206, this.parent.LanguageDoc, this);
							}
							break;
					}
					// The evaluation type supplies one context menu per tree level and the icon
					// for its level 2 section nodes.
					parentNode.ContextMenuStrip = evType.ContexMenuNode0;
					parentNode.ImageIndex = (int)TreeViewIcon.EvaluationType;
					parentNode.SelectedImageIndex = parentNode.ImageIndex;

					foreach (TreeNode parameterNode in parentNode.Nodes)
					{
						
						parameterNode.ContextMenuStrip = evType.ContexMenuNode1;
						parameterNode.ImageIndex = (int)TreeViewIcon.Parameter;
						parameterNode.SelectedImageIndex = parameterNode.ImageIndex;

						foreach (TreeNode sectionNode in parameterNode.Nodes)
						{
							sectionNode.ContextMenuStrip = evType.ContexMenuNode2;
							sectionNode.ImageIndex = evType.ImageIndex;
							sectionNode.SelectedImageIndex = sectionNode.ImageIndex;

							ClassSection sect = (ClassSection)sectionNode.Tag;
							ClassSection reference = this.sectionList.GetByFileName(sect.FileName);
							sect.PostDeserializationFixes(reference, evType.Type);
						}
						
					}
				}
				#endregion

				// we newer save the current state version - just create a new one
                this.memoryStream = this.CreateMemoryStream();

                // both trees should be visible fully
				this.treeViewFiltered.ExpandAll();
				this.treeViewEvaluation.ExpandAll();

				// TopNode scrolls the first node into view after ExpandAll; the filter tree also
				// gets selection and focus.
				if (this.treeViewEvaluation.Nodes.Count > 0)
				{
					this.treeViewEvaluation.TopNode = this.treeViewEvaluation.Nodes[0];
				}

				if (this.treeViewFiltered.Nodes.Count > 0)
				{
					this.treeViewFiltered.SelectedNode = this.treeViewFiltered.Nodes[0];
					this.treeViewFiltered.Focus();
					this.treeViewFiltered.TopNode = this.treeViewFiltered.SelectedNode;
				}

			}
			catch (Exception e)
			{
				// recover...

				// Clear data
				this.parameters = AnalysisParameters.ReadFromXml(this.FileParameters);
				// Defaults for unusable values read from XML: a MaxPointsPerSection below 1
				// becomes 100000, and scanner values of exactly zero get preset defaults.
				if (this.parameters.Common.MaxPointsPerSection < 1) this.parameters.Common.MaxPointsPerSection = 100000;
				if (this.parameters.Common.ScannerDq.Equals(0d)) this.parameters.Common.ScannerDq = 0.72;
				if (this.parameters.Common.ScannerDh.Equals(0d)) this.parameters.Common.ScannerDh = 0.78;

				// Data partly filled by the failed load is dropped, so the panel starts empty.
				this.sectionList.Clear();
				this.treeViewFiltered.Nodes.Clear();
				this.treeViewEvaluation.Nodes.Clear();

				MessageBox.Show(e.Message + "\n" + this.txtUnvalidSaveFile);
				this.labelError.Text = String.Empty;
			}
		}

		/// <summary>
		/// Admits only the types a saved state holds: those of ValraVan, ValraVan.LiraExport,
		/// ZalvaVia and SiGraphic and the framework's lists, enums, colours, points and bitmaps they
		/// use; a file that names any other type is refused.
		/// </summary>
		private sealed class SaveFileBinder : SerializationBinder
		{
			/// <summary>
			/// With throwOnError set to true, an unknown type name throws instead of returning
			/// null.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName)
			{
				Type type = Type.GetType(typeName + ", " + assemblyName, true);
				if (!IsSavedType(type))
					throw new SerializationException("A saved state holds no type " + type.FullName);
				return type;
			}

			/// <summary>
			/// Arrays and other element types are judged by their element type, so int[] passes as
			/// int. A generic type needs every argument admitted and then its own assembly or a
			/// List&lt;&gt; definition: List&lt;string&gt; passes, while Dictionary&lt;string,
			/// int&gt; fails.
			/// </summary>
			private static bool IsSavedType(Type type)
			{
				if (type.HasElementType)
					return IsSavedType(type.GetElementType());
				if (type.IsGenericType && !Array.TrueForAll(type.GetGenericArguments(), IsSavedType))
					return false;
				string assembly = type.Assembly.GetName().Name;
				return assembly == "ValraVan" || assembly == "ValraVan.LiraExport" || assembly == "ZalvaVia" || assembly == "SiGraphic" || type.IsPrimitive || type.IsEnum
					|| (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
					|| type == typeof(string) || type == typeof(object) || type == typeof(System.Drawing.Color) || type == typeof(System.Drawing.PointF) || type == typeof(System.Drawing.Bitmap);
			}
		}
		#endregion

		/// <summary>
		/// Suffix checks ignore case under the invariant culture, so "A.CLR" counts as a
		/// clear-route file.
		/// </summary>
		internal static bool IsClearRouteFile(string f)
		{
			return f.EndsWith(".clr", true, CultureInfo.InvariantCulture);
		}

		internal static bool IsSectionFile(string f)
		{
			return f.EndsWith(".sect", true, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Bundles what TryGetSingleHeightAndStagger needs for one section; it is passed by ref.
		/// </summary>
		private struct OverheadLineContext
		{
			public OverheadLine[] overheadLines;
			public BSplineTrack track;
			public ITrackInfo trackInfo;
			public ClassSection sect;
		}

		/// <summary>
		/// Succeeds only with exactly one overhead line, a non-null track and track info, and a
		/// successful TryGetHeightAndStagger on that line. With two or more lines it lists their
		/// line numbers in an error dialog, and with none it returns false silently. On failure the
		/// out value is the default CoordinateOffset.
		/// </summary>
		private static bool TryGetSingleHeightAndStagger(out CoordinateOffset heightAndStagger, ref OverheadLineContext context)
		{
			if (context.overheadLines.Length == 1 && context.track != null && context.trackInfo != null && context.overheadLines[0].TryGetHeightAndStagger(context.trackInfo, out heightAndStagger))
				return true;
			if (context.overheadLines.Length > 1)
				MessageBox.Show("The analysis '" + context.sect.ScanBaseName + "' (GEDO Scan Office 2) contains multiple valid overhead lines. Remove all but one to export height & stagger." + Environment.NewLine + string.Join(Environment.NewLine, context.overheadLines.Select(s => s.LineNumber)), "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			heightAndStagger = default(CoordinateOffset);
			return false;
		}
	}

	/// <summary>
	/// Describes one evaluation type for the tree. ContexMenuNode0, 1 and 2 are the menus for its
	/// top-level, parameter and section nodes, and ImageIndex is the icon of its section nodes.
	/// </summary>
	[Serializable]
	public class AnalysisEvaluationType
	{
		public AnalysisDataPanel.EvaluationType Type;
		
		public int ImageIndex;
		public string Text="";
		public string Description="";

		public ContextMenuStrip ContexMenuNode0;
		public ContextMenuStrip ContexMenuNode1;
		public ContextMenuStrip ContexMenuNode2;
		
		public AnalysisEvaluationType(AnalysisDataPanel.EvaluationType type, string text, string description, ContextMenuStrip contexMenuN0, ContextMenuStrip contexMenuN1, ContextMenuStrip contexMenuN2, int imIndex)
		{
			Type=type;
			Text=text;
			Description=description;
			ContexMenuNode0=contexMenuN0;
			ContexMenuNode1=contexMenuN1;
			ContexMenuNode2=contexMenuN2;
			ImageIndex=imIndex;
		}
	}

	[Serializable]
	public class AnalysisEvaluationTypeList: List<AnalysisEvaluationType>
	{
		/// <summary>
		/// Matches Text case-sensitively and returns the first hit, or null when none matches.
		/// </summary>
		public AnalysisEvaluationType GetByName(string name)
		{
			foreach (AnalysisEvaluationType s in this)
			{
				if (s.Text == name) return s;
			}
			return null;
		}

		/// <summary>
		/// Returns the first entry of the given type, or null.
		/// </summary>
		public AnalysisEvaluationType GetByType(AnalysisDataPanel.EvaluationType type)
		{
			foreach (AnalysisEvaluationType s in this)
			{
				if (s.Type == type) return s;
			}
			return null;
		}
	}

	#region ClearRoute

	/// <summary>
	/// Parameter set of a clear-route evaluation. XmlIgnore only keeps fields out of XML
	/// serialisation; binary serialisation still includes them. The array fields are created with
	/// four entries, which Clone and IsEqual index from 0 to 3.
	/// </summary>
	[Serializable]
	public class AnalysisParameterClearRoute
	{
		public string Name = "Standard";
		public string Description = "";
		public string ExportFolder = "";
		
		public double Gauge=1.435;
		public double CantBase=1.5;
		public string ExportFileExtension="";

		public string ExportELR = "ELR";
		public string ExportNAME = "NAME";
		[XmlIgnore]
		public string ExportSYD = "";
		[XmlIgnore]
		public string ExportDATE = "";
		public string ExportKEY = "KEY";
		public string ExportCUS = "CUS";
		public string ExportSYS = "SYS";
		public string ExportMODE = "MODE";
		
		[XmlIgnore]
		public string ExportOutputFileName = "";
		[XmlIgnore]
		public string ExportDIST = "";

		public int ExportNTK = 1;

		public int[] ExportID = new int[4];
		public int[] ExportTTT = new int[4];

		public string[] ExportLSP = new string[] { "80", "80", "80", "80" };
		[XmlIgnore]
		public string[] ExportRAD = new string[] { "0", "0", "0", "0" };
		[XmlIgnore]
		public string[] ExportRmJ = new string[] { "0", "0", "0", "0" };
		[XmlIgnore]
		public string[] ExportRpJ = new string[] { "0", "0", "0", "0" };
		[XmlIgnore]
		public string[] ExportCmJ = new string[] { "0", "0", "0", "0" };
		[XmlIgnore]
		public string[] ExportCpJ = new string[] { "0", "0", "0", "0" };
		[XmlIgnore]
		public string[] ExportVRA = new string[] { "0", "0", "0", "0" }; 

		[XmlIgnore]
		public string[] LeftRailX = new string[] { "0", "0", "0", "0" };
		[XmlIgnore]
		public string[] LeftRailY = new string[] { "0", "0", "0", "0" };
		[XmlIgnore]
		public string[] RightRailX = new string[] { "0", "0", "0", "0" };
		[XmlIgnore]
		public string[] RightRailY = new string[] { "0", "0", "0", "0" };
				
		/// <summary>
		/// Takes the first entry of a new FileExtensionItemList as the default extension. The named
		/// constructor skips this and keeps an empty extension.
		/// </summary>
		public AnalysisParameterClearRoute()
		{
			var fetList = new FileExtensionItemList();
			this.ExportFileExtension = fetList[0].Extension;
		}
		
		public AnalysisParameterClearRoute(string name)
		{
			this.Name = name;
		}
		
		public enum TrackFixaty
		{
			Low,
			Medium,
			High,
		}

		/// <summary>
		/// Builds the copy through the default constructor, so it owns fresh four-entry arrays and
		/// shares none with this instance. Each array entry is then copied over, and the extension
		/// is overwritten with this one's.
		/// </summary>
		public AnalysisParameterClearRoute Clone()
		{
			AnalysisParameterClearRoute par = new AnalysisParameterClearRoute();
			par.Name = this.Name;
			par.Description = this.Description;
			par.ExportFolder = this.ExportFolder;

			par.Gauge = this.Gauge;
			par.CantBase = this.CantBase;
			par.ExportFileExtension = this.ExportFileExtension;

			par.ExportOutputFileName = this.ExportOutputFileName;
			par.ExportDIST = this.ExportDIST;
			par.ExportELR = this.ExportELR;
			par.ExportNAME = this.ExportNAME;
			par.ExportSYD = this.ExportSYD;	
			par.ExportDATE = this.ExportDATE;
			par.ExportKEY = this.ExportKEY;
			par.ExportCUS = this.ExportCUS;
			par.ExportSYS = this.ExportSYS;
			par.ExportMODE = this.ExportMODE;
			par.ExportNTK = this.ExportNTK;

			for (int ri = 0; ri < 4; ri++)
			{
				par.ExportID[ri] = this.ExportID[ri];
				par.ExportTTT[ri] = this.ExportTTT[ri];
				par.ExportLSP[ri] = this.ExportLSP[ri];
				par.ExportRAD[ri] = this.ExportRAD[ri];
				par.ExportRpJ[ri] = this.ExportRpJ[ri];
				par.ExportRmJ[ri] = this.ExportRmJ[ri];
				par.ExportCpJ[ri] = this.ExportCpJ[ri];
				par.ExportCmJ[ri] = this.ExportCmJ[ri];
				par.ExportVRA[ri] = this.ExportVRA[ri];


				par.LeftRailX[ri] = this.LeftRailX[ri];
				par.LeftRailY[ri] = this.LeftRailY[ri];
				par.RightRailX[ri] = this.RightRailX[ri];
				par.RightRailY[ri] = this.RightRailY[ri];
			}

			return par;
		}

		/// <summary>
		/// Scalar strings compare ignoring case and doubles compare exactly. Array entries compare
		/// with ==, which is case-sensitive for strings, so ExportLSP "80" and "080" differ.
		/// ExportSYD, ExportDATE, ExportOutputFileName and ExportDIST are never compared, and the
		/// XmlIgnore arrays count only when sectionNode is true.
		/// </summary>
		public bool IsEqual(AnalysisParameterClearRoute a, bool sectionNode)
		{
			if (String.Compare(a.Name, this.Name, true) != 0) return false;
			if (String.Compare(a.Description, this.Description, true) != 0) return false;
			if (String.Compare(a.ExportFolder, this.ExportFolder, true) != 0) return false;
			if (a.Gauge != this.Gauge) return false;
			if (a.CantBase != this.CantBase) return false;
			if (String.Compare(a.ExportFileExtension, this.ExportFileExtension, true) != 0)return false;
			if (String.Compare(a.ExportELR, this.ExportELR, true) != 0) return false;
			if (String.Compare(a.ExportNAME, this.ExportNAME, true) != 0) return false;
			if (String.Compare(a.ExportCUS, this.ExportCUS, true) != 0) return false;
			if (String.Compare(a.ExportKEY, this.ExportKEY, true) != 0) return false;
			if (String.Compare(a.ExportSYS, this.ExportSYS, true) != 0) return false;
			if (String.Compare(a.ExportMODE, this.ExportMODE, true) != 0) return false;
			if (a.ExportNTK != this.ExportNTK) return false;

			for (int ri = 0; ri < 4; ri++)
			{
				if (a.ExportID[ri] != this.ExportID[ri]) return false;
				if (a.ExportTTT[ri] != this.ExportTTT[ri]) return false;
				if (a.ExportLSP[ri] != this.ExportLSP[ri]) return false;
				
				if (sectionNode)
				{
					if (a.ExportRAD[ri] != this.ExportRAD[ri]) return false;
					if (a.ExportRpJ[ri] != this.ExportRpJ[ri]) return false;
					if (a.ExportRmJ[ri] != this.ExportRmJ[ri]) return false;
					if (a.ExportCpJ[ri] != this.ExportCpJ[ri]) return false;
					if (a.ExportCmJ[ri] != this.ExportCmJ[ri]) return false;
					if (a.ExportVRA[ri] != this.ExportVRA[ri]) return false;

					if (a.LeftRailX[ri] != this.LeftRailX[ri]) return false;
					if (a.LeftRailY[ri] != this.LeftRailY[ri]) return false;
					if (a.RightRailX[ri] != this.RightRailX[ri]) return false;
					if (a.RightRailY[ri] != this.RightRailY[ri]) return false;
				}
			}

			return true;
		}
	}

	[Serializable]
	public class AnalysisParameterClearRouteList: List<AnalysisParameterClearRoute>
	{
		public AnalysisParameterClearRouteList()
		{
		}

		/// <summary>
		/// Deep copy: each entry is cloned, so edits to the copy leave this list untouched.
		/// </summary>
		public AnalysisParameterClearRouteList Clone()
		{
			AnalysisParameterClearRouteList list = new AnalysisParameterClearRouteList();
			foreach (AnalysisParameterClearRoute par in this)
			{
				list.Add(par.Clone());
			}
			return list;
		}

		/// <summary>
		/// Name lookup ignores case and returns the first match, so "standard" finds "Standard"; it
		/// returns null when no entry matches.
		/// </summary>
		public AnalysisParameterClearRoute GetByName(string name)
		{
			foreach (AnalysisParameterClearRoute s in this)
			{
				if (String.Compare(s.Name, name, true) == 0) return s;
			}
			return null;
		}
	}
	
	#endregion
}
