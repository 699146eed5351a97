/*
 * LayerListItem holds a layer's name, color, a numeric AcadColor and a DashStyle line type.
 * LayerList is a list of these items in which names are matched without regard to case. AddIfNot
 * keeps names unique and GetByName looks a layer up. Clone builds a new list of item copies, so
 * the copy's items can be edited without touching the source items.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ZalvaVia
{
    [System.Serializable]
    public class LayerListItem
    {
        string name = "";
        Color color = Color.White;
        int acadColor = 0;
        /// <summary>
        /// Left unset, this holds DashStyle.Solid, the enum's zero value; acadColor likewise starts
        /// at 0 and color at white.
        /// </summary>
        DashStyle lineType;

        public LayerListItem()
        {
        }

        /// <summary>
        /// Copies all four fields, reading the other item's private fields directly.
        /// </summary>
        public LayerListItem(LayerListItem it)
        {
            name = it.name;
            color = it.color;
            acadColor = it.acadColor;
            lineType = it.lineType;
        }

        public LayerListItem(string nam)
        {
            name = nam;
        }

        public LayerListItem(string nam, Color col)
        {
            name = nam;
            color = col;
        }

        public LayerListItem(string nam, Color col, DashStyle lt)
        {
            name = nam;
            color = col;
            lineType = lt;
        }

        public string Name
        {
            set { name = value; }
            get { return name; }
        }

        public Color Color
        {
            set { color = value; }
            get { return color; }
        }

        /// <summary>
        /// ColorR, ColorG and ColorB are read-only views of the color's channels; the alpha channel
        /// is not exposed.
        /// </summary>
        public byte ColorR
        {
            get { return color.R; }
        }

        public byte ColorG
        {
            get { return color.G; }
        }

        public byte ColorB
        {
            get { return color.B; }
        }

        public int AcadColor
        {
            set { acadColor = value; }
            get { return acadColor; }
        }

        public DashStyle LineType
        {
            set { lineType = value; }
            get { return lineType; }
        }

        /// <summary>
        /// Produces the same field-by-field copy as the copy constructor; Color and DashStyle are
        /// value types, so the copy holds its own values.
        /// </summary>
        public LayerListItem Clone()
        {
            return new LayerListItem() { name = name, color = color, acadColor = acadColor, lineType = lineType };
        }
    }

    public class LayerList : List<LayerListItem>
    {
        /// <summary>
        /// Linear scan, case-insensitive on the name only. For example, with "Wall" present, adding
        /// "WALL" returns false and leaves the list unchanged even if the color differs.
        /// </summary>
        public bool AddIfNot(LayerListItem layer)
        {
            foreach(LayerListItem li in this)
            {
                if (string.Compare(layer.Name, li.Name, true) == 0)
                {
                    return false;
                }
            }
            Add(layer);
            return true;
        }

        /// <summary>
        /// Returns the first case-insensitive match. When none matches, it returns a fresh default
        /// item (empty name, white, AcadColor 0) that is not added to the list, so callers never
        /// get null, but changes made to that item are not kept.
        /// </summary>
        public LayerListItem GetByName(string name)
        {
            foreach (LayerListItem li in this)
            {
                if (string.Compare(li.Name, name, true) == 0)
                {
                    return li;
                }
            }
            return new LayerListItem();
        }

        /// <summary>
        /// Each item is cloned, so the new list shares no item objects with this one.
        /// </summary>
        public LayerList Clone()
        {
            LayerList l2 = new LayerList();
            foreach(LayerListItem l in this)
            {
                l2.Add(l.Clone());
            }
            return l2;
        }
    }
}
