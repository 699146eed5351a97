/*
 * Acts as the main window: the constructor starts AppArmor and then restores the window state,
 * size, position, splitter distance and height factor from SiRegistry. It also loads the language
 * file into languageDoc and builds the UnitManager from the stored distance unit. Later events
 * write the layout back when the form closes, apply the language and unit chosen in
 * FormPreferences, and start an external executable. FormPreferences reads Registry,
 * FolderApplication, DistEnum and LanguageDoc through the public properties, so they must be
 * filled before that dialog opens. The message box helpers use captions that UpdateLanguage can
 * replace.
 */
using ValraVan.License;
using Veldemex.Units;
using SiReferences;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using ValraVan.Forms.Common;

namespace ValraVan
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Holds the loaded language file for the form's whole lifetime; this form applies its
        /// DataSet/Form1 node and FormPreferences reads its DataSet/Preferences node through
        /// LanguageDoc.
        /// </summary>
        private readonly XmlDocument languageDoc = new XmlDocument();
        /// <summary>
        /// English defaults that UpdateLanguage may replace; they stay in effect when no language
        /// file loads, and they feed the file dialog and the message box captions.
        /// </summary>
        private string txtSelectGedoScan = "Select GEDOScan program file";
        private string txtApplication = "Application";
        private string txtMsgMessage = "Message";
        private string txtMsgQuestion = "Question";
        private string txtMsgError = "Error";
        /// <summary>
        /// Set from the DistUnit registry value; any stored value other than 1 or 2 leaves it at
        /// the enum's default.
        /// </summary>
        private DistEnum distEnum;
        private string folderApplication = "";
        private string folderAppData = "";
        private UnitManager unitManager = new UnitManager();
        private SiRegistry registry;
        /// <summary>
        /// Multiplier for the panel height in Form1_SizeChanged, read from WindowHeightFactor and
        /// clamped to 0.5–2.0.
        /// </summary>
        private double heightFactor = 1;

        /// <summary>
        /// While its state is true, Form1_FormClosing cancels every close request.
        /// </summary>
        private CloseHandling avoidClosing = new CloseHandling(false);

        public Form1()
        {
            try
            {
                // AppArmor starts before anything else; a missing endpoint shows a message and
                // then throws, so the form is never constructed.
                AppArmor.Initialize();
            }
            catch (System.ServiceModel.EndpointNotFoundException)
            {
                MessageBox.Show("The licensing component could not be found. Try to re-install the application.", "Installation Corrupted", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                throw new InvalidProgramException("Installation corrupted");
            }

            InitializeComponent();

            // The designer assigns null to analysisDataPanel.Parent, so the form is set here after
            // InitializeComponent; analysisDataPanel_SizeChanged assigns it again on every resize.
            analysisDataPanel.Parent = this;

            registry = new SiRegistry(@"Brimeto", @"ValraVan");
            // Starts with Sections disabled and Analysis Settings enabled (if an AppArmor check
            // passes) and stores 6 as LastPanel, the same steps buttonAnalysis_Click repeats.
            EnableAnalysis(false);
            Registry.WriteKeyDWord("Main", "LastPanel", 6);

            // The panel becomes visible only once the form is first shown.
            Shown += LoadAnalysis;

            // WindowState falls back to the current state; the stored size and location are
            // applied only when the window does not start maximized.
            FormWindowState storedWindowState = (FormWindowState)Registry.ReadKeyDWord("Main", "WindowState", (int)WindowState);

            WindowState = storedWindowState;

            if (storedWindowState != FormWindowState.Maximized)
            {
                this.Width = registry.ReadKeyDWord("Main", "WindowWidth", this.Width);
                this.Height = registry.ReadKeyDWord("Main", "WindowHeight", this.Height);
                Location = new System.Drawing.Point(registry.ReadKeyDWord("Main", "WindowLocationX", Location.X), registry.ReadKeyDWord("Main", "WindowLocationY", Location.Y));
            }

            //: Load event is required to avoid side effects if Form1_SizeChanged event is raised after reading AnalysisSplitterDistance
            Load += (sender, args) =>
            {
                int sd = registry.ReadKeyDWord("Main", "AnalysisSplitterDistance", 280);
                analysisDataPanel.SetSplitterDistance(sd);
            };

            try
            {
                // Any read or parse failure gives 1.0; the clamp then turns, for example, a stored
                // 3.0 into 2.0 and 0.2 into 0.5.
                heightFactor = Format.ToDouble(registry.ReadKeyString("Main", "WindowHeightFactor", "1.0"));
            }
            catch (System.Exception)
            {
                heightFactor = 1.0;
            }
            heightFactor = Math.Min(Math.Max(heightFactor, 0.5), 2.0);
            // Only a factor other than 1.0 needs an immediate resize pass here.
            if (!heightFactor.Equals(1.0))
            {
                Form1_SizeChanged(null, null);
            }

            // FolderApplication is the folder of the executing assembly's first module; language
            // files are looked up in its Languages subfolder.
            string moduleName = Path.GetFullPath(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
            FolderApplication = Path.GetDirectoryName(moduleName);

            try
            {
                // Builds the per-user folder under roaming AppData and creates it if it is
                // missing; a failure is only reported with the (Form-1) tag, and construction
                // continues.
                FolderAppData = SiRegistry.FolderAppDataRoaming()
                              + @"\Brimeto\ValraVan";
                if (!Directory.Exists(FolderAppData))
                    Directory.CreateDirectory(FolderAppData);
            }
            catch (System.Exception ex)
            {
                MessageBoxError(ex.Message + "(Form-1)");
            }

            try
            {
                // The language name defaults to English, and the file is
                // FolderApplication\Languages\<name>.gxl, e.g. ...\Languages\English.gxl.
                string activeLanguage = Registry.ReadKeyString("Language", "English");
                languageDoc.Load(FolderApplication + "\\Languages\\" + activeLanguage + ".gxl");
                UpdateLanguage(languageDoc.SelectSingleNode("DataSet/Form1"));
            }
            catch (System.Exception)
            {
                //: Exception if not installed, ... but can use hard coded texts
            }

            // If neither AppArmor.Check(202u) nor AppArmor.Check(210u) passes, the dialog is shown
            // but construction goes on; the same pair gates buttonAnalysis_Click and
            // EnableAnalysis.
            if (!AppArmor.Check(202u) && !AppArmor.Check(210u))
                LicenseErrorDialog.Show(202u, LanguageDoc, this);

            // A stored 1 gives FEET and 2 gives FOOT; preferencesToolStripMenuItem_Click writes
            // (int)DistEnum back under the same key.
            int i = registry.ReadKeyDWord("DistUnit", 0);
            if (i == 1) distEnum = DistEnum.FEET;
            else if (i == 2) distEnum = DistEnum.FOOT;
            unitManager = new UnitManager(distEnum, default(AngleEnum));
        }

        /// <summary>
        /// Shown handler that makes the panel visible and then unsubscribes itself, so later Shown
        /// events do nothing.
        /// </summary>
        private void LoadAnalysis(object sender, EventArgs args)
        {
            analysisDataPanel.Visible = true;
            analysisDataPanel.Show();
            Shown -= LoadAnalysis;
        }

        #region Properties

        public CloseHandling AvoidClosing
        {
            get { return avoidClosing; }
            set { avoidClosing = value; }
        }
        public UnitManager UnitManager
        {
            get { return unitManager; }
            set { unitManager = value; }
        }
        public DistEnum DistEnum { get => distEnum; set => distEnum = value; }

        public string FolderApplication { get => folderApplication; set => folderApplication = value; }

        public string FolderAppData { get => folderAppData; set => folderAppData = value; }

        public SiRegistry Registry { get => registry; set => registry = value; }

        public double HeightFactor { get => heightFactor; set => heightFactor = value; }

        public XmlDocument LanguageDoc { get => languageDoc; }

        #endregion

        private void buttonAnalysis_Click(object sender, EventArgs e)
        {
            // Returns silently unless one of the two AppArmor checks passes; otherwise it resets
            // the menu items and LastPanel as the constructor does and shows the panel, reporting
            // failures with the (Form-7) tag.
            if (!AppArmor.Check(202u) && !AppArmor.Check(210u))
                return;

            try
            {
                EnableAnalysis(false);
                Registry.WriteKeyDWord("Main", "LastPanel", 6);
                analysisDataPanel.Visible = true;
                analysisDataPanel.Show();
            }
            catch (System.Exception ex)
            {
                MessageBoxError(ex.Message + "(Form-7)");
            }
        }

        /// <summary>
        /// MessageBoxWarning uses the same txtMsgMessage caption as MessageBoxMessage and differs
        /// only in its icon.
        /// </summary>
        public void MessageBoxWarning(string msg)
        {
            MessageBox.Show(msg, txtMsgMessage, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public void MessageBoxMessage(string msg)
        {
            MessageBox.Show(msg, txtMsgMessage, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public void MessageBoxError(string msg)
        {
            MessageBox.Show(msg, txtMsgError, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public DialogResult MessageBoxYesNo(string msg)
        {
            return MessageBox.Show(msg, txtMsgQuestion, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }

        /// <summary>
        /// Fits the panel between its top edge and 43 pixels above the form's bottom, then scales
        /// the result by heightFactor. For example, Height 700 and panel Y 24 give 633, and a
        /// factor of 0.8 gives 506. Neither argument is used, which lets the constructor call it
        /// with nulls.
        /// </summary>
        public void Form1_SizeChanged(object sender, EventArgs e)
        {
            int h = this.Height - analysisDataPanel.Location.Y - 43;
            h = (int)(h * heightFactor);
            analysisDataPanel.Height = h;
            analysisDataPanel.ChangeSize();
        }

        /// <summary>
        /// Copies the text of each known child element onto its menu item or caption field and
        /// skips unknown names. A null node, i.e. a missing Form1 section, throws
        /// NullReferenceException, which is swallowed so the current texts stay.
        /// </summary>
        public void UpdateLanguage(XmlNode node)
        {
            try
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    // window labels
                    if (child.Name == "title") this.Text = child.InnerText;
                    else if (child.Name == "txtAnalysis") toolStripMenuAnalysis.Text = child.InnerText;
                    else if (child.Name == "txtExtra") toolStripMenuExtra.Text = child.InnerText;
                    else if (child.Name == "txtAnalysisSections") toolStripMenuItemSections.Text = child.InnerText;
                    else if (child.Name == "txtAnalysisSettings") toolStripMenuItemAnalysisSettings.Text = child.InnerText;
                    else if (child.Name == "buttonPreferences") toolStripMenuItemPreferences.Text = child.InnerText;
                    else if (child.Name == "txtAbout") toolStripMenuItemAbout.Text = child.InnerText;
                    else if (child.Name == "txtMsgMessage") txtMsgMessage = child.InnerText;
                    else if (child.Name == "txtMsgQuestion") txtMsgQuestion = child.InnerText;
                    else if (child.Name == "txtMsgError") txtMsgError = child.InnerText;
                    else if (child.Name == "txtSelectGedoScan") txtSelectGedoScan = child.InnerText;
                    else if (child.Name == "txtApplication") txtApplication = child.InnerText;
                }
            }
            catch (System.NullReferenceException)
            {
            }
        }

        /// <summary>
        /// The two menu items are mutually exclusive: ena true enables only Sections, false enables
        /// only Analysis Settings, and both stay disabled when neither AppArmor check passes.
        /// </summary>
        public void EnableAnalysis(bool ena)
        {
            bool ctrl = AppArmor.Check(202u) || AppArmor.Check(210u);

            toolStripMenuItemSections.Enabled = ena & ctrl;
            toolStripMenuItemAnalysisSettings.Enabled = (!ena) & ctrl;
        }

        private void Form1_LocationChanged(object sender, EventArgs e)
        {
            // Moving the window hides any tooltip of the visible panel.
            if (analysisDataPanel.Visible)
                analysisDataPanel.HideTooltip();
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A set state cancels the close after showing its message, if it has one; nothing is
            // saved in that case.
            if (avoidClosing.state == true)
            {
                if (avoidClosing.message.Length > 0)
                    MessageBoxMessage(avoidClosing.message);
                e.Cancel = true;
                return;
            }

            // Layout is saved only when the window is not minimized; a width of 100 or less, a
            // height of 20 or less, and negative coordinates are not written, so the earlier
            // stored values remain.
            if (WindowState != FormWindowState.Minimized)
            {
                if (this.Width > 100)
                    Registry.WriteKeyDWord("Main", "WindowWidth", this.Width);
                if (this.Height > 20)
                    Registry.WriteKeyDWord("Main", "WindowHeight", this.Height);
                if (Location.X >= 0)
                    Registry.WriteKeyDWord("Main", "WindowLocationX", Location.X);
                if (Location.Y >= 0)
                    Registry.WriteKeyDWord("Main", "WindowLocationY", Location.Y);
                Registry.WriteKeyDWord("Main", "WindowState", (int)WindowState);
                if (analysisDataPanel != null)
                {
                    int d = analysisDataPanel.GetSplitterDistance();
                    Registry.WriteKeyDWord("Main", "AnalysisSplitterDistance", d);
                }
            }

            // The panel saves its own state whenever it is visible, even if the window is
            // minimized.
            if ((analysisDataPanel != null) && analysisDataPanel.Visible)
                analysisDataPanel.SaveCurrentState();
        }

        private void preferencesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            FormPreferences preferencesDlg = new FormPreferences(this);
            preferencesDlg.ShowDialog();

            if (preferencesDlg.DialogResult == DialogResult.OK)
            {
                // The language and unit are written to the registry before the file loads, so an
                // unreadable file still leaves the new name stored for the next start and only
                // reports "Language not available!".
                registry.WriteKeyString("Language", preferencesDlg.SelectedLanguage);

                DistEnum = preferencesDlg.SelectedDistEnum;
                registry.WriteKeyDWord("DistUnit", (int)DistEnum);
                // Replaced with a UnitManager built from the new unit alone, without the AngleEnum
                // argument the constructor passes.
                unitManager = new UnitManager(distEnum);

                try
                {
                    XmlDocument newLanguageDoc = new XmlDocument();
                    newLanguageDoc.Load(FolderApplication + "\\Languages\\" + preferencesDlg.SelectedLanguage + ".gxl");
                    languageDoc.LoadXml(newLanguageDoc.OuterXml);
                    UpdateLanguage(languageDoc.SelectSingleNode("DataSet/Form1"));
                    // The panel re-reads its texts only while it is visible.
                    if (analysisDataPanel != null && (analysisDataPanel.Visible))
                        analysisDataPanel.UpdateLanguage();
                }
                catch (System.Exception)
                {
                    MessageBoxError("Language not available!");
                }
            }
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            FormAbout aboutDlg = new FormAbout(this);
            aboutDlg.ShowDialog();
        }

        private void analysisDataPanel_SizeChanged(object sender, EventArgs e)
        {
            analysisDataPanel.Parent = this;
        }

        private void toolStripMenuItemSections_Click(object sender, EventArgs e)
        {
            // Goes through buttonAnalysis_Click and so inherits its AppArmor check.
            buttonAnalysis_Click(null, null);
        }

        private void toolStripMenuItemAnalysisSettings_Click(object sender, EventArgs e)
        {
            if (analysisDataPanel == null) 
                return;

            analysisDataPanel.ToolStripItemModifyCommonParameters_Click(null, null);
        }

        private void buttonGedoScan_Click(object sender, EventArgs e)
        {
            // Looks for the executable in this order: filex86 (built from ProgramW6432), filex64
            // (built from ProgramFiles), the GEDOScan2Exe registry path if that file exists and
            // ends in .exe, and finally a file dialog whose choice is stored under that key.
            var environmentVariables = Environment.GetEnvironmentVariables();
            string programFiles = (string)environmentVariables["ProgramFiles"];
            string programFilesX86 = (string)environmentVariables["ProgramW6432"];

            string filex86 = programFilesX86 + @"\Brimeto\GEDO Scan Office 2\GedoScanOffice2.exe";
            string filex64 = programFiles + @"\Brimeto\GEDO Scan Office 2\GedoScanOffice2.exe";

            Process valraVan = new Process();


            if (System.IO.File.Exists(filex86))
                valraVan.StartInfo.FileName = filex86;
            else
            if (System.IO.File.Exists(filex64))
                valraVan.StartInfo.FileName = filex64;
            else
            {
                string gedoScan2Exe = Registry.ReadKeyString("GEDOScan2Exe", "");
                if (System.IO.File.Exists(gedoScan2Exe) && gedoScan2Exe.EndsWith(".exe"))
                    valraVan.StartInfo.FileName = gedoScan2Exe;
                else
                {
                    // Create new openFile and filter only exe-files
                    OpenFileDialog gedoDlg = new OpenFileDialog();
                    gedoDlg.Title = txtSelectGedoScan;
                    gedoDlg.DefaultExt = "exe";
                    gedoDlg.Filter = txtApplication + "|*.exe";
                    // An error while presetting the dialog's folder or file name is reported and
                    // returns without starting anything.
                    try
                    {
                        gedoDlg.InitialDirectory = programFilesX86;
                        gedoDlg.FileName = "GEDOScan2.exe";
                    }
                    catch (System.Exception ex)
                    {
                        MessageBoxError(ex.Message);
                        return;
                    }

                    // Cancelling the dialog starts nothing and leaves the stored path unchanged.
                    if (gedoDlg.ShowDialog() != DialogResult.OK)
                        return;

                    Registry.WriteKeyString("GEDOScan2Exe", gedoDlg.FileName);

                    // start GedoScan2-exe
                    valraVan.StartInfo.FileName = gedoDlg.FileName;
                }
            }
            // The working directory is always the folder of the chosen executable.
            valraVan.StartInfo.WorkingDirectory = Path.GetDirectoryName(valraVan.StartInfo.FileName);
            try
            {
                valraVan.Start();
            }
            finally
            {
                valraVan.Dispose();
            }
        }

        /// <summary>
        /// Flag and message pair read by Form1_FormClosing; other code changes it through
        /// AvoidClosing, and a non-empty message is shown each time a close is refused.
        /// </summary>
        public class CloseHandling
        {
            public bool state;
            public string message = "";

            public CloseHandling(bool st, string ms)
            {
                state = st;
                message = ms;
            }
            public CloseHandling(bool st)
            {
                state = st;
                message = "";
            }
        }
    }
}
