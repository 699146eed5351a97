/*
 * Hosts a LiraParameterPanel plus a required name box and reports the edited WinLUE parameters to
 * its owner through events instead of saving them itself. Save raises WinLueParametersModified
 * with Save, and hiding the control raises it with Close. The template button raises
 * WinLueTemplatesUpdated. All three read WinLueParameters freshly from the controls. Both buttons
 * stay enabled only while the inner panel is valid and the name is non-empty.
 */
namespace ValraVan.Forms.Analysis.Lira
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using ValraVan.Core;
	using ValraVan.Core.UI;
	using ValraVan.UI.LiraExport;

	public class PanelModifyWinLueParameters : UserControl
	{
		private IContainer components;
		private LiraParameterPanel liraParameterPanel;
		private Button btnSaveAsTemplate;
		private Button btnSave;
		private Label labelName;
		private TextBox textBoxName;
		private ErrorProvider errorProvider;
		private Label labelHeader;

		/// <summary>
		/// Both events start with an empty handler, so they can be raised without a null check even
		/// when nobody has subscribed.
		/// </summary>
		public event EventHandler<WinLueParametersModifiedEventArgs> WinLueParametersModified = delegate { };
		public event EventHandler<WinLueParametersEventArgs> WinLueTemplatesUpdated = delegate { };

		public PanelModifyWinLueParameters()
		{
			this.InitializeComponent();
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public TreeNode Node { get; set; }

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public AnalysisParameterWinlue WinLueParameters
		{
			// Each read builds the parameters through GetWinLueParameters with Node, so when Node
			// holds AnalysisParameters, its first WinLUE entry is overwritten with the current
			// inputs and then given the typed name.
			get
			{
				var parameters = this.liraParameterPanel.GetWinLueParameters(this.Node);
				parameters.Name = this.textBoxName.Text;
				return parameters;
			}
			set
			{
				this.liraParameterPanel.SetWinLueParameters(value);
				this.textBoxName.Text = value.Name;
				// Button state is refreshed after loading because the new values can change
				// whether the inputs are valid.
				this.UpdateButtonStatus();
			}
		}

		private void liraParameterPanel_UserInputChanged(object sender, UserInputChangedEventArgs e)
		{
			this.UpdateButtonStatus();
		}

		private void textBoxName_TextChanged(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(this.textBoxName.Text))
			{
				// The error icon marks the empty name; UpdateButtonStatus below disables saving
				// for the same condition.
				this.errorProvider.SetError(this.textBoxName, "Eingabe erforderlich.");
			}
			else
			{
				this.errorProvider.SetError(this.textBoxName, null);
			}

			this.UpdateButtonStatus();
		}

		private void btnSave_Click(object sender, EventArgs e)
		{
			var ea = new WinLueParametersModifiedEventArgs(this.Node, this.WinLueParameters, EventAction.Save);
			this.WinLueParametersModified(this, ea);
		}

		private void btnSaveAsTemplate_Click(object sender, EventArgs e)
		{
			this.WinLueTemplatesUpdated(this, new WinLueParametersEventArgs(this.WinLueParameters));
		}

		private void PanelModifyWinLueParameters_VisibleChanged(object sender, EventArgs e)
		{
			// Hiding the control sends a Close event carrying the current values, so the owner
			// also receives edits that were never saved; reading WinLueParameters here updates the
			// node's entry as well.
			if (!this.Visible)
			{
				var ea = new WinLueParametersModifiedEventArgs(this.Node, this.WinLueParameters, EventAction.Close);
				this.WinLueParametersModified(this, ea);
			}
		}

		private void UpdateButtonStatus()
		{
			// Both buttons share one rule: the inner panel must report valid input and the name
			// must not be empty.
			bool isValid = this.liraParameterPanel.IsValid && !string.IsNullOrEmpty(this.textBoxName.Text);

			this.btnSave.Enabled = isValid;
			this.btnSaveAsTemplate.Enabled = isValid;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new Container();
			this.btnSaveAsTemplate = new Button();
			this.btnSave = new Button();
			this.liraParameterPanel = new LiraParameterPanel();
			this.labelName = new Label();
			this.textBoxName = new TextBox();
			this.errorProvider = new ErrorProvider(this.components);
			this.labelHeader = new Label();
			((ISupportInitialize)this.errorProvider).BeginInit();
			this.SuspendLayout();

			// btnSaveAsTemplate
			this.btnSaveAsTemplate.AutoSize = true;
			this.btnSaveAsTemplate.Location = new Point(4, 629);
			this.btnSaveAsTemplate.Name = "btnSaveAsTemplate";
			this.btnSaveAsTemplate.Size = new Size(121, 23);
			this.btnSaveAsTemplate.TabIndex = 1;
			this.btnSaveAsTemplate.Text = "Als Vorlage Speichern";
			this.btnSaveAsTemplate.UseVisualStyleBackColor = true;
			this.btnSaveAsTemplate.Click += new EventHandler(this.btnSaveAsTemplate_Click);

			// btnSave
			this.btnSave.AutoSize = true;
			this.btnSave.Location = new Point(344, 629);
			this.btnSave.Name = "btnSave";
			this.btnSave.Size = new Size(75, 23);
			this.btnSave.TabIndex = 2;
			this.btnSave.Text = "Speichern";
			this.btnSave.UseVisualStyleBackColor = true;
			this.btnSave.Click += new EventHandler(this.btnSave_Click);

			// liraParameterPanel
			this.liraParameterPanel.IsStrictChecking = false;
			this.liraParameterPanel.Location = new Point(0, 50);
			this.liraParameterPanel.Name = "liraParameterPanel";
			this.liraParameterPanel.Size = new Size(818, 573);
			this.liraParameterPanel.TabIndex = 0;
			this.liraParameterPanel.UserInputChanged += new EventHandler<UserInputChangedEventArgs>(this.liraParameterPanel_UserInputChanged);

			// labelName
			this.labelName.AutoSize = true;
			this.labelName.Location = new Point(5, 28);
			this.labelName.Name = "labelName";
			this.labelName.Size = new Size(35, 13);
			this.labelName.TabIndex = 3;
			this.labelName.Text = "Name";

			// textBoxName
			this.textBoxName.Location = new Point(46, 25);
			this.textBoxName.Name = "textBoxName";
			this.textBoxName.Size = new Size(221, 20);
			this.textBoxName.TabIndex = 4;
			this.textBoxName.TextChanged += new EventHandler(this.textBoxName_TextChanged);

			// errorProvider
			this.errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
			this.errorProvider.ContainerControl = this;

			// labelHeader
			this.labelHeader.AutoSize = true;
			this.labelHeader.Location = new Point(5, 5);
			this.labelHeader.Name = "labelHeader";
			this.labelHeader.Size = new Size(131, 13);
			this.labelHeader.TabIndex = 5;
			this.labelHeader.Text = "WinLUE Export Parameter";

			// PanelModifyWinLueParameters
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.AutoScroll = true;
			this.Controls.Add(this.labelHeader);
			this.Controls.Add(this.textBoxName);
			this.Controls.Add(this.labelName);
			this.Controls.Add(this.btnSave);
			this.Controls.Add(this.btnSaveAsTemplate);
			this.Controls.Add(this.liraParameterPanel);
			this.Name = "PanelModifyWinLueParameters";
			this.Size = new Size(851, 666);
			this.VisibleChanged += new EventHandler(this.PanelModifyWinLueParameters_VisibleChanged);
			((ISupportInitialize)this.errorProvider).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}

	public class WinLueParametersEventArgs : EventArgs
	{
		public WinLueParametersEventArgs(AnalysisParameterWinlue winLueParameters)
		{
			this.WinLueParameters = winLueParameters;
		}

		public AnalysisParameterWinlue WinLueParameters { get; private set; }
	}

	public class WinLueParametersModifiedEventArgs : WinLueParametersEventArgs
	{
		public WinLueParametersModifiedEventArgs(TreeNode node, AnalysisParameterWinlue winLueParameters, EventAction eventAction)
			: base(winLueParameters)
		{
			this.Node = node;
			this.EventAction = eventAction;
		}

		public TreeNode Node { get; private set; }

		public EventAction EventAction { get; private set; }
	}
}
