/*
 * Lets the user switch snap modes on or off, with one check box per mode, and returns the chosen
 * set as flags. On load it takes its captions from the parent graphics object and ticks the boxes
 * from the parent's active snap bits. All on and All off only change the check boxes. The flags
 * are gathered into result when the close button is clicked, and the caller reads result
 * afterwards.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace SiDraw
{
	public class FormSnapControl : Form
	{
		private CheckBox checkBoxScanPoint;
		private CheckBox checkBoxIntersect;
		private CheckBox checkBoxMidPoint;
		private CheckBox checkBoxNearest;
		private CheckBox checkBoxCenter;
		private CheckBox checkBoxPerpend;
		private CheckBox checkBoxTangent;
		private CheckBox checkBoxPoint;
		private CheckBox checkBoxEndPoint;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private Button buttonOk;
		private Button buttonAllOff;
		private Button buttonAllOn;

		/// <summary>
		/// Source of the caption texts and of the snap bits shown at load; this dialog only reads
		/// from it.
		/// </summary>
		UserGraphics parentGraphic;
		/// <summary>
		/// Set only in the close button's click handler; closing the window another way leaves it
		/// at its earlier value.
		/// </summary>
		public UserGraphics.ClassSnapControl.SnapMode result;

		#region init
		public FormSnapControl(UserGraphics par)
		{
			parentGraphic = par;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		#endregion
		#region controls events
		private void FormSnapControl_Load(object sender, EventArgs e)
		{
			CenterToParent();
			this.Text = parentGraphic.txtTitleFormSnap;
			checkBoxEndPoint.Text = parentGraphic.txtCheckBoxEndPoint;
			checkBoxIntersect.Text = parentGraphic.txtCheckBoxIntersection;
			checkBoxMidPoint.Text = parentGraphic.txtCheckBoxMidPoint;
			checkBoxNearest.Text = parentGraphic.txtCheckBoxNearest;
			checkBoxCenter.Text = parentGraphic.txtcheckBoxCenter;
			checkBoxPerpend.Text = parentGraphic.txtCheckBoxPerpend;
			checkBoxTangent.Text = parentGraphic.txtCheckBoxTangent;
			checkBoxPoint.Text = parentGraphic.txtCheckBoxPoint;
			checkBoxScanPoint.Text = parentGraphic.txtCheckBoxScanPoint;
			buttonAllOff.Text = parentGraphic.txtButtonAllOff;
			buttonAllOn.Text = parentGraphic.txtButtonAllOn;
		    buttonOk.Text = parentGraphic.txtButtonClose;
            // Boxes are set after the texts, from the parent's current bits, so the dialog opens
            // showing the modes now in force.
            SetSnaps(parentGraphic.snapActive);
        }
		/// <summary>
		/// The designer gives this button DialogResult.OK, so on a modal show the dialog closes
		/// with OK after this handler has filled result.
		/// </summary>
		private void buttonOk_Click(object sender, EventArgs e)
		{
			// Starts from None and ORs in one flag per ticked box; e.g. Endpoint and Midpoint
			// ticked give EndPoint | MidPoint.
			result = UserGraphics.ClassSnapControl.SnapMode.None;
			if(checkBoxEndPoint.Checked)
				result |= UserGraphics.ClassSnapControl.SnapMode.EndPoint;
			if(checkBoxIntersect.Checked)
				result |= UserGraphics.ClassSnapControl.SnapMode.Intersection;
			if(checkBoxMidPoint.Checked)
				result |= UserGraphics.ClassSnapControl.SnapMode.MidPoint;
			if(checkBoxNearest.Checked)
				result |= UserGraphics.ClassSnapControl.SnapMode.Nearest;
			if(checkBoxCenter.Checked)
				result |= UserGraphics.ClassSnapControl.SnapMode.Center;
			if(checkBoxPerpend.Checked)
				result |= UserGraphics.ClassSnapControl.SnapMode.PerpendTo;
			if(checkBoxTangent.Checked)
				result |= UserGraphics.ClassSnapControl.SnapMode.Tangent;
			if(checkBoxPoint.Checked)
				result |= UserGraphics.ClassSnapControl.SnapMode.Point;
			if(checkBoxScanPoint.Checked)
				result |= UserGraphics.ClassSnapControl.SnapMode.ScanPoint;
		}
		#endregion
		#region methods
		/// <summary>
		/// Every box is either set or cleared, so the call fully replaces what is shown; e.g. sa
		/// holding the EndPoint and Center bits ticks just those two boxes.
		/// </summary>
		private void SetSnaps(int sa)
		{
            // A mode counts as on when the AND of its flag with sa is above zero.
            if ((sa & (int)UserGraphics.ClassSnapControl.SnapMode.EndPoint) > 0)
                checkBoxEndPoint.Checked = true;
            else
                checkBoxEndPoint.Checked = false;

            if ((sa & (int)UserGraphics.ClassSnapControl.SnapMode.Intersection) > 0)
                checkBoxIntersect.Checked = true;
            else
                checkBoxIntersect.Checked = false;

            if ((sa & (int)UserGraphics.ClassSnapControl.SnapMode.MidPoint) > 0)
                checkBoxMidPoint.Checked = true;
            else
                checkBoxMidPoint.Checked = false;

            if ((sa & (int)UserGraphics.ClassSnapControl.SnapMode.Nearest) > 0)
                checkBoxNearest.Checked = true;
            else
                checkBoxNearest.Checked = false;

            if ((sa & (int)UserGraphics.ClassSnapControl.SnapMode.Center) > 0)
                checkBoxCenter.Checked = true;
            else
                checkBoxCenter.Checked = false;

            if ((sa & (int)UserGraphics.ClassSnapControl.SnapMode.PerpendTo) > 0)
                checkBoxPerpend.Checked = true;
            else
                checkBoxPerpend.Checked = false;

            if ((sa & (int)UserGraphics.ClassSnapControl.SnapMode.Tangent) > 0)
                checkBoxTangent.Checked = true;
            else
                checkBoxTangent.Checked = false;

            if ((sa & (int)UserGraphics.ClassSnapControl.SnapMode.Point) > 0)
                checkBoxPoint.Checked = true;
            else
                checkBoxPoint.Checked = false;

            if ((sa & (int)UserGraphics.ClassSnapControl.SnapMode.ScanPoint) > 0)
                checkBoxScanPoint.Checked = true;
            else
                checkBoxScanPoint.Checked = false;
		}

		private void buttonAllOff_Click(object sender, EventArgs e)
		{
			// Zero has no bits set, so every box is cleared.
			SetSnaps(0);
		}

		private void buttonAllOn_Click(object sender, EventArgs e)
		{
			// 0xffff sets all of the low 16 bits, so each mode whose flag lies in that range is
			// ticked.
			SetSnaps(0xffff);
		}
		#endregion
		#region Dispose()
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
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
			this.checkBoxScanPoint = new System.Windows.Forms.CheckBox();
			this.checkBoxIntersect = new System.Windows.Forms.CheckBox();
			this.checkBoxMidPoint = new System.Windows.Forms.CheckBox();
			this.checkBoxNearest = new System.Windows.Forms.CheckBox();
			this.checkBoxCenter = new System.Windows.Forms.CheckBox();
			this.checkBoxPerpend = new System.Windows.Forms.CheckBox();
			this.checkBoxTangent = new System.Windows.Forms.CheckBox();
			this.checkBoxPoint = new System.Windows.Forms.CheckBox();
			this.checkBoxEndPoint = new System.Windows.Forms.CheckBox();
			this.buttonOk = new System.Windows.Forms.Button();
			this.buttonAllOff = new System.Windows.Forms.Button();
			this.buttonAllOn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// checkBoxScanPoint
			// 
			this.checkBoxScanPoint.AutoSize = true;
			this.checkBoxScanPoint.Location = new System.Drawing.Point(252, 12);
			this.checkBoxScanPoint.Name = "checkBoxScanPoint";
			this.checkBoxScanPoint.Size = new System.Drawing.Size(77, 17);
			this.checkBoxScanPoint.TabIndex = 0;
			this.checkBoxScanPoint.Text = "Scan point";
			this.checkBoxScanPoint.UseVisualStyleBackColor = true;
			// 
			// checkBoxIntersect
			// 
			this.checkBoxIntersect.AutoSize = true;
			this.checkBoxIntersect.Location = new System.Drawing.Point(12, 35);
			this.checkBoxIntersect.Name = "checkBoxIntersect";
			this.checkBoxIntersect.Size = new System.Drawing.Size(81, 17);
			this.checkBoxIntersect.TabIndex = 2;
			this.checkBoxIntersect.Text = "Intersection";
			this.checkBoxIntersect.UseVisualStyleBackColor = true;
			// 
			// checkBoxMidPoint
			// 
			this.checkBoxMidPoint.AutoSize = true;
			this.checkBoxMidPoint.Location = new System.Drawing.Point(12, 58);
			this.checkBoxMidPoint.Name = "checkBoxMidPoint";
			this.checkBoxMidPoint.Size = new System.Drawing.Size(66, 17);
			this.checkBoxMidPoint.TabIndex = 3;
			this.checkBoxMidPoint.Text = "Midpoint";
			this.checkBoxMidPoint.UseVisualStyleBackColor = true;
			// 
			// checkBoxNearest
			// 
			this.checkBoxNearest.AutoSize = true;
			this.checkBoxNearest.Location = new System.Drawing.Point(12, 81);
			this.checkBoxNearest.Name = "checkBoxNearest";
			this.checkBoxNearest.Size = new System.Drawing.Size(63, 17);
			this.checkBoxNearest.TabIndex = 4;
			this.checkBoxNearest.Text = "Nearest";
			this.checkBoxNearest.UseVisualStyleBackColor = true;
			// 
			// checkBoxCenter
			// 
			this.checkBoxCenter.AutoSize = true;
			this.checkBoxCenter.Location = new System.Drawing.Point(132, 12);
			this.checkBoxCenter.Name = "checkBoxCenter";
			this.checkBoxCenter.Size = new System.Drawing.Size(57, 17);
			this.checkBoxCenter.TabIndex = 5;
			this.checkBoxCenter.Text = "Center";
			this.checkBoxCenter.UseVisualStyleBackColor = true;
			// 
			// checkBoxPerpend
			// 
			this.checkBoxPerpend.AutoSize = true;
			this.checkBoxPerpend.Location = new System.Drawing.Point(132, 35);
			this.checkBoxPerpend.Name = "checkBoxPerpend";
			this.checkBoxPerpend.Size = new System.Drawing.Size(66, 17);
			this.checkBoxPerpend.TabIndex = 6;
			this.checkBoxPerpend.Text = "Perpend";
			this.checkBoxPerpend.UseVisualStyleBackColor = true;
			// 
			// checkBoxTangent
			// 
			this.checkBoxTangent.AutoSize = true;
			this.checkBoxTangent.Location = new System.Drawing.Point(132, 58);
			this.checkBoxTangent.Name = "checkBoxTangent";
			this.checkBoxTangent.Size = new System.Drawing.Size(66, 17);
			this.checkBoxTangent.TabIndex = 7;
			this.checkBoxTangent.Text = "Tangent";
			this.checkBoxTangent.UseVisualStyleBackColor = true;
			// 
			// checkBoxPoint
			// 
			this.checkBoxPoint.AutoSize = true;
			this.checkBoxPoint.Location = new System.Drawing.Point(132, 81);
			this.checkBoxPoint.Name = "checkBoxPoint";
			this.checkBoxPoint.Size = new System.Drawing.Size(50, 17);
			this.checkBoxPoint.TabIndex = 8;
			this.checkBoxPoint.Text = "Point";
			this.checkBoxPoint.UseVisualStyleBackColor = true;
			// 
			// checkBoxEndPoint
			// 
			this.checkBoxEndPoint.AutoSize = true;
			this.checkBoxEndPoint.Location = new System.Drawing.Point(12, 12);
			this.checkBoxEndPoint.Name = "checkBoxEndPoint";
			this.checkBoxEndPoint.Size = new System.Drawing.Size(68, 17);
			this.checkBoxEndPoint.TabIndex = 1;
			this.checkBoxEndPoint.Text = "Endpoint";
			this.checkBoxEndPoint.UseVisualStyleBackColor = true;
			// 
			// buttonOk
			// 
			this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOk.Location = new System.Drawing.Point(252, 110);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Size = new System.Drawing.Size(74, 22);
			this.buttonOk.TabIndex = 9;
			this.buttonOk.Text = "Close";
			this.buttonOk.UseVisualStyleBackColor = true;
			this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
			// 
			// buttonAllOff
			// 
			this.buttonAllOff.Location = new System.Drawing.Point(12, 110);
			this.buttonAllOff.Name = "buttonAllOff";
			this.buttonAllOff.Size = new System.Drawing.Size(60, 22);
			this.buttonAllOff.TabIndex = 10;
			this.buttonAllOff.Text = "All off";
			this.buttonAllOff.UseVisualStyleBackColor = true;
			this.buttonAllOff.Click += new System.EventHandler(this.buttonAllOff_Click);
			// 
			// buttonAllOn
			// 
			this.buttonAllOn.Location = new System.Drawing.Point(78, 110);
			this.buttonAllOn.Name = "buttonAllOn";
			this.buttonAllOn.Size = new System.Drawing.Size(60, 22);
			this.buttonAllOn.TabIndex = 11;
			this.buttonAllOn.Text = "All on";
			this.buttonAllOn.UseVisualStyleBackColor = true;
			this.buttonAllOn.Click += new System.EventHandler(this.buttonAllOn_Click);
			// 
			// FormSnapControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(338, 144);
			this.Controls.Add(this.buttonAllOn);
			this.Controls.Add(this.buttonAllOff);
			this.Controls.Add(this.buttonOk);
			this.Controls.Add(this.checkBoxEndPoint);
			this.Controls.Add(this.checkBoxPoint);
			this.Controls.Add(this.checkBoxTangent);
			this.Controls.Add(this.checkBoxPerpend);
			this.Controls.Add(this.checkBoxCenter);
			this.Controls.Add(this.checkBoxNearest);
			this.Controls.Add(this.checkBoxMidPoint);
			this.Controls.Add(this.checkBoxIntersect);
			this.Controls.Add(this.checkBoxScanPoint);
			this.Name = "FormSnapControl";
			this.Text = "FormSnapControl";
			this.Load += new System.EventHandler(this.FormSnapControl_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
        #endregion
    }
}
