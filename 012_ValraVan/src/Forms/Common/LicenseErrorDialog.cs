/*
 * A modal error dialog that names a missing module and ends the application once it closes. Show
 * reads the LicenseErrorDialog node of the language XML, and the constructor resolves the module
 * name through AppArmor.NameOf, then overwrites the designer's title, button text and message with
 * the localized ones. The Closed handler quits no matter how the dialog was closed.
 */
namespace ValraVan.Forms.Common
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Xml;
    using License;

    public class LicenseErrorDialog : Form
    {
        private readonly String _name;

        private IContainer components;
        private Button okButton;
        private Panel bottomPanel;
        private TextBox textBox;

        public static void Show(UInt32 id, XmlDocument language, IWin32Window owner)
        {
            // If the node is absent, this yields null and the loop in UpdateLanguage throws. That
            // exception is swallowed, so the designer texts stay.
            var node = language.SelectSingleNode("DataSet/LicenseErrorDialog");
            var dialog = new LicenseErrorDialog(id, node);
            dialog.ShowDialog(owner);
        }

        public LicenseErrorDialog()
        {
            InitializeComponent();

            // Fires for the OK button and for the window's close box alike, so the dialog never
            // returns to a running application.
            Closed += (s, e) => Application.Exit();
        }

        public LicenseErrorDialog(UInt32 id, XmlNode node) : this()
        {
            // Must be set before UpdateLanguage, which inserts it as {0} of FormattedMessage. An
            // unknown id gives an empty slot.
            _name = AppArmor.NameOf(id);
            UpdateLanguage(node);
        }

        private void UpdateLanguage(XmlNode language)
        {
            try
            {
                foreach (XmlNode node in language.ChildNodes)
                {
                    switch (node.Name)
                    {
                        case "Title":
                            Text = node.InnerText;
                            break;

                        case "buttonOk":
                            this.okButton.Text = node.InnerText;
                            break;

                        case "FormattedMessage":
                            // A malformed format string throws here and the catch below swallows
                            // it, so any nodes after it are not applied.
                            this.textBox.Text = String.Format(node.InnerText, _name);
                            break;
                    }
                }
            }
            catch (Exception) { }
        }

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
            this.okButton = new Button();
            this.bottomPanel = new Panel();
            this.textBox = new TextBox();
            this.bottomPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Location = new Point(103, 0);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(55, 23);
            this.okButton.TabIndex = 0;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // bottomPanel
            // 
            this.bottomPanel.AutoSize = true;
            this.bottomPanel.Controls.Add(this.okButton);
            this.bottomPanel.Dock = DockStyle.Bottom;
            this.bottomPanel.Location = new Point(10, 77);
            this.bottomPanel.Name = "bottomPanel";
            this.bottomPanel.Size = new Size(264, 26);
            this.bottomPanel.TabIndex = 2;
            // 
            // textBox
            // 
            this.textBox.BorderStyle = BorderStyle.None;
            this.textBox.Dock = DockStyle.Fill;
            this.textBox.Location = new Point(10, 10);
            this.textBox.Margin = new Padding(10);
            this.textBox.Multiline = true;
            this.textBox.Name = "textBox";
            this.textBox.ReadOnly = true;
            this.textBox.Size = new Size(264, 67);
            this.textBox.TabIndex = 3;
            this.textBox.Text = "No valid license found for: Baumhaus. Please contact the support at support@railscan.example";
            // 
            // LicenseErrorDialog
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(284, 113);
            this.Controls.Add(this.textBox);
            this.Controls.Add(this.bottomPanel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LicenseErrorDialog";
            this.Padding = new Padding(10);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "License Error";
            this.TopMost = true;
            this.bottomPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
