/*
 * One file picker: a label, a path box and a browse button. The path is valid when it is empty and
 * not required, or when it is a well-formed path; it is complete when it is empty and not required,
 * or when the file exists. Every change of the path raises UserInputChanged with both flags;
 * ShowValidationError marks an invalid or incomplete path with the error icon.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ValraVan.Core;

namespace ValraVan.UI.LiraExport.Internal
{
    /// <summary>
    /// Apart from the required flag, all state is read from the text box.
    /// </summary>
    public class FileSelectionPanel : UserControl
    {
        private bool _isRequired;

        /// <summary>
        /// Starts with an empty handler, so raising the event needs no null check.
        /// </summary>
        public event EventHandler<UserInputChangedEventArgs> UserInputChanged = (a, c) => { };

        public FileSelectionPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Filter of the open dialog, e.g. "|*.tdt".
        /// </summary>
        public string FileFilter { get; set; }

        public string LabelText
        {
            get => label.Text;
            set => label.Text = value;
        }

        /// <summary>
        /// Moves the box to start at the label's right edge and stretches it to 3 pixels short of
        /// the browse button; with the button at 406 and a label width of 80, the box is 323 wide,
        /// and Math.Max keeps that width from going negative.
        /// </summary>
        public int LabelWidth
        {
            get => label.Width;
            set
            {
                label.Width = value;
                textBox.Left = value;
                textBox.Width = Math.Max(0, buttonBrowse.Left - value - 3);
            }
        }

        /// <summary>
        /// Clears any shown error, since its message may no longer fit the new setting.
        /// </summary>
        public bool IsRequired
        {
            get => _isRequired;
            set
            {
                _isRequired = value;
                errorProvider.SetError(textBox, null);
            }
        }

        public string SelectedFilename
        {
            get => textBox.Text;
            // A null is stored as an empty string; a changed value raises TextChanged and so
            // UserInputChanged.
            set => textBox.Text = value ?? string.Empty;
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsValid
        {
            get
            {
                var path = SelectedFilename;
                if (string.IsNullOrEmpty(path))
                {
                    return !IsRequired;
                }

                // Only looks for characters that are invalid in a path; the disk is not touched
                // here.
                return path.IndexOfAny(Path.GetInvalidPathChars()) < 0;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsComplete
        {
            get
            {
                var path = SelectedFilename;
                if (string.IsNullOrEmpty(path))
                {
                    return !IsRequired;
                }

                // A well-formed path to a missing file counts as valid but not complete.
                return IsValid && File.Exists(path);
            }
        }

        /// <summary>
        /// Checks validity first: an empty required path gets the input-required message, and a
        /// path with invalid characters gets the invalid-name message; a valid but missing file
        /// gets the not-found message.
        /// </summary>
        public void ShowValidationError()
        {
            if (!IsValid)
            {
                errorProvider.SetError(textBox, string.IsNullOrEmpty(SelectedFilename) ? "Eingabe erforderlich." : "Ungültiger Dateiname.");
            }
            else if (!IsComplete)
            {
                errorProvider.SetError(textBox, "Datei nicht gefunden.");
            }
            else
            {
                errorProvider.SetError(textBox, null);
            }
        }

        private void textBox_TextChanged(object sender, EventArgs e)
        {
            // Clears the old mark on every edit so that it does not linger until the next
            // ShowValidationError.
            errorProvider.SetError(textBox, null);
            UserInputChanged(this, new UserInputChangedEventArgs(IsValid, IsComplete));
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog())
            {
                dialog.Filter = FileFilter ?? string.Empty;
                // The dialog lets the user pick only files that exist.
                dialog.CheckFileExists = true;
                // Opens at the current file only when it exists; otherwise the dialog uses its own
                // default folder.
                if (File.Exists(SelectedFilename))
                {
                    dialog.InitialDirectory = Path.GetDirectoryName(SelectedFilename);
                    dialog.FileName = Path.GetFileName(SelectedFilename);
                }

                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // Goes through the setter, so the choice raises UserInputChanged like typing
                    // does.
                    SelectedFilename = dialog.FileName;
                }
            }
        }

        private System.ComponentModel.IContainer components;
        private Label label;
        private TextBox textBox;
        private Button buttonBrowse;
        private ErrorProvider errorProvider;

        /// <summary>
        /// Disposing components also releases the error provider, which was created inside that
        /// container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout suspends during setup and resumes at the end, and BeginInit/EndInit bracket the
        /// error provider's settings.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            label = new Label();
            textBox = new TextBox();
            buttonBrowse = new Button();
            errorProvider = new ErrorProvider(components);
            ((ISupportInitialize)errorProvider).BeginInit();
            SuspendLayout();
            // 
            // label
            // 
            label.AutoSize = false;
            label.Location = new System.Drawing.Point(0, 6);
            label.Name = "label";
            label.Size = new System.Drawing.Size(80, 13);
            label.TabIndex = 0;
            // 
            // textBox
            // 
            textBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            textBox.Location = new System.Drawing.Point(80, 3);
            textBox.Name = "textBox";
            textBox.Size = new System.Drawing.Size(310, 20);
            textBox.TabIndex = 1;
            textBox.TextChanged += textBox_TextChanged;
            // 
            // buttonBrowse
            // 
            buttonBrowse.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            buttonBrowse.Location = new System.Drawing.Point(406, 2);
            buttonBrowse.Name = "buttonBrowse";
            buttonBrowse.Size = new System.Drawing.Size(26, 22);
            buttonBrowse.TabIndex = 2;
            buttonBrowse.Text = "...";
            buttonBrowse.UseVisualStyleBackColor = true;
            buttonBrowse.Click += buttonBrowse_Click;
            // 
            // errorProvider
            // 
            errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            errorProvider.ContainerControl = this;
            // 
            // FileSelectionPanel
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(label);
            Controls.Add(textBox);
            Controls.Add(buttonBrowse);
            Name = "FileSelectionPanel";
            Size = new Size(434, 28);
            ((ISupportInitialize)errorProvider).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
