/*
 * Loads every geometry object from a drawing file into one list. An overload also applies a
 * layer's properties to that list.
 */
using System.IO;
using ZalvaVia;

namespace ValraVan.Core
{
    public static class RailFigureDxfReader
    {
        public static SiGeoObjectList ReadObjListRailFigure(string filename)
        {
            SiGeoObjectList railF = new SiGeoObjectList();
            // A missing file gives an empty list instead of an exception.
            if (!File.Exists(filename))
                return railF;

            AllDxfLists lists = new AllDxfLists();
            lists.ReadFromDxf(filename);

            railF = lists.GeoObjects.AsSiGeoObjectList();
            return railF;
        }

        /// <summary>
        /// Applies the layer even when the file was missing, so the result may be an empty list
        /// that has the layer set.
        /// </summary>
        public static SiGeoObjectList ReadObjListRailFigure(string filename, SiLayer layer)
        {
            SiGeoObjectList railF = ReadObjListRailFigure(filename);
            railF.SetLayerProperties(layer);
            return railF;
        }
    }
}
