/*
 * Loads images that are bundled in the assembly as manifest resources; each property decodes a new
 * Bitmap on every access, so the caller owns and disposes what it gets.
 */
using System.Drawing;

namespace Brimeto.Rw.IO.Pdf.Resources
{
  public static class EmbeddedResources
  {
    public static Bitmap BrimetoTagLineFooter => GetBitmapFromManifest("BrimetoTaglineFooter.png");
    public static Bitmap CalibrationSetupRequirementsMetric => GetBitmapFromManifest("CalibrationSetupRequirementsMetric.png");
    public static Bitmap CalibrationSetupRequirementsFeet => GetBitmapFromManifest("CalibrationSetupRequirementsFeet.png");

    private static Bitmap GetBitmapFromManifest(string bitmapName)
    {
      var thisType = typeof (EmbeddedResources);
      var nameSpace = thisType.Namespace;
      // A resource name is this class's namespace plus the file name, so the images must be
      // embedded under that namespace.
      var name = nameSpace + "." + bitmapName;
      using (var stream = thisType.Assembly.GetManifestResourceStream(name))
      using (var source = new Bitmap(stream)) return new Bitmap(source);
    }
  }
}
