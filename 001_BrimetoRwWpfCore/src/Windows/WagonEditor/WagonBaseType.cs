/*
 * The base kinds of wagon the wagon editor can create, including Jacobs variants.
 */
namespace Brimeto.Rw.Wpf.Core.Windows.WagonEditor
{
  public enum WagonBaseType : int
  {
    Standard, JacobsFront, JacobsRear, JacobsBoth, PullOnly, PushOnly
  }
}
