/*
 * Holds the navigation state behind the master/detail view: the menu entries, the selected menu
 * entry, and the detail entries that the detail page binds to. Setting CurrentMenuEntrySelected to
 * a different entry calls RefreshDetailEntries. That method detaches the detail page's bindings,
 * swaps the DetailItems contents for the new kind, selects the current detail entry and
 * re-attaches the bindings. detailsLocker serialises this rebuild with Reset across threads.
 * Because C# locks are re-entrant, detailsInModification is what makes a rebuild triggered on the
 * same thread during another rebuild be skipped. RefreshToolBarItems rebuilds the toolbar, and for
 * the map and list entries it adds a button that switches to the other of the two.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using TaltaTra.Logic;
using TaltaTra.Platform;
using TaltaTra.Ui.Extension;
using TaltaTra.Ui.Helper;
using Xamarin.Forms;

namespace TaltaTra.Ui.Navigation
{
	/// <summary>
	/// Menu model to manage Master View allowing to navigate through the application
	/// </summary>
	internal class MenuSelection : INotifyPropertyChanged
	{
		#region Properties

		/// <summary>
		/// Shared by Reset and RefreshDetailEntries so that clearing and rebuilding DetailItems
		/// never interleave across threads.
		/// </summary>
		private object detailsLocker = new object();
		/// <summary>
		/// All menu entries that will be visible within master view
		/// </summary>
		internal ObservableCollection<MenuEntry> MenuItems { get; set; }

		private MenuEntry currentMenuEntrySelected;
		/// <summary>
		/// Entry in master view that has been selected by user
		/// </summary>
		internal MenuEntry CurrentMenuEntrySelected
		{
			//accessor to currentMenuEntrySelected
			get { return currentMenuEntrySelected; }
			set
			{
				// Only a change of reference rebuilds the details, yet PropertyChanged is raised
				// on every set, including when the same entry is set again.
				if (currentMenuEntrySelected != value)
				{
					currentMenuEntrySelected = value;
					try
					{
						RefreshDetailEntries();
					}
					catch (ArgumentException e)
					{
						Logger.LogError(e);
					}
				}
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Reset Details 
		/// </summary>
		internal void Reset()
		{
			// Taken under the same lock as the rebuild, so a reset never sees a half-swapped
			// collection.
			lock (detailsLocker)
			{
				DetailItems.Clear();
				CurrentDetailEntrySelected = null;
			}
		}

		/// <summary>
		/// All detaila entries that will be available within detail view
		/// </summary>
		public ObservableCollection<DetailEntry> DetailItems { get; set; }


		private DetailEntry currentDetailEntrySelected;
		/// <summary>
		/// Current detail entry (detail page) that is visible to user
		/// </summary>
		public DetailEntry CurrentDetailEntrySelected
		{
			get { return currentDetailEntrySelected; }
			set
			{
				currentDetailEntrySelected = value;
				OnPropertyChanged();
				// BarTitle is computed from the current detail entry, so its binding has to be
				// told that it changed too.
				OnPropertyChanged("BarTitle");
			}
		}

		/// <summary>
		/// Bar title when carousel page level 1 appears
		/// </summary>
		public string BarTitle
		{
			get
			{
				// Returns an empty title while no detail entry is selected.
				return currentDetailEntrySelected != null ? DetailEntry.DetailEntryKindText(currentDetailEntrySelected.Kind, currentDetailEntrySelected.SubKind) : string.Empty;
			}

		}

		#endregion

		#region constructors

		internal MenuSelection()
		{
			// MenuItems is not created here; it must be assigned before LanguageChanged or the
			// toolbar actions use it.
			DetailItems = new ObservableCollection<DetailEntry>();
		}

		#endregion

		/// <summary>
		/// Invoked when language is changed.
		/// </summary>
		internal void LanguageChanged()
		{
			foreach (var menuEntry in MenuItems)
			{
				menuEntry.LanguageChanged();
			}
		}

		/// <summary>
		/// Holds 0 when idle and 1 while a rebuild is running.
		/// </summary>
		int detailsInModification;
		/// <summary>
		/// Add details items whenever the user selects an item into the master
		/// </summary>
		private void RefreshDetailEntries()
		{
			// A null selection leaves the current details untouched.
			if (currentMenuEntrySelected == null)
			{
				return;
			}

			lock (detailsLocker)
			{
				// Exchange stores 1 and returns the old value. Getting 1 back means this thread
				// re-entered during its own rebuild, for example through a binding, so the nested
				// call does nothing.
				if (Interlocked.Exchange(ref detailsInModification, 1) == 0)
				{
					bool bindingsRemoved = false;
					try
					{
						// The page is unbound and its ItemsSource and SelectedItem are cleared, so
						// it does not react to each intermediate add and remove.
						if (NavigationState.DetailPage != null)
						{
							NavigationState.DetailPage.RemoveBinding(MultiPage<ContentPage>.ItemsSourceProperty);
							NavigationState.DetailPage.RemoveBinding(MultiPage<ContentPage>.SelectedItemProperty);
							NavigationState.DetailPage.RemoveBinding(Page.TitleProperty);

							NavigationState.DetailPage.ItemsSource = null;
							NavigationState.DetailPage.SelectedItem = null;
							bindingsRemoved = true;
						}
						// New entries are appended first and the old ones removed from the front,
						// so the collection is never empty mid-swap. For example, [Map] becomes
						// [Map, List] and then, after 1 removal, [List]. On WinPhone, [Menu, Map]
						// becomes [Menu, Map, Menu, List] and then, after 2 removals, [Menu,
						// List].
						var previousCount = DetailItems.Count;

						// Bar menu frieze on top
						if (Device.OS == TargetPlatform.WinPhone)
						{
							DetailItems.Add(new DetailEntry(DetailEntryKind.Menu));
						}

						// Add as current element that navigator will display
						switch (currentMenuEntrySelected.Kind)
						{
							case MenuKind.MapOfFlights:
								DetailItems.Add(new DetailEntry(DetailEntryKind.OpenFlightsMap));
								break;
							case MenuKind.ListOfFlights:
								DetailItems.Add(new DetailEntry(DetailEntryKind.OpenFlightsList));
								break;
							case MenuKind.Login:
								DetailItems.Add(new DetailEntry(DetailEntryKind.Login));
								break;
							case MenuKind.Register:
								DetailItems.Add(new DetailEntry(DetailEntryKind.Register));
								break;
							case MenuKind.UserProfile:
								DetailItems.Add(new DetailEntry(DetailEntryKind.UserProfile));
								break;
							case MenuKind.ParameterNotification:
								DetailItems.Add(new DetailEntry(DetailEntryKind.ParameterNotification));
								break;
							case MenuKind.ParameterLanguage:
								DetailItems.Add(new DetailEntry(DetailEntryKind.ParameterLanguage));
								break;
							case MenuKind.UserFlights:
								DetailItems.Add(new DetailEntry(DetailEntryKind.UserFlights));
								break;
							case MenuKind.UserFlightsFilter:
								{
									DetailItems.Add(new DetailEntry(DetailEntryKind.UserFlightsFilter));
									break;
								}
						}

						for (var i = 0; i < previousCount; i++)
						{
							DetailItems.RemoveAt(0);
						}

						// On WinPhone, index 0 is the Menu frieze, so the content page to show is
						// at index 1.
						if (Device.OS == TargetPlatform.WinPhone)
						{
							if (DetailItems != null && DetailItems.Count > 1)
							{
								CurrentDetailEntrySelected = DetailItems.ElementAt(1);
							}
							else
							{
								CurrentDetailEntrySelected = null;
							}
						}
						else
						{
							CurrentDetailEntrySelected = DetailItems.ElementAt(0);
						}

						if (NavigationState.DetailPage != null)
						{
							NavigationState.DetailPage.RefreshPageTitle();
						}
					}
					catch (Exception e)
					{
						// Any exception is logged and not rethrown, so the caller's setter still
						// completes.
						Logger.LogError(e);
					}
					finally
					{
						// The bindings are restored in finally, so the page is rebound even after
						// an error, but only if they were removed. The SelectedItem binding is
						// two-way, so a page change by the user writes back to
						// CurrentDetailEntrySelected.
						if (bindingsRemoved)
						{
							NavigationState.DetailPage.SetBinding(MultiPage<ContentPage>.ItemsSourceProperty, new Binding("DetailItems"));
							NavigationState.DetailPage.SetBinding(MultiPage<ContentPage>.SelectedItemProperty, new Binding("CurrentDetailEntrySelected", BindingMode.TwoWay));
							NavigationState.DetailPage.SetBinding(Page.TitleProperty, new Binding("BarTitle"));
						}

						// Clearing the flag inside the lock lets the next selection change rebuild
						// again.
						detailsInModification = 0;
					}
				}
			}
		}

		/// <summary>
		/// Refresh Toolbar order items based on current menu kind selection
		/// </summary>
		internal void RefreshToolBarItems()
		{
			// Targets the main navigation page by default.
			RefreshToolBarItems(NavigationState.NavigationPage);
		}

		internal void RefreshToolBarItems(Page page)
		{
			// Clearing happens before the null check, so the shared NavigationPage and ToolBarPage
			// toolbars are emptied even when no page is given.
			ClearToolBars(page);

			if (page == null)
			{
				return;
			}
			if (currentMenuEntrySelected != null)
			{
				if (currentMenuEntrySelected.Kind == MenuKind.MapOfFlights)
				{
					// On the map view, the single toolbar button switches to the list of flights.
					var toolbarItemPicture = new ToolbarItem(
																		 Resources.GlobalResources.ToolbarMapOfFlights,
																		 PlatformHelper.PictureName("list_ios", "list", "list_wp"),
																		 new Action(() =>
																													{
																														var carouselPage = NavigationState.CurrentCarouselPage;
																														// Taps are ignored while the current carousel page
																														// reports itself busy.
																														if (carouselPage != null && carouselPage.IsPageBusy())
																														{
																															return;
																														}
																														// First throws if MenuItems holds no ListOfFlights
																														// entry.
																														var menuEntry = MenuItems.First(i => i.Kind == MenuKind.ListOfFlights);
																														// Setting the selection rebuilds the detail entries
																														// before the stack is popped to root and
																														// "MenuEntrySelected" is broadcast with the chosen
																														// entry.
																														NavigationState.MenuSelection.CurrentMenuEntrySelected = menuEntry;
																														NavigationState.NavigationPage.PopToRootAsync();
																														MessagingCenter.Send(new InternalEvent { Parameter = menuEntry }, "MenuEntrySelected");
																													}),
																		 ToolbarItemOrder.Default,
																		 0);
					page.ToolbarItems.Add(toolbarItemPicture);
				}
				else if (currentMenuEntrySelected.Kind == MenuKind.ListOfFlights)
				{
					// Mirrors the map case: on the list view, the button switches to the map of
					// flights.
					var toolbarItemPicture = new ToolbarItem(
																		 Resources.GlobalResources.ToolbarListOfFlights,
																		 PlatformHelper.PictureName("map_ios", "map", "map_wp"),
																		 new Action(() =>
																													{
																														var carouselPage = NavigationState.CurrentCarouselPage;
																														if (carouselPage != null && carouselPage.IsPageBusy())
																														{
																															return;
																														}
																														var menuEntry = MenuItems.First(i => i.Kind == MenuKind.MapOfFlights);
																														NavigationState.MenuSelection.CurrentMenuEntrySelected = menuEntry;
																														NavigationState.NavigationPage.PopToRootAsync();
																														MessagingCenter.Send(new InternalEvent { Parameter = menuEntry }, "MenuEntrySelected");
																													}),
																		 ToolbarItemOrder.Default,
																		 0);
					page.ToolbarItems.Add(toolbarItemPicture);
				}
			}
		}

		/// <summary>
		/// Clear all toolbars (invoked after a language change)
		/// </summary>
		internal static void ClearToolBars(Page page)
		{
			// The page passed in may be one of these same pages; clearing it twice does no harm.
			if (NavigationState.NavigationPage != null)
			{
				NavigationState.NavigationPage.ToolbarItems.Clear();
			}
			if (NavigationState.ToolBarPage != null)
			{
				NavigationState.ToolBarPage.ToolbarItems.Clear();
			}
			if (page != null)
			{
				page.ToolbarItems.Clear();
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		internal void OnPropertyChanged([CallerMemberName]string propertyName = null)
		{
			// The delegate is copied to a local before the null check so that a concurrent
			// unsubscribe cannot leave a null to invoke.
			var handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
