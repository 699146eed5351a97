/*
 * Status codes numbered 80 to 85, then 93 and 99; the values in between are not defined.
 */
namespace ValraVan.LiraExport.Enums
{
    public enum GisStatus : int
	{
		GisOk = 80,
		GisUngenau = 81,
		GisTransformationsfehler = 82,
		DbClearSuite = 83,
		KantenberechnungGeradeKnaKne = 84,
		Engstellenuebersicht = 85,
		PlaceLiraBewegt = 93,
		PlaceLiraAlsGeloeschtMarkiert = 99,
	}
}
