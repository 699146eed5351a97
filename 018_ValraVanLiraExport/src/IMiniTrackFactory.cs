/*
 * Contract for building a text record for an internal station, splitting it into chunks of limited
 * length, and exposing position and bearing values.
 */
using System.Collections.Generic;

namespace ValraVan.LiraExport
{
    public interface IMiniTrackFactory
    {
        string CreateMiniTrack(double internalStation);

        IEnumerable<string> Chunks(string minitrack, int maxLength);

        double Easting { get; }
        double Northing { get; }
        double Elevation { get; }
        double Bearing { get; }
    }
}
