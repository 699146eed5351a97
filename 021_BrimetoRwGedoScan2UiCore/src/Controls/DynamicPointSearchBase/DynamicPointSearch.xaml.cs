/*
 * Code-behind for the point search control: whenever the suggestion popup opens, the list box
 * scrolls to the entry equal to the view model's current search text.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Controls.DynamicPointSearchBase;

public partial class DynamicPointSearch
{
    public DynamicPointSearch()
    {
        InitializeComponent();
        Popup.Opened += PopupOnOpened;
    }

    private void PopupOnOpened(object sender, System.EventArgs e)
    {
        var viewModel = (DynamicPointSearchViewModelBase)DataContext;
        ListBox.ScrollIntoView(viewModel.SearchText);
    }
}
