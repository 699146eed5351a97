/*
 * Lists the scan file types the program knows. Each has an extension without a dot and a
 * description, and the list offers lookups by extension and a file-dialog filter string.
 */
using System.Collections.Generic;

namespace ValraVan
{
    [System.Serializable]
    public class FileExtensionItemList : List<FileExtensionItem>
    {
        public FileExtensionItemList()
        {
            this.Add(new FileExtensionItem("SC0", "Standard"));
            this.Add(new FileExtensionItem("SCP", "Platform profile"));
            this.Add(new FileExtensionItem("SCX", "Track interval profile"));
        }
        public FileExtensionItem GetByExtension(string ext)
        {
            foreach (FileExtensionItem item in this)
            {
                // The match ignores case, so "scp" finds "SCP". No match gives null here and -1
                // from IndexByExtension.
                if (string.Compare(item.Extension, ext, true) == 0)
                {
                    return item;
                }
            }
            return null;
        }
        public int IndexByExtension(string ext)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (string.Compare(this[i].Extension, ext, true) == 0)
                {
                    return i;
                }
            }
            return -1;
        }
    }

    [System.Serializable]
    public class FileExtensionItem
    {
        public string Extension = "";
        public string Description = "";

        public FileExtensionItem(string ext, string desc)
        {
            Extension = ext;
            Description = desc;
        }

        public string FilterString
        {
            // Builds one Windows Forms filter pair, such as "Platform profile|*.SCP". Several
            // items joined with "|" form a full Filter.
            get { return Description + "|*." + Extension; }
        }
    }
}
