/*
 * Builds a registration form and sends its data to the server as a RegisterUser call. The form can
 * register with email and password or through Facebook. PageBase wraps the scrollable form in a
 * grid with loading indicators and owns the API queue, which exists only between AppearedHook and
 * DisappearedHook. A register tap packs the fields into an AccountContainer, hides the form behind
 * the indicator and enqueues the call. The result returns through TaskDone to PageBase, whose
 * result handler can call back CallResultOk or CallInvalidResult here; CallResultOk stores the
 * account in Settings, chooses the next menu entry and shows the form again.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using TaltaTra.Logic.Service;
using TaltaTra.Ui.Extension;
using TaltaTra.Ui.Helper;
using TaltaTra.Ui.Navigation;
using TaltaTra.Platform;
using TaltaTra.Helpers;
using TaltaTra.Common.Container;
using TaltaTra.Ui.Default;
using TaltaTra.Resources;
using TaltaTra.Common;
using TaltaTra.Logic;

namespace TaltaTra.Ui
{
	/// <summary>
	/// Register page with email / password or Facebook
	/// </summary>
	internal class RegisterPage : ContentPageExtended, IApiCallerDone
	{
		#region Business Logic

		/// <summary>
		/// Internal container of cross page based Api controller
		/// </summary>
		PageBase pageBase;
		
		Image facebookConnect;
		LabelViewDefault fixOrLabel;
		LabelViewDefault emailLabel;
		Entry emailEditor;
		Entry firstNameEditor;
		Entry lastNameEditor;
		Entry passwordEditor;

		/// <summary>
		/// Builds every control here, so later handlers can use the fields without null checks.
		/// </summary>
		public RegisterPage() 
		{
		    AnalyticsTrackPageName = "RegisterPage";

		    this.BackgroundColor = UiConstants.DefaultBackgroundColor;

			//create the panel
			pageBase = new PageBase(this, true);

            // PageBase keeps only a weak reference to this page, and it needs this instance to
            // route API results back.
            var contentLayout = new Default.StackLayoutDefault
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                IsClippedToBounds = true,
                Spacing = 5, 
                Padding = 5
            };

			// A tap on the image opens the Facebook login; an Image has no Clicked event, so it
			// needs a gesture recognizer.
			facebookConnect = new Image{VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Center, WidthRequest = 250, HeightRequest = 50, Source = PlatformHelper.Picture("facebook_login")};
			var facebookTap = new TapGestureRecognizer();
			facebookTap.Tapped += FacebookLoginClicked;
			facebookConnect.GestureRecognizers.Add(facebookTap);
			contentLayout.Children.Add(facebookConnect);
			fixOrLabel = new LabelViewDefault{VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 50};
			fixOrLabel.Label.HorizontalTextAlignment = TextAlignment.Center;
			fixOrLabel.Label.Text = GlobalResources.Or;
			contentLayout.Children.Add(fixOrLabel);
			
			// Starts hidden; it takes the place of emailEditor once an AccountLoaded message
			// brings a Facebook account.
			emailLabel = new LabelViewDefault{VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 50, IsVisible = false};
			emailLabel.Label.VerticalTextAlignment = TextAlignment.Center;
			emailLabel.Label.HorizontalTextAlignment = TextAlignment.Start;
			contentLayout.Children.Add(emailLabel);
			emailEditor = new EntryDefault{VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 50, Placeholder = GlobalResources.Email};
			contentLayout.Children.Add(emailEditor);

			firstNameEditor = new EntryDefault{VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 50, Placeholder = GlobalResources.Firstname};
			contentLayout.Children.Add(firstNameEditor);
			lastNameEditor = new EntryDefault{VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 50, Placeholder = GlobalResources.Lastname};
			contentLayout.Children.Add(lastNameEditor);
			passwordEditor = new EntryDefault { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 50, IsPassword = true, Placeholder = GlobalResources.Password};
			contentLayout.Children.Add(passwordEditor);
			var registerButton = new ButtonDefault { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Center, Text = GlobalResources.RegisterAction};
			registerButton.Clicked += RegisterClicked;
			contentLayout.Children.Add(registerButton);
			// The empty label expands to fill the leftover height, so the form stays packed at the
			// top.
			contentLayout.Children.Add(new Label{ HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.StartAndExpand});

			var scrollview = new ScrollView();
			scrollview.Content = contentLayout;
			
			// Passing false keeps the form visible and the top indicator hidden until ShowWaiting
			// is called.
			Content = pageBase.PreparePanel(scrollview, false);
			
			DisplayToolbars();
		}
		
		/// <summary>
		/// Both modes send the same AccountContainer shape and differ only in
		/// ExternalAuthorizationKind, Email and Password.
		/// </summary>
		void RegisterClicked (object sender, EventArgs e)
		{
			//email login
			var accountContainer = new AccountContainer();
			accountContainer.LastName = lastNameEditor.Text;
			accountContainer.FirstName = firstNameEditor.Text;
			accountContainer.DeviceId = Settings.DeviceId;
			// Sends the two-letter ISO code of the current language's culture, e.g. "en".
			accountContainer.Language = Languages.CultureForLanguage(Settings.CurrentLanguage).TwoLetterISOLanguageName;

				// In Facebook mode the password box is hidden, so the password is derived from the
				// email, the external key and a constant; the same inputs always give the same
				// hash.
				if (Settings.AuthenticationKindNow == AuthenticationKind.Facebook) {
					accountContainer.ExternalAuthorizationKind = (int)AuthenticationKind.Facebook;
					accountContainer.ExternalAuthorizationKey = Settings.AuthenticationKeyNow;
					accountContainer.Email = emailLabel.Label.Text;
					accountContainer.Password = CommonHelper.MD5Hash (accountContainer.Email + accountContainer.ExternalAuthorizationKey + LogicConstants.HashPrivateKey);
				} else {
					accountContainer.ExternalAuthorizationKind = (int)AuthenticationKind.None;
					accountContainer.Email = emailEditor.Text;
					accountContainer.Password = passwordEditor.Text;
				}

			// The form stays hidden until CallResultOk calls HideWaiting.
			pageBase.ShowWaiting ();
            var call = new CallerWaiting(CallKind.RegisterUser, UiHelper.LanguageForApiCall, false, accountContainer);
			// EnqueueCaller returns null and posts nothing while the queue is absent, that is
			// before AppearedHook or after DisappearedHook.
			pageBase.EnqueueCaller (call);
		}

		/// <summary>
		/// This page stays under the modal Facebook login page.
		/// </summary>
		void FacebookLoginClicked (object sender, EventArgs e)
		{
			//go to the second chapter of the register
			LoginFacebookPage page = new LoginFacebookPage();
			NavigationState.NavigationPage.Navigation.PushModalAsync(page);
		}

		void DisplayToolbars ()
		{
			//reset menu selection
			MenuSelection.ClearToolBars(NavigationState.NavigationPage);		
		}

		/// <summary>
		/// PageBase.OnAppearing creates the queue only once, guarded by an interlocked flag, so
		/// repeated appear hooks do not start a second queue.
		/// </summary>
		protected override void AppearedHook ()
		{
			DisplayToolbars();
			if (pageBase != null) 
			{
				pageBase.OnAppearing();
			}
			
			//register to events
			SubscribeToInternalEvents();
		}

		/// <summary>
		/// Stops and drops the queue and unsubscribes, so account messages that arrive while the
		/// page is hidden leave the form untouched.
		/// </summary>
		protected override void DisappearedHook ()
		{
			if (pageBase != null) 
			{
				pageBase.OnDisappearing();
			}

			UnsubscribeFromInternalEvents();
		}

		/// <summary>
		/// The toolbar is refreshed first, then the base class handles the back navigation and
		/// supplies the return value.
		/// </summary>
		protected override bool OnBackButtonPressed ()
		{
			// Refresh the toolbar items before going back
			NavigationState.MenuSelection.RefreshToolBarItems();
			return base.OnBackButtonPressed();
		}
		#endregion

        #region event management
		/// <summary>
		/// For internal event subscription
		/// </summary>
		void SubscribeToInternalEvents ()
		{
			// The handler ignores messages whose Parameter is not a FacebookAccount. It edits the
			// controls through the main-thread helper.
			MessagingCenter.Subscribe<InternalEvent> (this, "AccountLoaded", eventMessage => {
				UiHelper.BeginInvokeOnMainThreadSafe (() => {
					var account = eventMessage.Parameter as FacebookAccount;
					if (account != null)
					{
						// Switches the form to Facebook mode. The email is shown read-only, the
						// names are prefilled but stay editable, and the password entry is hidden.
						facebookConnect.IsVisible = false;
						fixOrLabel.IsVisible = false;
						emailLabel.Label.Text = account.Email;
						emailLabel.IsVisible = true;
						emailEditor.IsVisible = false;
						lastNameEditor.Text = account.LastName;
						firstNameEditor.Text = account.FirstName;
						passwordEditor.IsVisible = false;
					}
				});
			});
		}

		/// <summary>
		/// For internal event unsubscription
		/// </summary>
		void UnsubscribeFromInternalEvents ()
		{
			// Removes only the "AccountLoaded" subscription made for this page.
			MessagingCenter.Unsubscribe<InternalEvent> (this, "AccountLoaded");
		}
        #endregion
		
		#region IApiCallerDone implementation
		/// <summary>
		/// PageBase passes the containing page, this handler and the queue to its result handler,
		/// which decides between the success and invalid paths.
		/// </summary>
		public void TaskDone (CallerWaiting callerWaiting, object result, Exception raisedException)
		{
			//container manage the done treatment
			//pass it to the container
			if (null != pageBase )
				pageBase.TaskDone (callerWaiting, result, raisedException);
		}
		
        /// <summary>
        /// On an invalid result the page pops itself; the indicators are not hidden on this path.
        /// </summary>
        public void CallInvalidResult (CallerWaiting callerWaiting, object result)
		{
			//navigation error manage
			if (null == callerWaiting)
				throw new ArgumentNullException ("callerWaiting");

            NavigationState.NavigationPage.Navigation.PopAsync();
		}
		
        /// <summary>
        /// Results of other call kinds skip straight to hiding the indicators.
        /// </summary>
        public void CallResultOk (CallerWaiting callerWaiting, object result)
		{
			if (null == callerWaiting)
				throw new ArgumentNullException ("callerWaiting");
			
			if (callerWaiting.CallKind == CallKind.RegisterUser) 
			{
				//manage the result of the call to XML API from client
				var account = result as AccountResultContainer;
				
				// Only the first error message is shown, and the user stays on the form to try
				// again.
				if (null != account.Errors && account.Errors.Count > 0) 
				{               
					UiHelper.BeginInvokeOnMainThreadSafe (async () => 
					{
						await PlatformHelper.DisplayAlert (NavigationState.NavigationPage, GlobalResources.RegisterError, account.Errors[0].ErrorMessage, GlobalResources.Ok);
					});
				} 
				else
				{
					// Settings are written before the alert, so the stored state is already
					// authenticated while the message is on screen.
					Settings.IsRegisteredNow = true;
					Settings.IsAuthenticatedNow = true;
					Settings.AuthenticationEmailNow = account.Email;
					Settings.AuthenticationLastNameNow = account.LastName;
					Settings.AuthenticationFirstNameNow = account.FirstName;
					// In Facebook mode the password is a derived hash that the user never typed,
					// so only email registration stores the entered password.
					if (Settings.AuthenticationKindNow == AuthenticationKind.None)
					{
						Settings.AuthenticationPasswordNow = passwordEditor.Text;
					}

					UiHelper.BeginInvokeOnMainThreadSafe (async () => {
						// Both branches append ValidateEmailMessage only when the email is not yet
						// confirmed; an incomplete profile also appends RedirectCompleteProfile.
						if (account.IsProfileCompleteForBooking) 
						{
							// Display Message: Account created => no worries, you can use your email to log in
							await PlatformHelper.DisplayAlert (NavigationState.NavigationPage, GlobalResources.RegistrationSuccessfulTitle, GlobalResources.RegistrationSuccessful + (account.IsEmailConfirmed ? string.Empty : " " + GlobalResources.ValidateEmailMessage), GlobalResources.Ok);

							// Changes the state of the APP & the menu toolbar
							// All Ok !!! no redirection ...
							NavigationState.MenuSelection.CurrentMenuEntrySelected = NavigationState.MenuSelection.MenuItems.FirstOrDefault(m => m.Kind == MenuKind.MapOfFlights);
							// Each branch selects one menu entry, changes the authenticated state
							// and sends "MenuEntrySelected" with that entry: the flight map here,
							// the user profile below.
							NavigationState.ChangeAuthenticatedState();
							
							//send a message: authentication is ok
							MessagingCenter.Send(new InternalEvent
							{
								Parameter = NavigationState.MenuSelection.MenuItems.FirstOrDefault(m => m.Kind == MenuKind.MapOfFlights)
							}, "MenuEntrySelected");
						} 
						else
						{
							//scenario 2: the profile is not complete. We need to ask the user to fill more information

							// Display Message: Complete your profile
							await PlatformHelper.DisplayAlert (NavigationState.NavigationPage, GlobalResources.RegistrationSuccessfulTitle, GlobalResources.RegistrationSuccessful +  (account.IsEmailConfirmed ? string.Empty : " " + GlobalResources.ValidateEmailMessage) + " " + GlobalResources.RedirectCompleteProfile, GlobalResources.Ok);

							// Changes the state of the APP & the menu toolbar
							// All Ok !!! with redirection ...
							NavigationState.ChangeAuthenticatedState();
							// Here the entry is selected after ChangeAuthenticatedState, the
							// reverse of the order in the complete-profile branch.
							NavigationState.MenuSelection.CurrentMenuEntrySelected = NavigationState.MenuSelection.MenuItems.FirstOrDefault(m => m.Kind == MenuKind.UserProfile);

							//send a message: authentication is ok
							MessagingCenter.Send(new InternalEvent
							{
								Parameter = NavigationState.MenuSelection.MenuItems.FirstOrDefault(m => m.Kind == MenuKind.UserProfile)
							}, "MenuEntrySelected");
						}
					});
				}
			}
			
			//hide indicator, don't run it
			if (null != pageBase) 
			{	
				// Runs for every call kind and whether or not errors came back; HideWaiting also
				// makes the form visible again.
				pageBase.HideWaiting ();
				pageBase.HideIncrementalLoading();
			}
		}
		
        /// <summary>
        /// The fallback page is built from the current language setting and ignores the call.
        /// </summary>
        public Uri AlternativeWebpage (CallerWaiting callerWaiting)
		{
			return new Uri(LogicConstants.DefaultWebpage(Settings.CurrentLanguage));
		}
		#endregion IApiCallerDone implementation
		

	}
}
