/*
 * Books seats on the flight shown at CHF 390.00 per seat and checks the My flights list, a
 * booking's detail and the cases where a booking is refused. Every test goes through
 * LogInAndOpenBookingPanel, which logs in as the demo user, opens that flight from the list and
 * taps Book flight once to open the panel. A second Book flight tap then sends the booking.
 */
using Xamarin.Forms;
using Xunit;

namespace TaltaTra.Tests
{
    using Phone = TaltaTra.Phone.Phone;

    /// <summary>Book seats on a flight, list my bookings, view one.</summary>
    public class BookingTests : AppTest
    {
        [Fact]
        public void BookSeatsOpensMyFlights()
        {
            LogInAndOpenBookingPanel();
            Phone.Run(() =>
            {
                // The panel's only switch accepts the terms, and the stepper sets the number of
                // seats, here 2.
                Phone.Find<Switch>().IsToggled = true;
                Phone.Find<Stepper>().Value = 2;
            });
            Phone.Tap("Book flight");
            Alerted("Your booking has been recorded.");
            Shows("== My flights", "CHF 390.00 / seat | 14.03.2027 10:00 | Confirmed");
            var booking = Assert.Single(Server.Bookings);
            // The server stores a single booking for the user's e-mail, flight 1 and the two seats
            // chosen.
            Assert.Equal(("demo@example.com", 1, 2), (booking.Email, booking.FlightId, booking.NumberOfSeats));
        }

        [Fact]
        public void BookingRefusedWithoutTermsOrWithIncompleteProfile()
        {
            LogInAndOpenBookingPanel();
            Phone.Tap("Book flight");
            Alerted("Please accept the terms and conditions to book this flight.");
            // Removing the stored phone number makes the profile incomplete for the second
            // attempt, which is made with the terms accepted.
            Server.Accounts[0].Phone = null;
            Phone.Run(() => Phone.Find<Switch>().IsToggled = true);
            Phone.Tap("Book flight");
            Alerted("Please complete your profile to book flights.");
            Shows("<First name> Laura", "<Street> Rue du Lac 12", "[SAVE]");
            // Only one attempt reached the server: the missing terms are refused on the phone, and
            // the incomplete profile is refused by the server, which stores no booking.
            Assert.Single(Server.Requests, r => r.PathAndQuery.EndsWith("/Booking/BookFlight"));
            Assert.Empty(Server.Bookings);
        }

        [Fact]
        public void MyFlightsListsBookingsAndOpensOne()
        {
            LogInAndOpenBookingPanel();
            Phone.Run(() => Phone.Find<Switch>().IsToggled = true);
            Phone.Tap("Book flight");
            Alerted("Your booking has been recorded.");
            // My flights is opened from the menu by way of the map rather than from the page the
            // booking led to.
            Menu("Map of flights");
            Menu("My flights");
            Shows("== My flights", "Confirmed");
            Phone.Tap("Confirmed");
            Shows("Booked seats", "1 seat(s)", "Airbus H125", "14.03.2027 09:30 Heliport reception desk, Sion airport", "Marc Favre");
            Phone.Back();
            Shows("== My flights");
            // The password was changed on the website meanwhile: the reload answers its error.
            Server.Accounts[0].Password = "changed";
            Phone.PullToRefresh();
            Alerted("Wrong e-mail or password.");
            // A failed reload must still end the list's refreshing state.
            Assert.False(Phone.Run(() => Phone.Find<ListView>().IsRefreshing));
            Menu("Map of flights");
            Shows("== Map of flights");
        }

        /// <summary>Logs in as the demo user, opens the first flight from the list and its booking panel.</summary>
        private void LogInAndOpenBookingPanel()
        {
            LogIn("demo1234");
            Alerted("You are now logged in.");
            Phone.Tap("List");
            Shows("CHF 390.00 / seat");
            // Tapping the price row opens the flight; waiting for Airbus H125 makes sure the
            // detail has loaded before Book flight is tapped.
            Phone.Tap("CHF 390.00 / seat");
            Shows("Airbus H125");
            Phone.Tap("Book flight");
        }
    }
}
