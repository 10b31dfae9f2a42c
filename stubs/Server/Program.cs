// Runs the stand-in of the app's web service and phone-app registration service (ServiceStub) alone:
// dotnet run --project stubs/Server -- http://127.0.0.1:5000/   (prints the URL, stops on Enter or Ctrl+C)
namespace TaltaTra.Server
{
    using System;
    using System.Threading;

    internal static class Program
    {
        private static void Main(string[] args)
        {
            var stub = ServiceStub.Start(args.Length > 0 ? args[0] : "http://127.0.0.1:5000/");
            Console.WriteLine(stub.Url);
            var done = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                done.Set();
            };
            // Without a console input (end of input at once), only Ctrl+C stops it.
            new Thread(() =>
            {
                if (Console.ReadLine() != null)
                {
                    done.Set();
                }
            }) { IsBackground = true }.Start();
            done.Wait();
            stub.Stop();
        }
    }
}
