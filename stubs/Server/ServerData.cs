// Stand-in for the web service's database: the data of stubs/Server (data.json, embedded in the dll and
// loaded fresh at each ServiceStub.Start) and the state it keeps in memory (accounts, bookings, devices
// registered through RegisterV2, requests received), readable by the start program and the tests.
namespace TaltaTra.Server
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Newtonsoft.Json;

    public partial class ServiceStub
    {
        private readonly object gate = new object();
        private readonly List<Account> accounts = new List<Account>();
        private readonly List<Booking> bookings = new List<Booking>();
        private readonly List<RegisteredDevice> devices = new List<RegisteredDevice>();
        private readonly List<ReceivedRequest> requests = new List<ReceivedRequest>();
        private ServiceData data;

        /// <summary>The accounts: the one of data.json and those registered since Start.</summary>
        public IReadOnlyList<Account> Accounts
        {
            get { lock (this.gate) { return this.accounts.ToList(); } }
        }

        public IReadOnlyList<Booking> Bookings
        {
            get { lock (this.gate) { return this.bookings.ToList(); } }
        }

        /// <summary>The devices registered through the phone-app registration service (RegisterV2).</summary>
        public IReadOnlyList<RegisteredDevice> Devices
        {
            get { lock (this.gate) { return this.devices.ToList(); } }
        }

        /// <summary>Every request received, in order.</summary>
        public IReadOnlyList<ReceivedRequest> Requests
        {
            get { lock (this.gate) { return this.requests.ToList(); } }
        }

        private void LoadData()
        {
            using (var stream = typeof(ServiceStub).Assembly.GetManifestResourceStream("TaltaTra.Server.data.json"))
            using (var reader = new StreamReader(stream))
            {
                this.data = JsonConvert.DeserializeObject<ServiceData>(reader.ReadToEnd());
            }
            this.accounts.AddRange(this.data.Accounts);
        }

        private Account FindAccount(string email)
        {
            return this.accounts.Find(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>An account as the service keeps it; also the shape of the AccountContainer the app sends.</summary>
    public class Account
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public int ExternalAuthorizationKind { get; set; }
        public string ExternalAuthorizationKey { get; set; }
        public bool IsEmailConfirmed { get; set; }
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

        /// <summary>A booking needs first and last name, address, zip, city, country and phone.</summary>
        public bool IsProfileCompleteForBooking
        {
            get
            {
                return new[] { this.FirstName, this.LastName, this.Address1, this.Zip, this.City, this.CountryISO, this.Phone }
                    .All(v => !string.IsNullOrWhiteSpace(v));
            }
        }

        internal void CopyProfileFrom(Account sent)
        {
            this.Gender = sent.Gender;
            this.LastName = sent.LastName;
            this.FirstName = sent.FirstName;
            this.Address1 = sent.Address1;
            this.Zip = sent.Zip;
            this.City = sent.City;
            this.CountryISO = sent.CountryISO;
            this.Phone = sent.Phone;
            this.Weight = sent.Weight;
            this.Language = sent.Language ?? this.Language;
        }
    }

    public class Booking
    {
        public int FlightBookingId { get; set; }
        public string Identifier { get; set; }
        public string Email { get; set; }
        public int FlightId { get; set; }
        public int NumberOfSeats { get; set; }
        public string Status { get; set; }
    }

    /// <summary>A device as RegisterV2 received it (query values, URL-decoded).</summary>
    public class RegisteredDevice
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Token { get; set; }
        public string Language { get; set; }
    }

    public class ReceivedRequest
    {
        public string PathAndQuery { get; set; }
        public string Body { get; set; }
    }

    /// <summary>The content of data.json.</summary>
    internal class ServiceData
    {
        public List<Company> Companies { get; set; }
        public List<Kind> AircraftKinds { get; set; }
        public List<Kind> FlightKinds { get; set; }
        public List<Aircraft> Aircraft { get; set; }
        public List<Pilot> Pilots { get; set; }
        public List<Flight> Flights { get; set; }
        public List<Place> Cities { get; set; }
        public Dictionary<string, string> Countries { get; set; }
        public List<Account> Accounts { get; set; }

        public Company CompanyOf(Flight f) => this.Companies.Find(c => c.Id == f.CompanyId);

        public Aircraft AircraftOf(Flight f) => this.Aircraft.Find(a => a.Id == f.AircraftId);

        public Kind AircraftKindOf(Flight f) => this.AircraftKinds.Find(k => k.Id == this.AircraftOf(f).KindId);

        public Kind FlightKindOf(Flight f) => this.FlightKinds.Find(k => k.Id == f.FlightKindId);

        public Pilot PilotOf(Flight f) => this.Pilots.Find(p => p.Id == f.PilotId);
    }

    internal class Company
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public string WebLink { get; set; }
        public string ImageUrl { get; set; }
    }

    /// <summary>An aircraft kind (Code: HELICOPTER, AIRPLANE, BALLOON or JET) or a flight kind (no code).</summary>
    internal class Kind
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }

    internal class Aircraft
    {
        public int Id { get; set; }
        public int KindId { get; set; }
        public string Model { get; set; }
        public string Identifier { get; set; }
        public string ImageUrl { get; set; }
    }

    internal class Pilot
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Licenses { get; set; }
        public int TotalFlightHours { get; set; }
        public int TotalLandings { get; set; }
        public string ImageUrl { get; set; }
    }

    internal class Flight
    {
        public int Id { get; set; }
        public string Identifier { get; set; }
        public int CompanyId { get; set; }
        public int AircraftId { get; set; }
        public int PilotId { get; set; }
        public int FlightKindId { get; set; }
        public Place Start { get; set; }
        public Place End { get; set; }
        public DateTime TakeOff { get; set; }
        public DateTime Landing { get; set; }
        public DateTime Meeting { get; set; }
        public string MeetingPoint { get; set; }
        public int Seats { get; set; }
        public decimal PriceBySeat { get; set; }
        public string Currency { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
    }

    /// <summary>A flight's start or end, or a city known to RetrieveLocation.</summary>
    internal class Place
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string Detail { get; set; }
    }
}
