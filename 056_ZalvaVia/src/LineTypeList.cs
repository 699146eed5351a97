/*
 * Plain name tables for text styles, line types and dimension styles. Each item is a name with one
 * free-text string: a style for text styles, and a description for the other two. Only
 * TextStyleList offers a lookup.
 */
using System.Collections.Generic;

namespace ZalvaVia
{
    public class TextStyleListItem
    {
        /// <summary>
        /// New text styles default to the name "STANDARD", so an unnamed style is still found by
        /// FindName("standard").
        /// </summary>
        string name = "STANDARD";
        string style = "";

        public string Name
        {
            set { name = value; }
            get { return name; }
        }

        public string Style
        {
            set { style = value; }
            get { return style; }
        }
    }

    public class TextStyleList : List<TextStyleListItem>
    {
        /// <summary>
        /// Returns the index of the first case-insensitive match, or -1. For example, with
        /// ["STANDARD", "Bold"], FindName("bold") gives 1 and FindName("Thin") gives -1.
        /// </summary>
        public int FindName(string name)
        {
            for(int i = 0; i < Count;i++)
            {
                if (string.Compare(name, this[i].Name, true) == 0)
                {
                    return i;
                }
            }
            return -1;
        }
    }

    public class LineTypeListItem
    {
        string name = "";
        string descr = "";

        public string Description
        {
            set { descr = value; }
            get { return descr; }
        }

        public string Name
        {
            set { name = value; }
            get { return name; }
        }
    }

    public class LineTypeList : List<LineTypeListItem>
    {
    }

    public class DimensionListItem
    {
        string name = "";
        string descr = "";

        public string Description
        {
            set { descr = value; }
            get { return descr; }
        }

        public string Name
        {
            set { name = value; }
            get { return name; }
        }
    }

    public class DimensionList : List<DimensionListItem>
    {
    }
}
