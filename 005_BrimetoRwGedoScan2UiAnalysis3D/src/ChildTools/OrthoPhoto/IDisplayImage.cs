/*
 * Describes an image to display as read-only data: its file name, whether that file exists, and
 * its rotation angle.
 */
using Brimeto.Rw.Core.Units;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OrthoPhoto;

public interface IDisplayImage
{
    string ImageFileName { get; }
    bool ImageFileExists { get; }
    Angle ImageRotation { get; }
}
