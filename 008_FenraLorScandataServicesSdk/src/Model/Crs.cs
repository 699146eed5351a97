namespace FenraLor.ScandataServices.Sdk.Model
{
    /// <summary>
    /// Descriprion of a CRS of a scan data project.
    /// </summary>
    public class Crs
    {
        /// <summary>
        /// A coordinate reference system identifier, for example epsg:2225
        /// </summary>
        public string Format { get; set; }

        /// <summary>
        /// A coordinate reference system in WKT, for example PROJCS["NAD_1983_2011_StatePlane_Indiana_East_FIPS_1301",GEOGCS["RALVORIA_NAD_1983_2011",DATUM["D_NAD_1983_2011",SPHEROID["GRS_1980",6378137.0,298.257222101]],PRIMEM["Greenwich",0.0],UNIT["Degree",0.0174532925199433]],PROJECTION["Transverse_Mercator"],PARAMETER["standard_parallel_1",39.6666666666667],PARAMETER["standard_parallel_2",39.6666666666667],PARAMETER["latitude_of_origin",37.5],PARAMETER["central_meridian",-86.1666666666667],PARAMETER["scale_factor",0.999966666666667],UNIT["Foot_US",0.304800609601219]]
        /// </summary>
        public string Text { get; set; }
    }
}
