/*
 * Lets the user pick a language and a distance unit. On load it lists the .gxl files from the
 * parent's Languages folder and the three DistEnum values, preselecting the stored language and
 * the parent's current unit. Language changes go straight into SelectedLanguage, and the OK button
 * maps the unit index to SelectedDistEnum. Form1 reads both properties after ShowDialog returns
 * OK.
 */
using Veldemex.Units;
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace ValraVan
{
    public partial class FormPreferences : Form
    {
        /// <summary>
        /// Overwritten in FormPreferences_Load from the registry, and then by each change in the
        /// language combo box.
        /// </summary>
        private string selectedLanguage = "English";
        private DistEnum selectedDistEnum;
        /// <summary>
        /// Supplies the registry, application folder, current unit and language document read
        /// during load.
        /// </summary>
        private readonly Form1 parent;    // parent dialog window

        public FormPreferences(Form1 par)
        {
            parent = par;

            InitializeComponent();
            CenterToParent();
        }

        // ok-button sets them
        public string SelectedLanguage
        {
            get { return selectedLanguage; }
            set { selectedLanguage = value; }
        }
        public DistEnum SelectedDistEnum
        {
            get { return selectedDistEnum; }
            set { selectedDistEnum = value; }
        }

        #region Events

        private void FormPreferences_Load(object sender, EventArgs e)
        {
            // init language-combobox
            selectedLanguage = parent.Registry.ReadKeyString("Language", "English");
            string[] filenames = Directory.GetFiles(parent.FolderApplication + "\\Languages", "*.gxl");
            int selIdx = -1;
            for (int i = 0; i < filenames.Length; i++)
            {
                string name = Path.GetFileName(filenames[i]);
                // Drops the four-character extension, e.g. English.gxl becomes English; items are
                // added in file order, so i is also the combo index.
                name = name.Substring(0, name.Length - 4);
                comboBoxLanguage.Items.Add(name);
                if (String.Compare(name, selectedLanguage, true) == 0)
                    selIdx = i;
            }
            // A match raises comboBoxLanguage_SelectedIndexChanged, which stores the file's
            // spelling (a registry value "english" becomes "English"). With no match the index
            // stays -1 and selectedLanguage keeps the registry value.
            comboBoxLanguage.SelectedIndex = selIdx;

            //: Meter, Feet, Foot
            comboBoxUnits.Items.Add((DistEnum.METER).ToString());
            comboBoxUnits.Items.Add((DistEnum.FEET).ToString());
            comboBoxUnits.Items.Add((DistEnum.FOOT).ToString());
            // A parent unit outside these three leaves no unit selected, and buttonOk_Click then
            // falls back to METER.
            if (parent.DistEnum == DistEnum.METER)
                comboBoxUnits.SelectedIndex = 0;
            else if (parent.DistEnum == DistEnum.FEET)
                comboBoxUnits.SelectedIndex = 1;
            else if (parent.DistEnum == DistEnum.FOOT)
                comboBoxUnits.SelectedIndex = 2;

            UpdateLanguage(parent.LanguageDoc.SelectSingleNode("DataSet/Preferences"));
        }

        /// <summary>
        /// Closing is handled by the button's Cancel DialogResult, so Form1 ignores the selections.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            // Runs before the dialog closes with the button's OK DialogResult; index 0 or -1 both
            // give METER.
            int index = comboBoxUnits.SelectedIndex;
            if (index == 1)
                selectedDistEnum = DistEnum.FEET;
            else if (index == 2)
                selectedDistEnum = DistEnum.FOOT;
            else
                selectedDistEnum = DistEnum.METER;
        }

        private void comboBoxLanguage_SelectedIndexChanged(object sender, EventArgs e)
        {
            selectedLanguage = (string)comboBoxLanguage.SelectedItem;
        }

        #endregion

        /// <summary>
        /// Any exception is swallowed, e.g. from a null node when the file has no Preferences
        /// section, and the designer texts then remain.
        /// </summary>
        public void UpdateLanguage(XmlNode node)
        {
            try
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    if (child.Name == "FormPreferences") Text = child.InnerText;
                    else if (child.Name == "labelLanguage") labelLanguage.Text = child.InnerText;
                    else if (child.Name == "labelUnits") labelUnits.Text = child.InnerText;
                    else if (child.Name == "buttonCancel") buttonCancel.Text = child.InnerText;
                    else if (child.Name == "buttonOk") buttonOk.Text = child.InnerText;
                }
            }
            catch (Exception)
            {
            }
        }

    }
}
