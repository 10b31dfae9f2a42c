/*
 * Android renderer for the extended carousel page. It takes the view pager that the base carousel
 * renderer creates, puts a circle page indicator above it and lays out both views itself. Touches
 * on the pager also go to a gesture detector, and its swipe events are forwarded to the element,
 * as are page selections reported through the indicator. Setup runs on first attachment, when
 * there is no old element, and the pager and indicator stay in fields until detach removes the
 * handlers. When the element reports changed pages, the indicator is relinked to the pager.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Views;
using ModernHttpClient;
using TaltaTra.Droid.Helper;
using TaltaTra.Ui;
using TaltaTra.Ui.Extension;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using CarouselPageExtended = TaltaTra.Ui.Extension.CarouselPageExtended;

[assembly: ExportRenderer(typeof(CarouselPageExtended), typeof(TaltaTra.Droid.Extension.CarouselPageExtendedRenderer))]
namespace TaltaTra.Droid.Extension
{
    public class CarouselPageExtendedRenderer : CarouselPageRenderer, ViewPager.IOnPageChangeListener
    {
        // ReSharper disable once InconsistentNaming
        private const int PageIndicatorHeight = 40;
        /// <summary>
        /// The detector and listener are built once per renderer and outlive element changes; only
        /// the swipe subscriptions are added and removed in OnElementChanged.
        /// </summary>
        private readonly Android.Views.GestureDetector detector;
        private readonly CustomGestureListener listener;
        private ViewPagerIndicator.CirclePageIndicator pageIndicator;
        private ViewPager viewPager;
        /// <summary>
        /// Set once the indicator has been linked to a pager that has an adapter, so OnLayout does
        /// the linking only on the first pass where the adapter exists.
        /// </summary>
        private bool indicatorLinkedToViewpager;

        public CarouselPageExtendedRenderer()
        {
            listener = new CustomGestureListener();
            detector = new Android.Views.GestureDetector(listener);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<CarouselPage> e)
        {
            base.OnElementChanged(e);
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            // On detach, the touch hook, swipe handlers and pages subscription are removed so the
            // old pager, listener and element no longer call into this renderer.
            if (e.NewElement == null)
            {
                // The pager kept at setup: child 0 is the indicator by now.
                if (viewPager != null)
                {
                    viewPager.Touch -= HandleTouch;
                }

                if (e.OldElement != null)
                {
                    ((CarouselPageExtended)e.OldElement).PagesModified -= HandlePagesModified;
                }

                listener.OnSwipeLeft -= HandleOnSwipeLeft;
                listener.OnSwipeRight -= HandleOnSwipeRight;
                listener.OnSwipeUp -= HandleOnSwipeUp;
                listener.OnSwipeDown -= HandleOnSwipeDown;
            }

            if (e.OldElement == null)
            {
                if (ViewGroup != null && ViewGroup.ChildCount > 0)
                {
                    // Child 0 is taken as the pager the base renderer created; if it is anything
                    // else, the cast yields null and no indicator or touch hook is set up.
                    viewPager = ViewGroup.GetChildAt(0) as ViewPager;
                    if (viewPager != null)
                    {
                        viewPager.Touch += HandleTouch;

                        pageIndicator = new ViewPagerIndicator.CirclePageIndicator(Context);
                        pageIndicator.SetBackgroundColor(Android.Graphics.Color.Transparent);
                        pageIndicator.SetPadding(0, 0, 0, 0);
                        pageIndicator.FillColor = UiConstants.BrandMainColor.ToAndroid();
                        pageIndicator.PageColor = UiConstants.DarkGray.ToAndroid();
                        pageIndicator.Centered = true;

                        pageIndicator.Radius = 10;
                        // The renderer is registered as page-change listener on the indicator
                        // rather than on the pager, so OnPageSelected receives selections from
                        // there.
                        pageIndicator.SetOnPageChangeListener(this);

                        // Inserting at index 0 pushes the pager to index 1, so from here on child
                        // 0 no longer finds the pager.
                        AddView(pageIndicator, 0);
                    }
                }

                listener.OnSwipeLeft += HandleOnSwipeLeft;
                listener.OnSwipeRight += HandleOnSwipeRight;
                listener.OnSwipeUp += HandleOnSwipeUp;
                listener.OnSwipeDown += HandleOnSwipeDown;

                ((CarouselPageExtended)Element).PagesModified += HandlePagesModified;
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            // The element is given the pager's current item index, not the element's own
            // CurrentPage value.
            if (e.PropertyName == "CurrentPage")
            {
                ((CarouselPageExtended)Element).OnPageChanged(viewPager.CurrentItem);
            }
        }

        /*
         * Position Sync. von Viewpager mit indicator
         */

        public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
        {
        }

        public void OnPageScrollStateChanged(int state)
        {
        }

        /// <summary>
        /// The position is passed on to the element unchanged, as the pager's zero-based index.
        /// </summary>
        public void OnPageSelected(int position)
        {
            ((CarouselPageExtended)Element).OnPageChanged(position);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // Nothing is laid out, not even by the base renderer, until setup has found a pager.
            if (viewPager == null)
            {
                return;
            }
            base.OnLayout(changed, l, t, r, b);
            int indicatorHeight = 0;
            if (viewPager != null)
            {
                // The indicator strip gets space only with at least two pages; with one page or no
                // adapter the pager fills the whole view.
                if (pageIndicator != null && viewPager.Adapter != null && viewPager.Adapter.Count > 1)
                {
                    indicatorHeight = PageIndicatorHeight;
                }

                // Coordinates are relative to this view, hence r - l and b - t. Example: a
                // 1080x1920 layout with three pages measures the pager at 1080x1880 and places it
                // from y 40 to 1920, below the strip.
                viewPager.Measure(MakeMeasureSpec(r - l, MeasureSpecMode.Exactly), MakeMeasureSpec(b - t - indicatorHeight, MeasureSpecMode.Exactly));
                viewPager.Layout(0, indicatorHeight, r - l, b - t);
            }

            if (pageIndicator != null)
            {
                // The link is made lazily because the pager may not have an adapter yet when setup
                // runs.
                if (!indicatorLinkedToViewpager && viewPager.Adapter != null)
                {
                    indicatorLinkedToViewpager = true;
                    pageIndicator.SetViewPager(viewPager);
                }

                pageIndicator.Measure(MakeMeasureSpec(r - l, MeasureSpecMode.Exactly), MakeMeasureSpec(indicatorHeight, MeasureSpecMode.Exactly));
                // In the example above, the indicator occupies y 10 to 40 of the reserved strip.
                pageIndicator.Layout(0, 10, r - l, indicatorHeight);
            }
        }

        /// <summary>
        /// Combines size and mode by addition, as Android measure specs do, with the mode in the
        /// high bits and the size expected to fit in the low bits.
        /// </summary>
        public static int MakeMeasureSpec(int size, MeasureSpecMode mode)
        {
            return (size + (int)mode);
        }

        private void HandlePagesModified(object sender, EventArgs e)
        {
            if (pageIndicator != null)
            {
                // The indicator is relinked to the same pager whenever the element reports that
                // its pages changed.
                pageIndicator.SetViewPager(viewPager);
            }
        }

        private void HandleTouch(object sender, TouchEventArgs e)
        {
            detector.OnTouchEvent(e.Event);
            // Leaving Handled false lets the pager process the same touch, so dragging between
            // pages keeps working alongside the swipe detection.
            e.Handled = false;
        }

        /// <summary>
        /// Each swipe handler only forwards to the matching element method; the direction is
        /// decided by the custom gesture listener.
        /// </summary>
        private void HandleOnSwipeLeft(object sender, EventArgs e)
        {
            ((CarouselPageExtended)Element).OnSwipeLeft();
        }

        private void HandleOnSwipeRight(object sender, EventArgs e)
        {
            ((CarouselPageExtended)Element).OnSwipeRight();
        }

        private void HandleOnSwipeUp(object sender, EventArgs e)
        {
            ((CarouselPageExtended)Element).OnSwipeUp();
        }

        private void HandleOnSwipeDown(object sender, EventArgs e)
        {
            ((CarouselPageExtended)Element).OnSwipeDown();
        }
    }
}
