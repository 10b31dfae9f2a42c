using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using TaltaTra.Logic.Service;
using TaltaTra.Ui.Helper;
namespace TaltaTra.Ui
{
	/// <summary>
	/// Container for a ContentPage object with independant management to base on (listener management, loading panel, etc.)
	/// </summary>
    internal class PageBase : Logic.Service.IApiCallerDone
	{
		ApiCallerQueueManager apiCaller;
		/// <summary>
		/// The page is held weakly so callbacks from the API caller cannot keep it alive; every use
		/// checks TryGetTarget, and a collected page gives null.
		/// </summary>
		WeakReference<Page> page;
	
		/// <summary>
        /// Constructor
		/// </summary>
		/// <param name='page'>
		/// Page containing the PageBase
		/// </param>
        /// <param name='noPageIndicator'>
		/// True to not use indicator for the current page
		/// </param>
		internal PageBase(Page page, bool noPageIndicator) 
		{
 			this.page = new WeakReference<Page>(page);
		}

		/// <summary>
		/// Prepare the panel to be associated to a Page
		/// <param name='contentLayoutBase'>
		/// Content to display on the panel
		/// </param>
		/// <param name='loadingVisible'>
		/// True to not display the content layout from the beginning
		/// </param>
		/// </summary>
		internal View PreparePanel(View contentLayoutBase, bool loadingVisible) 
		{
			if (null == contentLayoutBase)
				throw new ArgumentNullException("contentLayoutBase");

			// Held weakly like the page; Show/Hide only touch the content while it is still alive.
			contentLayout = new WeakReference<View> (contentLayoutBase);

			//the three views
			indicator = new ActivityIndicator{ VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand};
			if (Xamarin.Forms.Device.OS == TargetPlatform.iOS)
				indicator.Color = UiConstants.BrandMainColor;
			
			indicatorView = new ContentView() 
			{
				BackgroundColor = Color.Transparent,
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = indicatorHeight,
				Content = indicator,
				Padding = 0d
			};

			indicatorEnd = new ActivityIndicator{ VerticalOptions = Device.OnPlatform<LayoutOptions>(LayoutOptions.Center, LayoutOptions.Start, LayoutOptions.Center), HorizontalOptions = LayoutOptions.End, HeightRequest = indicatorHeight};
			if (Xamarin.Forms.Device.OS == TargetPlatform.iOS)
				indicatorEnd.Color = UiConstants.BrandMainColor;
			indicatorEndView = new ContentView() 
			{
				BackgroundColor = Color.Transparent,
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = indicatorHeight,
				Content = indicatorEnd,
				Padding = 0d
			};
			
            //create global panel
            var globalGrid = new Default.GridDefault 
            { 
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // One star row and one star column, so content and both indicators share cell 0,0 and
            // fill it.
            globalGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            globalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
           
            //add layouts
            //home to back
            globalGrid.Children.Add(contentLayoutBase, 0, 0);
            // Children added later draw on top, so both indicators sit over the content rather
            // than beside it.
            globalGrid.Children.Add(indicatorView, 0, 0);
            globalGrid.Children.Add(indicatorEndView, 0, 0);

			//set the visibility before to return 
			indicatorView.IsVisible = loadingVisible;
			// Content and top indicator start in opposite states; ShowWaiting and HideWaiting keep
			// that pairing.
			contentLayoutBase.IsVisible = !loadingVisible;

            return globalGrid;
		}

		/// <summary>
		/// Lock object for the creation and release of the api caller
		/// </summary>
		object apiCallerLocker = new object();

		int apiCallerCreated;

		/// <summary>
		/// Called when page is appearing
		/// </summary>
		internal void OnAppearing()
		{
			lock (apiCallerLocker) 
			{
				// The exchange makes this idempotent: a second OnAppearing without OnDisappearing
				// in between creates no second queue manager.
				if (Interlocked.Exchange(ref apiCallerCreated, 1) == 0) 
				{
					apiCaller = new ApiCallerQueueManager (this);
					apiCaller.Resume();
				}
			}
		}
		
		/// <summary>
		/// Called when the page is desapearing
		/// </summary>
		internal void OnDisappearing()
		{
			lock (apiCallerLocker) 
			{
				// Only the call that flips the flag from 1 to 0 stops the manager, so repeated
				// OnDisappearing calls do nothing.
				if (Interlocked.Exchange(ref apiCallerCreated, 0) == 1) 
				{
					apiCaller.Stop ();
					apiCaller = null;
				}
			}   
		}

		/// <summary>
		/// Method to post a call to the server
		/// </summary>
		internal Task EnqueueCaller(CallerWaiting call) 
		{
			// Before OnAppearing or after OnDisappearing there is no caller: the call is dropped
			// and null is returned instead of a Task.
			if (null != apiCaller)
				return apiCaller.EnqueueCaller(call);

			return null;
		}
		
		/// <summary>
		/// Device.OnPlatform order is iOS, Android, Windows Phone: 80, 30 and 20 units high.
		/// </summary>
		static int indicatorHeight = Device.OnPlatform<int>(80, 30, 20);
		WeakReference<View> contentLayout;

		/// <summary>
		/// Manage the loading panel to be displayed
		/// </summary>
		internal void ShowWaiting() 
		{
			//change showing
			UiHelper.BeginInvokeOnMainThreadSafe( () => 
			{
				try {
				if (null != indicator) 
				{
					indicator.IsEnabled = true;
					indicator.IsRunning = true;
				}

				if (null != indicatorView) 
				{
					indicatorView.IsVisible = true;
				}
				
					View content = null;
				if (null != contentLayout)
					contentLayout.TryGetTarget(out content);
				if (null != content) 
				{
					content.IsVisible = false;
				}
				} catch(ArgumentException ) { }
			} );
		}

		/// <summary>
		/// Manage the loading panel to be displayed
		/// </summary>
		internal void ShowIncrementalLoading() 
		{
			//change showing
			UiHelper.BeginInvokeOnMainThreadSafe( () => 
			{
				try {
					// Unlike the other methods, nothing is null-checked here, so PreparePanel must
					// have run first.
					indicatorEnd.IsEnabled = true;
					indicatorEnd.IsRunning = true;

					indicatorEndView.IsVisible = true;

				} catch(ArgumentException ) { }
			} );
		}

		/// <summary>
		/// Manage the loading panel to be hidden
		/// </summary>
		internal void HideWaiting() 
		{
			//change showing
			UiHelper.BeginInvokeOnMainThreadSafe( () => 
			{
				try {
				if (null != indicator) 
				{
					indicator.IsEnabled = false;
					indicator.IsRunning = false;
				}
				
				if (null != indicatorView) 
				{
					indicatorView.IsVisible = false;
				}
				
					View content = null;
				if (null != contentLayout)
					contentLayout.TryGetTarget(out content);
				if (null != content) 
				{
					content.IsVisible = true;
				}
				} catch(ArgumentException ) { }
			} );
		}

		/// <summary>
		/// Manage the loading panel to be hidden
		/// </summary>
		internal void HideIncrementalLoading() 
		{
			//change showing
			UiHelper.BeginInvokeOnMainThreadSafe( () => 
			{
				try {
					if (null != indicatorEnd) 
					{
						indicatorEnd.IsEnabled = false;
						indicatorEnd.IsRunning = false;
					}
					
					if (null != indicatorEndView) 
					{
						indicatorEndView.IsVisible = false;
					}
				} catch(ArgumentException ) { }
			} );
		}
		
		#region loading indicator management
		ActivityIndicator indicator;
		ActivityIndicator indicatorEnd;
		ContentView indicatorEndView;
		View indicatorView;
		#endregion
		
		#region IApiCallerDone implementation
        public void TaskDone (CallerWaiting callerWaiting, object result, Exception raisedException)
		{
			Page containingPage;
			page.TryGetTarget(out containingPage);
			// containingPage is null once the page has been collected and is passed on as is.
			Helper.ExceptionManager.ManageCallResult (containingPage, this, apiCaller, callerWaiting, result, raisedException);
		}

        public void CallInvalidResult (CallerWaiting callerWaiting, object result)
		{
			Page containingPage;
			page.TryGetTarget(out containingPage);
			if (null != containingPage)
			{
   			    // Only forwarded when the page implements IApiCallerDone; otherwise the invalid
   			    // result goes no further.
   			    if (containingPage is IApiCallerDone)
				    ((IApiCallerDone) containingPage).CallInvalidResult(callerWaiting, result);
			}
		}

        /// <summary>
        /// This and AlternativeWebpage cast without a type check, so the page must implement
        /// IApiCallerDone or an InvalidCastException is thrown.
        /// </summary>
        public void CallResultOk (CallerWaiting callerWaiting, object result)
		{
			Page containingPage;
			page.TryGetTarget(out containingPage);
			if (null != containingPage)
			{
			    ((IApiCallerDone)containingPage).CallResultOk(callerWaiting, result);
			}
		}
	    public Uri AlternativeWebpage (CallerWaiting callerWaiting)
	    {
			Page containingPage;
			page.TryGetTarget(out containingPage);
			if (null != containingPage)
			    return ((IApiCallerDone)containingPage).AlternativeWebpage(callerWaiting);
		    // No page left means no alternative webpage.
		    return null;
	    }
		#endregion IApiCallerDone implementation
		
    }
}
