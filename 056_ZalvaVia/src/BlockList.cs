/*
 * Gathers geometry objects into a named BlockItem through AllGeoLists.AddObject, and keeps such
 * items in a list searched by exact, case-sensitive name.
 */
using System.Collections.Generic;

namespace ZalvaVia
{
    /// <summary>
    /// BlockItem consists of a List of GeoObjects and the propeties for each
    /// GeoObject type.
    /// </summary>
    public class BlockItem
    {
        private string name = "";
        private AllGeoLists allGeoLists = new AllGeoLists();
        
        /// <summary>
        /// Get/Set AllGeoLists
        /// </summary>
        public AllGeoLists AllGeoLists
        {
            get { return allGeoLists; }
            set { allGeoLists = value; }
        }

        /// <summary>
        /// Get/Set Name
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public BlockItem Clone()
        {
            return new BlockItem() { name = this.name, AllGeoLists = this.AllGeoLists.Clone() };
        }

        public BlockItem AddObject(SiGeoObject obj)
        {
            allGeoLists.AddObject(obj);
            return this;
        }
    }
    
    public class BlockList : List<BlockItem>
    {
        public BlockItem GetBlock(string name)
        {
            foreach (BlockItem b in this)
            {
                if (b.Name == name)
                {
                    // Returns a clone of the first match, so callers can change the result without
                    // touching the stored item. SiBlockList.GetBlock, by contrast, returns the
                    // stored block itself.
                    return b.Clone();
                }
            }
            // An unknown name yields a new empty item that is not added to the list.
            return new BlockItem();      // return empty block
        }
    }

}
