/*
 * Models one navigation menu entry as a bindable object. It holds a MenuKind, an optional
 * sub-kind, an expanded flag and two images, and each setter raises PropertyChanged with the
 * property's name so bound views refresh. The constructors assign through the setters, so the
 * arrow image is chosen as soon as Expanded is set, and the icon is picked from the kind by
 * MenuKindImage. The display text is never stored: Text and ToString look it up from
 * GlobalResources on every read, which is why LanguageChanged only needs to raise a change for
 * "Text".
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TaltaTra.Platform;
using TaltaTra.Resources;
using Xamarin.Forms;

namespace TaltaTra.Ui.Navigation
{
	/// <summary>
	/// Class that represents a menu item
	/// </summary>
	internal class MenuEntry : INotifyPropertyChanged
	{
		private MenuKind kind;

		internal MenuKind Kind
		{
			get { return kind; }
			set
			{
				kind = value; 
				OnPropertyChanged("Kind");
			}
		}

		private string subKind;

		internal String SubKind
		{
			get { return subKind; }
			set
			{
				subKind = value; 
				OnPropertyChanged("SubKind");
			}
		}

		private bool expanded;

		internal bool Expanded
		{
			get { return expanded; }
			set
			{
				expanded = value;
				// The arrow image is refreshed before the Expanded notification, so a listener
				// reacting to that notification already sees the matching ExpandedImageSource.
				RefreshExpandedImage();
				OnPropertyChanged("Expanded");
			}
		}

		private ImageSource expandedImageSource;

		public ImageSource ExpandedImageSource
		{
			get { return expandedImageSource; }
			set
			{
				expandedImageSource = value; 
				OnPropertyChanged("ExpandedImageSource");
			}
		}

		private ImageSource iconImageSource;

		public ImageSource IconImageSource
		{
			get { return iconImageSource; }
			set
			{
				iconImageSource = value; 
				OnPropertyChanged("IconImageSource");
			}
		}

		#region constructor
		/// <summary>
		/// Init constructor
		/// </summary>
		/// <param name="kind"></param>
		internal MenuEntry(MenuKind kind)
		{
			Kind = kind;
			// Going through the setter rather than relying on the field default runs
			// RefreshExpandedImage, so ExpandedImageSource starts as the down arrow instead of
			// null.
			Expanded = false;
			IconImageSource = MenuKindImage(kind);
		}

		/// <summary>
		/// Init constructor
		/// </summary>
		/// <param name="kind"></param>
		/// <param name="subKind"></param>
		internal MenuEntry(MenuKind kind, string subKind)
		{
			Kind = kind;
			// In the one-argument constructor SubKind is left null.
			SubKind = subKind;
			Expanded = false;
			IconImageSource = MenuKindImage(kind);
		}
		#endregion

		/// <summary>
		/// Invoked when language is changed.
		/// </summary>
		internal void LanguageChanged()
		{
			// No text is cached, so raising "Text" is enough for bindings to re-read the resource
			// string in the current culture.
			OnPropertyChanged("Text");
		}

		/// <summary>
		/// Text has no backing field and is recomputed on every get through ToString and
		/// MenuKindText.
		/// </summary>
		public string Text => ToString();

		private void RefreshExpandedImage()
		{
			if (Expanded)
			{
				ExpandedImageSource = PlatformHelper.Picture("arrowup_grey");
			}
			else
			{
				ExpandedImageSource = PlatformHelper.Picture("arrowdown_grey");
			}
		}

		public override string ToString()
		{
			// MenuKindText takes the sub-kind but its switch never reads it, so the text depends
			// on Kind alone.
			return MenuKindText(Kind, SubKind);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		internal void OnPropertyChanged([CallerMemberName]string propertyName = null)
		{
			// Copying the delegate to a local first means a subscriber removed between the null
			// check and the call cannot cause a null invocation.
			var handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}

		#region static methods

		/// <summary>
		/// Get text of menu kind
		/// </summary>
		/// <param name="menuKind"></param>
		/// <param name="menuSubKind"></param>
		/// <returns></returns>
		internal static string MenuKindText(MenuKind menuKind, string menuSubKind)
		{
			switch (menuKind)
			{
				case MenuKind.MapOfFlights:
					return GlobalResources.MenuMapOfFlights;
				case MenuKind.ListOfFlights:
					return GlobalResources.MenuListOfFlights;
				case MenuKind.Login:
					return GlobalResources.MenuLogin;
				case MenuKind.Register:
					return GlobalResources.MenuRegister;
				case MenuKind.UserProfile:
					return GlobalResources.MenuUserProfile;
				case MenuKind.UserFlights:
					return GlobalResources.MenuUserFlights;
				case MenuKind.Logout:
					return GlobalResources.MenuLogout;
				case MenuKind.ParameterNotification:
					return GlobalResources.MenuParametersNotification;
				case MenuKind.ParameterLanguage:
					return GlobalResources.MenuParametersLanguage;
				case MenuKind.UserFlightsFilter:
					return GlobalResources.MenuUserFlightsFilter;
				// Any kind without a case, or a value outside the enum, shows the MenuUnknown
				// resource.
				default:
					return GlobalResources.MenuUnknown;
			}
		}

		/// <summary>
		/// Get the image associated to its menu kind
		/// </summary>
		/// <param name="menuKind"></param>
		/// <returns></returns>
		internal static ImageSource MenuKindImage(MenuKind menuKind)
		{
			switch (menuKind)
			{
				case MenuKind.MapOfFlights:
					return PlatformHelper.Picture("menu_map_ios", "menu_map", "menu_map");
				case MenuKind.ListOfFlights:
					return PlatformHelper.Picture("menu_list_ios", "menu_list", "menu_list");
				// Login, Register, UserProfile and Logout all share the profile icon.
				case MenuKind.Login:
				case MenuKind.Register:
				case MenuKind.UserProfile:
				case MenuKind.Logout:
					return PlatformHelper.Picture("menu_profile_ios", "menu_profile", "menu_profile");
				case MenuKind.UserFlights:
					return PlatformHelper.Picture("menu_myflights_ios", "menu_myflights", "menu_myflights");
				case MenuKind.ParameterNotification:
				case MenuKind.ParameterLanguage:
					return PlatformHelper.Picture("menu_parameters_ios", "menu_parameters", "menu_parameters");
				case MenuKind.UserFlightsFilter:
					return PlatformHelper.Picture("menu_filter_white_ios", "menu_filter_white", "menu_filter_white");
				// Kinds with no case of their own reuse the user-flights icon.
				default:
					return PlatformHelper.Picture("menu_myflights_ios", "menu_myflights", "menu_myflights");
			}
		}
		#endregion
	}
}
