/*
 * Hooks the control's Loaded event to the view model's load step and passes it the window that
 * hosts the control, which later owns the login dialog and is brought to the front after login.
 */
using System.Windows;
using System.Windows.Controls;


namespace Brimeto.Rw.GedoScan2.Ui.Cloud.TID
{
	/// <summary>
	/// Interaction logic for AuthenticationView.xaml
	/// </summary>
	public partial class AuthenticationView : UserControl
	{
		public AuthenticationView()
		{
			this.InitializeComponent();
			Loaded += this.OnLoaded;
		}


		private async void OnLoaded(object sender, RoutedEventArgs e)
		{
			await this.ViewModel().SafeOnLoadedAsync(owner: Window.GetWindow(this));
		}


		private AuthenticationViewModel ViewModel() => (AuthenticationViewModel)this.DataContext;
	}
}
