/*
 * Carousel page that exposes swipe, page-list and page-change notifications, and reports its own
 * appearing and disappearing to a platform hook. Code that detects a gesture or change calls the
 * matching On method, which fires only when something is subscribed and passes null instead of
 * event args. The hook gets the IsModal flag on appearing.
 */
using TaltaTra.Logic.Platform;
using System;
using Xamarin.Forms;

namespace TaltaTra.Ui.Extension
{
    internal class CarouselPageExtended : CarouselPage
    {
        internal event EventHandler SwipeDown;
        internal event EventHandler SwipeUp;
        internal event EventHandler SwipeLeft;
        internal event EventHandler SwipeRight;
        internal event EventHandler PagesModified;
        /// <summary>
        /// A single assignable callback rather than an event, so setting it replaces any earlier
        /// one; it receives the page number given to OnPageChanged.
        /// </summary>
        internal Action<int> PageChanged { get; set; }

        internal bool IsModal { get; set; }

        /// <summary>
        /// Fetched once per instance and null when no implementation is registered, which is why
        /// both overrides check it.
        /// </summary>
        private IPageHook pageHook = DependencyService.Get<IPageHook>();

        internal CarouselPageExtended()
        {
            IsModal = false;
        }

        internal void OnSwipeDown()
        {
            if (SwipeDown != null)
                SwipeDown(this, null);
        }

        internal void OnSwipeUp()
        {
            if (SwipeUp != null)
                SwipeUp(this, null);
        }

        internal void OnSwipeLeft()
        {
            if (SwipeLeft != null)
                SwipeLeft(this, null);
        }

        internal void OnSwipeRight()
        {
            if (SwipeRight != null)
                SwipeRight(this, null);
        }

        internal void OnPagesModified()
        {
            if (PagesModified != null)
                PagesModified(this, null);
        }

        internal void OnPageChanged(int currentPage)
        {
            if (PageChanged != null)
                PageChanged(currentPage);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (pageHook != null)
                pageHook.OnAppearing(IsModal);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (pageHook != null)
                pageHook.OnDisappearing();
        }
    }
}
