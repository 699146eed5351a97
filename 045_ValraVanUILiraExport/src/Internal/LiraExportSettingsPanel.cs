/*
 * Input fields of the LIRA header (database, route, direction, chainage, start and end node,
 * track, object, dates and editors). Each field is a plain property for the export dialog and the
 * WinLUE parameter panel. With IsStrictChecking, the fields whose header records may not be empty
 * (route, start and end object, both editors) must be filled in; every change raises
 * UserInputChanged with the panel's IsValid and IsComplete.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ValraVan.Core;
using ValraVan.LiraExport.Enums;

namespace ValraVan.UI.LiraExport.Internal
{
    /// <summary>
    /// Wraps a four-column table of labelled editors built in code, and exposes each editor as a
    /// property that reads the control directly, so the panel keeps no copy of the header values.
    /// Setters turn null text into empty text and clamp dates and numbers into the control's range
    /// before assigning. Text, combo and date edits go through Input_Changed, which clears that
    /// control's error mark and reports the current validity. Validity comes from MissingFields and
    /// counts only while IsStrictChecking is set; ShowValidationErrors marks the blank required
    /// fields.
    /// </summary>
    public class LiraExportSettingsPanel : UserControl
    {
        /// <summary>
        /// When false, IsValid is always true and ShowValidationErrors only clears existing marks.
        /// </summary>
        private bool _isStrictChecking;
        private bool _showCant = true;
        /// <summary>
        /// Set while InitializeComponent applies the default selections, so those assignments raise
        /// no UserInputChanged.
        /// </summary>
        private bool _suppressEvents;

        /// <summary>
        /// Starts as an empty handler so Input_Changed can invoke it without checking for null.
        /// </summary>
        public event EventHandler<UserInputChangedEventArgs> UserInputChanged = (a, c) => { };

        public LiraExportSettingsPanel()
        {
            InitializeComponent();
        }

        public bool IsStrictChecking
        {
            get => _isStrictChecking;
            set
            {
                _isStrictChecking = value;
                // Drops marks left from the previous mode; new marks appear only through
                // ShowValidationErrors.
                errorProvider.Clear();
            }
        }

        /// <summary>
        /// The panel holds no cant field of its own; the cant comes from the section.
        /// </summary>
        public bool ShowCant
        {
            get => _showCant;
            set => _showCant = value;
        }

        public bool ShowGage
        {
            get => nbSpurweite.Visible;
            set
            {
                // The box and its label are switched together so the last table row never shows a
                // label without its box.
                nbSpurweite.Visible = value;
                lblSpurweite.Visible = value;
            }
        }

        /// <summary>
        /// Example: with strict checking on and only tbBearbAkt blank, MissingFields returns one
        /// control and this is false; with strict checking off it is true whatever the fields hold.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsValid => !IsStrictChecking || MissingFields().Length == 0;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsComplete => IsValid;

        /// <summary>
        /// Like the properties below, this is hidden from the property grid and from
        /// designer-generated code, since its value lives in the control and is set at run time.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DbNr DbNr
        {
            // An empty selection reads as DbNr.None, the same value InitializeComponent selects by
            // default.
            get => cbDbNr.SelectedItem is DbNr value ? value : DbNr.None;
            set => cbDbNr.SelectedItem = value;
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public RichtKennzeichen RichtKz
        {
            get => cbRichtKz.SelectedItem is RichtKennzeichen value ? value : RichtKennzeichen.EingleisigeStrecke;
            set => cbRichtKz.SelectedItem = value;
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Guete Guete
        {
            get => cbGuete.SelectedItem is Guete value ? value : Guete.Ohne;
            set => cbGuete.SelectedItem = value;
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string StrGegenst
        {
            // Reads Text rather than SelectedItem because this combo is switched to DropDown style
            // and also takes typed text that is not in its list.
            get => cbStrGegenst.Text;
            set => cbStrGegenst.Text = value ?? string.Empty;
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string StrBereich { get => tbStrBereich.Text; set => tbStrBereich.Text = value ?? string.Empty; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string StrLue { get => tbStrLue.Text; set => tbStrLue.Text = value ?? string.Empty; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string StrLueProf { get => tbStrLueProf.Text; set => tbStrLueProf.Text = value ?? string.Empty; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string NlAst { get => tbNlAst.Text; set => tbNlAst.Text = value ?? string.Empty; }

        /// <summary>
        /// ClampDate keeps the value inside the range a DateTimePicker accepts, so passing
        /// DateTime.MinValue stores the picker's minimum instead of failing in the setter.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DateTime DatumErst { get => dtpDatumErst.Value; set => dtpDatumErst.Value = ClampDate(value); }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DateTime MessDatum { get => dtpMessDatum.Value; set => dtpMessDatum.Value = ClampDate(value); }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string BearbErst { get => tbBearbErst.Text; set => tbBearbErst.Text = value ?? string.Empty; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string BearbAkt { get => tbBearbAkt.Text; set => tbBearbAkt.Text = value ?? string.Empty; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string Auftrag { get => tbAuftrag.Text; set => tbAuftrag.Text = value ?? string.Empty; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string Strecke { get => tbStrecke.Text; set => tbStrecke.Text = value ?? string.Empty; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string KnaKuerzel { get => tbKnaKuerzel.Text; set => tbKnaKuerzel.Text = value ?? string.Empty; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string KnaObjBz { get => tbKnaObjBz.Text; set => tbKnaObjBz.Text = value ?? string.Empty; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string KneKuerzel { get => tbKneKuerzel.Text; set => tbKneKuerzel.Text = value ?? string.Empty; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string KneObjBz { get => tbKneObjBz.Text; set => tbKneObjBz.Text = value ?? string.Empty; }

        /// <summary>
        /// The double is cast to decimal and held within the box's 0 to 100000 range, so 123456.7
        /// is stored as 100000.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double KnEntfern { get => (double)nbKnEntfern.Value; set => nbKnEntfern.Value = Clamp(nbKnEntfern, (decimal)value); }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string GleisNr { get => tbGleisNr.Text; set => tbGleisNr.Text = value ?? string.Empty; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string GleisCargo { get => tbGleisCargo.Text; set => tbGleisCargo.Text = value ?? string.Empty; }

        /// <summary>
        /// The int widens to decimal for Clamp and is truncated back to int on read; the box allows
        /// 0 to 10000 with no decimals.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int Spurweite { get => (int)nbSpurweite.Value; set => nbSpurweite.Value = Clamp(nbSpurweite, value); }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public decimal KmKilometer { get => nbKmKilometer.Value; set => nbKmKilometer.Value = Clamp(nbKmKilometer, value); }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public decimal KmMeter { get => nbKmMeter.Value; set => nbKmMeter.Value = Clamp(nbKmMeter, value); }

        /// <summary>
        /// Marks are rebuilt from scratch on each call, so a field filled in since the last call
        /// loses its mark.
        /// </summary>
        public void ShowValidationErrors()
        {
            errorProvider.Clear();
            if (!IsStrictChecking)
            {
                return;
            }

            foreach (var control in MissingFields())
            {
                // Every blank required field gets the same message.
                errorProvider.SetError(control, "Eingabe erforderlich.");
            }
        }

        /// <summary>
        /// The text fields whose LIRA header records may not be empty.
        /// </summary>
        private Control[] MissingFields()
        {
            // Whitespace-only text counts as missing, so a route of three spaces is still
            // reported.
            return new Control[] { tbStrecke, tbKnaObjBz, tbKneObjBz, tbBearbErst, tbBearbAkt }
                .Where(c => string.IsNullOrWhiteSpace(c.Text))
                .ToArray();
        }

        private void Input_Changed(object sender, EventArgs e)
        {
            // True only while InitializeComponent applies the default combo selections.
            if (_suppressEvents)
            {
                return;
            }

            // Clears only the edited control's mark, even if it is still blank; the mark returns
            // on the next ShowValidationErrors.
            errorProvider.SetError((Control)sender, null);
            // Both flags are evaluated here, so listeners get the state after this edit.
            UserInputChanged(this, new UserInputChangedEventArgs(IsValid, IsComplete));
        }

        private static DateTime ClampDate(DateTime value)
        {
            // Example: a value below DateTimePicker.MinimumDateTime comes back as that minimum;
            // one above the maximum comes back as the maximum.
            if (value < DateTimePicker.MinimumDateTime)
            {
                return DateTimePicker.MinimumDateTime;
            }

            return value > DateTimePicker.MaximumDateTime ? DateTimePicker.MaximumDateTime : value;
        }

        private static decimal Clamp(NumericBoxWithUnit box, decimal value)
        {
            // Example: for nbSpurweite (0 to 10000), -5 gives 0 and 12000 gives 10000.
            return Math.Min(box.Maximum, Math.Max(box.Minimum, value));
        }

        private System.ComponentModel.IContainer components;
        private ErrorProvider errorProvider;
        private TableLayoutPanel table;
        private ComboBox cbDbNr;
        private ComboBox cbRichtKz;
        private ComboBox cbGuete;
        private ComboBox cbStrGegenst;
        private TextBox tbStrecke;
        private TextBox tbStrBereich;
        private TextBox tbStrLue;
        private TextBox tbStrLueProf;
        private TextBox tbNlAst;
        private TextBox tbBearbErst;
        private TextBox tbBearbAkt;
        private TextBox tbAuftrag;
        private TextBox tbKnaKuerzel;
        private TextBox tbKnaObjBz;
        private TextBox tbKneKuerzel;
        private TextBox tbKneObjBz;
        private TextBox tbGleisNr;
        private TextBox tbGleisCargo;
        private DateTimePicker dtpDatumErst;
        private DateTimePicker dtpMessDatum;
        private NumericBoxWithUnit nbKnEntfern;
        private NumericBoxWithUnit nbSpurweite;
        private NumericBoxWithUnit nbKmKilometer;
        private NumericBoxWithUnit nbKmMeter;
        private Label lblSpurweite;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                // The container holds errorProvider, which was created with it in
                // InitializeComponent.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates every control in code, then fills the table row by row; each label column has a
        /// fixed 110-pixel width and the two editor columns share the rest equally.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            errorProvider = new ErrorProvider(components);
            table = new TableLayoutPanel();
            cbDbNr = NewCombo(Enum.GetValues(typeof(DbNr)).Cast<object>().Distinct().ToArray());
            cbRichtKz = NewCombo(Enum.GetValues(typeof(RichtKennzeichen)).Cast<object>().ToArray());
            cbGuete = NewCombo(Enum.GetValues(typeof(Guete)).Cast<object>().ToArray());
            cbStrGegenst = NewCombo(Constants.StrGegenst.DisplayValues.Cast<object>().ToArray());
            cbStrGegenst.DropDownStyle = ComboBoxStyle.DropDown;
            tbStrecke = NewTextBox();
            tbStrBereich = NewTextBox();
            tbStrLue = NewTextBox();
            tbStrLueProf = NewTextBox();
            tbNlAst = NewTextBox();
            tbBearbErst = NewTextBox();
            tbBearbAkt = NewTextBox();
            tbAuftrag = NewTextBox();
            tbKnaKuerzel = NewTextBox();
            tbKnaObjBz = NewTextBox();
            tbKneKuerzel = NewTextBox();
            tbKneObjBz = NewTextBox();
            tbGleisNr = NewTextBox();
            tbGleisCargo = NewTextBox();
            dtpDatumErst = NewDatePicker();
            dtpMessDatum = NewDatePicker();
            nbKnEntfern = NewNumericBox(0, 100000, 3, "m");
            nbSpurweite = NewNumericBox(0, 10000, 0, "mm");
            nbKmKilometer = NewNumericBox(-100000, 100000, 0, "km");
            nbKmMeter = NewNumericBox(-100000, 100000, 3, "m");
            lblSpurweite = NewLabel("Spurweite");
            ((ISupportInitialize)errorProvider).BeginInit();
            table.SuspendLayout();
            SuspendLayout();
            // 
            // errorProvider
            // 
            errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            errorProvider.ContainerControl = this;
            // 
            // table
            // 
            _suppressEvents = true;
            table.ColumnCount = 4;
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110F));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110F));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            table.Dock = DockStyle.Fill;
            table.Name = "table";
            AddRow(NewLabel("DB-Nr"), cbDbNr, NewLabel("Strecke"), tbStrecke);
            AddRow(NewLabel("Richtungskennz."), cbRichtKz, NewLabel("Gleis-Nr"), tbGleisNr);
            AddRow(NewLabel("km"), nbKmKilometer, NewLabel("m"), nbKmMeter);
            AddRow(NewLabel("Anfang Kürzel"), tbKnaKuerzel, NewLabel("Anfang Objekt"), tbKnaObjBz);
            AddRow(NewLabel("Ende Kürzel"), tbKneKuerzel, NewLabel("Ende Objekt"), tbKneObjBz);
            AddRow(NewLabel("Entfernung"), nbKnEntfern, NewLabel("Güte"), cbGuete);
            AddRow(NewLabel("Bereich"), tbStrBereich, NewLabel("Gegenstand"), cbStrGegenst);
            AddRow(NewLabel("Lü"), tbStrLue, NewLabel("Lü-Profil"), tbStrLueProf);
            AddRow(NewLabel("NL/Ast"), tbNlAst, NewLabel("Gleis Cargo"), tbGleisCargo);
            AddRow(NewLabel("Datum erstellt"), dtpDatumErst, NewLabel("Messdatum"), dtpMessDatum);
            AddRow(NewLabel("Bearb. erstellt"), tbBearbErst, NewLabel("Bearb. aktuell"), tbBearbAkt);
            AddRow(NewLabel("Auftrag"), tbAuftrag, lblSpurweite, nbSpurweite);
            DbNr = DbNr.None;
            RichtKz = RichtKennzeichen.EingleisigeStrecke;
            Guete = Guete.Ohne;
            _suppressEvents = false;
            // 
            // LiraExportSettingsPanel
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(table);
            Name = "LiraExportSettingsPanel";
            Size = new Size(737, 325);
            ((ISupportInitialize)errorProvider).EndInit();
            table.ResumeLayout(false);
            table.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// RowCount++ yields the old count as the new row's index, so the first call fills row 0
        /// and each call appends one auto-sized row.
        /// </summary>
        private void AddRow(params Control[] controls)
        {
            var row = table.RowCount++;
            // One style per row keeps RowStyles in step with RowCount, so every row sizes to its
            // tallest control.
            table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            for (int column = 0; column < controls.Length; column++)
            {
                table.Controls.Add(controls[column], column, row);
            }
        }

        private static Label NewLabel(string text)
        {
            return new Label { Text = text, AutoSize = true, Anchor = AnchorStyles.Left };
        }

        private TextBox NewTextBox()
        {
            var textBox = new TextBox { Dock = DockStyle.Fill };
            textBox.TextChanged += Input_Changed;
            return textBox;
        }

        /// <summary>
        /// Combos default to DropDownList, which allows only list entries; cbStrGegenst is switched
        /// to DropDown afterwards.
        /// </summary>
        private ComboBox NewCombo(object[] items)
        {
            var comboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
            comboBox.Items.AddRange(items);
            // Both events are handled because the DropDown combo can change its text without
            // changing the selected index.
            comboBox.SelectedIndexChanged += Input_Changed;
            comboBox.TextChanged += Input_Changed;
            return comboBox;
        }

        private DateTimePicker NewDatePicker()
        {
            var picker = new DateTimePicker { Format = DateTimePickerFormat.Short, Dock = DockStyle.Fill };
            picker.ValueChanged += Input_Changed;
            return picker;
        }

        private static NumericBoxWithUnit NewNumericBox(decimal minimum, decimal maximum, int decimals, string unit)
        {
            // No change handler is attached here; Value starts at 0, which lies inside every range
            // passed in by InitializeComponent.
            return new NumericBoxWithUnit
            {
                Minimum = minimum,
                Maximum = maximum,
                DecimalPlaces = decimals,
                Increment = 1,
                Value = 0,
                UnitText = unit,
            };
        }
    }
}
