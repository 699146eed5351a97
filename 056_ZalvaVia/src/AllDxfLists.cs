/*
 * Holds a complete drawing: the shape lists plus the layer, block, text style, line type and
 * dimension style tables, and a long counter Maxref. ReadFromDxf first resets every table to empty
 * and Maxref to zero. It then loads the file through SiReadDxf and, only when loading succeeds,
 * takes each table and the counter from the reader's GesamtListe.
 */
namespace ZalvaVia
{
    public class AllDxfLists
    {
        private AllGeoLists geoObjects = new AllGeoLists();
        private LayerList layers = new LayerList();
        private BlockList blocks = new BlockList();
        private TextStyleList textstyles = new TextStyleList();
        private LineTypeList linetypes = new LineTypeList();
        private DimensionList dimensiondefs = new DimensionList();
        private long maxref = 0;

        public AllGeoLists GeoObjects
        {
            set { geoObjects = value; }
            get { return geoObjects; }
        }

        public LayerList Layers
        {
            set { layers = value; }
            get { return layers; }
        }

        public BlockList Blocks
        {
            set { blocks = value; }
            get { return blocks; }
        }

        public TextStyleList Textstyles
        {
            set { textstyles = value; }
            get { return textstyles; }
        }

        public long Maxref
        {
            set { maxref = value; }
            get { return maxref; }
        }

        public LineTypeList Linetypes
        {
            set { linetypes = value; }
            get { return linetypes; }
        }

        public DimensionList DimensionDefs
        {
            set { dimensiondefs = value; }
            get { return dimensiondefs; }
        }

        /// <summary>
        /// Returns the loader's success flag. Because the reset runs before loading, a failed load
        /// leaves this object with all lists empty and maxref at zero, so the previously held
        /// drawing is gone either way.
        /// </summary>
        public bool ReadFromDxf(string filename)
        {
            geoObjects = new AllGeoLists();
            blocks = new BlockList();
            layers = new LayerList();
            textstyles = new TextStyleList();
            linetypes = new LineTypeList();
            dimensiondefs = new DimensionList();
            maxref = 0;
            SiReadDxf read = new SiReadDxf();
            bool erg = read.LoadDxfFile(filename);
            if (erg)
            {
                // Each table is taken over by assignment from the reader's result, which includes
                // DimensionDefs and Maxref.
                geoObjects = read.GesamtListe.GeoObjects;
                blocks = read.GesamtListe.Blocks;
                layers = read.GesamtListe.Layers;
                textstyles = read.GesamtListe.Textstyles;
                linetypes = read.GesamtListe.Linetypes;
                maxref = read.GesamtListe.Maxref;
                dimensiondefs = read.GesamtListe.DimensionDefs;
            }
            return erg;
        }
    }
}
