/*
 * Drives the account flows end to end through the phone helpers and checks both what the screen
 * and alerts show and what the in-process server received or stored. Each test starts from the
 * fresh phone and server that AppTest's constructor sets up and uses its Start, LogIn, Menu, Shows
 * and Alerted helpers. Alerted both checks and answers the newest open alert, so every step that
 * raises an alert is followed by an Alerted call before the test goes on.
 */
using TaltaTra.Helpers;
using Xamarin.Forms;
using Xunit;

namespace TaltaTra.Tests
{
    using Phone = TaltaTra.Phone.Phone;
    using SignInAccount = TaltaTra.Phone.SignInAccount;

    /// <summary>Log in, password reset, Facebook, register, profile, log out.</summary>
    public class AccountTests : AppTest
    {
        [Fact]
        public void LogInWithEmailAndPassword()
        {
            LogIn("demo1234");
            Alerted("You are now logged in.");
            Shows("== Map of flights", "- Profile", "- My flights", "- Logout");
            // The login must also persist: Settings reports the user as authenticated and keeps
            // the password exactly as typed.
            Assert.True(Settings.IsAuthenticatedNow);
            Assert.Equal("demo1234", Settings.AuthenticationPasswordNow);
        }

        [Fact]
        public void ForgotPasswordSendsResetMail()
        {
            Start();
            Menu("Login");
            // The reset request uses whatever is in the Email entry, so only that entry is filled
            // and the password stays empty.
            Phone.Run(() => Phone.Find<Entry>("Email").Text = "demo@example.com");
            Phone.Tap("Forgot your password?");
            Alerted("We have sent you an email to reset your password.");
            // The server side is checked too: a request to the forgot-password path whose body
            // carries the typed address.
            Assert.Contains(Server.Requests, r => r.PathAndQuery.EndsWith("/Account/UserForgotPassword") && r.Body.Contains("demo@example.com"));
        }

        [Fact]
        public void LogInForgotPasswordAndRegisterShowServerErrors()
        {
            // A refused login leaves the login page open, so the next step can reuse its Email
            // entry to try a reset for an address with no account.
            LogIn("wrong");
            Alerted("Wrong e-mail or password.");
            Phone.Run(() => Phone.Find<Entry>("Email").Text = "nobody@example.com");
            Phone.Tap("Forgot your password?");
            Alerted("No account is registered for this e-mail address.");
            // The known demo address makes registration fail as a duplicate.
            Menu("Register");
            Phone.Run(() => Phone.Find<Entry>("Email").Text = "demo@example.com");
            Phone.Tap("Register");
            Alerted("This e-mail address is already registered.");
            Assert.False(Settings.IsAuthenticatedNow);
            // After three failures the menu still offers Login and no Logout; Shows returns the
            // screen text that DoesNotContain reads.
            Assert.DoesNotContain("- Logout", Shows("- Login"));
        }

        [Fact]
        public void FacebookSignInLogsIn()
        {
            Start();
            // The Facebook account is set before the tap that signs in with it; its e-mail matches
            // the existing demo account, so the sign-in logs into that account instead of
            // registering a new one.
            Phone.FacebookAccount = new SignInAccount { Id = "1", Email = "demo@example.com", FirstName = "Laura", LastName = "Meier", Token = "fb-token" };
            Menu("Login");
            Phone.Tap("facebook_login");
            Alerted("You are now logged in.");
            Shows("== Map of flights", "- Logout");
            Menu("Profile");
            // The profile shows the demo account's stored street, which proves the Facebook
            // sign-in reached the same account.
            Shows("<Street> Rue du Lac 12");
            Phone.Tap("SAVE");
            Alerted("Your profile has been saved.");
        }

        [Fact]
        public void FacebookSignInRegisters()
        {
            Start();
            // This address has no account, so on the Register page the Facebook data fills the
            // form instead of logging in.
            Phone.FacebookAccount = new SignInAccount { Id = "2", Email = "nina@example.com", FirstName = "Nina", LastName = "Roth", Token = "fb-token" };
            Menu("Register");
            Phone.Tap("facebook_login");
            Shows("nina@example.com", "<First name> Nina", "<Last name> Roth");
            Phone.Tap("Register");
            Alerted("Please complete your profile to book flights.");
            Shows("<First name> Nina", "- Logout");
            // The stored account keeps the Facebook names and ExternalAuthorizationKind 1, the
            // value the server records for this registration.
            Assert.Contains(Server.Accounts, a => a.Email == "nina@example.com" && a.ExternalAuthorizationKind == 1 && a.LastName == "Roth");
        }

        [Fact]
        public void RegisterLogsInAndLeadsToProfile()
        {
            Start();
            Menu("Register");
            Phone.Run(() =>
            {
                Phone.Find<Entry>("Email").Text = "nina@example.com";
                Phone.Find<Entry>("First name").Text = "Nina";
                Phone.Find<Entry>("Last name").Text = "Roth";
                Phone.Find<Entry>("Password").Text = "secret1";
            });
            Phone.Tap("Register");
            // A fresh registration logs in at once and lands on the profile, asking for the rest
            // of the data needed for bookings.
            Alerted("Please complete your profile to book flights.");
            Shows("<First name> Nina", "<Last name> Roth", "- Profile", "- My flights", "- Logout");
            // The server stores the password exactly as it was typed.
            Assert.Contains(Server.Accounts, a => a.Email == "nina@example.com" && a.Password == "secret1");
        }

        [Fact]
        public void EditAndSaveProfile()
        {
            LogIn("demo1234");
            Alerted("You are now logged in.");
            Menu("Profile");
            Shows("(Country: Switzerland)", "<Street> Rue du Lac 12", "<Postal code> 1003", "<City> Lausanne");
            Phone.Run(() =>
            {
                Phone.Find<Entry>("City").Text = "Annecy";
                var country = Phone.Find<Picker>("Country");
                // The country is picked by its displayed name but saved as an ISO code, so
                // choosing France stores FR.
                country.SelectedIndex = country.Items.IndexOf("France");
            });
            Phone.Tap("SAVE");
            Alerted("Your profile has been saved.");
            Shows("== Map of flights");
            // Accounts[0] is the demo account here; saving must have sent both the new city and
            // the country code.
            Assert.Equal(("Annecy", "FR"), (Server.Accounts[0].City, Server.Accounts[0].CountryISO));
            // The password was changed on the website meanwhile: the profile answers its error.
            Server.Accounts[0].Password = "changed";
            // Reopening the profile calls the server with the stored password demo1234, which is
            // now refused; the page stays open with its SAVE button.
            Menu("Profile");
            Alerted("Wrong e-mail or password.");
            Shows("[SAVE]");
        }

        [Fact]
        public void LogOutAfterConfirmation()
        {
            LogIn("demo1234");
            Alerted("You are now logged in.");
            Menu("Logout");
            // Declining the confirmation keeps the user logged in, so the second Logout tap still
            // finds that menu entry.
            Alerted("Do you really want to log out?", accept: false);
            Menu("Logout");
            Alerted("Do you really want to log out?");
            Assert.DoesNotContain("- Logout", Shows("- Register", "- Login"));
            Assert.False(Settings.IsAuthenticatedNow);
            // Exactly one log-out request was sent: the declined first attempt sent none.
            Assert.Single(Server.Requests, r => r.PathAndQuery.EndsWith("/Account/LogOutUser"));
        }
    }
}
