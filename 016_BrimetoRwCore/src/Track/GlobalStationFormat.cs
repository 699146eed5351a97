/*
 * Notation of global stations: plain meters, German (km with one decimal + meters) or Scandinavian (km + meters); the other spellings are aliases.
 */
namespace Brimeto.Rw.Core.Track
{
    /// <summary>
    /// Notation of global stations: plain meters, German (km with one decimal + meters) or Scandinavian (km + meters); the other spellings are aliases
    /// </summary>
    public enum GlobalStationFormat
    {
        Default = 0,
        Germany,
        Scandinavia,
        None = Default,
        Integer = Default,
        Station2D = Default,
        Metric = Default,
        MetersFormatted = Default,
        Adaptive = Default,
        WithOffset = Default,
        Full = Default,
        OneDecimalWithGluedStation100 = Germany,
        FormattedMeter = Germany,
        Kilometers = Scandinavia,
        km = Scandinavia,
        FullKm = Scandinavia,
        MetersKilometers = Scandinavia,
        MainStationThenMeters = Scandinavia,
        FormattedKms = Scandinavia,
    }
}
