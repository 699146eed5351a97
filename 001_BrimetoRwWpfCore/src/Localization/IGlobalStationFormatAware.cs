/*
 * Implemented by views that reformat stations when the global format changes.
 */
using Brimeto.Rw.Core.Track;

namespace Brimeto.Rw.Wpf.Core.Localization
{
  public interface IGlobalStationFormatAware
  {
    void OnGlobalStationFormatChanged(GlobalStationFormat newFormat);
  }
}
