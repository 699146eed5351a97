/*
 * Backs a tool pane that lists the reference points of the selected fix point node. Setting
 * CurrentFixPointNode rebuilds ReferencePoints. Each entry of the node's ReferencePoints
 * dictionary is paired with the node's code for the same key.
 */
using System.Collections.ObjectModel;
using Brimeto.Rw.GedoScan2.Ui.Core.Avalon;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.ViewModels.ObservableFiles;
using FixPointsNodeViewModel = Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.FixPoints.FixPointsNodeViewModel;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Information
{
    public class FixPointInformationViewModel : AvalonToolBase
    {
        /// <summary>
        /// Passed to the AvalonToolBase constructor as the tool's header.
        /// </summary>
        private const string Header = "FixpointInformation";
        private FixPointsNodeViewModel _currentFixPointNode;

        #region Constructors

        public FixPointInformationViewModel() : base(Header)
        {
            ReferencePoints = new ObservableCollection<ReferencePointViewModel>();
        }

        #endregion

        #region Properties

        public FixPointsNodeViewModel CurrentFixPointNode
        {
            get => _currentFixPointNode;
            set
            {
                // If the current node is null, `?? false` makes the test true, so the block runs
                // even when null is assigned again. Assigning a node equal to the current one is
                // skipped.
                if (!(_currentFixPointNode?.Equals(value) ?? false))
                {
                    // A node that is not loaded is not kept as current, so it can be assigned
                    // again once loaded. The list is emptied and the change is notified.
                    if (value != null && value.FileContentStatus != FileContentStatus.Loaded)
                    {
                        value = null;
                    }

                    _currentFixPointNode = value;

                    ReferencePoints.Clear();
                    if (value != null)
                    {
                        foreach (var point in value.ReferencePoints)
                        {
                            // Every reference point key must also be present in Codes, because the
                            // indexer throws for a missing key.
                            ReferencePoints.Add(new ReferencePointViewModel(point.Key, point.Value,
                                value.Codes[point.Key]));
                        }
                    }

                    OnPropertyChanged(nameof(CurrentFixPointNode));
                }
            }
        }

        public ObservableCollection<ReferencePointViewModel> ReferencePoints { get; }

        #endregion
    }
}
