/*
 * Keeps the drawing's layers in a list that always starts with a layer "0", which is also the
 * first current layer. Adding and lookup match names case-insensitively, so "Walls" and "WALLS"
 * count as one layer. AllOff compares names with the current layer case-sensitively and leaves
 * only that layer on.
 */
using System.Collections.Generic;
using System.Drawing;

namespace ZalvaVia
{
    [System.Serializable]
    public class SiLayerList : List<SiLayer>
    {
        private SiLayer currentLayer;

        public SiLayerList()
        {
            this.Add(new SiLayer("0", Color.White, "0"));
            currentLayer = this[0];             // Default
        }

        public SiLayer CurrentLayer
        {
            get { return currentLayer; }
            set { currentLayer = value; }
        }

        /// <summary>
        /// This hides List.Add rather than overriding it, so a call made through a
        /// List&lt;SiLayer&gt; reference skips the duplicate check. Here a name clash returns false
        /// and leaves the list unchanged.
        /// </summary>
        public bool Add(SiLayer layer)
        {
            foreach(SiLayer l in this)
            {
                if(string.Compare(layer.Name, l.Name, true) == 0)
                {
                    return false;       // Layer name exists already
                }
            }
            base.Add(layer);
            return true;
        }

        public void AllOff()
        {
            foreach (SiLayer l in this)
            {
                if(l.Name == CurrentLayer.Name)
                {
                    l.IsOn = true;
                }
                else
                {
                    l.IsOn = false;
                }
            }
        }

        public void AllOn()
        {
            foreach (SiLayer l in this)
            {
                l.IsOn = true;
            }
        }

        public SiLayer GetByName(string name)
        {
            foreach (SiLayer l in this)
            {
                if(string.Compare(l.Name, name, true) == 0)
                {
                    return l;
                }
            }
            return null;
        }

        public SiLayerList Clone()
        {
            SiLayerList ll = new SiLayerList();
            // The new list already holds its own default "0". The loop's copy of layer "0" is then
            // refused by Add as a duplicate, so index 0 keeps the clone made here.
            if (GetByName("0") != null)
            {
                ll[0] = this[0].Clone();        // First layer has always the name "0" and exists
            }
            foreach (SiLayer l in this)
            {
                ll.Add(new SiLayer(l));
            }
            // The clone's current layer is the copy that carries the source's current layer name.
            ll.currentLayer = currentLayer == null ? null : ll.GetByName(currentLayer.Name);        // Names must be the same!
            return ll;
        }

    }

}
