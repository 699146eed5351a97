/*
 * Holds a section's station and track name. LinkChainageLine attaches the station to a chainage
 * line, or detaches it.
 */
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Utilities
{
    public class SectionMetaDataObject
    {
        /// <summary>
        /// A backing field is needed because Station.SetChainageLine takes the station by reference
        /// and may replace it.
        /// </summary>
        private Station? _station;

        public Station? Station
        {
            get => _station;
            set => _station = value;
        }

        public string? Track { get; set; }

        /// <summary>
        ///     Associates this station with the specified chainage line or removes any association if the
        ///     <paramref name="chainageLine" /> is <c>null</c>.
        /// </summary>
        /// <param name="chainageLine">
        ///     The chainage line to associate this station with or <c>null</c>.
        /// </param>
        public void LinkChainageLine(ChainageLine? chainageLine)
        {
            // Without a station there is nothing to link.
            if (_station is not Rw.Core.Track.Station station)
                return;
            Rw.Core.Track.Station.SetChainageLine(ref station, chainageLine);
            _station = station;
        }
    }
}
