// Stand-in for the app's web service ({Domain}/api/V1/{en|fr|de}/Controller/Action, as ExternalApi
// calls it) and for the phone-app registration service
// (GET /WebServices/PhoneAppService.asmx/RegisterV2). An HttpListener on 127.0.0.1 answers from the data of
// data.json and keeps accounts, bookings and devices in memory. Business errors answer 200 with Errors[].
// Alone: dotnet run --project stubs/Server -- http://127.0.0.1:5000/
// In-process (start program, tests): var stub = ServiceStub.Start(); ... stub.Url ... stub.Stop();
namespace TaltaTra.Server
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading.Tasks;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public partial class ServiceStub
    {
        /// <summary>The app's LogicConstants.HashPrivateKey, salt of the Facebook password hash.</summary>
        internal const string HashPrivateKey = "YOUR_HASH_PRIVATE_KEY";

        private const int FacebookKind = 1;
        private const string JsonType = "application/json; charset=utf-8";
        private static readonly string[] Languages = { "en", "fr", "de" };

        private readonly Dictionary<string, Func<JObject, NameValueCollection, JObject>> routes;
        private HttpListener listener;

        private ServiceStub()
        {
            this.routes = new Dictionary<string, Func<JObject, NameValueCollection, JObject>>(StringComparer.OrdinalIgnoreCase)
            {
                ["GET Flight/OpenFlights"] = (b, q) => Ok(new { Flights = this.data.Flights.Select(this.FlightItem) }),
                ["POST Flight/OpenFlightsFiltered"] = (b, q) => this.OpenFlightsFiltered(b.ToObject<FlightFilter>()),
                ["GET Flight/FlightDetail"] = (b, q) => this.FlightDetail(q["flightId"]),
                ["POST Account/RegisterUser"] = (b, q) => this.RegisterUser(b.ToObject<Account>()),
                ["POST Account/LogOnUser"] = (b, q) => this.WithAccount(b, a => this.AccountAnswer(a)),
                ["POST Account/UserForgotPassword"] = (b, q) => this.UserForgotPassword((string)b["Email"]),
                ["POST Account/ViewProfile"] = (b, q) => this.WithAccount(b, a => this.AccountAnswer(a)),
                ["POST Account/ModifyUser"] = (b, q) => this.WithAccount(b, a => this.ModifyUser(a, b.ToObject<Account>())),
                ["POST Account/LogOutUser"] = (b, q) => this.WithAccount(b, a => this.AccountAnswer(a)),
                ["POST Booking/BookFlight"] = (b, q) => this.BookFlight(b),
                ["POST Booking/UserFlightBookings"] = (b, q) => this.WithAccount(b["Account"], this.UserFlightBookings),
                ["POST Booking/FlightBookingDetail"] = (b, q) => this.WithAccount(b["Account"], a => this.FlightBookingDetail(a, (int)b["FlightBookingId"])),
                ["GET Helper/ListOfCountries"] = (b, q) => Ok(new { AllCountries = this.data.Countries }),
                ["GET Helper/FiltersCriteria"] = (b, q) => this.FiltersCriteria(),
                ["GET Helper/RetrieveLocation"] = (b, q) => this.RetrieveLocation(q["position"]),
            };
        }

        private enum ErrorCode
        {
            WrongCredentials = 1,
            EmailAlreadyRegistered = 2,
            UnknownAccount = 3,
            UnknownFlight = 4,
            NotEnoughSeats = 5,
            UnknownBooking = 6,
            InvalidPosition = 7,
        }

        /// <summary>
        /// What stands in front of the service when set, e.g. a captive portal (200 with its login page) or a
        /// gateway (503): every request is answered with its status and page instead of the service's answer.
        /// </summary>
        public (int Status, string Page)? Front { get; set; }

        /// <summary>Base address without trailing slash, e.g. http://127.0.0.1:5123.</summary>
        public string Url { get; private set; }

        /// <summary>Starts the service on url (e.g. "http://127.0.0.1:5123/"), or on a free loopback port when null.</summary>
        public static ServiceStub Start(string url = null)
        {
            url = url ?? "http://127.0.0.1:" + FreePort() + "/";
            url = url.EndsWith("/", StringComparison.Ordinal) ? url : url + "/";
            var stub = new ServiceStub { Url = url.TrimEnd('/') };
            stub.LoadData();
            stub.listener = new HttpListener();
            stub.listener.Prefixes.Add(url);
            stub.listener.Start();
            Task.Run(stub.Serve);
            return stub;
        }

        public void Stop()
        {
            this.listener.Close();
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await this.listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                // One task per request: a body-less POST (HttpListener answers 411 itself) blocks its reader forever.
                var unused = Task.Run(() => this.Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            var received = new ReceivedRequest { PathAndQuery = request.Url.PathAndQuery, Body = body };
            int status;
            string type, text;
            lock (this.gate)
            {
                this.requests.Add(received);
                try
                {
                    var front = this.Front;
                    (status, type, text) = front != null ? (front.Value.Status, "text/html; charset=utf-8", front.Value.Page) : this.Route(request, body);
                }
                catch (Exception ex)
                {
                    (status, type, text) = (500, "text/plain; charset=utf-8", ex.Message);
                }
            }
            var bytes = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private (int, string, string) Route(HttpListenerRequest request, string body)
        {
            var path = request.Url.AbsolutePath;
            if (request.HttpMethod == "GET" && path.Equals("/WebServices/PhoneAppService.asmx/RegisterV2", StringComparison.OrdinalIgnoreCase))
            {
                return (200, "text/xml; charset=utf-8", this.RegisterDevice(request.QueryString));
            }
            var s = path.Trim('/').Split('/');
            Func<JObject, NameValueCollection, JObject> handler;
            if (s.Length == 5 && s[0].Equals("api", StringComparison.OrdinalIgnoreCase) && s[1].Equals("V1", StringComparison.OrdinalIgnoreCase)
                && Languages.Contains(s[2]) && this.routes.TryGetValue(request.HttpMethod + " " + s[3] + "/" + s[4], out handler))
            {
                var json = request.HttpMethod == "POST" ? JObject.Parse(body) : null;
                return (200, JsonType, handler(json, request.QueryString).ToString(Formatting.None));
            }
            return (404, "text/plain; charset=utf-8", "Not found: " + request.HttpMethod + " " + path);
        }

        // ---- Answers ----

        private static JObject Ok(object fields)
        {
            var answer = JObject.FromObject(fields);
            answer["Errors"] = new JArray();
            answer["Warnings"] = new JArray();
            return answer;
        }

        private static JObject Fail(ErrorCode code, string message)
        {
            var answer = Ok(new { });
            ((JArray)answer["Errors"]).Add(new JObject { ["ErrorCode"] = (int)code, ["ErrorMessage"] = message });
            return answer;
        }

        private static string DateText(DateTime date)
        {
            return date.ToString("dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture);
        }

        private static string PriceText(string currency, decimal amount)
        {
            return currency + " " + amount.ToString("0.00", CultureInfo.InvariantCulture);
        }

        private static object Location(Place p, string detail = null)
        {
            return new { p.Latitude, p.Longitude, p.Country, p.City, Detail = detail ?? p.Detail };
        }

        /// <summary>A FlightContainer: what the list, the map and the panel read.</summary>
        private JObject FlightItem(Flight f)
        {
            return JObject.FromObject(new
            {
                FlightId = f.Id,
                f.Identifier,
                StartLocation = Location(f.Start),
                EndLocation = Location(f.End),
                TakeOffDate = DateText(f.TakeOff),
                AvailableSeats = f.Seats,
                f.PriceBySeat,
                f.Currency,
                PriceText = PriceText(f.Currency, f.PriceBySeat) + " / seat",
                FlightKind = this.data.FlightKindOf(f).Name,
                Company = this.data.CompanyOf(f).Name,
                f.ImageUrl,
                AircraftKindName = this.data.AircraftKindOf(f).Code,
            });
        }

        /// <summary>A FlightDetailContainer without Errors: the list item, its Company name replaced by the company.</summary>
        private JObject Detail(Flight f)
        {
            var item = this.FlightItem(f);
            var pilot = this.data.PilotOf(f);
            var company = this.data.CompanyOf(f);
            var aircraft = this.data.AircraftOf(f);
            var duration = f.Landing - f.TakeOff;
            item.Merge(JObject.FromObject(new
            {
                LandingDate = DateText(f.Landing),
                Duration = (duration.Hours > 0 ? duration.Hours + " h " : string.Empty) + duration.Minutes + " min",
                Pilot = new { PilotId = pilot.Id, CompleteName = pilot.Name, pilot.ImageUrl, pilot.TotalFlightHours, pilot.TotalLandings, pilot.Licenses },
                Company = new { CompanyId = company.Id, CompanyName = company.Name, company.Phone, company.WebLink, company.ImageUrl },
                Aircraft = new
                {
                    AircraftId = aircraft.Id,
                    KindName = this.data.AircraftKindOf(f).Code,
                    KindNameText = this.data.AircraftKindOf(f).Name,
                    aircraft.Model,
                    aircraft.Identifier,
                    aircraft.ImageUrl,
                },
                MeetingDate = DateText(f.Meeting),
                MeetingLocation = Location(f.Start, f.MeetingPoint),
                f.Description,
                ShareTitle = company.Name + ": " + f.Start.City + (f.Start.City == f.End.City ? string.Empty : " - " + f.End.City),
                ShareDescription = DateText(f.TakeOff) + ", " + this.data.FlightKindOf(f).Name + ", " + item["PriceText"] + ", " + f.Seats + " seat(s) left",
                ShareLink = "https://app-links.example/Links/FlightDetail/" + f.Id,
                ShareImageLink = this.Url + "/" + f.ImageUrl,
            }));
            return item;
        }

        private JObject AccountAnswer(Account a)
        {
            return Ok(new
            {
                a.IsEmailConfirmed,
                a.IsProfileCompleteForBooking,
                a.Email,
                a.Gender,
                a.LastName,
                a.FirstName,
                a.Address1,
                a.Zip,
                a.City,
                a.CountryISO,
                a.Language,
                a.Phone,
                a.Weight,
            });
        }

        // ---- Flights and helpers ----

        private JObject OpenFlightsFiltered(FlightFilter f)
        {
            var from = ParseDate(f.TakeoffDateFrom);
            var to = ParseDate(f.TakeoffDateTo);
            var flights = this.data.Flights.Where(x =>
                (f.FlightId == null || f.FlightId == x.Id)
                && (string.IsNullOrWhiteSpace(f.Identifier) || string.Equals(f.Identifier.Trim(), x.Identifier, StringComparison.OrdinalIgnoreCase))
                && (f.Company == null || f.Company == x.CompanyId)
                && (f.AircraftKind == null || f.AircraftKind == this.data.AircraftOf(x).KindId)
                && (f.FlightKind == null || f.FlightKind == x.FlightKindId)
                && (from == null || x.TakeOff.Date >= from.Value.Date)
                && (to == null || x.TakeOff.Date <= to.Value.Date)
                && IsWithin(x.Start, f.StartLocation)
                && IsWithin(x.End, f.EndLocation));
            return Ok(new { Flights = flights.Select(this.FlightItem) });
        }

        private static DateTime? ParseDate(string text)
        {
            DateTime date;
            return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : (DateTime?)null;
        }

        private static bool IsWithin(Place place, LocationFilter filter)
        {
            return filter?.Latitude == null || filter.Longitude == null || filter.RadiusInKilometer == null
                || Kilometers(place.Latitude, place.Longitude, filter.Latitude.Value, filter.Longitude.Value) <= filter.RadiusInKilometer.Value;
        }

        /// <summary>Haversine distance.</summary>
        private static double Kilometers(double lat1, double lon1, double lat2, double lon2)
        {
            Func<double, double> rad = d => d * Math.PI / 180;
            var a = Math.Pow(Math.Sin(rad(lat2 - lat1) / 2), 2)
                + (Math.Cos(rad(lat1)) * Math.Cos(rad(lat2)) * Math.Pow(Math.Sin(rad(lon2 - lon1) / 2), 2));
            return 6371 * 2 * Math.Asin(Math.Sqrt(a));
        }

        private JObject FlightDetail(string flightId)
        {
            int id;
            var flight = int.TryParse(flightId, out id) ? this.data.Flights.Find(f => f.Id == id) : null;
            return flight == null ? Fail(ErrorCode.UnknownFlight, "This flight does not exist.") : Ok(this.Detail(flight));
        }

        private JObject FiltersCriteria()
        {
            // Not a CallBaseContainer: no Errors.
            return JObject.FromObject(new
            {
                AllAircraftKinds = this.data.AircraftKinds.ToDictionary(k => k.Id, k => k.Name),
                AllFlightKinds = this.data.FlightKinds.ToDictionary(k => k.Id, k => k.Name),
                AllCompanies = this.data.Companies.ToDictionary(c => c.Id, c => c.Name),
            });
        }

        private JObject RetrieveLocation(string position)
        {
            var parts = (position ?? string.Empty).Split(',');
            double lat, lon;
            if (parts.Length != 2
                || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out lat)
                || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out lon))
            {
                var error = Fail(ErrorCode.InvalidPosition, "The position must be given as \"latitude,longitude\".");
                error["RequestedPosition"] = position;
                return error;
            }
            var city = this.data.Cities.OrderBy(c => Kilometers(lat, lon, c.Latitude, c.Longitude)).First();
            return Ok(new { RequestedPosition = position, city.City, city.Country });
        }

        // ---- Accounts ----

        /// <summary>
        /// Finds the account the AccountContainer names and checks its credentials as LogOnUser does: kind 0 plain
        /// e-mail and password, kind 1 (Facebook) Password = MD5(Email + ExternalAuthorizationKey + HashPrivateKey).
        /// </summary>
        private JObject WithAccount(JToken container, Func<Account, JObject> answer)
        {
            var sent = container?.ToObject<Account>() ?? new Account();
            var account = this.FindAccount(sent.Email);
            if (sent.ExternalAuthorizationKind == FacebookKind)
            {
                if (sent.Password != Md5(sent.Email + sent.ExternalAuthorizationKey + HashPrivateKey))
                {
                    return Fail(ErrorCode.WrongCredentials, "The Facebook sign-in could not be verified.");
                }
                if (account == null)
                {
                    return Fail(ErrorCode.UnknownAccount, "No account is registered for this Facebook e-mail address. Please register first.");
                }
            }
            else if (account == null || account.Password != sent.Password)
            {
                return Fail(ErrorCode.WrongCredentials, "Wrong e-mail or password.");
            }
            return answer(account);
        }

        private static string Md5(string text)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2", CultureInfo.InvariantCulture)));
            }
        }

        private JObject RegisterUser(Account sent)
        {
            if (sent.ExternalAuthorizationKind == FacebookKind && sent.Password != Md5(sent.Email + sent.ExternalAuthorizationKey + HashPrivateKey))
            {
                return Fail(ErrorCode.WrongCredentials, "The Facebook sign-in could not be verified.");
            }
            if (this.FindAccount(sent.Email) != null)
            {
                return Fail(ErrorCode.EmailAlreadyRegistered, "This e-mail address is already registered.");
            }
            sent.IsEmailConfirmed = sent.ExternalAuthorizationKind == FacebookKind;
            this.accounts.Add(sent);
            return this.AccountAnswer(sent);
        }

        private JObject UserForgotPassword(string email)
        {
            var account = this.FindAccount(email);
            return account == null
                ? Fail(ErrorCode.UnknownAccount, "No account is registered for this e-mail address.")
                : Ok(new { account.Email });
        }

        private JObject ModifyUser(Account account, Account sent)
        {
            account.CopyProfileFrom(sent);
            return this.AccountAnswer(account);
        }

        // ---- Bookings ----

        private JObject BookFlight(JObject body)
        {
            var sent = body.ToObject<BookingRequest>();
            var answer = this.WithAccount(body["Account"], account =>
            {
                var flight = this.data.Flights.Find(f => f.Id == sent.FlightId);
                if (flight == null)
                {
                    return Fail(ErrorCode.UnknownFlight, "This flight does not exist.");
                }
                if (!account.IsProfileCompleteForBooking)
                {
                    return Ok(new { IsProfileCompleteForBooking = false });
                }
                if (sent.NumberOfSeats < 1 || sent.NumberOfSeats > flight.Seats)
                {
                    return Fail(ErrorCode.NotEnoughSeats, "Only " + flight.Seats + " seat(s) are available on this flight.");
                }
                flight.Seats -= sent.NumberOfSeats;
                var booking = new Booking
                {
                    FlightBookingId = this.bookings.Count + 1,
                    Identifier = "BK" + (1000 + this.bookings.Count + 1),
                    Email = account.Email,
                    FlightId = flight.Id,
                    NumberOfSeats = sent.NumberOfSeats,
                    Status = "Confirmed",
                };
                this.bookings.Add(booking);
                return Ok(new { FlightBookingId = booking.FlightBookingId.ToString(CultureInfo.InvariantCulture), booking.Identifier });
            });
            // The app reads IsProfileCompleteForBooking before Errors: only the incomplete-profile answer has it false.
            if (answer["IsProfileCompleteForBooking"] == null)
            {
                answer["IsProfileCompleteForBooking"] = true;
            }
            return answer;
        }

        private IEnumerable<Booking> BookingsOf(Account account)
        {
            return this.bookings.Where(b => string.Equals(b.Email, account.Email, StringComparison.OrdinalIgnoreCase));
        }

        private JObject UserFlightBookings(Account account)
        {
            return Ok(new
            {
                Bookings = this.BookingsOf(account).Select(b =>
                {
                    var flight = this.data.Flights.Find(f => f.Id == b.FlightId);
                    return new
                    {
                        b.FlightBookingId,
                        b.Identifier,
                        Flight = this.FlightItem(flight),
                        b.Status,
                        b.NumberOfSeats,
                        PriceText = PriceText(flight.Currency, flight.PriceBySeat * b.NumberOfSeats),
                    };
                }),
            });
        }

        private JObject FlightBookingDetail(Account account, int flightBookingId)
        {
            var booking = this.BookingsOf(account).FirstOrDefault(b => b.FlightBookingId == flightBookingId);
            if (booking == null)
            {
                return Fail(ErrorCode.UnknownBooking, "This booking does not exist for this account.");
            }
            var flight = this.data.Flights.Find(f => f.Id == booking.FlightId);
            return Ok(new
            {
                booking.FlightBookingId,
                booking.Identifier,
                booking.NumberOfSeats,
                flight.PriceBySeat,
                flight.Currency,
                PriceText = PriceText(flight.Currency, flight.PriceBySeat) + " / seat",
                FlightBookingStatus = booking.Status,
                FlightDetail = this.Detail(flight),
            });
        }

        // ---- Phone-app registration ----

        private string RegisterDevice(NameValueCollection q)
        {
            var device = new RegisteredDevice { Id = q["iddevice"], Name = q["name"], Token = q["devicetoken"], Language = q["language"] };
            this.devices.RemoveAll(d => d.Id == device.Id);
            this.devices.Add(device);
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<boolean xmlns=\"http://tempuri.org/\">true</boolean>";
        }

        // ---- Request shapes (as the app's containers) ----

        private class FlightFilter
        {
            public int? FlightId { get; set; }
            public string Identifier { get; set; }
            public int? AircraftKind { get; set; }
            public int? FlightKind { get; set; }
            public int? Company { get; set; }
            public string TakeoffDateFrom { get; set; }
            public string TakeoffDateTo { get; set; }
            public LocationFilter StartLocation { get; set; }
            public LocationFilter EndLocation { get; set; }
        }

        private class LocationFilter
        {
            public double? Latitude { get; set; }
            public double? Longitude { get; set; }
            public double? RadiusInKilometer { get; set; }
        }

        private class BookingRequest
        {
            public int FlightId { get; set; }
            public int NumberOfSeats { get; set; }
        }
    }
}
