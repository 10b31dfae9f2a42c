/*
 * Checks how failed calls reach the user. A reply that is not the service's data is retried and
 * then offered as Retry or Website. An unreachable server gives the general error, whose Back
 * button leaves the page.
 */
using System.Linq;
using Xunit;

namespace TaltaTra.Tests
{
    using Phone = TaltaTra.Phone.Phone;

    public class ErrorTests : AppTest
    {
        [Fact]
        public void NetworkFailureIsRetriedTwiceThenOffersRetryOrWebsite()
        {
            Start();
            Phone.Tap("List");
            Shows("== List of flights", "Beaune (France)");
            // Server.Front makes every reply a 200 carrying an HTML page instead of the service's
            // data.
            Server.Front = (200, "<html>Hotspot: please sign in</html>");
            Phone.Tap("Beaune (France)");
            // Before the detail has arrived there is nothing to share.
            Phone.Tap("Share");
            Assert.True(Phone.WaitFor(() => Phone.Alerts.Any(a => a.IsOpen)), Phone.Screen());
            Assert.Empty(Phone.Shares);
            // Three detail requests were made: the first try plus two retries, all answered by the
            // HTML page.
            Assert.Equal(3, Server.Requests.Count(r => r.PathAndQuery.EndsWith("FlightDetail?flightId=3")));
            // The server is restored before the alert is accepted, so Retry can load the detail.
            Server.Front = null;
            var alert = Alerted("The server could not be reached.");
            Assert.Equal(("Network error", "Retry", "Website"), (alert.Title, alert.Accept, alert.Cancel));
            Shows("Beaune (France)", "Claire Moreau", "[Book flight]");
        }

        [Fact]
        public void ServerFailureShowsTheGeneralErrorAndBackLeavesThePage()
        {
            Start();
            Phone.Tap("List");
            Shows("== List of flights", "Beaune (France)");
            // With the server stopped, the request fails with HttpRequestException, whose name
            // shows in the message; accepting Back returns to the list.
            Server.Stop();
            Phone.Tap("Beaune (France)");
            var alert = Alerted("System.Net.Http.HttpRequestException");
            Assert.Equal(("Error", "Back", "Website"), (alert.Title, alert.Accept, alert.Cancel));
            Shows("== List of flights [Map]");
        }
    }
}
