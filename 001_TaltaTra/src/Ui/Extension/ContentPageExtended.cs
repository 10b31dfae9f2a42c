using TaltaTra.Logic.Platform;
using TaltaTra.Ui.Helper;
using Xamarin.Forms;

namespace TaltaTra.Ui.Extension
{
    /// <summary>
    /// Base of the pages. Pages load and release their data in AppearedHook and DisappearedHook,
    /// which run when the page itself appears or disappears, and also through Appeared and
    /// Disappeared when MainPageDetailBase hosts the page's content without ever showing the page.
    /// </summary>
    internal class ContentPageExtended : ContentPage
    {
        /// <summary>
        /// Screen name sent to analytics each time the page appears; nothing is sent while it is
        /// null or empty.
        /// </summary>
        internal string AnalyticsTrackPageName { get; set; }

        /// <summary>
        /// Passed to the page hook on every appearance. It stays false unless a caller sets it.
        /// </summary>
        internal bool IsModal { get; set; }

        /// <summary>
        /// DependencyService.Get returns null when no platform registers an IPageHook. Both
        /// lifecycle overrides then skip the hook.
        /// </summary>
        private IPageHook pageHook = DependencyService.Get<IPageHook>();

        internal ContentPageExtended()
        {
            IsModal = false;
        }

        /// <summary>
        /// Runs what a shown page runs on appearing, except the page hook, which belongs to the
        /// page that is really shown.
        /// </summary>
        internal void Appeared()
        {
            if (!string.IsNullOrEmpty(AnalyticsTrackPageName))
                UiHelper.TrackAnalyticsView(AnalyticsTrackPageName);
            AppearedHook();
        }

        internal void Disappeared()
        {
            DisappearedHook();
        }

        protected virtual void AppearedHook()
        {
        }

        protected virtual void DisappearedHook()
        {
        }

        /// <summary>
        /// A busy page makes the menu ignore taps; no page is busy unless it overrides this.
        /// </summary>
        internal virtual bool IsPageBusy()
        {
            return false;
        }

        /// <summary>
        /// Called by MainPageDetailBase with its own size, because the hosted page is never laid
        /// out itself.
        /// </summary>
        internal virtual void SizeAllocatedInParent(double width, double height)
        {
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (pageHook != null)
                pageHook.OnAppearing(IsModal);
            Appeared();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (pageHook != null)
                pageHook.OnDisappearing();
            Disappeared();
        }
    }
}
