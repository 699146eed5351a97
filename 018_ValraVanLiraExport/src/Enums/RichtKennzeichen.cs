namespace ValraVan.LiraExport.Enums
{
    /// <summary>
    /// Codes 0, 1, 2 and 4; the value 3 is not defined.
    /// </summary>
    public enum RichtKennzeichen : int
    {
        EingleisigeStrecke = 0,
        Richtungsgleis = 1,
        Gegenrichtungsgleis = 2,
        Bahnhofsgleis = 4
    }
}
