/*
 * Holds one image's calibration and camera pose, and normalizes the distortion arrays so later
 * consumers always get non-empty lists. It decides whether an image is suitable for an orthophoto,
 * builds an ImageAperture for visibility checks, and estimates where along a track the camera
 * sits. It also makes copies with a new file path or a new pose. Properties cannot be reassigned,
 * but the distortion arrays are stored and shared by reference.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.OrthoPhoto
{
    public sealed class ImageMetadata
    {
        public ImageMetadata(
            string imageFile, 
            Size imgDimensions, 
            Point2D principalPoint, 
            double pixelSize, 
            Vector2D focalLength, 
            double[] radialDistortion,
            double[] tangentialDistortion, 
            Point3D cameraPosition, 
            Vector3D cameraDirectionForward, 
            Vector3D cameraDirectionUp,
            bool isAutomaticImageDuringMovement,
            bool isPanorama
        )
        {
            // Only lists longer than the limits are rejected; shorter lists are accepted and then
            // padded or kept as shown below.
            if (tangentialDistortion.Length > 2)
                throw new ArgumentException("too many tangential distortion parameters", nameof(tangentialDistortion));

            if (radialDistortion.Length > 6)
                throw new ArgumentException("too many radial distortion parameters", nameof(radialDistortion));

            // A double quote is refused because EyeWayTool wraps the path in quotes on the command
            // line.
            if (imageFile.Contains('\"'))
                throw new ArgumentException(imageFile);

            ImageFile = imageFile;
            ImageDimensions = imgDimensions;
            PrincipalPoint = principalPoint;
            PixelSize = pixelSize;
            FocalLength = focalLength;
            // An empty radial list becomes a single zero coefficient so the command line always
            // has a value; a non-empty list is stored as given.
            RadialDistortion = radialDistortion.Length == 0 ? new double[1] : radialDistortion;
            // A two-element list is stored as it is; zero or one element is copied into a zeroed
            // pair, so [0.1] becomes [0.1, 0].
            if (tangentialDistortion.Length == 2)
                TangentialDistortion = tangentialDistortion;
            else
            {
                TangentialDistortion = new double[2];
                for (int i = 0; i < tangentialDistortion.Length; ++i)
                    TangentialDistortion[i] = tangentialDistortion[i];
            }

            CameraPosition = cameraPosition;
            CameraDirectionForward = cameraDirectionForward;
            CameraDirectionUp = cameraDirectionUp;
            IsAutomaticImageDuringMovement = isAutomaticImageDuringMovement;
            IsPanorama = isPanorama;
        }

        public string ImageFile { get; }

        public Size ImageDimensions { get; }

        public Point2D PrincipalPoint { get; }

        public double PixelSize { get; }

        public Vector2D FocalLength { get; }

        // [px]
        public Vector2D FocalLengthPx => new Vector2D(FocalLength.X / PixelSize, FocalLength.Y / PixelSize);

        public double[] RadialDistortion { get; }

        public double[] TangentialDistortion { get; }

        public Point3D CameraPosition { get; }

        public Vector3D CameraDirectionForward { get; }

        public Vector3D CameraDirectionUp { get; }

        public bool IsAutomaticImageDuringMovement { get; }

        public bool IsPanorama { get; }

        /// <summary>
        /// An image qualifies only if it is neither a panorama nor taken automatically during
        /// movement, has a defined principal point, focal length and pose, and has a positive pixel
        /// size.
        /// </summary>
        public bool CanCreateOrthoPhoto()
        {
            if (IsPanorama || IsAutomaticImageDuringMovement)
                return false;

            if (PrincipalPoint.IsUndefined || FocalLength.IsUndefined)
                return false;

            // NaN fails the <= comparison without being caught, so it is checked explicitly.
            if (Double.IsNaN(PixelSize) || PixelSize <= 0.0)
                return false;

            if (CameraPosition.IsUndefined || CameraDirectionForward.IsUndefined || CameraDirectionUp.IsUndefined)
                return false;

            return true;
        }

        public ImageAperture GetAperture()
        {
            return new ImageAperture(this);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public double SignedCameraDistance(
            Point3D target
        )
        {
            // Positive for points in front of the camera; the value is a true distance along the
            // view axis only when CameraDirectionForward has unit length.
            return Vector3D.DotProduct(new Vector3D(CameraPosition, target), CameraDirectionForward);
        }

        /// <summary>
        /// Returns the camera's station along the track and the dot product of the track's and the
        /// camera's forward directions. That dot product is the cosine of the angle between them
        /// when both are unit vectors.
        /// </summary>
        public (double, double) EstimateLocalStation(
            BSplineTrack track
        )
        {
            ArgumentNullException.ThrowIfNull(track);

            var tpr = track.LocalTrackProjection.Project(CameraPosition, true);
            // Computed before the validity test so that both branches return it, including when
            // the projection is invalid.
            var cos_alpha = Vector3D.DotProduct(tpr.DirectionForward, CameraDirectionForward);
            if (tpr.IsValid())
                return (tpr.LocalStation, cos_alpha);

            // When the projection is invalid, the station is extrapolated along the track
            // direction: from station 100, with d = −3 from the track center to the camera, the
            // result is 97.
            var d = Vector3D.DotProduct(
                new Vector3D(tpr.TrackCenter, CameraPosition), tpr.DirectionForward
            );
            return (tpr.LocalStation + d, cos_alpha);
        }

        public ImageMetadata CloneWithNewPath(
            string newImageFile
        )
        {
            // The distortion arrays are already normalized, so the constructor keeps them and the
            // clone shares them with this instance.
            return new ImageMetadata(
                newImageFile,
                ImageDimensions,
                PrincipalPoint,
                PixelSize,
                FocalLength,
                RadialDistortion,
                TangentialDistortion,
                CameraPosition,
                CameraDirectionForward,
                CameraDirectionUp,
                IsAutomaticImageDuringMovement,
                IsPanorama
            );
        }

        public ImageMetadata CloneWithNewPositionAndOrientation(
            Point3D camPos,
            Vector3D camDir,
            Vector3D camUp
        )
        {
            return new ImageMetadata(
                ImageFile,
                ImageDimensions,
                PrincipalPoint,
                PixelSize,
                FocalLength,
                RadialDistortion,
                TangentialDistortion,
                camPos,
                camDir,
                camUp,
                IsAutomaticImageDuringMovement,
                IsPanorama
            );
        }

        public override string ToString()
            => String.Format(
                NumberFormatInfo.InvariantInfo, 
                "{0} at {1} dir {2}",
                Path.GetFileName(ImageFile), CameraPosition, CameraDirectionForward
            );
    }
}
