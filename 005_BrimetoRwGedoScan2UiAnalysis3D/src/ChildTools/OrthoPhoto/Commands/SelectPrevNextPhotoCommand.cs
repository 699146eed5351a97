/*
 * Moves the tool's current image index one step back or forward in the sorted image collection.
 * The command is enabled only when the target photo's signed camera distance to the current track
 * center lies within the distance bounds. It listens to the index and to the track info so its
 * enabled state follows both.
 */
using System;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OrthoPhoto.Commands;

internal class SelectPrevNextPhotoCommand : CommandBase
{
    private const double MinDistance = 5;
    private const double MaxDistance = 50;

    private readonly OrthoPhotoTool _tool;

    public SelectPrevNextPhotoCommand(OrthoPhotoTool tool, bool selectNext)
    {
        _tool = tool ?? throw new ArgumentNullException(nameof(tool));
        SelectNext = selectNext;

        ListenOn<OrthoPhotoTool, SortedImageCollectionIndex>(tool, vm => vm.CurrentImageIndex);
        ListenOn<OrthoPhotoTool, ITrackInfo>(tool, vm => vm.CurrentTrackInfo);
    }

    public bool SelectNext { get; }

    /// <summary>
    /// The record copy keeps every other field and shifts only Index, so with SelectNext an index
    /// of 7 becomes 8, otherwise 6.
    /// </summary>
    public SortedImageCollectionIndex TargetIndex
    {
        get
        {
            var currentIndex = _tool.CurrentImageIndex;
            return SelectNext
                ? currentIndex with { Index = currentIndex.Index + 1 }
                : currentIndex with { Index = currentIndex.Index - 1 };
        }
    }

    public override bool CanExecute(object parameter)
    {
        var currentTrack = _tool.CurrentTrackInfo;
        // A missing collection, or no image at the target index, disables the command.
        var orthoPhoto = _tool.SortedImageCollection?.GetImage(TargetIndex);

        if (currentTrack == null || orthoPhoto == null)
            return false;

        var distance = orthoPhoto.SignedCameraDistance(((ILocalTrackInfo)currentTrack).TrackCenter);
        // Both bounds are inclusive here, so a distance of 5 or 50 is accepted, while a negative
        // distance or 4.9 is not.
        return MinDistance <= distance && distance <= MaxDistance;
    }

    protected override void DoExecute(object parameter)
    {
        _tool.CurrentImageIndex = TargetIndex;
        // The distance is read only after the index changes, so it belongs to the newly selected
        // image.
        var distance = _tool.CurrentImageDistance;

        // Here the bounds are strict and NaN is rejected, so a distance of exactly 5 or 50 moves
        // the photo but leaves DesiredCameraDistance as it was.
        if (!double.IsNaN(distance) && distance > MinDistance && distance < MaxDistance)
            _tool.DesiredCameraDistance = distance;
    }
}
