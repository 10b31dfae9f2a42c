// Stands in for the Android head's hooks (002_TaltaTraDroid/src/Hook/*, Helper/NotificationHook.cs): the
// device, the culture, native alerts, sharing, analytics, app links, push registration and messages
// (GCM) and the Facebook sign-in (Xamarin.Auth). Most record what the app asked of them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TaltaTra.Common;
using TaltaTra.Common.Container;
using TaltaTra.Common.Helper;
using TaltaTra.Logic.Platform;
using TaltaTra.Platform;
using TaltaTra.Ui.Helper;

namespace TaltaTra.Phone
{
    /// <summary>
    /// An alert the app showed: Cancel is null for the one-button form.
    /// </summary>
    public sealed class Alert
    {
        public string Title { get; internal set; }
        public string Message { get; internal set; }
        public string Accept { get; internal set; }
        public string Cancel { get; internal set; }
        public bool IsOpen { get; internal set; }
    }

    /// <summary>
    /// A share the app asked for: Kind is "Facebook" or "Other".
    /// </summary>
    public sealed class Share
    {
        public string Kind { get; internal set; }
        public string Title { get; internal set; }
        public string Description { get; internal set; }
        public string Link { get; internal set; }
        public string ImageUrl { get; internal set; }
    }

    /// <summary>
    /// The Facebook profile the sign-in hands to the app.
    /// </summary>
    public sealed class SignInAccount
    {
        public string Id { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Token { get; set; }

        internal string ProfileJson()
        {
            return JsonConvert.SerializeObject(new { id = Id, email = Email, first_name = FirstName, last_name = LastName });
        }
    }

    internal sealed class DeviceHook : IDeviceHook
    {
        internal const string Version = "1.0";

        public int ScreenWidth()
        {
            return Phone.Width;
        }

        public int ScreenHeight()
        {
            return Phone.Height;
        }

        /// <summary>
        /// Action bar (56) and status bar (24), in pixels at density 1.
        /// </summary>
        public int NavigationBarHeight()
        {
            return 80;
        }

        public float Density()
        {
            return 1;
        }

        public bool IsLandscape()
        {
            return false;
        }

        public string ApplicationVersion()
        {
            return Version;
        }
    }

    internal sealed class LocalizerHook : ILocalizerHook
    {
        internal CultureInfo Culture { get; set; } = CultureInfo.CurrentUICulture;

        public CultureInfo GetCurrentCultureInfo()
        {
            return Culture;
        }
    }

    internal sealed class DisplayAlertHook : IDisplayAlertHook
    {
        internal readonly List<Alert> Alerts = new List<Alert>();

        public event EventHandler<BooleanEventArgs> AlertResult;

        public bool AreEventsSet { get; set; }

        public void DisplayAlert(string title, string message, string accept, string cancel)
        {
            Add(new Alert { Title = title, Message = message, Accept = accept, Cancel = cancel, IsOpen = true });
        }

        public void DisplayAlert(string title, string message, string accept)
        {
            Add(new Alert { Title = title, Message = message, Accept = accept, IsOpen = true });
        }

        /// <summary>
        /// Presses a button of the newest open alert: the two-button form raises AlertResult, the
        /// one-button form only closes.
        /// </summary>
        internal void Answer(bool accept)
        {
            Alert alert;
            lock (Alerts)
            {
                alert = Alerts.FindLast(a => a.IsOpen);
                if (alert == null)
                {
                    throw new InvalidOperationException("No alert is shown.");
                }
                alert.IsOpen = false;
            }
            if (alert.Cancel != null)
            {
                AlertResult?.Invoke(this, new BooleanEventArgs(accept));
            }
        }

        private void Add(Alert alert)
        {
            lock (Alerts)
            {
                Alerts.Add(alert);
            }
        }
    }

    internal sealed class ShareHook : IShareHook
    {
        internal readonly List<Share> Shares = new List<Share>();

        public void ShareFacebook(string title, string description, string link, string imageUrl)
        {
            lock (Shares)
            {
                Shares.Add(new Share { Kind = "Facebook", Title = title, Description = description, Link = link, ImageUrl = imageUrl });
            }
        }

        public void ShareOther(string title, string description, string link)
        {
            lock (Shares)
            {
                Shares.Add(new Share { Kind = "Other", Title = title, Description = description, Link = link });
            }
        }
    }

    internal sealed class AnalyticsTrackerHook : IAnalyticsTrackerHook
    {
        public void TrackViewDisplay(string screenName)
        {
        }
    }

    internal sealed class ExternalLinkHook : IExternalLinkHook
    {
        public event EventHandler<IntegerEventArgs> OpenFlightDetail;

        public event EventHandler<IntegerEventArgs> FilterListOfFlights;

        public bool AreEventsSet { get; set; }

        /// <summary>
        /// As the Android hook: nothing happens while nobody listens.
        /// </summary>
        internal void RaiseOpenFlightDetail(int flightId)
        {
            OpenFlightDetail?.Invoke(this, new IntegerEventArgs(flightId));
        }

        internal void RaiseFilterListOfFlights(int companyId)
        {
            FilterListOfFlights?.Invoke(this, new IntegerEventArgs(companyId));
        }
    }

    internal sealed class NotificationHook : INotificationHook
    {
        /// <summary>
        /// The device id the Android hook derives from the Android id.
        /// </summary>
        internal const string DeviceId = "3f2b7c1e-5a44-3d0e-9b6f-2c8d1e7a9b40";

        internal const string DeviceName = "Generic_Phone_x86";

        private bool registered;

        public event EventHandler<RegisterEventArgs> Registered;

        public event EventHandler<MessageEventArgs> MessageReceived;

        public bool AreEventsSet { get; set; }

        internal string Token { get; set; } = "push-token-1";

        /// <summary>
        /// The registration service gets its token on a worker thread and reports it once per hook.
        /// </summary>
        public void InitializeNotifications(string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                return;
            }
            Task.Run(() =>
            {
                if (Registered != null && !registered)
                {
                    registered = true;
                    Registered(this, new RegisterEventArgs(2, DeviceId, DeviceHook.Version + "_" + DeviceName, Token));
                }
            });
        }

        internal void Deliver(string message, string newsId, string options)
        {
            MessageReceived?.Invoke(this, new MessageEventArgs(message, newsId, options));
        }
    }

    internal sealed class LoginAccountHook : ILoginAccountHook
    {
        public event EventHandler<AccountEventArgs> SuccessRegistered;

        public event EventHandler<AccountEventArgs> CancelRegistered;

        public event EventHandler<AccountEventArgs> ErrorRegistered;

        public event EventHandler<AccountEventArgs> SuccessAccountLoaded;

        public event EventHandler<AccountEventArgs> ErrorAccountLoaded;

        /// <summary>
        /// The account the user signs in with; null makes the user cancel.
        /// </summary>
        internal SignInAccount Account { get; set; }

        public LoginAccountContainer CurrentSavedAccount()
        {
            throw new NotSupportedException();
        }

        public void RetrieveLoginAccount(string token)
        {
            throw new NotSupportedException();
        }

        public void Logout()
        {
        }

        /// <summary>
        /// The sign-in the LoginFacebookPage renderer starts: a cancel comes back on the main thread,
        /// a success comes back, after the profile request, on a worker thread.
        /// </summary>
        internal void SignIn()
        {
            var account = Account;
            if (account == null)
            {
                CancelRegistered?.Invoke(this, new AccountEventArgs());
                return;
            }
            Task.Run(() => SuccessRegistered?.Invoke(this, new AccountEventArgs { Token = account.Token, RawResult = account.ProfileJson() }));
        }
    }

    internal sealed class PageHook : IPageHook
    {
        public void OnAppearing(bool isModal)
        {
        }

        public void OnDisappearing()
        {
        }
    }
}
