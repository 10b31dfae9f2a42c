/*
 * Hosts one content page, chosen by the DetailEntry kind of the binding context, and shows that
 * page's content as its own. The host's own appeared and disappeared hooks do nothing; instead,
 * appearing, disappearing and size changes are forwarded to the hosted page. On each
 * binding-context change it saves the map state if the old page was the flights map, tells the old
 * page it disappeared, then builds the new page and records it in
 * NavigationState.CurrentCarouselPage.
 */
using TaltaTra.Ui.Extension;
using TaltaTra.Ui.Navigation;
using Xamarin.Forms;

namespace TaltaTra.Ui
{
	internal class MainPageDetailBase : ContentPageExtended
    {
        /// <summary>
        /// This is the hosted page. Only its Content enters this page's visual tree, so it receives
        /// lifecycle calls only through the forwarding below.
        /// </summary>
        private ContentPageExtended carouselPage;
        private DetailEntry detailEntry;

		internal MainPageDetailBase()
			: base()
		{
			this.BackgroundColor = UiConstants.DefaultBackgroundColor;
        }

        protected override void OnAppearing()
        {
			base.OnAppearing();
            //"called when the page is about to be displayed..."
			if (this.carouselPage != null)
			{
				this.carouselPage.Appeared();
			}
		}

		protected override void OnDisappearing()
        {
			base.OnDisappearing();
            //called when the page is no longer displayed
			if (this.carouselPage != null)
			{
				this.carouselPage.Disappeared();
			}
		}

		protected override void AppearedHook()
		{
			//Do not need here... page has its own carousel page
		}

		protected override void DisappearedHook()
		{
			//Do not need here... page has its own carousel page
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			if (this.carouselPage != null)
			{
				this.carouselPage.SizeAllocatedInParent(width, height);
			}
		}

		/// <summary>
		/// Binding context changed
		/// </summary>
		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			// A context that is null or not a DetailEntry leads to an Empty page.
			this.detailEntry = this.BindingContext as DetailEntry;

			OpenFlightsMap openFlightsMap = this.carouselPage as OpenFlightsMap;
			if (openFlightsMap != null)
			{
				// The map state is captured before the map is replaced, so it outlives the old map
				// page.
				NavigationState.OpenFlightsMapState = openFlightsMap.MapState();
			}
			if (this.carouselPage != null)
			{ 
				this.carouselPage.Disappeared();
			}
			if (this.detailEntry != null)
			{
				switch (this.detailEntry.Kind)
				{
					case DetailEntryKind.OpenFlightsMap:
						this.carouselPage = new OpenFlightsMap();
						break;
					case DetailEntryKind.OpenFlightsList:
						this.carouselPage = new OpenFlightsList();
						break;
					case DetailEntryKind.Menu:
						this.carouselPage = new MenuPage();
						break;
					case DetailEntryKind.Login:
						this.carouselPage = new LoginPage();
						break;
					case DetailEntryKind.Register:
						this.carouselPage = new RegisterPage();
						break;
					case DetailEntryKind.UserProfile:
						this.carouselPage = new UserProfilePage();
						break;
					case DetailEntryKind.UserFlights:
						this.carouselPage = new UserFlightsPage();
						break;
					case DetailEntryKind.ParameterNotification:
						this.carouselPage = new NotificationParameters();
						break;
					case DetailEntryKind.ParameterLanguage:
						this.carouselPage = new LanguageParameters();
						break;
					case DetailEntryKind.UserFlightsFilter:
						this.carouselPage = new UserFlightsFilterPage();
						break;

					default:
						this.carouselPage = new Empty();
						break;
				}
			}
			else
			{
				this.carouselPage = new Empty();
			}
			NavigationState.CurrentCarouselPage = this.carouselPage;

			// The hosted page's Content is shown here, and the Title binding then reads Title from
			// the DetailEntry context.
			this.Content = this.carouselPage.Content;

			this.SetBinding(Page.TitleProperty, "Title");
		}
	}
}
