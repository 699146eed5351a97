/*
 * Exposes camera image metadata for display, taking its name from the file name without its
 * extension, and adding the aperture, whether the image file exists and the image rotation. Every
 * value is computed once in the constructor. Changes made to the file or the metadata later are
 * not reflected.
 */
using System.IO;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.OrthoPhoto;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OrthoPhoto
{
    public class ImageViewModel : ViewModelBase, IDisplayImage
    {
        public ImageViewModel(ImageMetadata imageData)
        {
            ImageData = imageData ?? throw new System.ArgumentNullException(nameof(imageData));
            Name = Path.GetFileNameWithoutExtension(imageData.ImageFile);
            Aperture = imageData.GetAperture();
            // Checked only once, so a file that is deleted or created afterwards does not change
            // this flag.
            ImageFileExists = File.Exists(imageData.ImageFile);

            // The rotation compares the world Z axis with the camera's up direction around its
            // forward direction, and the result is read as radians.
            ImageRotation = Angle.FromRad(Vector3D.SignedAngle(Vector3D.ZAxis, imageData.CameraDirectionUp, imageData.CameraDirectionForward));
        }

        public ImageMetadata ImageData { get; }

        public string Name { get; }

        public ImageAperture Aperture { get; }
        public string ImageFileName => ImageData.ImageFile;
        public bool ImageFileExists { get; }

        public Angle ImageRotation { get; }

        public override string ToString() => ImageFileName;
    }
}
