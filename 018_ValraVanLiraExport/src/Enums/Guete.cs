namespace ValraVan.LiraExport.Enums
{
    /// <summary>
    /// Values are implicitly numbered 0 to 3, so the default is Ohne.
    /// </summary>
    public enum Guete
    {
        Ohne,
        Rechts,
        Links,
        Beidseitig
    }
}
