/*
 * Keeps the app's navigation state in static members: page references assigned elsewhere, the
 * saved map state, and a menu that is built on first use. The first read of MenuSelection adds the
 * fixed flight entries, selects the map entry and calls ChangeAuthenticatedState, which adds the
 * entries that depend on sign-in status and platform. Calling ChangeAuthenticatedState again
 * brings the menu in line with the current status. Reset discards the menu, so the next read
 * builds it again.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TaltaTra.Ui.Extension;
using TaltaTra.Helpers;
using Xamarin.Forms;
using TaltaTra.Common;
using System.Linq;

namespace TaltaTra.Ui.Navigation
{
    internal static class NavigationState
    {
        #region Variables

        /// <summary>
        /// Backing field for MenuSelection. Null means the menu has not been built since start-up
        /// or since the last Reset.
        /// </summary>
        private static MenuSelection menuSelection;

        #endregion //Variables

        #region static Methods

        internal static void Reset()
        {
            if (menuSelection != null)
            {
                menuSelection.Reset();
                // Clearing the field makes the next MenuSelection read build a fresh menu from the
                // current authentication state.
                menuSelection = null;
            }
        }

        #endregion

        #region Properties

        public static MenuSelection MenuSelection
        {
            get
            {
                if (menuSelection == null)
                {
                    //Theses elements will often be updated so we use an ObservableCollection 
                    //Be careful when modifying the array, if 2 threads access to the array
                    //you may have trouble to do the update you need
                    //In this case you have to lock your array
                    menuSelection = new MenuSelection();
                    menuSelection.MenuItems = new ObservableCollection<MenuEntry>();
                    menuSelection.MenuItems.Add(new MenuEntry(MenuKind.MapOfFlights));
                    menuSelection.MenuItems.Add(new MenuEntry(MenuKind.ListOfFlights));

                    menuSelection.MenuItems.Add(new MenuEntry(MenuKind.UserFlightsFilter));

                    //Set default content
                    menuSelection.CurrentMenuEntrySelected = MenuSelection.MenuItems.First(m => m.Kind == MenuKind.MapOfFlights);

                    // The field is already assigned at this point, so the MenuSelection reads
                    // inside ChangeAuthenticatedState return it rather than building the menu
                    // again.
                    ChangeAuthenticatedState();

                }

                return menuSelection;
            }
        }

        internal static MainPageDetail DetailPage { get; set; }
        internal static MainPageDetailTabbed DetailTabbedPage { get; set; }

        internal static NavigationPage NavigationPage { get; set; }
        internal static MainPage MainPage { get; set; }

       

		internal static ContentPageExtended CurrentCarouselPage { get; set; }

        internal static MapStateEventArgs OpenFlightsMapState { get; set; }

        #endregion

        #region Methods

        internal static void LanguageChanged()
        {
            MenuSelection.LanguageChanged();

        }

		internal static Page ToolBarPage
		{
			get
			{
				// On Windows Phone the toolbar comes from the navigation page. Every other
				// platform uses the detail page, which stays null until it is assigned.
				if (Device.OS == TargetPlatform.WinPhone) return NavigationPage;

				return DetailPage;
			}
		}

        /// <summary>
        /// Modify current menu depending on user authentication status
        /// </summary>
        internal static void ChangeAuthenticatedState()
        {
            bool isAuthenticated = Settings.IsAuthenticatedNow;

            IList<MenuKind> optionsWhenLoggedIn = new List<MenuKind>
                    {
                        MenuKind.UserProfile, MenuKind.UserFlights, MenuKind.Logout
                    };

            IList<MenuKind> optionsWhenLoggedOut = new List<MenuKind>
                    {
                        MenuKind.Login, MenuKind.Register
                    };
            IList<MenuKind> optionsAlways = new List<MenuKind>
                    {
                        MenuKind.ParameterLanguage
                    };

            // Notification settings are offered on every platform except iOS.
            if (Device.OS != TargetPlatform.iOS)
            {
                optionsAlways.Add(MenuKind.ParameterNotification);
            }

            // The always-present entries are removed first and added again at the end, so they
            // stay last after the signed-in entries are appended.
            foreach (var menuKind in optionsAlways)
            {
                var menuEntry = MenuSelection.MenuItems.FirstOrDefault(m => m.Kind == menuKind);
                if (menuEntry != null)
                {
                    MenuSelection.MenuItems.Remove(menuEntry);
                }
            }

            // Each branch removes the other state's entries and adds its own only when they are
            // missing, so repeated calls with the same status leave those entries unchanged.
            if (isAuthenticated)
            {
                foreach (var menuKind in optionsWhenLoggedOut)
                {
                    var menuEntry = MenuSelection.MenuItems.FirstOrDefault(m => m.Kind == menuKind);
                    if (menuEntry != null)
                    {
                        MenuSelection.MenuItems.Remove(menuEntry);
                    }
                }

                foreach (var menuKind in optionsWhenLoggedIn)
                {
                    if (MenuSelection.MenuItems.FirstOrDefault(m=> m.Kind == menuKind) == null)
                    {
                        // Signed-in entries go after the flight entries. Starting from the fresh
                        // menu this gives MapOfFlights, ListOfFlights, UserFlightsFilter,
                        // UserProfile, UserFlights and Logout, followed by the settings entries.
                        menuSelection.MenuItems.Add(new MenuEntry(menuKind));
                    }
                }
            }
            else
            {
                foreach (var menuKind in optionsWhenLoggedIn)
                {
                    var menuEntry = MenuSelection.MenuItems.FirstOrDefault(m => m.Kind == menuKind);
                    if (menuEntry != null)
                    {
                        MenuSelection.MenuItems.Remove(menuEntry);
                    }
                }

                foreach (var menuKind in optionsWhenLoggedOut)
                {
                    if (MenuSelection.MenuItems.FirstOrDefault(m => m.Kind == menuKind) == null)
                    {
                        // Each entry is inserted at index 0, which reverses their order. Signed
                        // out on a non-iOS platform, the fresh menu becomes Register, Login,
                        // MapOfFlights, ListOfFlights, UserFlightsFilter, ParameterLanguage,
                        // ParameterNotification.
                        menuSelection.MenuItems.Insert(0, new MenuEntry(menuKind));
                    }
                }
            }

            foreach (var menuKind in optionsAlways)
            {
                menuSelection.MenuItems.Add(new MenuEntry(menuKind));
            }
        }

        #endregion
    }
}
