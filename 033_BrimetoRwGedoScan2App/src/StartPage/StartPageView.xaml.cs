/*
 * Supplies the start page document: a tab showing recent projects and buttons for creating and
 * opening a project. Its commands and recent list come from the shared main view model and the
 * jump list manager, so it holds no state of its own, and closing it is handed to the main view
 * model.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;
using Brimeto.Rw.GedoScan2.App.Jumplist;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Core.Avalon;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.Wpf.Core.Commands;
using System.Windows;

namespace Brimeto.Rw.GedoScan2.App.StartPage
{
	public partial class StartPageView : UserControl
	{
		public StartPageView()
		{
			InitializeComponent();
		}
	}

    public class StartPageViewModel : AvalonDocumentBase
    {
        private readonly MainViewModel _viewModel = MainViewModel.Instance;

        public ReadOnlyObservableCollection<string> RecentProjects { get; } = JumpListManager.RecentProjects;

        public StartPageViewModel() : base("StartPage")
        {
            // Keeps the start page in the dock; it cannot be torn out as a floating window.
            CanFloat = false;
            Title = GetLocalizedTitle("Common/Start");
        }

        public ICommand NewProjectCommand => _viewModel.NewProjectCommand;
        public ICommand OpenProjectCommand => _viewModel.OpenProjectCommand;

        protected override void CloseExecute(object parameter)
        {
            MainViewModel.Instance.CloseStartPage();
        }

    }
}
