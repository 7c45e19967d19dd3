/*
 * Checks the XML that BaseObject.getRequest builds for object queries, and drives a TalvavanSocket
 * directly against the stub on port 18700. The socket tests check that answers find their
 * requests, that unanswered queries time out and are removed, and that a data handler gets only
 * what a part holds. A pump thread calls DoEvents while the test sends, and it is stopped before
 * the socket is closed.
 */
using System.Threading;
using ContactCenter;
using DrabeNo.Helpers;
using DrabeNo.Models;
using Xunit;

namespace Tests
{
    [Collection("back end")]
    public class RuleTests
    {
        [Theory]
        [InlineData("Agent", null, null, false, "<Agents ids=\"*\"></Agents>")]
        [InlineData("Agent", new int[0], null, false, "<Agents></Agents>")]
        [InlineData("Agent", new[] { 1, 2 }, new[] { "Name", "Desc" }, true, "<Agents ids=\"1,2\"><Agent Name=\"\" Desc=\"\"><Skills /></Agent></Agents>")]
        [InlineData("EmailBox", new[] { 4 }, null, false, "<EmailBoxes ids=\"4\"></EmailBoxes>")]
        public void GetRequestNamesTheIdsPropertiesAndSettingsAsked(string type, int[] ids, string[] properties, bool skills, string expected)
        {
            AgentSettings settings = new AgentSettings() { Skills = skills };
            Assert.Equal(expected, BaseObject.getRequest(type, ids, properties, settings));
        }

        [Fact]
        public void AnswersFindTheirRequestsAndUnansweredOnesTimeOut()
        {
            string token = BackEnd.Login();
            TalvavanSocket socket = new TalvavanSocket();
            Assert.True(socket.Create());
            Assert.True(socket.Connect("127.0.0.1", 18700));
            bool stop = false;
            Thread pump = new Thread(() => { while (!stop) socket.DoEvents(); });
            pump.Start();
            try
            {
                // This query is sent with false and then polled for Answered, while the one sent
                // with true is checked right away.
                TalvavanRequest unknown = socket.SendQuery("KALIVE", new[] { "unknown" }, new[] { 2 }, 0, false, 3000);
                TalvavanRequest known = socket.SendQuery("KALIVE", new[] { token }, new[] { 2 }, 0, true, 3000);
                // An answer holds the request id, then the code: 0 for a valid token and -1 for an
                // unknown one.
                Assert.Equal(new[] { known.Id.ToString(), "0" }, known.Answer);
                for (int i = 0; i < 100 && !unknown.Answered; i++)
                    Thread.Sleep(10);
                Assert.Equal(new[] { unknown.Id.ToString(), "-1" }, unknown.Answer);
                Assert.Equal(-1, unknown.ReturnCode);

                // An unknown command with a 300 ms timeout gives null and leaves no request behind
                // in Requests.
                Assert.Null(socket.SendQuery("NOSUCH", new[] { token }, new[] { -1 }, 0, true, 300));
                Assert.DoesNotContain(socket.Requests, r => r.Command == "NOSUCH");

                // A data handler that asks for more than the part holds gets the part alone.
                byte[] part = null;
                socket.AddDataCommandHandler("GETAPP", AsyncSocketEx.VerifyParametersType.none, new[] { -1 }, (string[] p, int n, ref bool follows) => part = socket.GetCurrentData(4096));
                socket.SendText("{0}", "0\tGETAPP\t0\tSupervisor\t0\t\b\t0\t100\n");
                for (int i = 0; i < 100 && part == null; i++)
                    Thread.Sleep(10);
                Assert.Equal(100, part.Length);
            }
            finally
            {
                // The pump is stopped and joined before the socket is disconnected and disposed,
                // so DoEvents no longer runs on it.
                stop = true;
                pump.Join();
                socket.Disconnect();
                socket.Dispose();
            }
        }
    }
}
