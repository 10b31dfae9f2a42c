/*
 * Builds a sign-in page with a Facebook image button, email and password entries, a
 * forgot-password link and a log-on button, and turns each tap into a queued API call through
 * PageBase. Each action fills an AccountContainer from Settings or from the entries, shows the
 * waiting indicator and enqueues a CallerWaiting. PageBase later reports back through the
 * IApiCallerDone methods, where CallResultOk switches on the call kind, updates Settings and
 * navigates. While the page is shown it listens for an AccountLoaded message and repeats the
 * log-on when that message carries a FacebookAccount; the subscription is removed when the page
 * disappears.
 */
using Xamarin.Forms;
using TaltaTra.Ui.Helper;
using System;
using TaltaTra.Logic;
using TaltaTra.Logic.Service;
using TaltaTra.Helpers;
using TaltaTra.Common.Container;
using TaltaTra.Resources;
using TaltaTra.Ui.Default;
using System.Linq;
using TaltaTra.Common;
using TaltaTra.Platform;
using TaltaTra.Ui.Navigation;
namespace TaltaTra.Ui
{
	/// <summary>
	/// Login Page (email, password)
	/// </summary>
	internal class LoginPage : Extension.ContentPageExtended, IApiCallerDone
	{
        /// <summary>
        /// Ui base
        /// </summary>
        private PageBase pageBase;

		/// <summary>
		/// The controls are kept as fields so the click handlers and CallResultOk can read them
		/// later; after a successful log-on the password entry is read again.
		/// </summary>
		private Image facebookConnect;
		private Default.LabelViewDefault fixOrLabel;
		private Default.LabelViewDefault emailLabel;
		private Entry emailEditor;
		private Entry passwordEditor;
		private Default.LabelViewDefault forgotPassword;

		/// <summary>
		/// Constructor
		/// </summary>
		public LoginPage() : base()
		{
			// This is the name under which analytics records visits to this page.
			this.AnalyticsTrackPageName = "LoginPage";
			this.BackgroundColor = UiConstants.DefaultBackgroundColor;

			// PageBase is created before any control because every handler here relies on it for
			// ShowWaiting and EnqueueCaller, and it wraps the final layout in PreparePanel.
			this.pageBase = new PageBase(this, true);
			StackLayout framePanel = new Default.StackLayoutDefault()
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical,
				IsClippedToBounds = true,
				Spacing = 5d,
				Padding = 5d
			};
            // The image acts as a button: a tap gesture opens the Facebook login, not a Button
            // click.
            this.facebookConnect = new Image()
            {
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Center,
				WidthRequest = 250,
				HeightRequest = 50,
				Source = PlatformHelper.Picture("facebook_login")
            };
            TapGestureRecognizer facebookTap = new TapGestureRecognizer();
            facebookTap.Tapped += this.FacebookLoginClicked;
            this.facebookConnect.GestureRecognizers.Add(facebookTap);
            framePanel.Children.Add(this.facebookConnect);
			// This is the separator text between the Facebook option and the email form.
			this.fixOrLabel = new Default.LabelViewDefault
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 50
			};
			this.fixOrLabel.Label.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center;
			this.fixOrLabel.Label.Text = GlobalResources.Or;
			framePanel.Children.Add(this.fixOrLabel);
			// The label starts hidden and gets no text here, so it takes no room in the stack
			// unless other code shows it.
			this.emailLabel = new Default.LabelViewDefault
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 50,
				IsVisible = false
			};
			this.emailLabel.Label.VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center;
			this.emailLabel.Label.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start;
			framePanel.Children.Add(this.emailLabel);
			this.emailEditor = new Default.EntryDefault
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 50,
				Placeholder = GlobalResources.Email
			};
			framePanel.Children.Add(this.emailEditor);
			// IsPassword masks the typed characters.
			this.passwordEditor = new Default.EntryDefault
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 50,
				IsPassword = true,
				Placeholder = GlobalResources.Password
			};
			framePanel.Children.Add(this.passwordEditor);
			// This label acts as a link, and tapping it sends a forgot-password request for the
			// email typed above.
			this.forgotPassword = new Default.LabelViewDefault
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			this.forgotPassword.Label.FontSize = UiConstants.SmallTextSize;
			this.forgotPassword.Label.TextColor = UiConstants.ActionLabelTextColor;
			this.forgotPassword.Label.Text = GlobalResources.ForgotPasswordAction;
			TapGestureRecognizer forgotPasswordTap = new TapGestureRecognizer();
			forgotPasswordTap.Tapped += this.ForgotPasswordClicked;
			this.forgotPassword.GestureRecognizers.Add(forgotPasswordTap);
			this.forgotPassword.Label.Text = GlobalResources.ForgotPasswordAction;
			framePanel.Children.Add(this.forgotPassword);
			// This is the main action: it sends either the typed email and password or the stored
			// Facebook credentials as a LogOnUser call.
			Button logOnButton = new Default.ButtonDefault
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Center,
				Text = GlobalResources.LoginAction
			};
			logOnButton.Clicked += this.LogOnClicked;
			framePanel.Children.Add(logOnButton);
			//any space at bottom
			framePanel.Children.Add(new Label{ HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.StartAndExpand });
			// The scroll view keeps the whole form reachable when the height is too small, and
			// PreparePanel wraps it before it becomes the page content.
			ScrollView scrollViewContainer = new ScrollView();
			scrollViewContainer.Content = framePanel;
			this.Content = this.pageBase.PreparePanel(scrollViewContainer, false);

			// Toolbar items are cleared here at construction, and AppearedHook clears them again
			// each time the page shows.
			this.DisplayToolbars();
		}

        /// <summary>
        /// Forgot password clicked
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event</param>
        private void ForgotPasswordClicked(object sender, EventArgs e)
        {
			// The request carries the device id and one email. When the current kind is Facebook,
			// that is the stored authentication email; otherwise it is whatever is in the email
			// entry, which may be empty or null.
			AccountContainer accountContainer = new AccountContainer();
			accountContainer.DeviceId = Settings.DeviceId;
			if (Settings.AuthenticationKindNow == AuthenticationKind.Facebook)
			{
				accountContainer.Email = Settings.AuthenticationEmailNow;
			}
			else
			{
				accountContainer.Email = this.emailEditor.Text;
			}
			// The waiting indicator is shown before the call is queued, and CallResultOk hides it
			// once the reply has been handled.
			this.pageBase.ShowWaiting();
			CallerWaiting callerWaiting = new CallerWaiting(CallKind.UserForgotPassword, UiHelper.LanguageForApiCall, false, accountContainer);
			this.pageBase.EnqueueCaller(callerWaiting);
        }

        /// <summary>
        /// Facebook login clicked
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event</param>
        private void FacebookLoginClicked(object sender, EventArgs e)
        {
			// The Facebook login opens modally. The AccountLoaded subscription below calls
			// LogOnClicked when a FacebookAccount arrives.
			LoginFacebookPage loginFacebook = new LoginFacebookPage();
			NavigationState.NavigationPage.Navigation.PushModalAsync(loginFacebook);
        }

        /// <summary>
        /// Logon account clicked
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event</param>
        private void LogOnClicked(object sender, EventArgs e)
		{
			AccountContainer accountContainer = new AccountContainer();
			accountContainer.DeviceId = Settings.DeviceId;
			// The language is sent as the two-letter ISO code of the culture for the current app
			// language; for example, a French culture gives "fr".
			accountContainer.Language = Ui.Helper.Languages.CultureForLanguage(Settings.CurrentLanguage).TwoLetterISOLanguageName;
			if (Settings.AuthenticationKindNow == AuthenticationKind.Facebook)
			{
				// For Facebook nothing is typed, so the password field is an MD5 hash of the
				// stored email, the external key and a constant, and it depends only on stored
				// values.
				accountContainer.ExternalAuthorizationKind = (int)AuthenticationKind.Facebook;
				accountContainer.ExternalAuthorizationKey = Settings.AuthenticationKeyNow;
				accountContainer.Email = Settings.AuthenticationEmailNow;
				accountContainer.Password = TaltaTra.Common.CommonHelper.MD5Hash(accountContainer.Email + accountContainer.ExternalAuthorizationKey
					+ LogicConstants.HashPrivateKey);
			}
			else
			{
				// Otherwise the typed email and password are sent exactly as entered, with no
				// trimming or checks here.
				accountContainer.ExternalAuthorizationKind = (int)AuthenticationKind.UserAndPassword;
				accountContainer.Email = this.emailEditor.Text;
				accountContainer.Password = this.passwordEditor.Text;
			}
			// CallResultOk switches on this CallKind to decide how to handle the reply.
			CallerWaiting callerWaiting = new CallerWaiting(CallKind.LogOnUser, UiHelper.LanguageForApiCall, false, accountContainer);
			this.pageBase.ShowWaiting();
			this.pageBase.EnqueueCaller(callerWaiting);
		}

		/// <summary>
		/// Display Tool Bars
		/// </summary>
		private void DisplayToolbars()
		{
			// Removes every toolbar item from the shared navigation page while this page is in
			// front.
			MenuSelection.ClearToolBars(NavigationState.NavigationPage);
		}

		/// <summary>
		/// Appeared
		/// </summary>
		protected override void AppearedHook()
		{
			// Runs on every appearance: it clears the toolbars, notifies PageBase, then adds the
			// message subscription. DisappearedHook removes the subscription, so handlers do not
			// pile up across repeated appearances.
			this.DisplayToolbars();
			if (this.pageBase != null)
			{
				this.pageBase.OnAppearing();
			}
			this.SubscribeToInternalEvents();
		}

		/// <summary>
		/// Disappearing 
		/// </summary>
		protected override void DisappearedHook()
		{
			if (this.pageBase != null)
			{
				this.pageBase.OnDisappearing();
			}
			// Because the subscription is removed here, an account loaded while another page is in
			// front does not trigger a log-on from this one.
			this.UnsubscribeFromInternalEvents();
		}

		/// <summary>
		/// To check that back show be handled
		/// </summary>
		/// <returns>True if handled</returns>
		protected override bool OnBackButtonPressed()
		{
			//force to refresh tool bar items... 
			NavigationState.MenuSelection.RefreshToolBarItems();
			// The toolbars are refreshed first, and then the default back handling decides the
			// return value.
			return base.OnBackButtonPressed();
		}


		#region Various subscriptions

		/// <summary>
		/// subscribe to internal event
		/// </summary>
		private void SubscribeToInternalEvents()
		{
			// The handler moves to the main thread before LogOnClicked reads the entries and
			// enqueues the call.
			MessagingCenter.Subscribe<InternalEvent>(this, "AccountLoaded", (eventMessage) =>
				{
					UiHelper.BeginInvokeOnMainThreadSafe(() =>
						{
							// Only a FacebookAccount parameter triggers a log-on. LogOnClicked
							// takes its Facebook branch only if Settings.AuthenticationKindNow is
							// already Facebook.
							if (eventMessage.Parameter is FacebookAccount)
							{
								this.LogOnClicked(this, null);
							}
						});
				});
		}

		/// <summary>
		/// Unsubscribe the internal event 
		/// </summary>
		private void UnsubscribeFromInternalEvents()
		{
			MessagingCenter.Unsubscribe<InternalEvent>(this, "AccountLoaded");
		}
		#endregion

		#region IApiCallerDone implementation

		/// <summary>
		/// Task with exception 
		/// </summary>
		/// <param name="callerWaiting">Caller waiting</param>
		/// <param name="result">Result</param>
		/// <param name="raisedException">Exception raised</param>
		public void TaskDone(CallerWaiting callerWaiting, object result, Exception raisedException)
		{
			// Completion is handed entirely to PageBase when it exists.
			if (this.pageBase != null)
			{
				this.pageBase.TaskDone(callerWaiting, result, raisedException);
			}
		}

		/// <summary>
		/// Call invalid
		/// </summary>
		/// <param name="callerWaiting">Caller waiting</param>
		/// <param name="result">Result</param>
		public void CallInvalidResult(CallerWaiting callerWaiting, object result)
		{
			// A null caller throws. Otherwise the top page is popped off the shared navigation
			// stack, whatever the call kind.
			if (callerWaiting == null)
				throw new ArgumentNullException("callerWaiting");

			//page is a result in modal mode... pop it
			NavigationState.NavigationPage.Navigation.PopAsync();
		}

		/// <summary>
		/// Call Ok
		/// </summary>
		/// <param name="callerWaiting">Caller waiting</param>
		/// <param name="result">Result</param>
		public void CallResultOk(CallerWaiting callerWaiting, object result)
		{
			if (callerWaiting == null)
				throw new ArgumentNullException("callerWaiting");

			// Each reply is handled according to the kind of call that produced it. Any other kind
			// goes straight on to hiding the indicators below.
			switch (callerWaiting.CallKind)
			{
				case CallKind.LogOnUser:
				{
					var account = result as AccountResultContainer;
					// Only the first reported error is shown, and the alert is raised on the main
					// thread.
					if (account.Errors != null && account.Errors.Count > 0)
					{
						UiHelper.BeginInvokeOnMainThreadSafe(() =>
							{
								PlatformHelper.DisplayAlert(NavigationState.NavigationPage, GlobalResources.RegisterError, account.Errors[0].ErrorMessage, GlobalResources.Ok);
							});
					}
					else
					{
						//All goes fine, apply settings
						Settings.IsRegisteredNow = true;
						// Settings are written before any navigation, so the pages shown next see
						// the user as authenticated. The typed password is stored only for the
						// email-and-password kind; the Facebook hash is not saved here.
						Settings.IsAuthenticatedNow = true;
						Settings.AuthenticationEmailNow = account.Email;
						Settings.AuthenticationLastNameNow = account.LastName;
						Settings.AuthenticationFirstNameNow = account.FirstName;
						if (Settings.AuthenticationKindNow == Common.AuthenticationKind.UserAndPassword)
						{
							Settings.AuthenticationPasswordNow = this.passwordEditor.Text;
						}
						UiHelper.BeginInvokeOnMainThreadSafe(async () =>
							{
								// If the profile is complete, the page pops to the root, switches
								// the authenticated state, selects the flights map entry,
								// announces it with MenuEntrySelected, then shows the success
								// alert. If it is incomplete, the user profile entry is selected
								// instead and a redirect note is added to the message.
								if (account.IsProfileCompleteForBooking)
								{
									//special case
									NavigationState.MenuSelection.CurrentMenuEntrySelected = NavigationState.MenuSelection.MenuItems.FirstOrDefault(m => m.Kind == MenuKind.MapOfFlights);
									//no need to force reshow from detail, we will show map after login
									await NavigationState.NavigationPage.PopToRootAsync();

									NavigationState.ChangeAuthenticatedState();
									MessagingCenter.Send(new InternalEvent { Parameter = NavigationState.MenuSelection.MenuItems.FirstOrDefault(m => m.Kind == MenuKind.MapOfFlights) }, "MenuEntrySelected");
									// The message is RegistrationSuccessful, followed by a space
									// and ValidateEmailMessage only when the email is not yet
									// confirmed.
									await PlatformHelper.DisplayAlert(NavigationState.NavigationPage, GlobalResources.RegistrationSuccessfulTitle, GlobalResources.RegistrationSuccessful + (account.IsEmailConfirmed ? string.Empty : " " + GlobalResources.ValidateEmailMessage), GlobalResources.Ok);
								}
								else
								{
									//go to profile...
									NavigationState.ChangeAuthenticatedState();
									// Unlike the map branch, this one leaves the navigation stack
									// as it is and only changes the menu selection and sends
									// MenuEntrySelected.
									NavigationState.MenuSelection.CurrentMenuEntrySelected = NavigationState.MenuSelection.MenuItems.FirstOrDefault(m => m.Kind == MenuKind.UserProfile);
									MessagingCenter.Send(new InternalEvent { Parameter = NavigationState.MenuSelection.MenuItems.FirstOrDefault(m => m.Kind == MenuKind.UserProfile) }, "MenuEntrySelected");
									await PlatformHelper.DisplayAlert(NavigationState.NavigationPage, GlobalResources.RegistrationSuccessfulTitle, GlobalResources.RegistrationSuccessful + (account.IsEmailConfirmed ? string.Empty : " " + GlobalResources.ValidateEmailMessage) + " " + GlobalResources.RedirectCompleteProfile, GlobalResources.Ok);
								}
							});
					}
				}
				break;

				case CallKind.UserForgotPassword:
				{
					// Both outcomes only show an alert, and nothing in Settings changes for a
					// forgot-password reply.
					var account = result as AccountResultContainer;
					if (account.Errors != null && account.Errors.Count > 0)
					{
						UiHelper.BeginInvokeOnMainThreadSafe(async () =>
							{
								await PlatformHelper.DisplayAlert(NavigationState.NavigationPage, GlobalResources.RegisterError, account.Errors[0].ErrorMessage, GlobalResources.Ok);
							});
					}
					else
					{
						UiHelper.BeginInvokeOnMainThreadSafe(async () =>
							{
								await PlatformHelper.DisplayAlert(NavigationState.NavigationPage, GlobalResources.DialogTitleSuccess, GlobalResources.ForgotPasswordMessage, GlobalResources.Ok);
							});
					}
				}
				break;
			}

			// The waiting and incremental-loading indicators are hidden for every call kind,
			// including unhandled ones, right after the alerts have been queued on the main
			// thread.
			if (this.pageBase != null)
			{
				this.pageBase.HideWaiting();
				this.pageBase.HideIncrementalLoading();
			}
		}

		/// <summary>
		/// Alternative webpage
		/// </summary>
		/// <param name="callerWaiting">Caller waiting</param>
		/// <returns>Alternative webpage, null if none</returns>
		public System.Uri AlternativeWebpage(CallerWaiting callerWaiting)
		{
			// Returns the default webpage for the current language, whatever the call, and never
			// returns null.
			return new Uri(LogicConstants.DefaultWebpage(Settings.CurrentLanguage));
		}
		#endregion
	}
}
