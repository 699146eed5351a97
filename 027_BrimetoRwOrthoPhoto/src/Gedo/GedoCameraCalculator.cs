/*
 * Places cameras along a surveyed B-spline track using per-image track annotations. TryCreate
 * computes the camera pose relative to the scanner once and indexes the annotations by image file
 * name. TryCalculate evaluates the track at an annotation's station and expresses that fixed
 * offset and rotation in the track's local frame. TryBulkTransform applies this to a whole set of
 * ImageMetadata records and replaces only their position and orientation.
 */
using System.Diagnostics.CodeAnalysis;
using Brimeto.Rw.Core.Devices.Cameras;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Metadata.Generic.Annotations;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.OrthoPhoto.Gedo;

public sealed class GedoCameraCalculator {
    /// <summary>
    /// Null arguments throw; false is returned only when the track carries no
    /// TrackAnnotationMetadata.
    /// </summary>
    public static bool TryCreate(
        BSplineTrack track, CameraGeometry camGeo, ScanGeometry scanGeo,
        [NotNullWhen(true)] out GedoCameraCalculator? calculator) {

        ArgumentNullException.ThrowIfNull(track);
        ArgumentNullException.ThrowIfNull(camGeo);
        ArgumentNullException.ThrowIfNull(scanGeo);

        // Supports only track-based projects
        if (!track.Metadata.TryGetGenericMetadata<TrackAnnotationMetadata>(out var metadata)) {
            calculator = null;
            return false;
        }

        // Calculate frequently used transformations
        var aTransform = camGeo.InverseTransform(scanGeo);
        var camTransl = aTransform.Translation;
        var camRot = aTransform.Transformation;

        // Fast annotation lookup
        var filename2Annotation = metadata.Annotations.OfType<TrackImageAnnotation>()
            .ToDictionary(a => a.ImageFileName);

        calculator = new(track, camGeo, camTransl, camRot, filename2Annotation);
        return true;
    }

    private GedoCameraCalculator(BSplineTrack track, CameraGeometry camGeo,
        Vector3D cameraTranslation, Matrix3D cameraRotation,
        IReadOnlyDictionary<string, TrackImageAnnotation> trackAnnotations) {

        Track = track ?? throw new ArgumentNullException(nameof(track));
        CamGeo = camGeo ?? throw new ArgumentNullException(nameof(camGeo));
        CameraTranslation = cameraTranslation;
        CameraRotation = cameraRotation;
        TrackAnnotations = trackAnnotations;
    }

    public BSplineTrack Track { get; }

    public CameraGeometry CamGeo { get; }
    public Vector3D CameraTranslation { get; }
    public Matrix3D CameraRotation { get; }

    public IReadOnlyDictionary<string, TrackImageAnnotation> TrackAnnotations { get; }

    public bool TryGetAnnotation(string imgFileName,
        [NotNullWhen(true)] out TrackImageAnnotation? annotation) {

        return TrackAnnotations.TryGetValue(imgFileName, out annotation);
    }

    /// <summary>
    /// camPos starts at the inner edge of the left rail and adds the offset along the track's
    /// right, forward and up axes. For example, an offset of (0.5, 0, 2) puts the camera 0.5 m
    /// right of and 2 m above that point. All outputs are default when the station cannot be
    /// evaluated.
    /// </summary>
    public bool TryCalculate(TrackImageAnnotation annotation,
        out Point3D camPos,
        out Vector3D camDir,
        out Vector3D camUp) {

        ArgumentNullException.ThrowIfNull(annotation);

        if (!Track.TryEvaluateAtLocalStation(annotation.LocalStation, out var track)) {
            camPos = default;
            camDir = default;
            camUp = default;
            return false;
        }

        var offset = CameraTranslation;
        var rotation = CameraRotation;

        camPos = track.LeftRailAtInnerEdge
            + offset.X * track.DirectionRight
            + offset.Y * track.DirectionForward
            + offset.Z * track.DirectionUpwards;

        // The same fixed rotation, applied in the track's local frame, turns the track's forward
        // and up axes into the camera's axes.
        var trackFrame = new Matrix3D(track.DirectionRight, track.DirectionForward, track.DirectionUpwards);
        camDir = trackFrame * (rotation * Vector3D.YAxis);
        camUp = trackFrame * (rotation * Vector3D.ZAxis);

        return true;
    }

    /// <summary>
    /// All-or-nothing: the first image without an annotation or track evaluation returns false, and
    /// images is then only partly filled.
    /// </summary>
    public bool TryBulkTransform(ImageMetadata[] existingImages,
        [NotNullWhen(true)] out ImageMetadata[]? images) {
        ArgumentNullException.ThrowIfNull(existingImages);

        images = new ImageMetadata[existingImages.Length];

        for (int i = 0; i < existingImages.Length; i++) {
            var m = existingImages[i];
            // Lookup uses the bare file name, so annotation names must not include folders.
            var fileName = Path.GetFileName(m.ImageFile);

            if (!TrackAnnotations.TryGetValue(fileName, out var annotation) ||
                !TryCalculate(annotation, out var pos, out var fwd, out var upw)) {
                return false;
            }

            images[i] = m.CloneWithNewPositionAndOrientation(pos, fwd, upw);
        }

        return true;
    }
}
