using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TaltaTra.Common;
using TaltaTra.Helpers;
using TaltaTra.Logic;
using TaltaTra.Logic.Service;
using TaltaTra.Ui;
using TaltaTra.Ui.Helper;
using Xunit;

namespace TaltaTra.Tests
{
    using Phone = TaltaTra.Phone.Phone;

    public class RulesTests : AppTest
    {
        /// <summary>The device culture gives the app language; its server code and culture are fr, de, or en for any other.</summary>
        [Theory]
        [InlineData("fr-CA", "fr")]
        [InlineData("de-AT", "de")]
        [InlineData("it-IT", "en")]
        public void LanguageOfCultureAndForTheServer(string culture, string code)
        {
            Settings.CurrentLanguage = Languages.LanguageForCulture(new CultureInfo(culture));
            Assert.Equal(code, LogicHelper.LanguageValueForApiCall(Settings.CurrentLanguage));
            Assert.Equal(code, LogicHelper.LanguageValueForApiCall(UiHelper.LanguageForApiCall));
            Assert.Equal(code, Languages.CultureForLanguage(Settings.CurrentLanguage).TwoLetterISOLanguageName);
        }

        /// <summary>A network-type failure is retried silently; any other shows the general error naming its type.</summary>
        [Fact]
        public void OnlyNetworkFailuresAreRetried()
        {
            var gatewayDown = Answer(503);
            var serverError = Answer(500);
            Fail(new TimeoutException(), new TaskCanceledException(), new JsonReaderException("<html>"), new HttpRequestException("no route", new WebException("unreachable")), gatewayDown);
            Fail(serverError, new HttpRequestException("500 (Internal Server Error)"));
            Assert.True(Phone.WaitFor(() => Server.Requests.Count(r => r.PathAndQuery.EndsWith("/OpenFlights")) == 5 && Phone.Alerts.Count == 2));
            Assert.Equal(new[] { "System.Net.WebException", "System.Net.Http.HttpRequestException" }, Phone.Alerts.Select(a => a.Message.Substring(a.Message.IndexOf("System."))));
        }

        /// <summary>Each failure ends a call of its own page, as ApiCaller reports it.</summary>
        private static void Fail(params Exception[] failures)
        {
            foreach (var failure in failures)
            {
                var page = Phone.Run(() => new MenuPage());
                page.TaskDone(new CallerWaiting(CallKind.OpenFlights, Language.English, true), null, failure);
            }
        }

        /// <summary>The WebException of a request the service's front answers with the status.</summary>
        private WebException Answer(int status)
        {
            Server.Front = (status, "<html>" + status + "</html>");
#pragma warning disable SYSLIB0014 // the WebRequest the app's own calls use
            var failure = Assert.Throws<WebException>(() => WebRequest.Create(Server.Url + "/").GetResponse());
#pragma warning restore SYSLIB0014
            Server.Front = null;
            return failure;
        }
    }
}
