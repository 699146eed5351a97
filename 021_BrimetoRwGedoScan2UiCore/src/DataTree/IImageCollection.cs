/*
 * A set of image metadata under a 3D analysis, possibly a link or a panorama set, that can return
 * a sorted collection for a given track.
 */
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.OrthoPhoto;

namespace Brimeto.Rw.GedoScan2.Ui.Core.DataTree;

public interface IImageCollection
{
    string Name { get; }
    ImageMetadata[] Images { get; }
    int ImagesCount { get; }
    IAnalysis3D ParentAnalysis3D { get; }
    bool IsLink { get; }
    bool IsPanoramaCollection { get; }

    SortedImageCollection GetSortedCollection(BSplineTrack track);
}
