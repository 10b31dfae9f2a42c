// The start: does here what MainActivity and the Android platform do on the phone, through stubs/Phone,
// against the web service's stand-in (stubs/Server), then prints the screen with the menu and exits.
// dotnet run --project example [-- http://127.0.0.1:PORT]   (without an address the service is started here)
namespace TaltaTra.Example
{
    using System;
    using System.Linq;
    using TaltaTra.Logic;
    using TaltaTra.Server;
    using Phone = TaltaTra.Phone.Phone;

    internal static class Program
    {
        private const int Seconds = 30;

        private static int Main(string[] args)
        {
            Phone.Init();
            var server = args.Length > 0 ? null : ServiceStub.Start();
            var url = server != null ? server.Url : args[0].TrimEnd('/');
            LogicConstants.Domain = url;
            App.PhoneAppDomain = url;
            try
            {
                Phone.Load(() => new App());
                var shown = Phone.WaitFor(() => Phone.Maps.Any(m => m.IsDisplayed && m.Markers.Count > 0), Seconds);
                Console.Write(Phone.Screen(menu: true));
                if (!shown)
                {
                    Console.Error.WriteLine("No open flights on the map after " + Seconds + " s (service " + url + ").");
                    return 1;
                }
                return 0;
            }
            finally
            {
                if (server != null)
                {
                    server.Stop();
                }
            }
        }
    }
}
