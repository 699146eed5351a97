/*
 * Validates and holds a pair of track segments to be joined. TryCreate rejects null input, a
 * differing reference gauge or cant base, identical ids, and connections that are not valid for
 * the settings. The private constructor then fixes which segment lies left and which lies right.
 * CreateTrack picks a strategy object that reads this instance and builds the joined local track.
 * GetLeftSegment and GetRightSegment give the order along the track, whichever segment was named
 * master.
 */
using System;
using Brimeto.Rw.Core.Track.Merge.Strategies;

namespace Brimeto.Rw.Core.Track.Merge
{
    /// <summary>
    /// Track merge operation handler defining two tracks that are merged together 
    /// </summary>
    public class LocalTrackMerge
    {
        public static bool TryCreate(TrackSegment master, TrackSegment slave, TrackMergeSettings settings, 
                                        out LocalTrackMerge result)
        {
            // Invalid input is reported through the false return rather than by exceptions.
            if (master == null || slave == null || settings == null)
            {
                result = null;
                return false;
            }

            // Both segments must share the reference gauge and the cant base, and a slave with the
            // same Id as the master is refused.
            if (!master.ReferenceGauge.Equals(slave.ReferenceGauge) || !master.CantBase.Equals(slave.CantBase) || 
                master.Id.Equals(slave.Id))
            {
                result = null;
                return false;
            }

            // The search may find no connection at all, and a connection that is found must also
            // be valid for the settings.
            var connection = TrackMergeConnectionQuality.GetBestPossibleConnectionOrNull(master, slave);
            if (connection == null || !connection.IsValid(settings))
            {
                result = null;
                return false;
            }

            result = new LocalTrackMerge(master, slave, settings, connection);
            return true;
        }

        #region Properties

        private LocalTrackMerge(TrackSegment master, TrackSegment slave, TrackMergeSettings settings,
                                TrackMergeConnectionQuality connection)
        {
            // TryCreate has already excluded nulls; these checks guard the constructor itself.
            Master = master ?? throw new ArgumentNullException("master");
            Slave = slave ?? throw new ArgumentNullException("slave");
            Settings = settings ?? throw new ArgumentNullException("settings");
            ConnectionQuality = connection ?? throw new ArgumentNullException("connection");

            // The slave counts as appended when it is the right side of the chosen connection;
            // this flag alone decides left and right further down.
            IsSlaveAppended = connection.RightId.Equals(slave.Id);
            // Differing sources give Unspecified, which makes IsDesignData false and so stops
            // metadata merging in TrackMerge.
            TrackSource = master.UnmodifiedTrack.TrackSource == slave.UnmodifiedTrack.TrackSource ?
                            master.UnmodifiedTrack.TrackSource : BSplineTrackSource.Unspecified;
        }

        /// <summary>
        /// Returns track segment specified as master used during the merge operation.
        /// </summary>
        public TrackSegment Master { get; }

        /// <summary>
        /// Returns track segment specified as slave used during the merge operation.
        /// </summary>
        public TrackSegment Slave { get; }

        /// <summary>
        /// Gets the track source kind for the resulting track.
        /// If both merged tracks are from the same source, this is used to resulting merged track.
        /// Otherwise, 'Unspecified' value is used to indicate that result doesn't 
        /// have a common source of data.
        /// </summary>
        public BSplineTrackSource TrackSource { get; }

        /// <summary>
        /// Returns information about quality of the connection between the 
        /// <see cref="Master"/> and <see cref="Slave"/> track segments.
        /// </summary>
        public TrackMergeConnectionQuality ConnectionQuality { get; }

        /// <summary>
        /// Gets track merge settings used during joining tracks operation.
        /// </summary>
        public TrackMergeSettings Settings { get; }

        /// <summary>
        /// Gets flag indicating if slave track segment is appended to the master.
        /// In other words, it's starting station value is greater or equal to the master's end station value.
        /// </summary>
        public bool IsSlaveAppended { get; }

        /// <summary>
        /// Gets flag indicating if both tracks are design data kind.
        /// </summary>
        public bool IsDesignData => TrackSource == BSplineTrackSource.GedoDesignData;

        /// <summary>
        /// Gets value indicating if none of the track segments is reversed.
        /// </summary>
        public bool IsNoneReversed => !Master.IsSegmentReversed && !Slave.IsSegmentReversed;

        #endregion

        //----------------------------------------------------------------------

        #region Public methods

        public Geometry.LocalBSplineTrack CreateTrack(TrackMergeStrategy mergeStrategy)
        {
            // A new strategy object is built for each call.
            var strategy = CreateStrategy(mergeStrategy, this);
            return strategy.CreateTrack();
        }

        #endregion

        // --------------------------------------------------------------------

        #region Blend strategies

        private static ITrackMergeStrategy CreateStrategy(TrackMergeStrategy type, LocalTrackMerge data)
        {
            // Each enum value maps to one strategy class that takes this instance as its input;
            // unknown values throw ArgumentOutOfRangeException.
            switch (type)
            {
                case TrackMergeStrategy.StandardSymmetric:
                    return new TrackMergeDefaultStrategy(data);
                case TrackMergeStrategy.PreferLeftTrack:
                    return new TrackMergePreferLeftStrategy(data);
                case TrackMergeStrategy.PreferRightTrack:
                    return new TrackMergePreferRightStrategy(data);
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
        #endregion

        // --------------------------------------------------------------------

        #region Internal helpers

        internal TrackSegment GetLeftSegment()
        {
            // When the slave is appended, the master is on the left and the slave on the right;
            // otherwise the slave comes before the master.
            return this.IsSlaveAppended ? this.Master : this.Slave;
        }

        internal TrackSegment GetRightSegment()
        {
            return this.IsSlaveAppended ? this.Slave : this.Master;
        }
        #endregion
    }
}
