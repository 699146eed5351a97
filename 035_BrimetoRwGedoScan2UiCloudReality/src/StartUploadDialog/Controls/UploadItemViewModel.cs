/*
 * Wraps one track, scan or cloud as a selectable entry in the upload list. Each constructor stores
 * the item as Content and records its point count once. Only IsSelected can change afterwards, and
 * the template selector chooses the entry's template from the type of Content.
 */
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture.StartUploadDialog.Controls;

/// <summary>Define the upload item VM.</summary>
public sealed class UploadItemViewModel : ViewModelBase
{
    private bool _isSelected;

    /// <summary>Initializes a new instance of the <see cref="UploadItemViewModel"/> class.</summary>
    /// <param name="isSelected">Indicates if item is selected.</param>
    /// <param name="track">A instance of <see cref="ILinkedTrack"/> type.</param>
    public UploadItemViewModel(bool isSelected, ILinkedTrack track)
    {
        _isSelected = isSelected;
        Content = track;
        // A track has no point count of its own, so its entry always shows zero.
        ScanPointCount = 0;
    }

    /// <summary>Initializes a new instance of the <see cref="UploadItemViewModel"/> class.</summary>
    /// <param name="isSelected">Indicates if item is selected.</param>
    /// <param name="scan">A instance of <see cref="ILinkedScan"/> type.</param>
    public UploadItemViewModel(bool isSelected, ILinkedScan scan)
    {
        _isSelected = isSelected;
        Content = scan;
        // Copied once here, so a later change to the scan's point count is not reflected in this
        // entry.
        ScanPointCount = scan.PointCount;
    }

    /// <summary>Initializes a new instance of the <see cref="UploadItemViewModel"/> class.</summary>
    /// <param name="isSelected">Indicates if item is selected.</param>
    /// <param name="cloud">A instance of <see cref="ICloud"/> type.</param>
    public UploadItemViewModel(bool isSelected, ICloud cloud)
    {
        _isSelected = isSelected;
        Content = cloud;
        ScanPointCount = cloud.PointCount;
    }

    /// <summary>Indicates if VM is selected or not.</summary>
    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            // There is no equality check, so every assignment raises a change notification, even
            // when the value is the same.
            _isSelected = value;
            OnPropertyChanged();
        }
    }

    /// <summary>Gets a reference to upload item content.</summary>
    public object Content { get; }

    /// <summary>Gets scan item number of point.</summary>
    public long ScanPointCount { get; }
}
