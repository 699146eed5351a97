/*
 * Shows the layers that carry a user name in a two-column list. On OK it moves every passed
 * drawing object onto the chosen layer and gives it that layer's colour. The constructor reads the
 * stored window size, fills the alignment choice when exactly one picture is passed, translates
 * texts, copies the named layers and builds the list. Column widths and window size are read from
 * and written back to the registry under the UserGraphics key. A flag set while the list is
 * rebuilt keeps widths set by code from being saved as user choices.
 */
using System.Collections.Generic;
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using ZalvaVia;
using SiGraphic;
using SiReferences;

namespace SiDraw
{
	public class FormProperty : Form
	{
		#region fields
		/// <summary>
		/// Objects the dialog edits; OK writes layer and colour onto them, Cancel changes nothing.
		/// </summary>
		SiGeoObjectList objList					= new SiGeoObjectList();
		SiLayerList layerList					= new SiLayerList();
		/// <summary>
		/// Clones of the layers with a non-empty user name, in layer-list order; row i of the list
		/// view shows entry i, so the two must stay in step.
		/// </summary>
		SiLayerList userLayerList				= new SiLayerList();
		SiReferences.SiRegistry registry = null;
		string txtName = "Name";
		string txtColor = "Color";
		string txtSelectedLayerIsLocked = "Selected layer is locked!";
        /// <summary>
        /// True while SetListView rebuilds the columns, so the width-change handler does not store
        /// widths set by code.
        /// </summary>
        bool listSetting = false;
		#endregion
        #region Init
        public FormProperty(SiGeoObjectList olist, SiLayerList list, SiReferences.SiRegistry reg, XmlNode languageNode)
		{
			objList = olist;
			layerList = list;
			registry = reg;

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            //Load Form with its stored size
            if (registry != null)
            {
                // Uses the same 300 by 200 as the no-registry case when nothing has been stored.
                this.Width = registry.ReadKeyDWord("UserGraphics", "LayerWindowWidth", 300);
                this.Height = registry.ReadKeyDWord("UserGraphics", "LayerWindowHeight", 200);
            }
            else
            {
                this.Width = 300;
                this.Height = 200;
            }

            //for images only!
            if (olist.Count == 1 && olist[0] is SiGeoImage)
            {
                // The alignment choice appears only for a single picture; for any other selection
                // it stays hidden and OK leaves alignment alone.
                comboBoxImageAlignment.Visible = true;
                comboBoxImageAlignment.Items.Add("Centered");
                comboBoxImageAlignment.Items.Add("LeftBottom");
                comboBoxImageAlignment.Items.Add("LeftTop");
                comboBoxImageAlignment.Items.Add("RightBottom");
                comboBoxImageAlignment.Items.Add("RightTop");
                comboBoxImageAlignment.Items.Add("Stretched");
                comboBoxImageAlignment.Items.Add("WidthCentered");
                comboBoxImageAlignment.Items.Add("WidthBottom");
                comboBoxImageAlignment.Items.Add("WidthTop");
                comboBoxImageAlignment.Items.Add("HeightCentered");
                comboBoxImageAlignment.Items.Add("HeightLeft");
                comboBoxImageAlignment.Items.Add("HeightRight");
                comboBoxImageAlignment.Items.Add("MatchedLeftBottom");

                // Item order must match the numeric values of the alignment enum, since the index
                // is cast to it here and back on OK; e.g. the value 0 shows the first item.
                comboBoxImageAlignment.SelectedIndex =  (int)((SiGeoImage)objList[0]).Alignment;
            }

            // Texts are translated before SetListView runs, because the column captions are taken
            // from txtName and txtColor.
            Translater translater = new Translater(languageNode);
			translater.Translate(this,"txtChangeLayer");
			translater.Translate(this.labelLayers,"txtLayers");
			translater.Translate(this.buttonOk,"txtOk");
            translater.Translate(this.buttonCancel,"txtCancel");
			translater.Translate(ref txtName,"txtName");
			translater.Translate(ref txtColor,"txtColor");
			translater.Translate(ref txtSelectedLayerIsLocked,"txtSelectedLayerIsLocked");

			foreach(SiLayer layer in layerList)
			{
				if(layer.UserName.Length > 0)
				{
					// Only clones are listed; OK looks the real layer up again by Name before
					// using it.
					userLayerList.Add(layer.Clone());
				}
			}
		   
			SetListView();
			 
			SetSelectedIndices();
		}
		#endregion
		#region Methods
		private void SetSelectedIndices()
		{
		}

		private void SetListView()
		{
            listSetting = true;
			ListView view = listViewLayers;
			view.Columns.Clear();
			view.Columns.Add(txtName);
			view.Columns.Add(txtColor);
			// Must follow the two Columns.Add calls, because SetListViewWidths divides by the
			// column count.
			SetListViewWidths();

			view.Items.Clear();
			
			view.BeginUpdate();
			for(int i = 0;i < userLayerList.Count;i++)
			{
				ListViewItem item = new ListViewItem(userLayerList[i].UserName);
				ListViewItem.ListViewSubItem sub = new ListViewItem.ListViewSubItem(item,userLayerList[i].Color.Name);
				// MyLayerListView checks for this Color in the Tag and draws a swatch instead of
				// the colour name.
				sub.Tag = userLayerList[i].Color;
				item.SubItems.Add(sub);
				
				view.Items.Add(item).UseItemStyleForSubItems = false;
				
			}
			view.EndUpdate();
            listSetting = false;
        }
		/// <summary>
		/// Stores every column's current width under ListViewWidthsLayers; without a registry
		/// nothing is kept.
		/// </summary>
		public void ReadListViewWidths()
		{
			List<int> list = new List<int>();
			for(int i = 0;i < listViewLayers.Columns.Count;i++)
			{
				list.Add(listViewLayers.Columns[i].Width);
			}
			if(registry != null)
			{
				registry.WriteKeyListInt("UserGraphics","ListViewWidthsLayers",list);
			}
		}
		private void SetListViewWidths()
		{
			// The default is an even split; e.g. a 285-pixel list with two columns gives 142 each,
			// by integer division.
			int width = listViewLayers.Width/listViewLayers.Columns.Count;
			List<int> list = new List<int>();
			for(int i = 0;i < listViewLayers.Columns.Count;i++)
			{
				list.Add(width);
			}
			if(registry != null)
			{
				// Stored widths replace the defaults; if fewer are stored than there are columns,
				// the loop below leaves the extra columns as they are.
				list = registry.ReadKeyListInt("UserGraphics","ListViewWidthsLayers",list);
			}
			for(int i = 0;i < listViewLayers.Columns.Count;i++)
			{
				if(i < list.Count)
				{
					listViewLayers.Columns[i].Width = list[i];
				}
			}
		}
        #endregion
        #region controls events
        private void buttonOk_Click(object sender, EventArgs e)
		{
			// With no row chosen, the objects keep their layer and colour, but alignment is still
			// applied and the dialog closes with OK.
			if(listViewLayers.SelectedIndices.Count == 1)
			{
				int ind = listViewLayers.SelectedIndices[0];
				// The lookup by Name in the full layer list gives the objects the live layer's
				// lock state and colour, not the clone's.
				SiLayer layer = layerList.GetByName(userLayerList[ind].Name);
				if(layer.IsLocked)
				{
					// A locked layer stops the whole action: nothing is changed and the dialog
					// stays open.
					MessageBox.Show(txtSelectedLayerIsLocked);
					return;
				}
				for(int i = 0;i < objList.Count; i++)
				{
					SiGeoObject o = objList[i];
					o.Layer = layer.Name;
					o.Color = layer.Color;
				}
			}

            if(objList.Count == 1 && objList[0] is SiGeoImage && comboBoxImageAlignment.Visible)
            {
                ((SiGeoImage)objList[0]).Alignment = (SiGeoImage.AlignmentType)comboBoxImageAlignment.SelectedIndex;
            }

			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}

		private void FormProperty_FormClosed(object sender, FormClosedEventArgs e)
		{
            if (registry != null)
            {
                // Widths of 100 or less and heights of 20 or less are not stored, so the last
                // stored size stays in use.
                if (this.Width > 100)
                {
                    registry.WriteKeyDWord("UserGraphics", "LayerWindowWidth", this.Width);
                }
                if (this.Height > 20)
                {
                    registry.WriteKeyDWord("UserGraphics", "LayerWindowHeight", this.Height);
                }
            }
        }

		private void listViewLayers_ColumnWidthChanged_1(object sender, ColumnWidthChangedEventArgs e)
		{
            // Skips saving while code sets the widths, so only the user's own changes reach the
            // registry.
            if (listSetting)
				return;
			ReadListViewWidths();
		}

		private void listViewLayers_MouseHover(object sender, EventArgs e)
		{
			this.Focus();
		}
		#endregion
		#region Windows Form Designer generated code
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label labelLayers;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonOk;
		private SiDraw.MyLayerListView listViewLayers;
        private System.Windows.Forms.ComboBox comboBoxImageAlignment;


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion
		#region InitializeComponent
		private void InitializeComponent()
		{
            this.labelLayers = new System.Windows.Forms.Label();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOk = new System.Windows.Forms.Button();
            this.listViewLayers = new SiDraw.MyLayerListView();
            this.comboBoxImageAlignment = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // labelLayers
            // 
            this.labelLayers.AutoSize = true;
            this.labelLayers.Location = new System.Drawing.Point(6, 9);
            this.labelLayers.Name = "labelLayers";
            this.labelLayers.Size = new System.Drawing.Size(38, 13);
            this.labelLayers.TabIndex = 1;
            this.labelLayers.Text = "Layers";
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(229, 196);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(67, 22);
            this.buttonCancel.TabIndex = 6;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonOk
            // 
            this.buttonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOk.Location = new System.Drawing.Point(156, 196);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(67, 22);
            this.buttonOk.TabIndex = 5;
            this.buttonOk.Text = "Ok";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // listViewLayers
            // 
            this.listViewLayers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listViewLayers.FullRowSelect = true;
            this.listViewLayers.Location = new System.Drawing.Point(10, 34);
            this.listViewLayers.MultiSelect = false;
            this.listViewLayers.Name = "listViewLayers";
            this.listViewLayers.OwnerDraw = true;
            this.listViewLayers.Size = new System.Drawing.Size(285, 156);
            this.listViewLayers.TabIndex = 7;
            this.listViewLayers.UseCompatibleStateImageBehavior = false;
            this.listViewLayers.View = System.Windows.Forms.View.Details;
            this.listViewLayers.ColumnWidthChanged += new System.Windows.Forms.ColumnWidthChangedEventHandler(this.listViewLayers_ColumnWidthChanged_1);
            this.listViewLayers.MouseHover += new System.EventHandler(this.listViewLayers_MouseHover);
            // 
            // comboBoxImageAlignment
            // 
            this.comboBoxImageAlignment.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBoxImageAlignment.FormattingEnabled = true;
            this.comboBoxImageAlignment.Location = new System.Drawing.Point(14, 197);
            this.comboBoxImageAlignment.Name = "comboBoxImageAlignment";
            this.comboBoxImageAlignment.Size = new System.Drawing.Size(126, 21);
            this.comboBoxImageAlignment.TabIndex = 8;
            this.comboBoxImageAlignment.Visible = false;
            // 
            // FormProperty
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(303, 230);
            this.Controls.Add(this.comboBoxImageAlignment);
            this.Controls.Add(this.listViewLayers);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.labelLayers);
            this.Name = "FormProperty";
            this.Text = "Change layer";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormProperty_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
    }
}
