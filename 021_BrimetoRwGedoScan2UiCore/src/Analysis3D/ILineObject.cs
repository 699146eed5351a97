using System.ComponentModel;
using System.Threading.Tasks;
using Brimeto.Rw.Core.Track.Lines;
using Brimeto.Rw.Wpf.Core.ViewModels.ObservableFiles;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D
{
    /// <summary>
    /// Provides a 3d Line object
    /// </summary>
    public interface ILineObject
    {
        /// <summary>
        /// The line.
        /// </summary>
        ILine Line { get; }

        /// <summary>
        /// Display string for header
        /// </summary>
        string Header { get; }

        /// <summary>
        /// Gedo or DXF feature code
        /// </summary>
        string FeatureCode { get; }

        /// <summary>
        /// Gets the current load/parse status of the line points
        /// </summary>
        FileContentStatus FileContentStatus { get; }

        /// <summary>
        /// PropertyChanged event handler, should get fired when line is completely loaded
        /// </summary>
        event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Waits until the content is completely loaded
        /// </summary>
        Task WaitForContentAsync();

        /// <summary>
        /// Export as dxf
        /// </summary>
        /// <param name="filename">the output filename</param>
        void ExportToDxf(string filename);

        /// <summary>
        /// Export as csv
        /// </summary>
        /// <param name="filename">the output filename</param>
        void ExportToCsv(string filename);

        /// <summary>
        /// Remove from Analysis3D
        /// </summary>
        void RemoveSelf();
    }
}
