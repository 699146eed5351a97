/*
 * Groups four file pickers (axis, gradient, cant, chainage) and combines their validity and
 * completeness into one panel state. Every change in a picker or checkbox is passed on as a single
 * UserInputChanged event that carries the combined IsValid and IsComplete values. Once the axis
 * input is complete, any existing files with the same path but the .hdt and .udt extensions are
 * filled into the gradient and cant pickers. The two "refers to chainage" checkboxes can be used
 * only while a chainage file is given.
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
    /// Klasse für die Bereitstellung von Control- bzw. Steuerelement-Funktionen
    /// </summary>
    public class GedoTrackFilesPanel : UserControl
    {
        /// <summary>
        /// Swapped onto the axis file path to propose a gradient file: C:\data\track.tdt becomes
        /// C:\data\track.hdt.
        /// </summary>
        private const string ExtensionVerticalAlignment = ".hdt";
        private const string ExtensionCant = ".udt";
        private bool _isStrictChecking;

        /// <summary>
        /// Starts with an empty handler, so the raises below need no null check when nobody
        /// subscribes.
        /// </summary>
        public event EventHandler<UserInputChangedEventArgs> UserInputChanged = (a, c) => { };

        public GedoTrackFilesPanel()
        {
            InitializeComponent();
        }

        public bool IsStrictChecking
        {
            get => _isStrictChecking;
            // True marks the axis, gradient and cant pickers as required, and false releases them;
            // the chainage picker stays optional either way.
            set
            {
                fspHorAlign.IsRequired = value;
                fspVertAlign.IsRequired = value;
                fspCant.IsRequired = value;

                _isStrictChecking = value;
            }
        }

        /// <summary>
        /// ANDs the four pickers' flags, so a single invalid picker makes the whole panel invalid;
        /// IsComplete below works the same way.
        /// </summary>
        public bool IsValid => fspHorAlign.IsValid && fspVertAlign.IsValid && fspCant.IsValid && fspChainage.IsValid;

        public bool IsComplete => fspHorAlign.IsComplete && fspVertAlign.IsComplete && fspCant.IsComplete && fspChainage.IsComplete;


        public string HorizontalAlignmentFile
        {
            get => fspHorAlign.SelectedFilename;
            set => fspHorAlign.SelectedFilename = value;
        }

        public string VerticalAlignmentFile
        {
            get => fspVertAlign.SelectedFilename;
            set => fspVertAlign.SelectedFilename = value;
        }

        public string CantFile
        {
            get => fspCant.SelectedFilename;
            set => fspCant.SelectedFilename = value;
        }

        public string ChainageFile
        {
            get => fspChainage.SelectedFilename;
            set
            {
                fspChainage.SelectedFilename = value;
                // A null path or a path to a missing file disables both checkboxes; their checked
                // state is left unchanged.
                var enabled = (value != null && File.Exists(value));
                cbVertRef2Chainage.Enabled = enabled;
                cbCantRef2Chainage.Enabled = enabled;
            }
        }

        public bool VerticalAlignmentRefersToChainage
        {
            // A checked but disabled box reads as false, so without a chainage file neither
            // reference applies.
            get => cbVertRef2Chainage.Enabled && cbVertRef2Chainage.Checked;
            set
            {
                // The handler is detached while the value is set, so a programmatic change raises
                // no UserInputChanged; it is reattached afterwards.
                cbVertRef2Chainage.CheckedChanged -= checkbox_CheckedChanged;
                cbVertRef2Chainage.Checked = value;
                cbVertRef2Chainage.CheckedChanged += checkbox_CheckedChanged;
            }
        }

        public bool CantRefersToChainage
        {
            get => cbCantRef2Chainage.Enabled && cbCantRef2Chainage.Checked;
            set
            {
                cbCantRef2Chainage.CheckedChanged -= checkbox_CheckedChanged;
                cbCantRef2Chainage.Checked = value;
                cbCantRef2Chainage.CheckedChanged += checkbox_CheckedChanged;
            }
        }

        public void ShowValidationErrors()
        {
            fspHorAlign.ShowValidationError();
            fspVertAlign.ShowValidationError();
            fspCant.ShowValidationError();
            fspChainage.ShowValidationError();
        }

        private void fspHorAlign_UserInputChanged(object sender, UserInputChangedEventArgs e)
        {
            // Guessing runs only once the axis input reports complete, so partial input never
            // overwrites the other pickers.
            if (e.InputIsComplete)
            {
                var filename = fspHorAlign.SelectedFilename;

                GuessVerticalAlignmentFile(filename);
                GuessCantFile(filename);
            }

            // Raised after guessing, so the combined flags already include any file that was
            // filled in.
            UserInputChanged(this, new UserInputChangedEventArgs(IsValid, IsComplete));
        }

        private void fspVertAlign_UserInputChanged(object sender, UserInputChangedEventArgs e)
        {
            UserInputChanged(this, new UserInputChangedEventArgs(IsValid, IsComplete));
        }

        private void fspCant_UserInputChanged(object sender, UserInputChangedEventArgs e)
        {
            UserInputChanged(this, new UserInputChangedEventArgs(IsValid, IsComplete));
        }

        private void fspChainage_UserInputChanged(object sender, UserInputChangedEventArgs e)
        {
            var areChainageBoxesEnabled = fspChainage.IsComplete;
            cbVertRef2Chainage.Enabled = areChainageBoxesEnabled;
            cbCantRef2Chainage.Enabled = areChainageBoxesEnabled;

            // Every time the chainage input becomes complete, the boxes are reset to gradient on
            // and cant off, overwriting earlier user choices. The setters suppress their own
            // events, so only the single raise below fires.
            if (areChainageBoxesEnabled)
            {
                VerticalAlignmentRefersToChainage = true;
                CantRefersToChainage = false;
            }

            UserInputChanged(this, new UserInputChangedEventArgs(IsValid, IsComplete));
        }

        private void checkbox_CheckedChanged(object sender, EventArgs e)
        {
            UserInputChanged(this, new UserInputChangedEventArgs(IsValid, IsComplete));
        }

        private void GuessVerticalAlignmentFile(string filename)
        {
            // The file is set only if it exists; otherwise the current gradient selection is kept.
            var vertAlignFile = Path.ChangeExtension(filename, ExtensionVerticalAlignment);
            if (File.Exists(vertAlignFile))
            {
                // Detaching prevents a second panel event; the axis handler raises one event for
                // the whole change.
                fspVertAlign.UserInputChanged -= fspVertAlign_UserInputChanged;
                fspVertAlign.SelectedFilename = vertAlignFile;
                fspVertAlign.UserInputChanged += fspVertAlign_UserInputChanged;
            }
        }

        private void GuessCantFile(string filename)
        {
            var cantFile = Path.ChangeExtension(filename, ExtensionCant);
            if (File.Exists(cantFile))
            {
                fspCant.UserInputChanged -= fspCant_UserInputChanged;
                fspCant.SelectedFilename = cantFile;
                fspCant.UserInputChanged += fspCant_UserInputChanged;
            }

        }

        private System.ComponentModel.IContainer components;
        private CheckBox cbVertRef2Chainage;
        private CheckBox cbCantRef2Chainage;
        private ErrorProvider errorProvider;
        private OpenFileDialog openFileDialog;
        private FileSelectionPanel fspHorAlign;
        private FileSelectionPanel fspChainage;
        private FileSelectionPanel fspCant;
        private FileSelectionPanel fspVertAlign;

        /// <summary>
        /// Disposing components also disposes the ErrorProvider, which was created with that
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
        /// Sets the starting state: the gradient checkbox is checked, both checkboxes are disabled,
        /// and all pickers start empty and optional.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            cbVertRef2Chainage = new CheckBox();
            cbCantRef2Chainage = new CheckBox();
            errorProvider = new ErrorProvider(components);
            openFileDialog = new OpenFileDialog();
            fspChainage = new FileSelectionPanel();
            fspCant = new FileSelectionPanel();
            fspVertAlign = new FileSelectionPanel();
            fspHorAlign = new FileSelectionPanel();
            ((ISupportInitialize)errorProvider).BeginInit();
            SuspendLayout();
            // 
            // cbVertRef2Chainage
            // 
            cbVertRef2Chainage.AutoSize = true;
            cbVertRef2Chainage.Checked = true;
            cbVertRef2Chainage.CheckState = CheckState.Checked;
            cbVertRef2Chainage.Enabled = false;
            cbVertRef2Chainage.Location = new System.Drawing.Point(100, 115);
            cbVertRef2Chainage.Name = "cbVertRef2Chainage";
            cbVertRef2Chainage.Size = new System.Drawing.Size(218, 17);
            cbVertRef2Chainage.TabIndex = 6;
            cbVertRef2Chainage.Text = "Gradiente bezieht sich auf Kilometrierung";
            cbVertRef2Chainage.UseVisualStyleBackColor = true;
            cbVertRef2Chainage.CheckedChanged += checkbox_CheckedChanged;
            // 
            // cbCantRef2Chainage
            // 
            cbCantRef2Chainage.AutoSize = true;
            cbCantRef2Chainage.Enabled = false;
            cbCantRef2Chainage.Location = new System.Drawing.Point(100, 138);
            cbCantRef2Chainage.Name = "cbCantRef2Chainage";
            cbCantRef2Chainage.Size = new System.Drawing.Size(231, 17);
            cbCantRef2Chainage.TabIndex = 5;
            cbCantRef2Chainage.Text = "Überhöhung bezieht sich auf Kilometrierung";
            cbCantRef2Chainage.UseVisualStyleBackColor = true;
            cbCantRef2Chainage.CheckedChanged += checkbox_CheckedChanged;
            // 
            // errorProvider
            // 
            errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            errorProvider.ContainerControl = this;
            // 
            // fspChainage
            // 
            this.fspChainage.Dock = DockStyle.Top;
            this.fspChainage.FileFilter = "|*.tdt";
            this.fspChainage.IsRequired = false;
            this.fspChainage.LabelText = "Kilometrierung";
            this.fspChainage.LabelWidth = 80;
            this.fspChainage.Location = new System.Drawing.Point(0, 84);
            this.fspChainage.Margin = new Padding(0);
            this.fspChainage.Name = "fspChainage";
            this.fspChainage.SelectedFilename = "";
            this.fspChainage.Size = new System.Drawing.Size(434, 28);
            this.fspChainage.TabIndex = 4;
            this.fspChainage.UserInputChanged += fspChainage_UserInputChanged;
            // 
            // fspCant
            // 
            this.fspCant.Dock = DockStyle.Top;
            this.fspCant.FileFilter = "|*.udt";
            this.fspCant.IsRequired = false;
            this.fspCant.LabelText = "Überhöhung";
            this.fspCant.LabelWidth = 80;
            this.fspCant.Location = new System.Drawing.Point(0, 56);
            this.fspCant.Margin = new Padding(0);
            this.fspCant.Name = "fspCant";
            this.fspCant.SelectedFilename = "";
            this.fspCant.Size = new System.Drawing.Size(434, 28);
            this.fspCant.TabIndex = 3;
            this.fspCant.UserInputChanged += fspCant_UserInputChanged;
            // 
            // fspVertAlign
            // 
            this.fspVertAlign.Dock = DockStyle.Top;
            this.fspVertAlign.FileFilter = "|*.hdt";
            this.fspVertAlign.IsRequired = false;
            this.fspVertAlign.LabelText = "Gradiente";
            this.fspVertAlign.LabelWidth = 80;
            this.fspVertAlign.Location = new System.Drawing.Point(0, 28);
            this.fspVertAlign.Margin = new Padding(0);
            this.fspVertAlign.Name = "fspVertAlign";
            this.fspVertAlign.SelectedFilename = "";
            this.fspVertAlign.Size = new System.Drawing.Size(434, 28);
            this.fspVertAlign.TabIndex = 2;
            this.fspVertAlign.UserInputChanged += fspVertAlign_UserInputChanged;
            // 
            // fspHorAlign
            // 
            this.fspHorAlign.Dock = DockStyle.Top;
            this.fspHorAlign.FileFilter = "|*.tdt";
            this.fspHorAlign.IsRequired = false;
            this.fspHorAlign.LabelText = "Achse";
            this.fspHorAlign.LabelWidth = 80;
            this.fspHorAlign.Location = new System.Drawing.Point(0, 0);
            this.fspHorAlign.Margin = new Padding(0);
            this.fspHorAlign.Name = "fspHorAlign";
            this.fspHorAlign.SelectedFilename = "";
            this.fspHorAlign.Size = new System.Drawing.Size(434, 28);
            this.fspHorAlign.TabIndex = 1;
            this.fspHorAlign.UserInputChanged += fspHorAlign_UserInputChanged;
            // 
            // GedoTrackFilesPanel
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(fspChainage);
            Controls.Add(fspCant);
            Controls.Add(fspVertAlign);
            Controls.Add(fspHorAlign);
            Controls.Add(cbVertRef2Chainage);
            Controls.Add(cbCantRef2Chainage);
            MinimumSize = new Size(434, 160);
            Name = "GedoTrackFilesPanel";
            Size = new Size(434, 160);
            ((ISupportInitialize)errorProvider).EndInit();
            ResumeLayout(false);
            PerformLayout();

        }
    }
}
