namespace ValraVan
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Reflection;
    using System.Windows.Forms;
    using System.Xml;
    using License;
    using Brimeto.Rw.GedoScan2;

    public class FormAbout : Form
    {
        private readonly Form1 _parent;

        private IContainer components;
        private Button buttonClose;
        private Label labelProgram;
        private Label labelVersion;
        private Label labelCopyright;
        private TextBox tbModules;
        private TableLayoutPanel tableLayoutPanel1;

        public FormAbout(Form1 par)
        {
            _parent = par;

            InitializeComponent();

            CenterToParent();
        }

        private void FormAbout_Load(Object sender, EventArgs e)
        {
            var versionNumber = GetPublishedVersion();
            // IntPtr.Size is 8 in a 64-bit process, giving 64, or 4 in a 32-bit process, giving
            // 32.
            var bits = IntPtr.Size * 8;

            this.labelProgram.Text = $"GEDO Scan Analysis ({bits} bit)";
            this.labelVersion.Text = $"Version {versionNumber} ({AssemblyLicense.BuildDateUtc:yyyy-MM-dd})";
            this.labelCopyright.Text = $"Copyright © 2013-{AssemblyLicense.BuildDateUtc.Year} Brimeto Railway GmbH";

            // A missing FormAbout node gives null, and the exception raised in UpdateLanguage is
            // swallowed, leaving the designer texts.
            UpdateLanguage(_parent.LanguageDoc.SelectSingleNode("DataSet/FormAbout"));

            this.tbModules.Text = BuildModuleInfos();
        }

        private void UpdateLanguage(XmlNode node)
        {
            try
            {
                foreach (XmlNode subNode in node.ChildNodes)
                {
                    // Child elements are matched by the form and control names, so renaming
                    // buttonClose changes the expected element name through nameof.
                    if (subNode.Name == nameof(FormAbout))
                    {
                        Text = subNode.InnerText;
                    }
                    else if (subNode.Name == nameof(buttonClose))
                    {
                        buttonClose.Text = subNode.InnerText;
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private String BuildModuleInfos()
        {
            var sb = new System.Text.StringBuilder();
            foreach (var info in AppArmor.ModuleInfos)
            {
                // For example, an invalid module with id 205 yields "Scan Ballast (invalid):
                // updates …, expires …" with both dates as yyyy-MM-dd. An id that NameOf does not
                // know leaves the line starting with the colon.
                var text = $"{AppArmor.NameOf(info.Id)}{(info.IsValid ? "" : " (invalid)")}: updates {info.UpdatesUntil:yyyy-MM-dd}, expires {info.ExpiresAt:yyyy-MM-dd}";
                sb.AppendLine(text);
            }
            // Empty when no modules are reported, which leaves the text box blank.
            return sb.ToString();
        }

        public static Version GetPublishedVersion()
        {
            // GetEntryAssembly can be null when there is no managed entry point, so the executing
            // assembly is used instead.
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            // CodeBase is a file URI. LocalPath turns it into a file system path, and ".manifest"
            // is appended, so app.exe is looked up as app.exe.manifest beside it.
            var manifestPath = new Uri(assembly.GetName().CodeBase).LocalPath + ".manifest";
            if (System.IO.File.Exists(manifestPath))
            {
                var manifestDocument = new XmlDocument();
                manifestDocument.Load(manifestPath);

                var nsmgr = new XmlNamespaceManager(manifestDocument.NameTable);
                nsmgr.AddNamespace("asmv1", @"urn:schemas-microsoft-com:asm.v1");
                // Reads the version attribute of assemblyIdentity, resolved in the asm.v1
                // namespace through the asmv1 prefix.
                var versionNode = manifestDocument.SelectSingleNode("/asmv1:assembly/asmv1:assemblyIdentity/@version", nsmgr);

                if (versionNode != null)
                {
                    // A version string that Version cannot parse throws here, and the exception is
                    // not caught in this method.
                    return new Version(versionNode.Value);
                }
            }
            // Used when there is no manifest or it has no version attribute.
            return assembly.GetName().Version;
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
            this.buttonClose = new Button();
            this.labelProgram = new Label();
            this.labelVersion = new Label();
            this.labelCopyright = new Label();
            this.tbModules = new TextBox();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonClose
            // 
            this.buttonClose.DialogResult = DialogResult.OK;
            this.buttonClose.Location = new Point(339, 180);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new Size(63, 22);
            this.buttonClose.TabIndex = 5;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            // 
            // labelProgram
            // 
            this.labelProgram.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.labelProgram, 2);
            this.labelProgram.Location = new Point(3, 3);
            this.labelProgram.Margin = new Padding(3);
            this.labelProgram.Name = "labelProgram";
            this.labelProgram.Size = new Size(122, 13);
            this.labelProgram.TabIndex = 6;
            this.labelProgram.Text = "GEDO Scan Analysis";
            // 
            // labelVersion
            // 
            this.labelVersion.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.labelVersion, 2);
            this.labelVersion.Location = new Point(3, 22);
            this.labelVersion.Margin = new Padding(3);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new Size(78, 13);
            this.labelVersion.TabIndex = 7;
            this.labelVersion.Text = "Version ?.?.?.?";
            // 
            // labelCopyright
            // 
            this.labelCopyright.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.labelCopyright, 2);
            this.labelCopyright.Location = new Point(3, 41);
            this.labelCopyright.Margin = new Padding(3);
            this.labelCopyright.Name = "labelCopyright";
            this.labelCopyright.Size = new Size(227, 13);
            this.labelCopyright.TabIndex = 8;
            this.labelCopyright.Text = "Copyright © 2013-2016 Brimeto Railway GmbH";
            // 
            // tbModules
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.tbModules, 2);
            this.tbModules.Location = new Point(3, 60);
            this.tbModules.Multiline = true;
            this.tbModules.Name = "tbModules";
            this.tbModules.ReadOnly = true;
            this.tbModules.Size = new Size(399, 106);
            this.tbModules.TabIndex = 9;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.labelProgram, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.labelVersion, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.labelCopyright, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.tbModules, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.buttonClose, 1, 4);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 5;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.Size = new Size(405, 205);
            this.tableLayoutPanel1.TabIndex = 10;
            // 
            // FormAbout
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(405, 205);
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "FormAbout";
            this.Text = "About";
            this.Load += new EventHandler(this.FormAbout_Load);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
