/*
 * Pairs a name with a list of geometry objects to form a reusable symbol, such as a dimension
 * arrowhead, and keeps such blocks in a list searched by exact name.
 */
using System.Collections.Generic;

namespace ZalvaVia
{
    [System.Serializable]
    public class SiBlock
    {
        private string name = "";
        private SiGeoObjectList objList = new SiGeoObjectList();

        public SiGeoObjectList ObjLists
        {
            get { return objList; }
            set { objList = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public SiBlock Clone()
        {
            return new SiBlock() { name = this.name, objList = this.objList.Clone() };
        }

        public SiBlock AddObject(SiGeoObject obj)
        {
            objList.Add(obj);
            return this;
        }
    }
    

    public class SiBlockList : List<SiBlock>
    {
        public SiBlock GetBlock(string name)
        {
            foreach (SiBlock b in this)
            {
                if (b.Name == name)
                {
                    return b;
                }
            }
            // Names are compared case-sensitively. A missing name yields a fresh block that is not
            // in the list, so changes made to it are not kept.
            return new SiBlock();      // return empty block
        }

        public SiBlockList Clone()
        {
            SiBlockList bl = new SiBlockList();
            foreach (SiBlock b in this)
            {
                bl.Add(b.Clone());
            }
            return bl;
        }
    }
}
