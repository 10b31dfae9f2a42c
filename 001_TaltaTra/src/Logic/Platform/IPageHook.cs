namespace TaltaTra.Logic.Platform
{
    /// <summary>
    /// Hook for menu view model.
    /// </summary>
    public interface IPageHook
    {
        /// <summary>
        /// Appearing the specified isModal.
        /// </summary>
        /// <param name="isModal">If set to <c>true</c> is modal.</param>
        void OnAppearing(bool isModal);

        /// <summary>
        /// Disappearing this instance.
        /// </summary>
        void OnDisappearing();
    }
}
