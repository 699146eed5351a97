/*
 * Code-behind for the custom profile grid: a double-click runs the view model's edit command for
 * the selected profile.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator.Modes;

/// <summary>
/// Interaction logic for MultipleCustomProfileView.xaml
/// </summary>
public partial class MultipleCustomProfileView
{
    public MultipleCustomProfileView()
    {
        InitializeComponent();
    }

    private void CustomProfilesDataGrid_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // Double-clicks without a matching view model, or without a selected profile, do nothing.
        if (DataContext is not MultipleCustomProfileViewModel { SelectedProfile: not null } viewModel)
        {
            return;
        }

        viewModel.EditCustomProfileCommand.Execute(sender);
    }
}
