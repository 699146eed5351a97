/*
 * Design-time view model that builds its coordinate system from an embedded Base64 record, so the
 * view shows sample data without a database or saved files.
 */
namespace Brimeto.Rw.TGL.Wpf;

public sealed class DesignGeodeticCoordinateSystemViewModel : GeodeticCoordinateSystemViewModel
{
    /// <summary>
    /// Csib.Create parses this text and GeodeticCoordinateSystem.Create wraps the result, before
    /// the base constructor checks it for null.
    /// </summary>
    const string Base64 = @"VE5MIENTSUIAAAAAAAAmQEdlcm1hbnkvR0sAAEJheWVybiAxMgAAQmF5ZXJuIDEyAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAABAwAAQmF5ZXJuIDEyAABCZXNzZWwgMTg0MQAAH4XrSe1TWEHkg569Gz9YQV3tMJbhQIBA4SF9+qFVUkARUXB2HHt/QDdFUuS1XMG+PpZJ+OWC874m4LVsUBrlPuZ0ehwEAPA/DkJheWVybiAxMgAAAAAAAAAAAADV63vz6c7KPwAAAAAAAAAAAAAAAIgqUUEAAAAAAADwPwAAAAAAAPA/AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAUdlb2lkIEdyaWQAAEdDRzIwMTYgKEdlcm1hbnkpAABnY2cyMDE2X2RldS5nZ2YAAAAAAAHCVon1sOk/h0TnShhXxj86/v1mwbfuPySTEJy7Rs8/AQEBAQEBA0cAZQByAG0AYQBuAHkALwBHAEsAAABCAGEAeQBlAHIAbgAgADEAMgAAAEIAYQB5AGUAcgBuACAAMQAyAAAAAABCAGEAeQBlAHIAbgAgADEAMgAAAEIAZQBzAHMAZQBsACAAMQA4ADQAMQAAAEIAYQB5AGUAcgBuACAAMQAyAAAARwBlAG8AaQBkACAARwByAGkAZAAAAEcAQwBHADIAMAAxADYAIAAoAEcAZQByAG0AYQBuAHkAKQAAAAAAAAAAAAAAAAAAAHtHR0U9NDMyNjtHREU9NjMyNjt9AHtMRUU9NzAwNDt9AHtWU0U9NzgzNztWREU9MTE3MDt9AA==";

    public DesignGeodeticCoordinateSystemViewModel()
        : base(CoordinateSystems.GeodeticCoordinateSystem.Create(CoordinateSystems.Csib.Create(Base64)))
    {
    }
}
