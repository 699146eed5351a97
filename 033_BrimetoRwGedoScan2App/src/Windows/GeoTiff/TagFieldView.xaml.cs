/*
 * Shows one GeoTIFF tag as a numbered input field; the view model holds the tag object itself, so
 * anything bound to GeoTiffTag reads and writes the same tag the template editor keeps in its
 * list.
 */
using System.Windows.Controls;
using Brimeto.Rw.GedoScan2.IO;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.App.Windows.GeoTiff
{
	/// <summary>
	/// Interaction logic for TagFieldView.xaml
	/// </summary>
	public partial class TagFieldView : UserControl
    {
	    public TagFieldView(GeoTiffTag tag, int fieldNumber)
        {
            InitializeComponent();
            DataContext = new TagFieldViewModel(tag, fieldNumber);
        }
    }

    public class TagFieldViewModel : ViewModelBase
    {
	    public string FiledName { get; set; }
	    public GeoTiffTag GeoTiffTag { get; set; }

	    public TagFieldViewModel(GeoTiffTag tag, int fieldNumber)
	    {
		    GeoTiffTag = tag;
		    FiledName = Localizer.Get("GeoTiffTool/Field", fieldNumber);
	    }
    }
}
