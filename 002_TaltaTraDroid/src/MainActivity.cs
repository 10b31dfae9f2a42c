/*
 * Hosts the Xamarin.Forms app and turns launch input into navigation. OnCreate starts the SDKs and
 * Forms, records screen metrics in DeviceHook, and parses notification extras and deep links into
 * fields. The next OnPrepareOptionsMenu consumes those fields once, then refreshes orientation and
 * bar height. The static FirstStart flag is shared with MyGcmListenerService to choose which
 * activity a notification opens. OnStart sets up analytics only once.
 */
using System;
using Android.App;
using Android.OS;
using Android.Content.PM;
using Android.Content.Res;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Android.Gms.Analytics;
using Android.Support.V4.App;
using FFImageLoading.Forms.Droid;
using FFImageLoading;
using ModernHttpClient;

using Android.Content;
using BoltsSdk;
using Android.Runtime;

using TaltaTra.Logic;
using TaltaTra.Droid.Helper;
using TaltaTra.Droid.Hook;
using Xamarin.Facebook;
using OsmSharp.UI;

namespace TaltaTra.Droid
{
    /// <summary>
    /// Orientation and screen-size changes are delivered to OnConfigurationChanged instead of
    /// recreating the activity. The filters accept the custom scheme and https links under /Links/.
    /// </summary>
    [Activity(Label="BelvaTia", NoHistory=false, Icon = "@drawable/icon", 
        ConfigurationChanges=ConfigChanges.ScreenSize| ConfigChanges.Orientation,
        ScreenOrientation=ScreenOrientation.Portrait, Theme="@style/Theme.Main")]
	[IntentFilter(new[] { Intent.ActionView }, DataScheme = "belvatia", Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable })]
    [IntentFilter(new[] { Intent.ActionView }, DataScheme = "https", DataHost = "app-links.example", DataPathPrefix = "/Links/", Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable })]
	[IntentFilter(new[] { Intent.ActionView }, DataScheme = "https", DataHost = "www.app-links.example", DataPathPrefix = "/Links/", Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable })]
	[IntentFilter(new[] { Intent.ActionView }, DataScheme = "https", DataHost = "test.app-links.example", DataPathPrefix = "/Links/", Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable })]
	public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity, IDialogInterfaceOnClickListener
    {
        // Set only when the launch intent had extras. They are cleared after being handed to
        // NotificationHook.
        private String notificationMessage;
        private String notificationOptions;
        private String notificationNewsId;

        public static bool FirstStart { get; set; }
        // Ids parsed from a launch link. -1 means there is nothing pending, and only values above
        // 0 trigger navigation.
        private int flightIdByStart = -1, companyIdByStart = -1;
        public static GoogleAnalytics Analytics { get; set; }
        public static Tracker CurrentTracker { get; set; }
		internal static MainActivity Instance { get; set; }

		// FirstStart is true until the first OnStart and becomes true again in OnDestroy.
		// MyGcmListenerService reads it.
		static MainActivity()
		{
			FirstStart = true;
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			FacebookSdk.IsDebugEnabled = true;
			FacebookSdk.SdkInitialize (this.ApplicationContext);

			// The image service is configured and its renderer registered before Forms initializes
			// and LoadApplication builds the App.
			ImageService.Initialize (Ui.Helper.CachedImageConfiguration.Configuration);

			CachedImageRenderer.Init ();
			Xamarin.Forms.Forms.Init (this, savedInstanceState);

			Android.Util.DisplayMetrics metrics = Resources.DisplayMetrics;
			// The pixel size and density are stored before LoadApplication, so they are already
			// set while App is constructed.
			DeviceHook.ScreenWidthIntern = metrics.WidthPixels;
			DeviceHook.ScreenHeightIntern = metrics.HeightPixels;
			DeviceHook.DensityIntern = Resources.DisplayMetrics.Density;

			FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;
			FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;
			LoadApplication(new App());

			if (this.Intent.Extras != null)//Has the Activity been started by a notification
			{
                notificationMessage = this.Intent.Extras.GetString("message");
                notificationOptions = this.Intent.Extras.GetString("options");
                notificationNewsId = this.Intent.Extras.GetString("newsId");
			}

            // This yields null when the intent carries no App Link data, and the raw intent URI is
            // used instead.
            Android.Net.Uri targetUrl = AppLinks.GetTargetUrlFromInboundIntent(this, this.Intent);
            if (targetUrl == null)
                targetUrl = this.Intent.Data;
            if (targetUrl != null)
            {
                System.Collections.Generic.IList<string> segments;

                // A custom-scheme link names its target in the authority. The ids come from intent
                // extras and not from the path.
                if (targetUrl.Scheme == "belvatia")
                {
                    segments = new System.Collections.Generic.List<string>();
					// The list holds the authority and then its id: the flight id, or for
					// ListOfFlights the company id.
					segments.Add(targetUrl.Authority);
					int flightId = this.Intent.Extras != null ? this.Intent.Extras.GetInt("FLIGHT_ID", -1) : -1;
					if (flightId > -1 && targetUrl.Authority != "ListOfFlights")
					{
						segments.Add(flightId.ToString());
					}
					
                    int companyId = this.Intent.Extras != null ? this.Intent.Extras.GetInt("COMPANY_ID", -1) : -1;
                    if (companyId > -1)
                    {
                        segments.Add(companyId.ToString());
                    }
                }
                else
                {
                    // For an https link such as /Links/FlightDetail/42, the segments are Links,
                    // FlightDetail, 42.
                    segments = targetUrl.PathSegments;
                }


                // The id is the segment right after the keyword. With Links, FlightDetail, 42, the
                // index is 1, the count 3 is greater than 2, and "42" parses to 42. A missing or
                // non-numeric next segment leaves or resets the value to -1, because TryParse
                // would otherwise leave 0.
                int flightDetailIndex = segments.IndexOf("FlightDetail");
                if (flightDetailIndex > -1 && segments.Count > flightDetailIndex + 1 && !int.TryParse(segments[flightDetailIndex + 1], out flightIdByStart))
                {
                    flightIdByStart = -1;
                }

                // The same rule applies here, so ListOfFlights, 3 gives company id 3.
                int listOfFlightsIndex = segments.IndexOf("ListOfFlights");
                if (listOfFlightsIndex > -1 && segments.Count > listOfFlightsIndex + 1 && !int.TryParse(segments[listOfFlightsIndex + 1], out companyIdByStart))
                {
                    companyIdByStart = -1;
                }
            }

            // Instance is assigned only after all launch input has been parsed.
            MainActivity.Instance = this;
		}


		protected override void OnStart()
		{
			base.OnStart();

			if (FirstStart)
			{
				// Cleared first so the setup below runs once until OnDestroy sets the flag again.
				FirstStart = false;

                if (!Xamarin.Insights.IsInitialized) 
				{
					Xamarin.Insights.Initialize ("YOUR_INSIGHTS_API_KEY", Android.App.Application.Context, false);
				}
					

				// The null checks keep the static analytics objects when the activity is
				// recreated.
				if (Analytics == null)
				{
					Analytics = GoogleAnalytics.GetInstance(Android.App.Application.Context);
					// The local dispatch period is in seconds, so hits are sent about every
					// second.
					Analytics.SetLocalDispatchPeriod(1);
					Analytics.Logger.LogLevel = LoggerLogLevel.Warning;
				}

				if(CurrentTracker == null)
				{
					CurrentTracker = Analytics.NewTracker ("YOUR_ANALYTICS_TRACKING_ID");
					CurrentTracker.SetAppName ("BelvaTia");
					CurrentTracker.EnableAutoActivityTracking (false);
					CurrentTracker.EnableExceptionReporting (false);
				}
			}
		}

		protected override void OnResume()
		{
			base.OnResume();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			FirstStart = true;
		}


		// The menu is prepared after the Forms UI exists, so navigation triggered by launch input
		// is performed here and not in OnCreate.
		public override bool OnPrepareOptionsMenu (IMenu menu)
		{
			// The finally block clears the fields even if the hook throws, so a later call never
			// replays the message.
			try
			{
                if(!String.IsNullOrEmpty(notificationMessage))
                {
                    TaltaTra.Droid.Helper.NotificationHook.OnMessageReceived(notificationMessage, notificationNewsId, notificationOptions);
                }
			}
			finally
			{
                notificationMessage = null;
                notificationOptions = null;
                notificationNewsId = null;
            }

            if (flightIdByStart > 0)
            {
                var flightId = flightIdByStart;
                // Resetting before navigating makes each link open its target only once. An id of
                // 0 is ignored.
                flightIdByStart = -1;
                ExternalLinkHook.OpenFlightDetailView(flightId);

            }
            if (companyIdByStart > 0)
            {
                var companyId = companyIdByStart;
                companyIdByStart = -1;
                ExternalLinkHook.FilterListOfFlightsByCompany(companyId);
            }

            IWindowManager manager = Android.Runtime.Extensions.JavaCast<IWindowManager>(this.ApplicationContext.GetSystemService("window"));
            if (manager != null)
            {
                var display = manager.DefaultDisplay;
                DeviceHook.IsLandscapeIntern = display.Rotation == SurfaceOrientation.Rotation90 || display.Rotation == SurfaceOrientation.Rotation270;
            }
            // When a configuration is available, its orientation overrides the rotation-based
            // value just set.
            var config = this.Resources.Configuration;
            if (config != null)
            {
                DeviceHook.IsLandscapeIntern = config.Orientation == Android.Content.Res.Orientation.Landscape;
            }
            //get navigationbarheight
            if (DeviceHook.NavigationBarHeightIntern == 0)
            {
                // Computed only while the value is still 0. It is the action bar size plus the
                // status bar height, for example 168 + 72 = 240 pixels. Recycle returns the typed
                // array.
                TypedArray actionbarSizeTypedArray = this.ApplicationContext.Theme.ObtainStyledAttributes(new int[] { Android.Resource.Attribute.ActionBarSize });
                DeviceHook.NavigationBarHeightIntern = (int)actionbarSizeTypedArray.GetDimension(0, 0);
                actionbarSizeTypedArray.Recycle();
                var resourceId = Resources.GetIdentifier("status_bar_height", "dimen", "android");
                if (resourceId > 0)
                {
                    DeviceHook.NavigationBarHeightIntern += (int)Resources.GetDimension(resourceId);
                }
            }

            if (SupportActionBar != null)
			{
				SupportActionBar.SetDisplayHomeAsUpEnabled(false);
			}

			// With no navigation page, true is returned. With a current page, the decision goes to
			// the base class. A navigation page with no current page returns false, so no menu is
			// shown.
			var ret = false;
			if(Ui.Navigation.NavigationState.NavigationPage == null)
			{
				ret = true;
			}
			else if(Ui.Navigation.NavigationState.NavigationPage.CurrentPage != null)
			{
				ret = base.OnPrepareOptionsMenu (menu);
			}
			else
			{
				ret = false;
			}

			return ret;
		}

		public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
		{
			base.OnConfigurationChanged(newConfig);

			// The base call runs before this check, so it still receives a null configuration.
			if (newConfig == null) 
			{
				throw new ArgumentNullException("newConfig");
			}

			// DeviceHook is kept in step with rotations that no longer recreate the activity.
			DeviceHook.IsLandscapeIntern = newConfig.Orientation == Android.Content.Res.Orientation.Landscape;
		}

		public override void OnBackPressed()
		{
			// On the root page, back asks for confirmation. Yes is routed to OnClick. No has no
			// listener and only dismisses the dialog.
			if (Ui.Helper.UiHelper.IsRootPage ())
			{
                new global::Android.App.AlertDialog.Builder(this)
                    .SetTitle(TaltaTra.Resources.GlobalResources.CloseConfirmTitle)
                    .SetMessage(TaltaTra.Resources.GlobalResources.CloseConfirmQuestion)
                    .SetPositiveButton(TaltaTra.Resources.GlobalResources.Yes, this)
                    .SetNegativeButton(TaltaTra.Resources.GlobalResources.No, (IDialogInterfaceOnClickListener)null)
                    .Show();
            }
			else 
			{
				base.OnBackPressed();
			}
		}

        // Only the positive button uses this listener, so which is not checked.
        public void OnClick(IDialogInterface dialog, int which)
        {
            Finish();
        }
    }
}
