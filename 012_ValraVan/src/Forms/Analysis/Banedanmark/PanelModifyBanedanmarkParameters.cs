/*
 * Editor of one Banedanmark (Elronor) parameter set: name, description, route, section, track,
 * issuer, date, object code and comment. Like the WinLUE editor it reports to its owner through
 * events instead of saving: Save raises LorralorParametersModified with Save, hiding the control
 * raises it with Close (the owner then offers to keep changed values), and the
 * template button raises LorralorTemplatesUpdated. Choosing a code fills in its text from the code
 * table when the comment is empty or still holds another code's text.
 */
namespace ValraVan.Forms.Analysis.Banedanmark
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Linq;
	using System.Windows.Forms;
	using ValraVan.Core.UI;
	using ValraVan.PriviRio;

	/// <summary>
	/// The control holds no parameter object of its own: the getter of LorralorParameters builds
	/// one from the field values, and the setter writes a set back into the fields.
	/// </summary>
	public class PanelModifyBanedanmarkParameters : UserControl
	{
		private readonly Label labelHeader = new Label();
		private readonly TableLayoutPanel table = new TableLayoutPanel();
		private readonly TextBox textBoxName = new TextBox();
		private readonly TextBox textBoxDescription = new TextBox();
		private readonly NumericUpDown numericRouteId = new NumericUpDown();
		private readonly NumericUpDown numericSection = new NumericUpDown();
		private readonly NumericUpDown numericTrackNumber = new NumericUpDown();
		private readonly TextBox textBoxIssuer = new TextBox();
		private readonly DateTimePicker datePicker = new DateTimePicker();
		private readonly ComboBox comboBoxCode = new ComboBox();
		private readonly TextBox textBoxComment = new TextBox();
		private readonly Button btnSaveAsTemplate = new Button();
		private readonly Button btnSave = new Button();
		/// <summary>
		/// Backing field of IsExport; its setter also shows or hides the template button.
		/// </summary>
		private bool isExport;

		/// <summary>
		/// Both events start with an empty delegate, so they can be raised without a null check
		/// even when the owner has not subscribed.
		/// </summary>
		public event EventHandler<BanedanmarkParametersModifiedEventArgs> LorralorParametersModified = delegate { };
		public event EventHandler<BanedanmarkParametersEventArgs> LorralorTemplatesUpdated = delegate { };

		public PanelModifyBanedanmarkParameters()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Passed back unchanged in every LorralorParametersModified event; while it is null,
		/// hiding the control raises nothing.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public TreeNode Node { get; set; }

		/// <summary>
		/// True for the set of one section (a level-2 node), false for an evaluation's set; a
		/// section's set is not offered as a template.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsExport
		{
			get { return this.isExport; }
			set
			{
				this.isExport = value;
				// This only hides the button; UpdateButtonStatus still sets its Enabled state.
				this.btnSaveAsTemplate.Visible = !value;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public AnalysisParameterBanedanmark LorralorParameters
		{
			get
			{
				// A new object is built on every read, so a value read earlier does not follow
				// later edits; the code is SelectedCode, which is 1 when nothing is selected.
				return new AnalysisParameterBanedanmark(
					this.textBoxName.Text,
					this.textBoxDescription.Text,
					(int)this.numericRouteId.Value,
					(int)this.numericSection.Value,
					(int)this.numericTrackNumber.Value,
					this.textBoxIssuer.Text,
					this.datePicker.Value,
					this.SelectedCode,
					this.textBoxComment.Text);
			}
			set
			{
				// A null value shows the defaults of the parameterless constructor.
				var p = value ?? new AnalysisParameterBanedanmark();
				this.textBoxName.Text = p.Name;
				this.textBoxDescription.Text = p.Description;
				// NumericUpDown throws ArgumentOutOfRangeException for a value outside
				// Minimum..Maximum, so stored numbers are clamped first.
				this.numericRouteId.Value = Clamp(this.numericRouteId, p.RouteId);
				this.numericSection.Value = Clamp(this.numericSection, p.Section);
				this.numericTrackNumber.Value = Clamp(this.numericTrackNumber, p.TrackNumber);
				this.textBoxIssuer.Text = p.Issuer;
				// The picker rejects dates below its MinDate, so such a date, for example
				// DateTime.MinValue, shows today instead.
				this.datePicker.Value = p.Date < this.datePicker.MinDate ? DateTime.Now : p.Date;
				// An unknown code clears the selection. Setting the selection can raise
				// SelectedIndexChanged, which may write the code's text into the comment, so the
				// comment is assigned after this line and the stored comment wins.
				this.comboBoxCode.SelectedItem = Elronor.Codes.ContainsKey(p.Code) ? (object)p.Code : null;
				this.textBoxComment.Text = p.Comment;
				// Called directly because assigning the same name text raises no TextChanged.
				this.UpdateButtonStatus();
			}
		}

		private int SelectedCode
		{
			// The items are boxed int keys, so the pattern match succeeds for any selection.
			get { return this.comboBoxCode.SelectedItem is int code ? code : 1; }
		}

		private static decimal Clamp(NumericUpDown box, int value)
		{
			// With Minimum 0 and Maximum 99999, 123456 becomes 99999 and -5 becomes 0.
			return Math.Min(box.Maximum, Math.Max(box.Minimum, value));
		}

		private void comboBoxCode_SelectedIndexChanged(object sender, EventArgs e)
		{
			string text;
			var comment = this.textBoxComment.Text;
			// A comment the user typed is kept. Only an empty comment, or one equal to some code's
			// table text, is replaced; for example, the text of code 3 is replaced when code 5 is
			// chosen. A code missing from the table changes nothing.
			if ((string.IsNullOrEmpty(comment) || Elronor.Codes.Values.Contains(comment))
				&& Elronor.Codes.TryGetValue(this.SelectedCode, out text))
			{
				this.textBoxComment.Text = text;
			}
		}

		private void textBoxName_TextChanged(object sender, EventArgs e)
		{
			this.UpdateButtonStatus();
		}

		private void btnSave_Click(object sender, EventArgs e)
		{
			// Save sends the bound node together with a fresh snapshot of the fields.
			var ea = new BanedanmarkParametersModifiedEventArgs(this.Node, this.LorralorParameters, EventAction.Save);
			this.LorralorParametersModified(this, ea);
		}

		private void btnSaveAsTemplate_Click(object sender, EventArgs e)
		{
			this.LorralorTemplatesUpdated(this, new BanedanmarkParametersEventArgs(this.LorralorParameters));
		}

		private void PanelModifyBanedanmarkParameters_VisibleChanged(object sender, EventArgs e)
		{
			// Only hiding raises the event; becoming visible again does nothing.
			if (!this.Visible && this.Node != null)
			{
				var ea = new BanedanmarkParametersModifiedEventArgs(this.Node, this.LorralorParameters, EventAction.Close);
				this.LorralorParametersModified(this, ea);
			}
		}

		private void UpdateButtonStatus()
		{
			// The name is the only required field; the other fields never block saving.
			var isValid = !string.IsNullOrEmpty(this.textBoxName.Text);
			this.btnSave.Enabled = isValid;
			this.btnSaveAsTemplate.Enabled = isValid;
		}

		private void AddRow(string label, Control control)
		{
			// RowCount++ returns the old count, which becomes the index of the new row: the first
			// call gets row 0, the second row 1, and so on.
			var row = this.table.RowCount++;
			this.table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			this.table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }, 0, row);
			control.Dock = DockStyle.Fill;
			this.table.Controls.Add(control, 1, row);
		}

		/// <summary>
		/// The code list holds the table's keys, sorted ascending and boxed as objects. The
		/// selection handler is hooked after the items are filled, and no item is selected at this
		/// point.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();

			// labelHeader
			this.labelHeader.AutoSize = true;
			this.labelHeader.Location = new Point(5, 5);
			this.labelHeader.Text = "Banedanmark Export Parameter";

			// table
			this.table.ColumnCount = 2;
			this.table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110F));
			this.table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.table.Location = new Point(5, 25);
			this.table.Size = new Size(420, 300);
			this.numericRouteId.Maximum = 99999;
			this.numericSection.Maximum = 99999;
			this.numericTrackNumber.Maximum = 99999;
			this.datePicker.Format = DateTimePickerFormat.Short;
			this.comboBoxCode.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboBoxCode.Items.AddRange(Elronor.Codes.Keys.OrderBy(k => k).Cast<object>().ToArray());
			this.comboBoxCode.SelectedIndexChanged += new EventHandler(this.comboBoxCode_SelectedIndexChanged);
			this.textBoxName.TextChanged += new EventHandler(this.textBoxName_TextChanged);
			this.AddRow("Name", this.textBoxName);
			this.AddRow("Description", this.textBoxDescription);
			this.AddRow("Route", this.numericRouteId);
			this.AddRow("Section", this.numericSection);
			this.AddRow("Track", this.numericTrackNumber);
			this.AddRow("Issuer", this.textBoxIssuer);
			this.AddRow("Date", this.datePicker);
			this.AddRow("Code", this.comboBoxCode);
			this.AddRow("Comment", this.textBoxComment);

			// btnSaveAsTemplate
			this.btnSaveAsTemplate.AutoSize = true;
			this.btnSaveAsTemplate.Location = new Point(5, 335);
			this.btnSaveAsTemplate.Text = "Save as template";
			this.btnSaveAsTemplate.UseVisualStyleBackColor = true;
			this.btnSaveAsTemplate.Click += new EventHandler(this.btnSaveAsTemplate_Click);

			// btnSave
			this.btnSave.AutoSize = true;
			this.btnSave.Location = new Point(350, 335);
			this.btnSave.Text = "Save";
			this.btnSave.UseVisualStyleBackColor = true;
			this.btnSave.Click += new EventHandler(this.btnSave_Click);

			// PanelModifyBanedanmarkParameters
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.labelHeader);
			this.Controls.Add(this.table);
			this.Controls.Add(this.btnSaveAsTemplate);
			this.Controls.Add(this.btnSave);
			this.Name = "PanelModifyBanedanmarkParameters";
			this.Size = new Size(669, 637);
			this.VisibleChanged += new EventHandler(this.PanelModifyBanedanmarkParameters_VisibleChanged);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}

	/// <summary>
	/// Carries one parameter snapshot; the template event uses it as is.
	/// </summary>
	public class BanedanmarkParametersEventArgs : EventArgs
	{
		public BanedanmarkParametersEventArgs(AnalysisParameterBanedanmark lorralorParameters)
		{
			this.LorralorParameters = lorralorParameters;
		}

		public AnalysisParameterBanedanmark LorralorParameters { get; private set; }
	}

	/// <summary>
	/// Adds the tree node and whether the user saved or closed, so the owner can tell the two cases
	/// apart.
	/// </summary>
	public class BanedanmarkParametersModifiedEventArgs : BanedanmarkParametersEventArgs
	{
		public BanedanmarkParametersModifiedEventArgs(TreeNode node, AnalysisParameterBanedanmark lorralorParameters, EventAction eventAction)
			: base(lorralorParameters)
		{
			this.Node = node;
			this.EventAction = eventAction;
		}

		public TreeNode Node { get; private set; }

		public EventAction EventAction { get; private set; }
	}
}
