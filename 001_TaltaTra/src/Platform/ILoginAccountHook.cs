namespace TaltaTra.Platform
{
    using System;
    using Common;
    using Common.Container;

    /// <summary>
    /// Login account hook.
    /// </summary>
    public interface ILoginAccountHook
    {
        /// <summary>
        /// Loads the login account.
        /// </summary>
        /// <returns>The login account.</returns>
        LoginAccountContainer CurrentSavedAccount();

        /// <summary>
        /// Loads the login account.
        /// </summary>
        /// <param name="token">Token.</param>
        void RetrieveLoginAccount(string token);

        /// <summary>
        /// Logout current account.
        /// </summary>
        void Logout();

        /// <summary>
        /// Occurs when registered.
        /// </summary>
        event EventHandler<AccountEventArgs> SuccessRegistered;

        /// <summary>
        /// Occurs when cancel registered.
        /// </summary>
        event EventHandler<AccountEventArgs> CancelRegistered;

        /// <summary>
        /// Occurs when error registered.
        /// </summary>
        event EventHandler<AccountEventArgs> ErrorRegistered;

        /// <summary>
        /// Occurs when success account loaded.
        /// </summary>
        event EventHandler<AccountEventArgs> SuccessAccountLoaded;

        /// <summary>
        /// Occurs when error account loaded.
        /// </summary>
        event EventHandler<AccountEventArgs> ErrorAccountLoaded;
    }
}
