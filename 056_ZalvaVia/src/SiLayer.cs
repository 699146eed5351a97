/*
 * A layer record that extends LayerListItem with on/off and locked flags and a user-facing name.
 * The copy constructor and Set copy all seven values. IsEqual compares everything except the two
 * flags, while IsTheSame compares only the name; both compare text without regard to case.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ZalvaVia
{
    [System.Serializable]
    public class SiLayer : LayerListItem
    {
        bool isLocked = false;
        string userName = "";
        bool isOn = true;

        /// <summary>
        /// A null argument yields a default layer through Set from a fresh SiLayer(""): empty name,
        /// the base's white color, switched on and unlocked.
        /// </summary>
        public SiLayer(SiLayer la)
        {
            if (la != null)
            {
                this.Name = la.Name;
                this.Color = la.Color;
                this.AcadColor = la.AcadColor;
                this.LineType = la.LineType;
                this.isOn = la.isOn;
                this.isLocked = la.isLocked;
                this.userName = la.userName;
            }
            else
            {
                Set(new SiLayer(""));
            }
        }

        public SiLayer(string name)
        {
            Name = name;
        }

        public string UserName
        {
            set { userName = value; }
            get { return userName; }
        }

        public SiLayer(string name, Color col)
        {
            Name = name;
            Color = col;
        }

        public SiLayer(string name, Color col, string uname)
        {
            Name = name;
            Color = col;
            userName = uname;
        }

        public SiLayer(string name, Color col, string uname, DashStyle lt)
        {
            Name = name;
            Color = col;
            userName = uname;
            LineType = lt;
        }

        public void Set(SiLayer la)
        {
            Name = la.Name;
            Color = la.Color;
            AcadColor = la.AcadColor;
            LineType = la.LineType;
            isOn = la.isOn;
            isLocked = la.isLocked;
            userName = la.userName;
        }

        public bool IsOn
        {
            set { isOn = value; }
            get { return isOn; }
        }

        public bool IsLocked
        {
            set { isLocked = value; }
            get { return isLocked; }
        }

        /// <summary>
        /// The IsOn and IsLocked flags are ignored, so a hidden or locked copy still counts as
        /// equal. Color uses System.Drawing's Color equality, which also compares how the color was
        /// made. For example, Color.White is not equal to Color.FromArgb(255, 255, 255).
        /// </summary>
        public bool IsEqual(SiLayer la)
        {
            if (string.Compare(Name, la.Name, true) != 0) { return false; }
            if (Color != la.Color) { return false; } 
            if (AcadColor != la.AcadColor) { return false; } 
            if (string.Compare(userName, la.UserName, true) != 0) { return false; }
            if (LineType != la.LineType) { return false; }
            return true;
        }

        /// <summary>
        /// Compares names only, ignoring case; for example, "Walls" and "WALLS" match whatever
        /// their colors.
        /// </summary>
        public bool IsTheSame(SiLayer la)
        {
            if (string.Compare(Name, la.Name, true) != 0) { return false; }
            return true;
        }

        /// <summary>
        /// This Clone hides the base Clone rather than overriding it. Called through a
        /// LayerListItem reference, the base version runs and returns a plain LayerListItem without
        /// the flags or user name.
        /// </summary>
        public SiLayer Clone()
        {
            return new SiLayer(this);
        }
    }
}
