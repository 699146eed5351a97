/*
 * Carries the ImageMetadata of a newly selected image as event data for a selection-change
 * notification.
 */
using System;
using Brimeto.Rw.OrthoPhoto;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OrthoPhoto;

public sealed class SelectedImageChangedEventArgs : EventArgs
{
    public SelectedImageChangedEventArgs(ImageMetadata selectedImage)
    {
        SelectedImage = selectedImage;
    }

    public ImageMetadata SelectedImage { get; }
}
