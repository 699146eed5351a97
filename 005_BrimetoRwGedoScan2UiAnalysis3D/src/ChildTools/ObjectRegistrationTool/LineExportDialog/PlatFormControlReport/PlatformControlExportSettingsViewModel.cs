/*
 * Holds the choices for the platform control report: the design track and the tolerance norm. The
 * constructor fills both lists and preselects the first entry of each. Norm files come from
 * ProfileService; each one is parsed, files that fail are logged and left out, and selection
 * changes notify bound views.
 */
using log4net;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ObjectRegistrationTool.LineExportDialog.PlatFormControlReport
{
    public class PlatformControlExportSettingsViewModel : ViewModelBase
    {
        private static readonly ILog Logger = LogManager.GetLogger("PlatformControlExportSettingsViewModel");

        private ControlReportNorm _norm;
        private ILinkedTrack _selectedDesignTrack;

        public PlatformControlExportSettingsViewModel(IEnumerable<ILinkedTrack> designTracks)
        {
            AvailableDesignTracks = new ObservableCollection<ILinkedTrack>(designTracks);

            // With no design tracks the selection is null.
            SelectedDesignTrack = AvailableDesignTracks.FirstOrDefault();

            NormList = new ObservableCollection<ControlReportNorm>();
            // A file that cannot be parsed is logged and skipped, so the norm list holds only the
            // files that loaded.
            foreach (string fileName in ProfileService.EnumeratePlatformControlNormFiles())
            {
                Logger.InfoFormat("Loading control report norm '{0}' ...", Path.GetFileName(fileName));
                if (ControlReportNorm.TryCreateFromFile(fileName, out ControlReportNorm norm))
                {
                    NormList.Add(norm);
                }
                else
                {
                    Logger.Error("Failed");
                }
            }

            SelectedNorm = NormList.FirstOrDefault();
        }

        public ObservableCollection<ControlReportNorm> NormList { get; }

        public ObservableCollection<ILinkedTrack> AvailableDesignTracks { get; }

        public ControlReportNorm SelectedNorm
        {
            get { return _norm; }
            set
            {
                // Norms are compared by Name. Assigning a different norm object with the same name
                // keeps the current one and raises no change notification.
                if (_norm.Name != value.Name)
                {
                    _norm = value;
                    OnPropertyChanged(nameof(SelectedNorm));
                }
            }
        }

        public ILinkedTrack SelectedDesignTrack
        {
            get { return _selectedDesignTrack; }
            set
            {
                // Design tracks are compared by reference, unlike norms.
                if (_selectedDesignTrack != value)
                {
                    _selectedDesignTrack = value;
                    OnPropertyChanged(nameof(SelectedDesignTrack));
                }
            }
        }
    }
}
