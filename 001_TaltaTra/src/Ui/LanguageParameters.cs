/*
 * Settings page that lets the user choose the interface language from a radio group bound to a
 * Languages helper. Index 2 stands for German, 1 for French and 0 for English. ReloadData moves
 * the selection to match the saved setting, both at construction and every time the page appears.
 * A change to a different language saves it, applies it, clears the shared filter criteria, and
 * then returns to the root page and rebuilds the main page on the UI thread. A double tap on the
 * version label shows the stored device identifier in an alert.
 */
using System;
using Xamarin.Forms;

using TaltaTra.Resources;
using TaltaTra.Ui.Extension;
using TaltaTra.Ui.Default;
using TaltaTra.Platform;
using TaltaTra.Common.Helper;
using TaltaTra.Helpers;
using TaltaTra.Ui.Control;
using TaltaTra.Ui.Helper;

namespace TaltaTra.Ui
{
	internal class LanguageParameters : ContentPageExtended
	{
		#region Variables
		
		private Helper.Languages allLanguages;

		private BindableRadioGroup languages;

		#endregion
		
		#region Constructors
		
		public LanguageParameters()
		{
			allLanguages = new Ui.Helper.Languages ();
			AnalyticsTrackPageName = "LanguageParameters";
			BackgroundColor = UiConstants.DefaultBackgroundColor;

			// Label
			Ui.Default.LabelViewDefault label = new Ui.Default.LabelViewDefault () ;
			label.Label.Text = GlobalResources.ParametersSelectLanguage;
			
			// Languages
			languages = new BindableRadioGroup () ;

			languages.BindingContext = allLanguages ;
			// The indexes 0, 1 and 2 used in ReloadData and Languages_CheckedChanged must match
			// the order of the items bound here.
			languages.SetBinding (BindableRadioGroup.ItemsSourceProperty, "AllLanguages.Values") ;
			languages.SetBinding (BindableRadioGroup.SelectedIndexProperty, "SelectedIndex") ;

			languages.VerticalOptions = LayoutOptions.Start;
			languages.HorizontalOptions = LayoutOptions.FillAndExpand;
			languages.TextSize = 20;

			// Regroupement des masques de saisie
			ContentView layoutLanguages = new ContentView ();
			layoutLanguages.Content = languages;
			layoutLanguages.Padding = new Thickness (10);
			
			// Device Id
			IDeviceHook deviceHook = DependencyService.Get<IDeviceHook> () ;
			Ui.Default.LabelViewDefault versionApplication = new Ui.Default.LabelViewDefault () ;
			versionApplication.Label.Text = "V. " + deviceHook.ApplicationVersion () ;
			// Tapping the version label shows the device identifier, as set up in
			// DefaultTapGesture.
			versionApplication.GestureRecognizers.Add (DefaultTapGesture ()) ;
			
			// StackLayout Principal
			Ui.Default.StackLayoutDefault stackLayout = new Ui.Default.StackLayoutDefault();
			stackLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
			stackLayout.VerticalOptions = LayoutOptions.StartAndExpand;
			stackLayout.Children.Add (label);
			stackLayout.Children.Add (layoutLanguages);
			stackLayout.Children.Add (versionApplication);
			
			// Correspondance visuelle du contenu avec la page
			Content = stackLayout;

			// Subscribed before ReloadData runs, so if setting the first index raises
			// CheckedChanged, the handler maps it back to the saved language and takes no action.
			languages.CheckedChanged += Languages_CheckedChanged;

			ReloadData ();
		}
		
		#endregion
	
		#region Methods

		private TapGestureRecognizer DefaultTapGesture ()
		{
			return new TapGestureRecognizer () {
				Command = new Command (async () => {
					// Popup de l'identifiant de l'appareil
					string phoneId = Helpers.Settings.DeviceId ;
					await PlatformHelper.DisplayAlert (this, GlobalResources.PhoneIdTitle, phoneId, GlobalResources.Ok) ;
				}),
				NumberOfTapsRequired = Device.OnPlatform<int> (2, 2, 2)
			} ;
		}

		private void ReloadData ()
		{		
			// The inverse of the mapping in Languages_CheckedChanged; any language other than
			// German or French shows as index 0.
			if (Settings.CurrentLanguage == Common.Language.German) {
				languages.SelectedIndex = 2;
			} else if (Settings.CurrentLanguage == Common.Language.French) {
				languages.SelectedIndex = 1;
			} else {
				languages.SelectedIndex = 0;
			}

		}

		private void Languages_CheckedChanged (object sender, IntegerEventArgs e)
		{
			Common.Language result = Settings.CurrentLanguage;
			if (e.Value == 2) {
				result = Common.Language.German;
			} else if (e.Value == 1) {
				result = Common.Language.French;
			} else {
				result = Common.Language.English;
			}

			// Selecting the language already in use leaves the settings and navigation untouched.
			if (result != Settings.CurrentLanguage) {
				Settings.CurrentLanguage = result;
				UiHelper.DefineCurrentLanguage ();
				MainPageCommon.FilterCriterias = null;
				// Navigation and the main page rebuild run on the UI thread; PopToRootAsync is not
				// awaited, so ReloadMainPage starts while the pop is still in progress.
				Device.BeginInvokeOnMainThread (() => {
					Ui.Navigation.NavigationState.NavigationPage.PopToRootAsync ();
					((App)App.Current).ReloadMainPage ();
				});
			}
		}
		
		protected override void AppearedHook ()
		{
			// Re-syncing on each appearance keeps the radio selection in line with the saved
			// setting.
			ReloadData ();
		}
		
		protected override void DisappearedHook ()
		{
		}
		
		#endregion
		

	}
}
