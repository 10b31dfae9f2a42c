/*
 * Account data in a call result: profile fields, an email-confirmed flag and a
 * booking-completeness flag, plus the error and warning lists inherited from CallBaseContainer.
 */
namespace TaltaTra.Common.Container
{
    internal class AccountResultContainer : CallBaseContainer
    {
        public bool IsEmailConfirmed { get; set; }

        public bool IsProfileCompleteForBooking { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// Gender and Weight are nullable, as in AccountContainer, so an absent value stays null.
        /// </summary>
        public int? Gender { get; set; }

        public string LastName { get; set; }

        public string FirstName { get; set; }

        public string Address1 { get; set; }

        public string Zip { get; set; }

        public string City { get; set; }

        public string CountryISO { get; set; }

        public string Language { get; set; }

        public string Phone { get; set; }

        public decimal? Weight { get; set; }
    }
}
