namespace ValraVan
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuExtra;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemPreferences;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemAbout;
        private System.Windows.Forms.ToolTip toolTipAnalysis;
        private AnalysisDataPanel analysisDataPanel;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuAnalysis;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemSections;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemAnalysisSettings;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            Veldemex.Units.UnitManager unitManager1 = new Veldemex.Units.UnitManager();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.toolStripMenuAnalysis = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemSections = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemAnalysisSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuExtra = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPreferences = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemAbout = new System.Windows.Forms.ToolStripMenuItem();
            this.toolTipAnalysis = new System.Windows.Forms.ToolTip(this.components);
            this.analysisDataPanel = new AnalysisDataPanel();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuAnalysis,
            this.toolStripMenuExtra});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(1204, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // toolStripMenuAnalysis
            // 
            this.toolStripMenuAnalysis.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemSections,
            this.toolStripMenuItemAnalysisSettings});
            this.toolStripMenuAnalysis.Name = "toolStripMenuAnalysis";
            this.toolStripMenuAnalysis.Size = new System.Drawing.Size(62, 20);
            this.toolStripMenuAnalysis.Text = "Analysis";
            // 
            // toolStripMenuItemSections
            // 
            this.toolStripMenuItemSections.Name = "toolStripMenuItemSections";
            this.toolStripMenuItemSections.Size = new System.Drawing.Size(162, 22);
            this.toolStripMenuItemSections.Text = "Sections";
            this.toolStripMenuItemSections.Click += new System.EventHandler(this.toolStripMenuItemSections_Click);
            // 
            // toolStripMenuItemAnalysisSettings
            // 
            this.toolStripMenuItemAnalysisSettings.Name = "toolStripMenuItemAnalysisSettings";
            this.toolStripMenuItemAnalysisSettings.Size = new System.Drawing.Size(162, 22);
            this.toolStripMenuItemAnalysisSettings.Text = "Analysis Settings";
            this.toolStripMenuItemAnalysisSettings.Click += new System.EventHandler(this.toolStripMenuItemAnalysisSettings_Click);
            // 
            // toolStripMenuExtra
            // 
            this.toolStripMenuExtra.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemPreferences,
            this.toolStripMenuItemAbout});
            this.toolStripMenuExtra.Name = "toolStripMenuExtra";
            this.toolStripMenuExtra.Size = new System.Drawing.Size(44, 20);
            this.toolStripMenuExtra.Text = "Extra";
            // 
            // toolStripMenuItemPreferences
            // 
            this.toolStripMenuItemPreferences.Name = "toolStripMenuItemPreferences";
            this.toolStripMenuItemPreferences.Size = new System.Drawing.Size(135, 22);
            this.toolStripMenuItemPreferences.Text = "Preferences";
            this.toolStripMenuItemPreferences.Click += new System.EventHandler(this.preferencesToolStripMenuItem_Click);
            // 
            // toolStripMenuItemAbout
            // 
            this.toolStripMenuItemAbout.Name = "toolStripMenuItemAbout";
            this.toolStripMenuItemAbout.Size = new System.Drawing.Size(135, 22);
            this.toolStripMenuItemAbout.Text = "About";
            this.toolStripMenuItemAbout.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // analysisDataPanel
            // 
            this.analysisDataPanel.CurrentProfileState = AnalysisDataPanel.ProfileState.None;
            this.analysisDataPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.analysisDataPanel.FileParameters = "D:\\Sources\\ValraVan\\ValraVan\\Forms\\Analysis\\Parameters.xml";
            this.analysisDataPanel.LastProfileState = AnalysisDataPanel.ProfileState.None;
            this.analysisDataPanel.Location = new System.Drawing.Point(0, 24);
            this.analysisDataPanel.Modified = false;
            this.analysisDataPanel.Name = "analysisDataPanel";
            this.analysisDataPanel.Parameters = null;
            this.analysisDataPanel.Parent = null;
            this.analysisDataPanel.Section = null;
            this.analysisDataPanel.SectionListFilter = null;
            this.analysisDataPanel.Size = new System.Drawing.Size(1204, 638);
            this.analysisDataPanel.TabIndex = 9;
            this.analysisDataPanel.UnitManager = unitManager1;
            this.analysisDataPanel.SizeChanged += new System.EventHandler(this.analysisDataPanel_SizeChanged);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.AutoScrollMinSize = new System.Drawing.Size(1200, 600);
            this.ClientSize = new System.Drawing.Size(1204, 662);
            this.Controls.Add(this.analysisDataPanel);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "Form1";
            this.Text = "GedoProcess";
            this.SizeChanged += new System.EventHandler(this.Form1_SizeChanged);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.LocationChanged += new System.EventHandler(this.Form1_LocationChanged);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
