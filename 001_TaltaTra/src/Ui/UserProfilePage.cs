/*
 * Shows and edits the signed-in user's profile on a scrolling form of two pickers and seven text
 * entries, and saves it through queued API calls. When the page appears with no profile loaded, it
 * queues a country-list request if no list is cached in settings, and that result then queues the
 * profile request; otherwise the profile request is queued directly. Results come back through the
 * caller-done callbacks, which store the profile, fill the form on the main thread and hide the
 * waiting indicator. Saving builds an account container from the form plus the stored
 * authentication settings and queues a modify request.
 */
namespace TaltaTra.Ui
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using TaltaTra.Common;
	using TaltaTra.Common.Container;
	using TaltaTra.Helpers;
	using TaltaTra.Logic;
	using TaltaTra.Logic.Service;
	using TaltaTra.Platform;
	using TaltaTra.Resources;
	using TaltaTra.Ui.Default;
	using TaltaTra.Ui.Extension;
	using TaltaTra.Ui.Helper;
	using TaltaTra.Ui.Navigation;
	using Newtonsoft.Json;
	using Xamarin.Forms;

	internal class UserProfilePage : ContentPageExtended, IApiCallerDone
	{
		private PageBase pageBase;
		private PickerExtended countryPicker;
		private PickerExtended genderPicker;
		private Entry firstNameEditor;
		private Entry lastNameEditor;
		private Entry addressEditor;
		private Entry zipEditor;
		private Entry cityEditor;
		private Entry phoneEditor;
		private Entry weightEditor;
		/// <summary>
		/// ISO codes in the same order as the country picker items, so a picker index maps straight
		/// to a code; null until a country list has been loaded.
		/// </summary>
		private IList<string> countries;
		/// <summary>
		/// ISO code from the last displayed profile; the initial value is replaced whenever a
		/// profile is shown.
		/// </summary>
		private string profileCountryISO = "CH";
		/// <summary>
		/// Profile returned by the last view-profile call; while it is null, each appearance queues
		/// a fresh load, and once set, later appearances leave the form as it is.
		/// </summary>
		private AccountResultContainer accountResult;

		internal UserProfilePage()
		{
			AnalyticsTrackPageName = "UserProfilePage";
			this.BackgroundColor = UiConstants.DefaultBackgroundColor;

			// The page base receives this page and supplies the waiting indicator, the call queue
			// and the panel wrapping used below.
			this.pageBase = new PageBase(this, true);

			var contentStack = new StackLayoutDefault
									{
										VerticalOptions = LayoutOptions.FillAndExpand,
										HorizontalOptions = LayoutOptions.FillAndExpand,
										Orientation = StackOrientation.Vertical,
										Padding = 5,
										Spacing = 5,
										IsClippedToBounds = true
									};

			// Gender
			this.genderPicker = new PickerExtended()
								{
									Title = GlobalResources.Gender,
									VerticalOptions = LayoutOptions.Start,
									FontSize = 16
								};
			// Item order is the stored gender value: index 0 unknown, 1 mister, 2 miss; the
			// profile value is used as the index when loading and the selected index is sent when
			// saving.
			this.genderPicker.Items.Add(GlobalResources.GenderUnknown);
			this.genderPicker.Items.Add(GlobalResources.GenderMister);
			this.genderPicker.Items.Add(GlobalResources.GenderMiss);
			contentStack.Children.Add(this.genderPicker);

			// Firstname
			this.firstNameEditor = new EntryDefaultBrandColor
									{
										VerticalOptions = LayoutOptions.Start,
										HorizontalOptions = LayoutOptions.FillAndExpand,
										HeightRequest = 50,
										Placeholder = GlobalResources.Firstname
									};
			contentStack.Children.Add(this.firstNameEditor);

			// Lastname
			this.lastNameEditor = new EntryDefaultBrandColor
									{
										VerticalOptions = LayoutOptions.Start,
										HorizontalOptions = LayoutOptions.FillAndExpand,
										HeightRequest = 50,
										Placeholder = GlobalResources.Lastname
									};
			contentStack.Children.Add(this.lastNameEditor);

			// Street
			this.addressEditor = new EntryDefaultBrandColor
									{
										VerticalOptions = LayoutOptions.Start,
										HorizontalOptions = LayoutOptions.FillAndExpand,
										HeightRequest = 50,
										Placeholder = GlobalResources.Street
									};
			contentStack.Children.Add(this.addressEditor);

			// Country
			this.countryPicker = new PickerExtended()
								{
									Title = GlobalResources.Country,
									VerticalOptions = LayoutOptions.Start,
									FontSize = 16
								};
			contentStack.Children.Add(this.countryPicker);

			// Zip
			this.zipEditor = new EntryDefaultBrandColor
								{
									VerticalOptions = LayoutOptions.Start,
									HorizontalOptions = LayoutOptions.FillAndExpand,
									HeightRequest = 50,
									Placeholder = GlobalResources.Zip
								};
			contentStack.Children.Add(this.zipEditor);

			// Town
			this.cityEditor = new EntryDefaultBrandColor
								{
									VerticalOptions = LayoutOptions.Start,
									HorizontalOptions = LayoutOptions.FillAndExpand,
									HeightRequest = 50,
									Placeholder = GlobalResources.City
								};
			contentStack.Children.Add(this.cityEditor);

			// Phone
			this.phoneEditor = new EntryDefaultBrandColor
									{
										VerticalOptions = LayoutOptions.Start,
										HorizontalOptions = LayoutOptions.FillAndExpand,
										HeightRequest = 50,
										Placeholder = GlobalResources.Phone
									};
			contentStack.Children.Add(this.phoneEditor);

			// Weight
			this.weightEditor = new EntryDefaultBrandColor
								{
									VerticalOptions = LayoutOptions.Start,
									HorizontalOptions = LayoutOptions.FillAndExpand,
									HeightRequest = 50,
									Placeholder = GlobalResources.Weight + " [" + GlobalResources.Kg + "]",
									Keyboard = Keyboard.Numeric
								};
			contentStack.Children.Add(this.weightEditor);

			var saveButton = new ButtonDefault
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Text = GlobalResources.Save.ToUpperInvariant()
			};
			// Saving only queues a modify call; its outcome is handled in the ModifyUser branch of
			// CallResultOk.
			saveButton.Clicked += this.ModifyClicked;
			contentStack.Children.Add(saveButton);
			
			contentStack.Children.Add(new Label
										{
											HorizontalOptions = LayoutOptions.StartAndExpand,
											VerticalOptions = LayoutOptions.StartAndExpand
										});

			var scrollDetail = new ScrollView
								{
									Content = contentStack
								};

			this.Content = this.pageBase.PreparePanel(scrollDetail, true);

			// Fills the country picker only when a country list is already cached; with no cache
			// the picker stays empty until the country call returns.
			this.LoadCountries();
		}

		/// <summary>
		/// Copies a loaded profile into the form controls; callers dispatch it to the main thread
		/// because it changes controls.
		/// </summary>
		private void DisplayProfile(AccountResultContainer account)
		{
			this.profileCountryISO = account.CountryISO;
			// Selection waits until both picker and code list are filled; an ISO code missing from
			// the list makes IndexOf return -1, which leaves no country selected.
			if (!string.IsNullOrEmpty(this.profileCountryISO) && this.countryPicker.Items.Count > 0 && this.countries != null)
			{
				this.countryPicker.SelectedIndex = this.countries.IndexOf(this.profileCountryISO);
			}

			// Resetting to 0 first makes a profile without a gender show the unknown entry instead
			// of a value left from an earlier display.
			this.genderPicker.SelectedIndex = 0;
			if (account.Gender.HasValue)
			{
				this.genderPicker.SelectedIndex = account.Gender.Value;
			}

			this.lastNameEditor.Text = account.LastName;
			this.firstNameEditor.Text = account.FirstName;
			this.addressEditor.Text = account.Address1;
			this.zipEditor.Text = account.Zip;
			this.cityEditor.Text = account.City;
			this.phoneEditor.Text = account.Phone;

			// Format 0.## drops trailing zeros and keeps at most two decimals: 70 shows as 70 and
			// 72.5 as 72.5, or 72,5 where the culture uses a comma.
			var currentWeight = account.Weight.HasValue ? account.Weight.Value.ToString("0.##", CultureInfo.CurrentCulture) : string.Empty;
			this.weightEditor.Text = currentWeight;
		}

		/// <summary>
		/// Builds the full account from the form and the session settings; no field is checked
		/// here, and errors returned by the modify call are shown by CallResultOk.
		/// </summary>
		private void ModifyClicked(object sender, EventArgs e)
		{
			var account = new AccountContainer();
			account.DeviceId = Settings.DeviceId;
			account.Gender = this.genderPicker.SelectedIndex;
			account.LastName = this.lastNameEditor.Text;
			account.FirstName = this.firstNameEditor.Text;
			account.Address1 = this.addressEditor.Text;
			// With no country selected (index -1) an empty code is sent instead of indexing the
			// list.
			account.CountryISO = this.countryPicker.SelectedIndex > -1 ? this.countries[this.countryPicker.SelectedIndex] : string.Empty;
			account.Zip = this.zipEditor.Text;
			account.City = this.cityEditor.Text;
			account.Phone = this.phoneEditor.Text;
			decimal weight;
			// Both '.' and ',' become the culture's decimal separator before parsing, so 72.5 and
			// 72,5 both give 72.5 in any culture; text that still does not parse leaves Weight
			// unassigned.
			if (decimal.TryParse(this.weightEditor.Text.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator).Replace(",", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator), NumberStyles.Any, CultureInfo.CurrentCulture, out weight))
			{
				account.Weight = weight;
			}

			account.Language = Languages.CultureForLanguage(Settings.CurrentLanguage).TwoLetterISOLanguageName;

			account.Email = Settings.AuthenticationEmailNow;
			// For Facebook sign-in the password field carries an MD5 hash of email, external key
			// and a fixed constant, while mail sign-in sends the stored password.
			if (Settings.AuthenticationKindNow == AuthenticationKind.Facebook)
			{
				account.ExternalAuthorizationKind = (int)AuthenticationKind.Facebook;
				account.ExternalAuthorizationKey = Settings.AuthenticationKeyNow;
				account.Password = CommonHelper.MD5Hash(account.Email + account.ExternalAuthorizationKey + LogicConstants.HashPrivateKey);
			}
			else
			{
				account.ExternalAuthorizationKind = (int)AuthenticationKind.Mail;
				account.Password = Settings.AuthenticationPasswordNow;
			}

			// The waiting indicator shown here is hidden in the ModifyUser branch of CallResultOk.
			this.pageBase.ShowWaiting();
			var callerWaiting = new CallerWaiting(CallKind.ModifyUser, UiHelper.LanguageForApiCall, false, account);
			this.pageBase.EnqueueCaller(callerWaiting);
		}

		protected override void AppearedHook()
		{
			if (this.pageBase != null)
			{
				this.pageBase.OnAppearing();
			}

			this.SubscribeToInternalEvents();

			// Only an appearance with no stored profile starts loading; a page that has already
			// received a profile keeps its form contents.
			if (this.accountResult == null)
			{
				var authInformation = LogicHelper.AuthenticationContainer;
				CallerWaiting callerWaiting;
				// Without a cached country list the countries are fetched first, and CallResultOk
				// then caches them and queues the profile request itself, so the picker can be
				// filled before the profile selects a country.
				if (string.IsNullOrEmpty(Settings.Countries))
				{
					callerWaiting = new CallerWaiting(CallKind.ListOfCountries, UiHelper.LanguageForApiCall, true);
				}
				else
				{
					callerWaiting = new CallerWaiting(CallKind.ViewProfile, UiHelper.LanguageForApiCall, false, authInformation);
				}

				this.pageBase.ShowWaiting();
				this.pageBase.EnqueueCaller(callerWaiting);
			}
		}

		protected override void DisappearedHook()
		{
			if (this.pageBase != null)
			{
				this.pageBase.OnDisappearing();
			}

			this.UnsubscribeFromInternalEvents();
		}

		private void SubscribeToInternalEvents()
		{
		}

		private void UnsubscribeFromInternalEvents()
		{
		}

		/// <summary>
		/// Deserialises the cached JSON country map and adds its entries sorted by display name,
		/// keeping the ISO code list and the picker items index-aligned; nothing happens while no
		/// list is cached.
		/// </summary>
		private void LoadCountries()
		{
			if (!string.IsNullOrEmpty(Settings.Countries))
			{
				var deserializedCountryRequest = JsonConvert.DeserializeObject<CountriesResultContainer>(Settings.Countries);

				this.countries = new List<string>();
				foreach (var country in deserializedCountryRequest.AllCountries.OrderBy(c => c.Value))
				{
					this.countries.Add(country.Key);
					this.countryPicker.Items.Add(country.Value);
				}
			}
		}

		/// <summary>
		/// Passes the finished call on to the page base that was given this page at construction.
		/// </summary>
		public void TaskDone(CallerWaiting callerWaiting, object result, Exception raisedException)
		{
			if (this.pageBase != null)
			{
				this.pageBase.TaskDone(callerWaiting, result, raisedException);
			}
		}

		/// <summary>
		/// An invalid result for any call kind leaves the page by popping it from the navigation
		/// stack; a null caller throws first.
		/// </summary>
		public void CallInvalidResult(CallerWaiting callerWaiting, object result)
		{
			if (callerWaiting == null)
			{
				throw new ArgumentNullException("callerWaiting");
			}

			NavigationState.NavigationPage.Navigation.PopAsync();
		}

		/// <summary>
		/// Branches on the call kind; the profile, modify and fallback branches hide the waiting
		/// indicator, while the countries branch leaves it shown because it chains the profile
		/// call.
		/// </summary>
		public void CallResultOk(CallerWaiting callerWaiting, object result)
		{
			if (callerWaiting == null)
			{
				throw new ArgumentNullException("callerWaiting");
			}

			if (callerWaiting.CallKind == CallKind.ViewProfile)
			{
				// The result is stored even when it carries errors, so a later appearance does not
				// reload it.
				this.accountResult = result as AccountResultContainer;

				if (this.accountResult.Errors != null && this.accountResult.Errors.Count > 0)
				{
					// Only the first error message is shown, under the registration error title.
					UiHelper.BeginInvokeOnMainThreadSafe(() => PlatformHelper.DisplayAlert(NavigationState.NavigationPage, GlobalResources.RegisterError, this.accountResult.Errors[0].ErrorMessage, GlobalResources.Ok));
				}
				else
				{
					// A successful load also refreshes the names kept in settings for the current
					// session.
					Settings.AuthenticationLastNameNow = this.accountResult.LastName;
					Settings.AuthenticationFirstNameNow = this.accountResult.FirstName;

					UiHelper.BeginInvokeOnMainThreadSafe(() => this.DisplayProfile(this.accountResult));
				}

				//// Remove waiting icon
				if (this.pageBase != null)
				{
					this.pageBase.HideWaiting();
					this.pageBase.HideIncrementalLoading();
				}
			}
			else if (callerWaiting.CallKind == CallKind.ListOfCountries)
			{
				// The countries result is cached as JSON so later page instances skip this call;
				// LoadCountries reads the list back from that same setting.
				Settings.Countries = JsonConvert.SerializeObject(result);
				UiHelper.BeginInvokeOnMainThreadSafe(() => this.LoadCountries());

				var authInformation = LogicHelper.AuthenticationContainer;
				// The waiting indicator from AppearedHook stays up until this profile call
				// completes.
				callerWaiting = new CallerWaiting(CallKind.ViewProfile, UiHelper.LanguageForApiCall, false, authInformation);
				this.pageBase.EnqueueCaller(callerWaiting);
			}
			else if (callerWaiting.CallKind == CallKind.ModifyUser)
			{
				var account = result as AccountResultContainer;

				if (account.Errors != null && account.Errors.Count > 0)
				{
					UiHelper.BeginInvokeOnMainThreadSafe(() => PlatformHelper.DisplayAlert(NavigationState.NavigationPage, GlobalResources.RegisterError, account.Errors[0].ErrorMessage, GlobalResources.Ok));
				}
				else
				{
					Settings.AuthenticationLastNameNow = account.LastName;
					Settings.AuthenticationFirstNameNow = account.FirstName;

					// A modal page awaits the success alert and pops only after it is dismissed;
					// otherwise the alert is not awaited and the app returns to the root with the
					// flights-map menu entry selected and announced.
					if (this.IsModal)
					{
						UiHelper.BeginInvokeOnMainThreadSafe(
							async () =>
							{
								await PlatformHelper.DisplayAlert(NavigationState.NavigationPage, GlobalResources.DialogTitleSuccess, GlobalResources.ProfileModifySuccess, GlobalResources.Ok);
								await NavigationState.NavigationPage.Navigation.PopAsync();
							});
					}
					else
					{
						UiHelper.BeginInvokeOnMainThreadSafe(() =>
							{
								PlatformHelper.DisplayAlert(NavigationState.NavigationPage, GlobalResources.DialogTitleSuccess, GlobalResources.ProfileModifySuccess, GlobalResources.Ok);
								NavigationState.MenuSelection.CurrentMenuEntrySelected = NavigationState.MenuSelection.MenuItems.FirstOrDefault(m => m.Kind == MenuKind.MapOfFlights);
								NavigationState.NavigationPage.PopToRootAsync();
								// Subscribers to MenuEntrySelected receive the same map menu item
								// that was just marked as selected.
								MessagingCenter.Send(new InternalEvent { Parameter = NavigationState.MenuSelection.MenuItems.FirstOrDefault(m => m.Kind == MenuKind.MapOfFlights) }, "MenuEntrySelected");
							});
					}
				}

				//// Remove waiting icon
				if (this.pageBase != null)
				{
					this.pageBase.HideWaiting();
					this.pageBase.HideIncrementalLoading();
				}
			}
			else
			{
				//// Remove waiting icon
				if (this.pageBase != null)
				{
					// Any other call kind only clears the waiting indicator.
					this.pageBase.HideWaiting();
					this.pageBase.HideIncrementalLoading();
				}
			}
		}

		/// <summary>
		/// Gives the default web page for the current app language, whatever the call was.
		/// </summary>
		public Uri AlternativeWebpage(CallerWaiting callerWaiting)
		{
			return new Uri(LogicConstants.DefaultWebpage(Settings.CurrentLanguage));
		}
	}
}
