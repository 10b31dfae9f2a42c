/*
 * Bundles account fields: current and new email and password, a password hash, profile and contact
 * data, language, device id, a newsletter flag, and an external authorization kind and key.
 * FlightBookingRequestContainer carries one as its Account.
 */
namespace TaltaTra.Common.Container
{
    public class AccountContainer
    {
        public string Email { get; set; }

        public string NewEmail { get; set; }

        public string Password { get; set; }

        public string NewPassword { get; set; }

        public string PasswordHash { get; set; }

        /// <summary>
        /// Gender, Weight and Newsletter are nullable, so null stays distinct from a set 0 or
        /// false.
        /// </summary>
        public int? Gender { get; set; }

        public string LastName { get; set; }

        public string FirstName { get; set; }

        public string Address1 { get; set; }

        public string Zip { get; set; }

        public string City { get; set; }

        public string CountryISO { get; set; }

        public string Phone { get; set; }

        public decimal? Weight { get; set; }

        public string Language { get; set; }

        public string DeviceId { get; set; }

        public bool? Newsletter { get; set; }

        public int ExternalAuthorizationKind { get; set; }

        public string ExternalAuthorizationKey { get; set; }

    }
}
