/*
 * Handles a click on the login button. With an existing session it only opens the details popup;
 * otherwise it runs the login in a modal progress dialog owned by the view model's window. A
 * failed, timed-out or cancelled login is logged inside the task and ends with the user still
 * logged out, which closes the popup and clears the user info. Any other exception comes back
 * through the dialog and is rethrown as an AuthenticationException. After a successful login the
 * owner window is pulled to the front.
 */
using System;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using log4net;
using Brimeto.ID;
using Brimeto.Rw.GedoScan2.Cloud;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.Windows.Progress;


namespace Brimeto.Rw.GedoScan2.Ui.Cloud.TID.Commands
{
	internal sealed class LoginOrShowUserDetailsCommand : CommandBase
	{
		private readonly AuthenticationViewModel _vm;


		public LoginOrShowUserDetailsCommand(AuthenticationViewModel vm)
		{
			this._vm = vm ?? throw new ArgumentNullException(nameof(vm));
		}


		internal bool IsLoggedIn => this._vm.IsLoggedIn;


		internal UserInfo UserInfo { get => this._vm.UserInfo; set => this._vm.UserInfo = value; }


		internal bool IsDetailsPopupOpen { get => this._vm.IsDetailsPopupOpen; set => this._vm.IsDetailsPopupOpen = value; }


		internal Window Owner => this._vm.Owner;


		protected override void DoExecute(object parameter)
		{
			if (this.IsLoggedIn)
			{
				this.Logger.Info("Already logged in");
				this.IsDetailsPopupOpen = true;
				return;
			}


			// login
			var task = new LoginTask(this.Logger, this._vm.AuthenticationService);
			var dialog = new ProgressDialog(Localizer.Get("Common/Login"), task, true, this.Owner);
			// ShowDialog blocks until the login task has finished, so the checks below see the
			// final state.
			dialog.ShowDialog();
			if (dialog.Exception != null)
			{
				this.Logger.Error("Failed", dialog.Exception);
				throw new AuthenticationException(dialog.Exception.Message, innerException: dialog.Exception);
			}

			if (this.IsLoggedIn)
			{
				this.BringApplicationToFront();
			}
			else
			{
				this.IsDetailsPopupOpen = false;
				this.UserInfo = null;
			}

			this.OnPropertyChanged(nameof(this.IsLoggedIn));
		}


		private void BringApplicationToFront()
		{
			var owner = this.Owner;
			if (owner == null)
			{
				return;
			}

			// The loop makes up to four tries with pauses of 0, 50, 100 and 150 ms and stops once
			// the window reports itself active; the sleeps block the calling thread.
			for (int i = 0; i < 4; ++i)
			{
				Thread.Sleep(50 * i);
				this.Logger.Info("Bring application to front");
				owner.ForceActivateToFrontAndFocus();
				if (owner.IsActive)
				{
					break;
				}
			}
		}


		private sealed class LoginTask : IProgressAsyncTask
		{
			private readonly ILog _logger;
			private readonly IBrimetoAuthenticationService _authenticationService;


			public LoginTask(
				ILog logger,
				IBrimetoAuthenticationService authenticationService)
			{
				this._logger = logger ?? throw new ArgumentNullException(nameof(logger));
				this._authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
			}


			public async Task RunAsync(IProgress<ProgressInfo> progressCallback, CancellationToken ct)
			{
				try
				{
					this._logger.Info("Login...");
					// A false result and the caught exceptions are only logged, so the dialog
					// reports no exception; DoExecute then decides by IsLoggedIn.
					if (await this._authenticationService.LoginAsync(ct))
					{
						this._logger.Info("Login complete");
					}
					else
					{
						this._logger.Warn("Login failed!");
					}
				}
				catch (TimeoutException)
				{
					this._logger.Warn("Login timed out!");
				}
				catch (OperationCanceledException)
				{
					this._logger.Warn("Login cancelled");
				}
			}
		}
	}
}
