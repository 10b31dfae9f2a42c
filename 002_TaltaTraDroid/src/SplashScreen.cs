/*
 * Launcher activity that shows the splash theme, starts MainActivity and finishes itself at once.
 * NoHistory keeps it off the back stack, so pressing back in MainActivity does not return to the
 * splash.
 */
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using TaltaTra.Droid.Helper;
using TaltaTra.Platform;
using Xamarin.Forms;
using Xamarin.Facebook;
using TaltaTra.Droid.Pages;
using TaltaTra.Droid.Hook;
using TaltaTra.Logic.Platform;
using Xamarin.Forms.Platform.Android;

namespace TaltaTra.Droid
{
    /// <summary>
    /// ConfigurationChanges lists screen size and orientation, so rotating the device does not
    /// recreate this activity.
    /// </summary>
    [Activity(Label = "BelvaTia", Theme = "@style/Theme.Splash", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, NoHistory = true)]
    public class SplashScreen : FormsApplicationActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Finishes right after starting MainActivity, so the splash does not wait on any
            // content of its own.
            using (var mainActivityIntent = new Intent(this, typeof(MainActivity)))
            {
                this.StartActivity(mainActivityIntent);
                this.Finish();
            }
        }

        /// <summary>
        /// Accepts a certificate only when the TLS policy check reported no errors.
        /// </summary>
        private static bool CheckCertificateValidationResult(object sender,
         System.Security.Cryptography.X509Certificates.X509Certificate certificate,
         System.Security.Cryptography.X509Certificates.X509Chain chain,
         System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        private class DefaultCertificatePolicy : ICertificatePolicy
        {
            public bool CheckValidationResult(ServicePoint srvPoint, X509Certificate certificate, WebRequest request, int certificateProblem)
            {
                // Zero means no certificate problem; any other code rejects the connection.
                return certificateProblem == 0;
            }
        }
    }
}
