/*
 * Starts the app on the phone double and checks the logged-out menu, the markers on the open map,
 * and moving between pages by toolbar, menu and swipe.
 */
using System.Linq;
using Xunit;

namespace TaltaTra.Tests
{
    using Phone = TaltaTra.Phone.Phone;

    public class StartTests : AppTest
    {
        [Fact]
        public void StartShowsLoggedOutMenuAndOpenFlightsOnMap()
        {
            Start();
            Shows("- Register", "- Login", "- Map of flights", "- List of flights", "- Filters", "- Language", "- Notifications");
            // Only the displayed map counts, and it must hold six markers.
            Assert.Equal(6, Phone.Maps.First(m => m.IsDisplayed).Markers.Count);
            Assert.Contains("marker T-AAT101 46.2196 7.3267", Phone.Screen());
        }

        [Fact]
        public void NavigateByMenuToolbarAndSwipe()
        {
            Start();
            Phone.Tap("List");
            Shows("== List of flights [Map]", "Sion");
            Phone.Tap("Map");
            Shows("== Map of flights [List]");
            Menu("Language");
            Shows("== Language", "(o) English");
            Menu("Map of flights");
            Shows("== Map of flights");
            Phone.SwipeRight();
            // The right swipe passes once the main MasterDetailPage reports IsPresented, meaning
            // its flyout menu is open.
            Assert.True(Phone.WaitFor(() => ((Xamarin.Forms.MasterDetailPage)Phone.App.MainPage).IsPresented));
        }
    }
}
