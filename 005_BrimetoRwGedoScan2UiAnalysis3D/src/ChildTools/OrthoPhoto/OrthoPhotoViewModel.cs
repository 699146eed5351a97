/*
 * Wraps one finished ortho photo for display and export. The constructor records the image
 * metadata, the dimensions used, the track and one or two image files, and decides once which file
 * is shown. ImageFileName feeds the display, while GetExportImageFile and GetExportExtraFile
 * always return the primary and alternative paths whatever that choice was. Metadata yields three
 * INI sections (track frame, photo size and raw camera data), built through the static helpers so
 * that numbers are written culture-invariantly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.IO.IniFiles;
using Brimeto.Rw.OrthoPhoto;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OrthoPhoto;

public sealed class OrthoPhotoViewModel : IDisplayImage
{
    private readonly string _imageFile;
    private readonly string? _imageFileAlt;
    /// <summary>
    /// True only if the caller asked for the alternative and that file existed when the object was
    /// built; later changes on disk are not rechecked.
    /// </summary>
    private readonly bool _displayAlternative;

    public OrthoPhotoViewModel(ImageMetadata metadata, OrthoPhotoDimensions dimensions, string trackName, ITrackInfo trackInfo, string imageFileName, string? alternativeImageFileName = null, bool displayAlternative = false)
    {
        OriginalMetadata = metadata;
        Dimensions = dimensions;
        TrackName = trackName;
        TrackInfo = trackInfo;
        _imageFile = imageFileName ?? throw new ArgumentNullException(nameof(imageFileName));
        // Checked once here for the primary file only; the value does not follow later changes on
        // disk.
        ImageFileExists = System.IO.File.Exists(imageFileName);

        _imageFileAlt = alternativeImageFileName;
        _displayAlternative = displayAlternative && alternativeImageFileName != null && System.IO.File.Exists(alternativeImageFileName);
    }

    public ImageMetadata OriginalMetadata { get; }

    public OrthoPhotoDimensions Dimensions { get; }

    public string TrackName { get; }

    /// <summary>
    /// Track slicing operations can create multiple slices inside a track with the same name. Therefore it is necessary to
    /// also keep a reference to the <see cref="ITrackInfo"/> of that track.
    /// </summary>
    public ITrackInfo TrackInfo { get; }

    public string ImageFileName
    {
        get
        {
            // The null-forgiving operator holds because _displayAlternative can only be true when
            // the alternative name was non-null.
            return _displayAlternative ? _imageFileAlt! : _imageFile;
        }
    }

    public bool ImageFileExists { get; }

    public Angle ImageRotation
    {
        get
        {
            return Angle.Zero;
        }
    }

    public string GetExportImageFile()
    {
        return _imageFile;
    }

    public string? GetExportExtraFile()
    {
        return _imageFileAlt;
    }

    /// <summary>
    /// An iterator, so the casts below run only when enumeration starts; the track info must also
    /// implement ILocalTrackInfo or the cast throws InvalidCastException.
    /// </summary>
    public IEnumerable<IniSection> Metadata()
    {
        ITrackInfo track = TrackInfo;
        OrthoPhotoDimensions dim = Dimensions;
        Point3D trackCenter = ((ILocalTrackInfo)track).TrackCenter;
        Vector3D trackDirectionX = ((ILocalTrackInfo)track).DirectionRight;
        Vector3D trackDirectionY = ((ILocalTrackInfo)track).DirectionForward;
        Vector3D trackDirectionZ = ((ILocalTrackInfo)track).DirectionUpwards;

        yield return new IniSection("Track", [
            new IniEntry("TrackName", TrackName),
            Entry("InternalStation", track.InternalStation),
            EntryArray("TrackCenter", trackCenter.X, trackCenter.Y, trackCenter.Z),
            EntryArray("TrackDirectionX", trackDirectionX.X, trackDirectionX.Y, trackDirectionX.Z),
            EntryArray("TrackDirectionY", trackDirectionY.X, trackDirectionY.Y, trackDirectionY.Z),
            EntryArray("TrackDirectionZ", trackDirectionZ.X, trackDirectionZ.Y, trackDirectionZ.Z),
        ]);
        // Pixel width and height are taken from the dimensions object, not recomputed here.
        yield return new IniSection("OrthoPhoto", [
            EntryArray("DimensionsLRBT", dim.Left, dim.Right, dim.Bottom, dim.Top),
            Entry("PixelSize", Dimensions.PixelSize),
            Entry("ImageWidthPx", Dimensions.ResultingDimensions.Width),
            Entry("ImageHeightPx", Dimensions.ResultingDimensions.Height),
        ]);

        Point3D camPos = OriginalMetadata.CameraPosition;
        yield return new IniSection("RawImage", [
            new IniEntry("OriginalFile", OriginalMetadata.ImageFile),
            EntryArray("CamPos", camPos.X, camPos.Y, camPos.Z),
        ]);
    }

    public override string ToString()
    {
        return ImageFileName;
    }

    #region Helper methods

    internal static IniEntry Entry(string key, double value)
    {
        return new IniEntry(key, value.ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
    }

    internal static IniEntry Entry(string key, int value)
    {
        return new IniEntry(key, value.ToString());
    }

    /// <summary>
    /// Joins values with semicolons in invariant format, e.g. (1.5, -2, 0.25) becomes
    /// "1.5;-2;0.25", so the decimal point never clashes with the separator.
    /// </summary>
    internal static IniEntry EntryArray(string key, params double[] values)
    {
        return new IniEntry(key, string.Join(';', values.Select(s => s.ToString(System.Globalization.NumberFormatInfo.InvariantInfo))));
    }

    #endregion Helper methods
}
