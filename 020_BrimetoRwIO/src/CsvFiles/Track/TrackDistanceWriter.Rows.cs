/*
 * The row half of TrackDistanceWriter: the parameter block of the report (sampled range, sample
 * count and the smallest lateral distances) and the data table, one row per TrackDistanceObject in
 * the column order of WriteDataHeader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.Track;

namespace Brimeto.Rw.IO.CsvFiles.Track
{
    public partial class TrackDistanceWriter
    {
        /// <summary>
        /// Writes a fixed label, tabs and value per line: two tabs after the short labels and one
        /// after the two long "Min." labels. With an empty list only the point count (0) is
        /// written, because First, Last and Min would throw on no elements.
        /// </summary>
        private void WriteParameter(List<TrackDistanceObject> list)
        {
            char tab = '\t';
            this.WriteLine("Number of Points:" + new string(tab, 2) + list.Count);
            if (list.Count > 0)
            {
                // Begin and End come from the first and last element in list order, not from the
                // smallest and largest station.
                this.WriteLine("Begin Chainage:" + new string(tab, 2) + FormatStation(list.First().ReferenceTrackStation));
                this.WriteLine("End Chainage:" + new string(tab, 2) + FormatStation(list.Last().ReferenceTrackStation));
                // The minimum is taken over absolute laterals, so the side is ignored: laterals
                // -1.2 and 0.8 give 0.8.
                this.WriteLine("Min. Axis-To-Axis Lateral:" + tab + _small.FormatWithUnit(list.Min(m => Math.Abs(m.MiddleOffsetNonCanted.Lateral)), _nf));
                this.WriteLine("Min. Rail-To-Rail Lateral:" + tab + _small.FormatWithUnit(list.Min(m => Math.Abs(m.NearestOffsetNonCanted.Lateral)), _nf));
            }
            // The extra line break leaves an empty line between the parameter block and the data
            // table.
            Write(this.NewLine);
        }

        private void WriteTrack(List<TrackDistanceObject> list)
        {
            WriteDataHeader();
            foreach (var item in list)
            {
                // Eleven cells per row: the station with offset, the format number, the formatted
                // station, then lateral and height for middle canted, middle non-canted, nearest
                // canted and nearest non-canted. Any change to this order must match
                // WriteDataHeader.
                WriteFields(new[]
                {
                    item.ReferenceTrackStation.Format(GlobalStationFormat.WithOffset, _large, _nf),
                    ((int)_globalStationFormat).ToString(_nf),
                    FormatStation(item.ReferenceTrackStation),
                    _small.Format(item.MiddleOffsetCanted.Lateral, _nf), _small.Format(item.MiddleOffsetCanted.Height, _nf),
                    _small.Format(item.MiddleOffsetNonCanted.Lateral, _nf), _small.Format(item.MiddleOffsetNonCanted.Height, _nf),
                    _small.Format(item.NearestOffsetCanted.Lateral, _nf), _small.Format(item.NearestOffsetCanted.Height, _nf),
                    _small.Format(item.NearestOffsetNonCanted.Lateral, _nf), _small.Format(item.NearestOffsetNonCanted.Height, _nf)
                });
            }
        }

        /// <summary>
        /// Shared by the parameter block and the table, so the chainages in both appear in the same
        /// format and unit.
        /// </summary>
        private string FormatStation(Station station) => station.Format(_globalStationFormat, _large, _nf);
    }
}
