/*
 * Implemented by views that update themselves with the new culture.
 */
using System.Globalization;


namespace Brimeto.Rw.Wpf.Core.Localization
{
  public interface ICultureAware
  {
    void OnCultureChanged(CultureInfo newCulture);
  }
}
