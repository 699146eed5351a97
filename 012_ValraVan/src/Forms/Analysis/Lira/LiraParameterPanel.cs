/*
 * The three input panels of the WinLUE (LIRA) export in one control, as the export dialog of
 * ValraVan.UI.LiraExport shows them: the design-track files, the clearance file and the LIRA header
 * settings. IsValid ANDs the three panels; every change in one of them is passed on as one
 * UserInputChanged event.
 */
namespace ValraVan.Forms.Analysis.Lira
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using ValraVan.Core;
	using ValraVan.UI.LiraExport.Internal;

	/// <summary>
	/// The control wraps its three child panels and reports only their combined state.
	/// </summary>
	public class LiraParameterPanel : UserControl
	{
		private bool isStrictChecking;
		private GroupBox gbTrackFiles;
		private GroupBox gbProfile;
		private GroupBox gbLiraParams;
		private GedoTrackFilesPanel gedoTrackFilesPanel;
		private FileSelectionPanel fspClearance;
		private LiraExportSettingsPanel liraExportSettingsPanel;

		public event EventHandler<UserInputChangedEventArgs> UserInputChanged = delegate { };

		public LiraParameterPanel()
		{
			this.InitializeComponent();
		}

		public bool IsStrictChecking
		{
			get { return this.isStrictChecking; }
			set
			{
				this.isStrictChecking = value;
				// The strict flag goes only to the track files panel and the settings panel; the
				// clearance panel does not receive it.
				this.gedoTrackFilesPanel.IsStrictChecking = value;
				this.liraExportSettingsPanel.IsStrictChecking = value;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsValid
		{
			// False as soon as any one of the three panels is invalid.
			get { return this.gedoTrackFilesPanel.IsValid && this.fspClearance.IsValid && this.liraExportSettingsPanel.IsValid; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsComplete
		{
			// Complete only when all three child panels are complete.
			get { return this.gedoTrackFilesPanel.IsComplete && this.fspClearance.IsComplete && this.liraExportSettingsPanel.IsComplete; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public GedoTrackFilesPanel GedoTrackFilesPanel
		{
			get { return this.gedoTrackFilesPanel; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public FileSelectionPanel ClearanceFilePanel
		{
			get { return this.fspClearance; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public LiraExportSettingsPanel LiraExportSettingsPanel
		{
			get { return this.liraExportSettingsPanel; }
		}

		private void Panel_UserInputChanged(object sender, UserInputChangedEventArgs e)
		{
			// The child's own event args are dropped and the combined state is recomputed. A valid
			// change in the settings panel therefore still reports IsValid false while the track
			// files are invalid.
			this.UserInputChanged(this, new UserInputChangedEventArgs(this.IsValid, this.IsComplete));
		}

		/// <summary>
		/// Each child's UserInputChanged goes to the same handler. The clearance file is optional
		/// and accepts only .dxf. The settings panel is fixed to show the gauge and hide the cant.
		/// </summary>
		private void InitializeComponent()
		{
			this.gbTrackFiles = new GroupBox();
			this.gbProfile = new GroupBox();
			this.gbLiraParams = new GroupBox();
			this.gedoTrackFilesPanel = new GedoTrackFilesPanel();
			this.fspClearance = new FileSelectionPanel();
			this.liraExportSettingsPanel = new LiraExportSettingsPanel();
			this.gbTrackFiles.SuspendLayout();
			this.gbProfile.SuspendLayout();
			this.gbLiraParams.SuspendLayout();
			this.SuspendLayout();

			// gbTrackFiles
			this.gbTrackFiles.Controls.Add(this.gedoTrackFilesPanel);
			this.gbTrackFiles.Location = new Point(3, 3);
			this.gbTrackFiles.Name = "gbTrackFiles";
			this.gbTrackFiles.Size = new Size(492, 188);
			this.gbTrackFiles.TabIndex = 0;
			this.gbTrackFiles.TabStop = false;
			this.gbTrackFiles.Text = "Solltrasse";

			// gedoTrackFilesPanel
			this.gedoTrackFilesPanel.Dock = DockStyle.Fill;
			this.gedoTrackFilesPanel.Name = "gedoTrackFilesPanel";
			this.gedoTrackFilesPanel.UserInputChanged += new EventHandler<UserInputChangedEventArgs>(this.Panel_UserInputChanged);

			// gbProfile
			this.gbProfile.Controls.Add(this.fspClearance);
			this.gbProfile.Location = new Point(3, 197);
			this.gbProfile.Name = "gbProfile";
			this.gbProfile.Size = new Size(489, 58);
			this.gbProfile.TabIndex = 1;
			this.gbProfile.TabStop = false;
			this.gbProfile.Text = "Lichtraum";

			// fspClearance
			this.fspClearance.Dock = DockStyle.Fill;
			this.fspClearance.FileFilter = "|*.dxf";
			this.fspClearance.IsRequired = false;
			this.fspClearance.LabelText = "Profil";
			this.fspClearance.LabelWidth = 80;
			this.fspClearance.Name = "fspClearance";
			this.fspClearance.UserInputChanged += new EventHandler<UserInputChangedEventArgs>(this.Panel_UserInputChanged);

			// gbLiraParams
			this.gbLiraParams.Controls.Add(this.liraExportSettingsPanel);
			this.gbLiraParams.Location = new Point(3, 261);
			this.gbLiraParams.Name = "gbLiraParams";
			this.gbLiraParams.Size = new Size(743, 344);
			this.gbLiraParams.TabIndex = 2;
			this.gbLiraParams.TabStop = false;
			this.gbLiraParams.Text = "LIRA Parameter";

			// liraExportSettingsPanel
			this.liraExportSettingsPanel.Dock = DockStyle.Fill;
			this.liraExportSettingsPanel.Name = "liraExportSettingsPanel";
			this.liraExportSettingsPanel.ShowCant = false;
			this.liraExportSettingsPanel.ShowGage = true;
			this.liraExportSettingsPanel.UserInputChanged += new EventHandler<UserInputChangedEventArgs>(this.Panel_UserInputChanged);

			// LiraParameterPanel
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.gbTrackFiles);
			this.Controls.Add(this.gbProfile);
			this.Controls.Add(this.gbLiraParams);
			this.Name = "LiraParameterPanel";
			this.Size = new Size(818, 573);
			this.gbTrackFiles.ResumeLayout(false);
			this.gbProfile.ResumeLayout(false);
			this.gbLiraParams.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
