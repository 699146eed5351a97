/*
 * Holds one clearance-route track for binding: the ClearRouteTrack being edited, a
 * HideCantAndRadius flag that raises change notification, and two string lists. The constructor
 * fills those lists once, from the ClearRouteTrackID and ClearRouteTolerance enums, so they can
 * feed selection controls.
 */
using System.Collections.Generic;
using Brimeto.Rw.GedoScan2.DB.Models;
using Brimeto.Rw.GedoScan2.Profile.Export.ClearRoute;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Enums;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Export2D
{
    public class ClearRouteTrackViewModel : ViewModelBase
    {
        private bool _hideCantAndRadius;
        public bool HideCantAndRadius
        {
            get => _hideCantAndRadius;
            set
            {
                // Returns early when the value is unchanged, so repeated sets of the same value
                // raise no change notification.
                if (value == _hideCantAndRadius)
                    return;
                _hideCantAndRadius = value;
                OnPropertyChanged( nameof(HideCantAndRadius) );
            }
        }
        public List<string> TrackIDs { get; } = new List<string>();
        public List<string> Tolerances { get; } = new List<string>();
        public ClearRouteTrack ClearRouteTrack { get; } = new ClearRouteTrack();

        public ClearRouteTrackViewModel()
        {
            TrackIDs.AddRange( EnumExtension.GetEnumWithDescription( typeof( ClearRouteTrackID ), "\t" ) );
            Tolerances.AddRange( EnumExtension.GetEnumDescription( typeof( Enums.ClearRouteTolerance ) ) );
        }
        /// <summary>
        /// Chains to the parameterless constructor so both lists are filled, then replaces the
        /// default track with the given one.
        /// </summary>
        public ClearRouteTrackViewModel( ClearRouteTrack track ) : this()
        {
            ClearRouteTrack = track;
        }
    }
}
