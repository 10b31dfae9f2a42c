// Stands in for the ModernHttpClient library, which no registry here serves.
// The shared code only creates a NativeMessageHandler and hands it to HttpClient.
namespace ModernHttpClient
{
    using System.Net.Http;

    public class NativeMessageHandler : HttpClientHandler
    {
    }
}
