/*
 * Puts an arrowless numeric box and a unit label (default "m") side by side in an auto-sizing flow
 * panel. Value, range, increment and decimal places are passed straight through to the inner box.
 * Key presses of '.' or ',' are rewritten to the culture's decimal separator, so either key enters
 * a decimal point.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace ValraVan.UI.LiraExport.Internal
{
    public class NumericBoxWithUnit : UserControl
    {
        /// <summary>
        /// Read once, when the type is first used, so later culture changes are not picked up;
        /// Convert.ToChar needs the separator to be exactly one character.
        /// </summary>
        private static readonly char DecimalSeparator = System.Convert.ToChar(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);

        public NumericBoxWithUnit()
        {
            InitializeComponent();

            numericUpDownWithoutArrows.KeyPress += OnKeyPress;
        }

        private void OnKeyPress(object sender, KeyPressEventArgs e)
        {
            var keyChar = e.KeyChar;

            if (keyChar == '.' || keyChar == ',')
            {
                // Under a culture that uses ',' a typed '.' becomes ','; under one that uses '.' a
                // typed ',' becomes '.', so ',' can no longer be typed as a group separator.
                e.KeyChar = DecimalSeparator;
            }
        }
        
        public decimal Value
        {
            get => numericUpDownWithoutArrows.Value;
            // NumericUpDown throws if the value lies outside Minimum..Maximum, so set the range
            // first.
            set => numericUpDownWithoutArrows.Value = value;
        }

        public decimal Maximum
        {
            get => numericUpDownWithoutArrows.Maximum;
            set => numericUpDownWithoutArrows.Maximum = value;
        }

        public decimal Minimum
        {
            get => numericUpDownWithoutArrows.Minimum;
            set => numericUpDownWithoutArrows.Minimum = value;
        }

        public decimal Increment
        {
            get => numericUpDownWithoutArrows.Increment;
            set => numericUpDownWithoutArrows.Increment = value;
        }

        public string UnitText
        {
            get => label.Text;
            set => label.Text = value;
        }

        public int DecimalPlaces
        {
            get => numericUpDownWithoutArrows.DecimalPlaces;
            set => numericUpDownWithoutArrows.DecimalPlaces = value;
        }

        private System.ComponentModel.IContainer components;
        private FlowLayoutPanel flowLayoutPanel;
        private NumericUpDownWithoutArrows numericUpDownWithoutArrows;
        private Label label;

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
            flowLayoutPanel = new FlowLayoutPanel();
            numericUpDownWithoutArrows = new NumericUpDownWithoutArrows();
            label = new Label();
            flowLayoutPanel.SuspendLayout();
            ((ISupportInitialize)(numericUpDownWithoutArrows)).BeginInit();
            SuspendLayout();
            // 
            // flowLayoutPanel
            // 
            flowLayoutPanel.AutoSize = true;
            flowLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            flowLayoutPanel.Controls.Add(numericUpDownWithoutArrows);
            flowLayoutPanel.Controls.Add(label);
            flowLayoutPanel.Location = new System.Drawing.Point(3, 3);
            flowLayoutPanel.Margin = new Padding(0);
            flowLayoutPanel.Name = "flowLayoutPanel";
            flowLayoutPanel.Size = new System.Drawing.Size(77, 20);
            flowLayoutPanel.TabIndex = 0;
            // 
            // numericUpDownWithoutArrows
            // 
            numericUpDownWithoutArrows.AutoSize = true;
            numericUpDownWithoutArrows.DecimalPlaces = 3;
            numericUpDownWithoutArrows.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            numericUpDownWithoutArrows.Location = new System.Drawing.Point(0, 0);
            numericUpDownWithoutArrows.Margin = new Padding(0);
            numericUpDownWithoutArrows.Name = "numericUpDownWithoutArrows";
            numericUpDownWithoutArrows.Size = new System.Drawing.Size(62, 20);
            numericUpDownWithoutArrows.TabIndex = 0;
            numericUpDownWithoutArrows.TextAlign = HorizontalAlignment.Right;
            numericUpDownWithoutArrows.UpDownAlign = LeftRightAlignment.Left;
            numericUpDownWithoutArrows.Value = new decimal(new int[] {
            34567,
            0,
            0,
            196608});
            // 
            // label
            // 
            label.Anchor = AnchorStyles.Left;
            label.AutoSize = true;
            label.Location = new System.Drawing.Point(62, 3);
            label.Margin = new Padding(0);
            label.Name = "label";
            label.Size = new System.Drawing.Size(15, 13);
            label.TabIndex = 1;
            label.Text = "m";
            // 
            // NumericBoxWithUnit
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Controls.Add(flowLayoutPanel);
            Margin = new Padding(0);
            Name = "NumericBoxWithUnit";
            Size = new Size(80, 23);
            flowLayoutPanel.ResumeLayout(false);
            flowLayoutPanel.PerformLayout();
            ((ISupportInitialize)(numericUpDownWithoutArrows)).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
