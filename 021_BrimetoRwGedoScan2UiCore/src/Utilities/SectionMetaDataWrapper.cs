/*
 * Maps a stored SectionMetaData record to a SectionMetaDataObject used by the UI.
 */
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.DB.Models;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Utilities
{
    public class SectionMetaDataWrapper
    {
        public static SectionMetaDataObject ConvertStationObjectToSectionMetaDataObject(
            SectionMetaData sectionMetaData)
        {
            // The station is created with no chainage line. Callers can attach one later through
            // LinkChainageLine.
            var metaDataObject = new SectionMetaDataObject
            {
                Station = new Station(sectionMetaData.DbStation.Station, sectionMetaData.DbStation.IsOverLength, null),
                Track = sectionMetaData.Track
            };
            return metaDataObject;
        }
    }
}
