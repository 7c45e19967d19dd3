/*
 * Exercises the back end's service contract through a client, covering login by id and by name,
 * token checks, session time, logout, configuration, server time, messages, listen-in, see-in and
 * the JSON endpoint. Each test instance gets its own client. ListenIn is followed through
 * GetTalvavanRequest until answered and then removed. The static Json helper is also used by
 * ReportTests to reach the JSON endpoints.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using DrabeNo.Helpers;
using DrabeNo.Interfaces;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    [Collection("back end")]
    public class SessionTests
    {
        private readonly ITalvavanService service = BackEnd.Client<ITalvavanService>();

        [Fact]
        public void LogInGivesATokenOnlyForTheRightPassword()
        {
            string token = "";
            // LogIn takes an agent id as text, while UserLogIn takes a user name.
            Assert.Equal(0, service.LogIn("2", "pass2", ref token));
            Assert.NotEmpty(token);
            string none = "";
            Assert.NotEqual(0, service.LogIn("2", "wrong", ref none));
            // A failed login leaves the ref token empty.
            Assert.Empty(none);
            Assert.NotEqual(0, service.UserLogIn("supervisor", "wrong", ref none));
            Assert.Empty(none);
        }

        [Fact]
        public void ASessionIsCheckedTimedAndEndedByLogOut()
        {
            string token = BackEnd.Login();
            Assert.NotEmpty(token);
            Assert.Equal(0, service.CheckToken(token));
            long seconds = 0;
            Assert.Equal(0, service.GetRemainingSession(token, ref seconds));
            // A new session reports between 3500 and 3600 seconds left.
            Assert.InRange(seconds, 3500, 3600);
            Assert.Equal(0, service.LogOut(token));
            // After logout the token is rejected with -1, the same as an unknown token.
            Assert.Equal(-1, service.CheckToken(token));
            Assert.Equal(-1, service.CheckToken("unknown"));
        }

        [Fact]
        public void ConfigurationAddressAndTimeComeFromTheSettings()
        {
            Assert.Equal("127.0.0.1", service.GetIPAddress());
            Configuration configuration = service.GetTalvavanConfiguration();
            // 18700 is the port that RuleTests connects its socket to.
            Assert.Equal(18700, configuration.TalvavanPort);
            Assert.Equal(3000, configuration.Timeout);
            string time = "";
            Assert.Equal(0, service.GetServerTime(ref time));
            // The server time must be within 5 seconds of the local clock.
            Assert.InRange((DateTime.Parse(time) - DateTime.Now).TotalSeconds, -5, 5);
        }

        [Fact]
        public void SendMessageReachesTalvavanWithItsRecipients()
        {
            // The tab inside the text must reach the stub as it is, and the recipients are
            // recorded joined by ';'.
            Assert.Equal(0, service.SendMessage(BackEnd.Login(), "Break at 3\tsharp", new[] { 2, 3 }));
            lock (BackEnd.Talvavan.Messages)
                Assert.Contains(BackEnd.Talvavan.Messages, m => m.StartsWith("from 1 to 2;3:") && m.Contains("text = \"Break at 3\tsharp\""));
        }

        [Fact]
        public void ListenInIsFollowedThroughItsRequest()
        {
            string token = BackEnd.Login();
            long id = service.ListenIn(token, 2, 1);
            Assert.True(id > 0);
            TalvavanRequest request = null;
            for (int i = 0; i < 50 && (request == null || !request.Answered); i++)
            {
                System.Threading.Thread.Sleep(100);
                Assert.Equal(0, service.GetTalvavanRequest(id, false, ref request));
            }
            Assert.Equal("0", request.Answer[1]);
            // The request's args are the token, agent 2 and 1, in call order.
            Assert.Equal(new[] { token, "2", "1" }, request.args);
            int progress = 0;
            Assert.Equal(0, service.GetRequestProgress(id, ref progress));
            Assert.Equal(100, progress);
            // Passing true removes the request, so later lookups and progress calls return -5.
            Assert.Equal(0, service.GetTalvavanRequest(id, true, ref request));
            Assert.Equal(-5, service.GetTalvavanRequest(id, false, ref request));
            Assert.Equal(-5, service.GetRequestProgress(id, ref progress));
        }

        [Fact]
        public void SeeInAnswersWhereToWatch()
        {
            string host = null;
            int port = 0;
            long pass = 0;
            Assert.Equal(0, service.SeeIn(BackEnd.Login(), 3, true, ref host, ref port, ref pass));
            Assert.Equal("127.0.0.1", host);
            Assert.Equal(18701, port);
            Assert.True(pass > 0);
            Assert.Equal(-2, service.SeeIn(BackEnd.Login(), 99, false, ref host, ref port, ref pass));
        }

        [Fact]
        public void JsonServiceLogsInAndChecksTheToken()
        {
            JObject login = Json("Service", "{\"Command\":\"UserLogin\",\"Arguments\":{\"UserName\":\"supervisor\",\"Password\":\"secret\"}}");
            Assert.Equal(0, (int)login["Result"]);
            // The JSON reply puts the token in Response.token, and CheckToken returns 0 for it and
            // -1 for "x".
            string token = (string)login["Response"]["token"];
            Assert.NotEmpty(token);
            Assert.Equal(0, (int)Json("Service", "{\"Command\":\"CheckToken\",\"Arguments\":{\"Token\":\"" + token + "\"}}")["Result"]);
            Assert.Equal(-1, (int)Json("Service", "{\"Command\":\"CheckToken\",\"Arguments\":{\"Token\":\"x\"}}")["Result"]);
        }

        /// <summary>
        /// Posts "data=" plus the request JSON as an octet-stream body to the back end's json/
        /// address for the named operation, then parses the reply into a JObject. The WebClient is
        /// disposed after each call.
        /// </summary>
        public static JObject Json(string operation, string request)
        {
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/octet-stream";
                return JObject.Parse(client.UploadString(BackEnd.Address + "json/" + operation, "data=" + request));
            }
        }
    }
}
