/*
 * Holds the sign-in state shown by the control and the commands that change it. The authentication
 * service alone decides whether the user is logged in; the view model only caches the user info
 * and re-raises change notifications. Loading first initializes the service and fetches user info
 * if a session already exists. After that, the service's login-changed event refreshes or clears
 * that info and notifies the UI through the dispatcher captured at construction.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Brimeto.ID;
using Brimeto.Rw.GedoScan2.Cloud;
using Brimeto.Rw.GedoScan2.Ui.Cloud.TID.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Dispatcher = System.Windows.Threading.Dispatcher;


namespace Brimeto.Rw.GedoScan2.Ui.Cloud.TID
{
	public sealed class AuthenticationViewModel : ViewModelBase
	{
		private readonly ILogger _logger;
		/// <summary>
		/// This is the dispatcher of the constructing thread, and OnIsLoggedInChanged sends its
		/// notifications through it, so the instance is expected to be created on the UI thread.
		/// </summary>
		private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
		private ICommand _loginOrShowUserDetailsCommand;
		private ICommand _logoutCommand;
		private UserInfo _userInfo;
		private bool _isDetailsPopupOpen;


		public AuthenticationViewModel(
			IBrimetoAuthenticationService authenticationService,
			ILoggerFactory loggerFactory)
		{
			this._logger = loggerFactory?.CreateLogger("TID") ?? throw new ArgumentNullException(nameof(loggerFactory));
			this.AuthenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
			// The handler stays attached for the instance's lifetime; ServiceConfiguration
			// registers both this view model and the service as singletons.
			this.AuthenticationService.IsLoggedInChanged += this.OnIsLoggedInChanged;
		}


		/// <summary>
		/// Only a null owner throws, and it does so before any service call. Errors from
		/// initialization or from the user-info fetch are logged and swallowed, which leaves
		/// UserInfo null.
		/// </summary>
		internal async ValueTask SafeOnLoadedAsync(Window owner)
		{
			this.Owner = owner ?? throw new ArgumentNullException(nameof(owner));
			
			try
			{
				await this.AuthenticationService.EnsureInitializedAsync();
				if (this.IsLoggedIn)
				{
					this._logger.LogInformation("Get user info...");
					this.UserInfo = await this.AuthenticationService.GetUserInfoAsync();
				}
			}
			catch (Exception ex)
			{
				this._logger.LogError(ex, "initial load failed");
			}
		}


		public Window Owner { get; private set; }


		internal IBrimetoAuthenticationService AuthenticationService { get; }


		/// <summary>
		/// The value is read from the service on every access, so bindings see a change only when
		/// IsLoggedIn is raised again, as OnIsLoggedInChanged and both commands do.
		/// </summary>
		public bool IsLoggedIn => this.AuthenticationService.IsLoggedIn;


		public UserInfo UserInfo
		{
			get => this._userInfo;
			set
			{
				this._userInfo = value;
				this.OnPropertyChanged(nameof(this.UserInfo));
				// The button text shows the user's email, so it is re-raised whenever UserInfo
				// changes.
				this.OnPropertyChanged(nameof(this.LoginButtonDisplayText));
			}
		}


		public string LoginButtonDisplayText
		{
			get
			{
				if (!this.IsLoggedIn)
				{
					return Localizer.Get(key: "Common/Login");
				}
				
				// When the user is logged in but no info was fetched, for example because the
				// fetch failed, the button shows a question mark.
				return this.UserInfo?.Email ?? "?";
			}
		}


		public bool IsDetailsPopupOpen
		{
			get => this._isDetailsPopupOpen;
			set
			{
				this._isDetailsPopupOpen = value;
				this.OnPropertyChanged(nameof(this.IsDetailsPopupOpen));
			}
		}


		/// <summary>
		/// This is an async void event handler, so the outer catch stops any failure from escaping
		/// into the code that raised the event.
		/// </summary>
		private async void OnIsLoggedInChanged(object o, EventArgs eventArgs)
		{
			try
			{
				bool isLoggedIn = this.IsLoggedIn;
				this._logger.LogInformation("User logged {loginState}", isLoggedIn ? "in" : "out");

				// A repeated logged-in event skips the fetch when user info is already loaded; a
				// failed fetch leaves the field null.
				if (isLoggedIn && this._userInfo == null)
				{
					// login - fetch user info (if not previously)
					try
					{
						// After ConfigureAwait(false) the rest may run on a pool thread, so the
						// fields are set directly without notifications, and the notifications are
						// raised on the dispatcher below.
						var userInfo = await this.AuthenticationService.GetUserInfoAsync().ConfigureAwait(false);
						this._userInfo = userInfo;
					}
					catch (Exception ex)
					{
						this._logger.LogError(ex, "failed to get user info");
						this._userInfo = null;
					}
				}
				else if (!isLoggedIn)
				{
					// logout
					this._userInfo = null;
				}

				// must be executed on Dispatcher context
				this._dispatcher.Invoke(() =>
				{
					// important: it is required to propagate state changes to WPF
					this.OnPropertyChanged(nameof(this.IsLoggedIn));
					this.OnPropertyChanged(nameof(this.UserInfo));
					this.OnPropertyChanged(nameof(this.LoginButtonDisplayText));
				});
			}
			catch (Exception ex)
			{
				this._logger.LogError(ex, "OnIsLoggedInChanged failed");
			}
		}


		/// <summary>
		/// Each command is created on first access and then reused; it keeps a reference to this
		/// view model.
		/// </summary>
		public ICommand LoginOrShowUserDetailsCommand =>
			this._loginOrShowUserDetailsCommand ??= new LoginOrShowUserDetailsCommand(this);


		public ICommand LogoutCommand => this._logoutCommand ??= new LogoutCommand(this);
	}
}
