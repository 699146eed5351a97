/*
 * Logs out through the service and then, whatever the service reported, clears the view model's
 * user info and closes the details popup. The command can always be executed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.ID;
using Brimeto.Rw.Wpf.Core.Commands;


namespace Brimeto.Rw.GedoScan2.Ui.Cloud.TID.Commands
{
	internal sealed class LogoutCommand : AsyncCommandBase
	{
		private readonly AuthenticationViewModel _vm;


		public LogoutCommand(AuthenticationViewModel vm)
		{
			this._vm = vm ?? throw new ArgumentNullException(nameof(vm));
		}


		internal bool IsLoggedIn => this._vm.IsLoggedIn;
		
		
		internal UserInfo UserInfo { get => this._vm.UserInfo; set => this._vm.UserInfo = value; }


		internal bool IsDetailsPopupOpen { get => this._vm.IsDetailsPopupOpen; set => this._vm.IsDetailsPopupOpen = value; }


		protected override async Task ExecuteAsync(object parameter, CancellationToken ct)
		{
			this.Logger.Info("Logout...");

			var isLoggedOut = await this._vm.AuthenticationService.LogoutAsync(ct);
			this.Logger.Info(isLoggedOut ? "Logout ok" : "Logout failed!");
			// This runs regardless of the logout result; only the log line above tells success
			// from failure.
			this.UserInfo = null;

			this.IsDetailsPopupOpen = false;

			this.OnPropertyChanged(nameof(this.IsLoggedIn));
		}


		public override bool CanExecute(object parameter)
		{
			return true;
		}
	}
}
