/*
 * Code-behind for the range profile view; the constructor only loads the layout defined in markup
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator.Modes
{
  /// <summary>
  /// A setup where the user can specify a max. and min. station and a step size in order to
  /// extract profiles.
  /// </summary>
  public partial class MultiProfileModeView : UserControl
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="MultiProfileModeView"/> class.
    /// </summary>
    public MultiProfileModeView()
    {
      InitializeComponent();
    }
  }
}
