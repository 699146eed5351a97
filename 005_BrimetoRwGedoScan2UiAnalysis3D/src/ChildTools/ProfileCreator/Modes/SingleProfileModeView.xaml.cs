/*
 * Code-behind for the single profile view; its constructor only loads the layout defined in markup
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator.Modes
{
  /// <summary>
  /// A setup where the user can specify a single profile.
  /// </summary>
  public partial class SingleProfileModeView : UserControl
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="SingleProfileModeView"/> class.
    /// </summary>
    public SingleProfileModeView()
    {
      InitializeComponent();
    }
  }
}
