/*
 * Event data that carries an account's raw result text alongside its id, token, email, first name
 * and last name. Every property is publicly settable.
 */
namespace TaltaTra.Common
{
    using System;

    public class AccountEventArgs : EventArgs
    {
        public string RawResult { get; set; }

        public string Id { get; set; }

        public string Token { get; set; }

        public string Email { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }
    }
}
