/*
 * Callback contract for analysis panels. It lets a tool react to project loading and closing, tool
 * activation, changes of the primary track and of track position, point-cloud camera moves and
 * clicks on scan points. Every member has a default body that returns an already completed
 * ValueTask, so an implementation overrides only the events it needs, and these defaults are
 * reached only through the interface type.
 */
using System.Threading.Tasks;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Core.Avalon;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.Wpf.SdeViewer;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D
{
    public interface IAnalysisAvalonTool : IAvalonTool
    {
        IAnalysis3D ActiveAnalysis { get; set; }

        ValueTask OnProjectLoadedAsync(GedoScan2Project project)
        {
            return default;
        }

        ValueTask OnProjectClosingAsync()
        {
            return default;
        }

        ValueTask OnToolActivatedAsync(
            IAnalysis3D activeAnalysis,
            ITrackInfo trackInfo,
            CameraChangedEventArgs cameraOrientation)
        {
            return default;
        }

        ValueTask OnToolDeactivatedAsync()
        {
            return default;
        }

        ValueTask OnPrimaryTrackChangedAsync(ILinkedTrack primaryLink)
        {
            return default;
        }

        ValueTask OnPrimaryTrackPositionChangedAsync(object sender, ITrackInfo trackInfo)
        {
            return default;
        }

        ValueTask OnPointCloudCameraChanged(object sender, CameraChangedEventArgs cameraOrientation)
        {
            return default;
        }

        /// <summary>
        /// The default result is false, the default value of bool.
        /// </summary>
        ValueTask<bool> OnScanPointClickAsync(PickingResultViewModel pickingResult, MeasurementViewModel measurement)
        {
            return default;
        }
    }
}
