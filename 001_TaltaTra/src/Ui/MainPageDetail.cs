/*
 * Shows the detail entries of the current menu selection as swipeable carousel pages, bound to
 * NavigationState.MenuSelection for items, selected item and title. A page change arrives either
 * through the CurrentPageChanged event or the PageChanged index callback, and each refreshes the
 * title on this page and on the navigation page. While visible, and only when built with a menu
 * page, it listens for messenger events that select entry 0 or entry 1. CleanUp detaches the
 * bindings and handlers the constructor attached.
 */
using TaltaTra.Ui.Extension;
using TaltaTra.Ui.Helper;
using TaltaTra.Ui.Navigation;

using Xamarin.Forms;


namespace TaltaTra.Ui
{
    internal class MainPageDetail : CarouselPageExtended
    {
        /// <summary>
        /// Set once in the constructor; when true, the messenger handlers index DetailItems at 0
        /// and 1 directly, so the list needs at least two entries.
        /// </summary>
        bool containsMenuPage = false;

        internal MainPageDetail(bool containsMenuPage)
        {
            BackgroundColor = UiConstants.DefaultBackgroundColor;
            this.containsMenuPage = containsMenuPage;
            BindingContext = NavigationState.MenuSelection;
            SetBinding(ItemsSourceProperty, new Binding("DetailItems", BindingMode.OneWay));
            // Two-way, so a swipe writes the shown entry back to CurrentDetailEntrySelected and a
            // change there moves the carousel.
            SetBinding(SelectedItemProperty, new Binding("CurrentDetailEntrySelected", BindingMode.TwoWay));
            SetBinding(TitleProperty, new Binding("BarTitle", BindingMode.OneWay));

            ItemTemplate = new DataTemplate(() =>
            {
                return new MainPageDetailBase();
            });


            CurrentPageChanged += OnCurrentPageChanged;
            this.PageChanged += this.OnCurrentPageChanged;
        }

        internal void CleanUp()
        {
            RemoveBinding(ItemsSourceProperty);
            RemoveBinding(SelectedItemProperty);
            RemoveBinding(TitleProperty);
            CurrentPageChanged -= OnCurrentPageChanged;
            this.PageChanged -= this.OnCurrentPageChanged;
            // Cleared only after the bindings are removed, so these nulls are not pushed back into
            // MenuSelection through the two-way binding.
            ItemsSource = null;
            SelectedItem = null;
        }

        /// <summary>
        /// If the navigation page has no current page after a change, a RestoreNavigationFake page
        /// is pushed so it has one again.
        /// </summary>
        private async void OnCurrentPageChanged(object sender, System.EventArgs e)
        {
            RefreshPageTitle();

            if (NavigationState.NavigationPage.CurrentPage == null)
            {
                await NavigationState.NavigationPage.Navigation.PushAsync(new RestoreNavigationFake());
            }
        }


        /// <summary>
        /// The bounds check skips an index past the end, e.g. index 3 with three items leaves the
        /// selection unchanged, but the title is still refreshed.
        /// </summary>
        private void OnCurrentPageChanged(int currentPage)
        {
            if (NavigationState.MenuSelection.DetailItems.Count > currentPage)
            {
                NavigationState.MenuSelection.CurrentDetailEntrySelected = NavigationState.MenuSelection.DetailItems[currentPage];
            }

            RefreshPageTitle();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribed here and removed in OnDisappearing, so only a visible page reacts to
            // messages.
            SubscribeToInternalEvents();
            RefreshPageTitle();
            NavigationState.MenuSelection.RefreshToolBarItems(NavigationState.ToolBarPage);
        }

        internal void RefreshPageTitle()
        {
            Title = NavigationState.MenuSelection.BarTitle;

            if (NavigationState.NavigationPage != null)
            {
                NavigationState.NavigationPage.Title = Title;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            UnsubscribeFromInternalEvents();
        }


        private void SubscribeToInternalEvents()
        {
            if (containsMenuPage)
            {
                MessagingCenter.Subscribe<InternalEvent>(this, "MenuEntrySelected", (eventMessage) =>
                {
                    UiHelper.BeginInvokeOnMainThreadSafe(() =>
                    {
                        // The pages are updated before index 1 is selected, so the selection reads
                        // the modified list.
                        OnPagesModified();
                        SelectedItem = NavigationState.MenuSelection.DetailItems[1];
                        NavigationState.MenuSelection.RefreshToolBarItems(NavigationState.ToolBarPage);
                    });
                });

                MessagingCenter.Subscribe<InternalEvent>(this, "ShowMenu", (eventMessage) =>
                {
                    UiHelper.BeginInvokeOnMainThreadSafe(() =>
                    {
                        SelectedItem = NavigationState.MenuSelection.DetailItems[0];
                    });
                });
            }
        }

        private void UnsubscribeFromInternalEvents()
        {
            if (containsMenuPage)
            {
                MessagingCenter.Unsubscribe<InternalEvent>(this, "MenuEntrySelected");
                MessagingCenter.Unsubscribe<InternalEvent>(this, "ShowMenu");
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

    }
}
