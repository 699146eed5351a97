/*
 * Implemented by views that redisplay distances when the unit system changes.
 */
using Brimeto.Rw.Core.Units;

namespace Brimeto.Rw.Wpf.Core.Localization
{
  public interface IUnitSystemAware
  {
    void OnUnitSystemChanged(DistanceUnitSystem newSystem);
  }
}
