/*
 * Checks the back end's object service through WCF. It covers set and get round trips for several
 * object kinds, an agent whose password lets it log in, and unknown tokens. It also covers locks
 * held against a second user, observer registration, survey creation, and the JSON entry point.
 * One generic helper takes a setter and getter pair; lambdas adapt each typed call to two shared
 * delegate shapes, so one routine serves every kind. Each test instance logs in as supervisor
 * through the shared back end and uses that token throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DrabeNo.Helpers;
using DrabeNo.Interfaces;
using DrabeNo.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    [Collection("back end")]
    public class ObjectTests
    {
        private readonly ITalvavanObjects objects = BackEnd.Client<ITalvavanObjects>();
        private readonly string token = BackEnd.Login();

        /// <summary>
        /// These are the common shapes of the typed Set and Get calls; the lambdas below pass null
        /// for the getters' settings argument.
        /// </summary>
        private delegate short Setter<T>(string token, T obj, string[] props, ref long objid);
        private delegate short Getter<T>(string token, int[] ids, string[] properties, BaseSettings settings, ref List<T> objLst);

        /// <summary>
        /// Sets two new objects, gets the second by its id and both by all ids: their ids and names,
        /// or, for objects filled in by fill, every field that was set.
        /// </summary>
        private void SetTwoThenGet<T>(Setter<T> set, Getter<T> get, Action<T, string> fill = null) where T : BaseObject
        {
            long first = 0, second = 0;
            // The true flag also allows types whose parameterless constructor is not public.
            T one = (T)Activator.CreateInstance(typeof(T), true), two = (T)Activator.CreateInstance(typeof(T), true);
            one.Name = typeof(T).Name + " one";
            two.Name = typeof(T).Name + " two";
            // fill gets the suffix so the two objects differ; for example, OutboundGroup two gets
            // Task "dial two" and KeyInGroup true.
            fill?.Invoke(one, "one");
            fill?.Invoke(two, "two");
            Assert.Equal(0, set(token, one, null, ref first));
            Assert.Equal(0, set(token, two, null, ref second));
            Assert.NotEqual(first, second);
            // The ids handed back by the service are copied onto the local objects, so the
            // expected strings carry them.
            one.Id = first;
            two.Id = second;

            // Without fill, only id and name are compared; for example, id 5 gives "5 Sla two".
            // With fill, the whole object is serialised to JSON, so every property must come back
            // equal.
            Func<T, string> fields = o => fill == null ? o.Id + " " + o.Name : JsonConvert.SerializeObject(o);
            List<T> got = null;
            // Asking for the second id alone must answer exactly that one object.
            Assert.Equal(0, get(token, new[] { (int)second }, null, null, ref got));
            Assert.Equal(new[] { fields(two) }, got.Select(fields));
            // Null ids ask for all objects, and the first must be among them.
            Assert.Equal(0, get(token, null, null, null, ref got));
            Assert.Contains(fields(one), got.Select(fields));
        }

        [Fact]
        public void GroupsScriptsEmailBoxesAndSlasAreSetAndGot()
        {
            SetTwoThenGet<InboundGroup>(objects.SetInboundGroup, (string t, int[] i, string[] p, BaseSettings s, ref List<InboundGroup> l) => objects.GetInboundGroups(t, i, p, null, ref l));
            SetTwoThenGet<OutboundGroup>(objects.SetOutboundGroup, (string t, int[] i, string[] p, BaseSettings s, ref List<OutboundGroup> l) => objects.GetOutboundGroups(t, i, p, null, ref l),
                (g, n) => { g.Task = "dial " + n; g.Cli = "0123 " + n; g.KeyInGroup = n == "two"; });
            SetTwoThenGet<VBScript>(objects.SetVBScript, (string t, int[] i, string[] p, BaseSettings s, ref List<VBScript> l) => objects.GetVBScripts(t, i, p, null, ref l),
                (v, n) => { v.Description = "script " + n; v.Path = "/scripts/" + n + ".vbs"; v.WorkingDir = "/scripts/" + n; });
            SetTwoThenGet<CTScript>(objects.SetCTScript, (string t, int[] i, string[] p, BaseSettings s, ref List<CTScript> l) => objects.GetCTScripts(t, i, p, null, ref l));
            SetTwoThenGet<EmailBox>(objects.SetEmailBox, (string t, int[] i, string[] p, BaseSettings s, ref List<EmailBox> l) => objects.GetEmailBoxes(t, i, p, null, ref l));
            SetTwoThenGet<Sla>(objects.SetSla, (string t, int[] i, string[] p, BaseSettings s, ref List<Sla> l) => objects.GetSlas(t, i, p, null, ref l));
        }

        [Fact]
        public void AnAgentSetWithAnEncryptedPasswordLogsIn()
        {
            // SetAgent gets false as its last argument for the generic round trip; the agent set
            // below passes true.
            SetTwoThenGet<Agent>((string t, Agent a, string[] p, ref long id) => objects.SetAgent(t, a, p, ref id, false),
                (string t, int[] i, string[] p, BaseSettings s, ref List<Agent> l) => objects.GetAgents(t, i, p, null, ref l));
            long agentId = 0;
            Agent agent = new Agent() { FirstName = "Ann", LastName = "Lee", EncryptedPassword = "annspass" };
            Assert.Equal(0, objects.SetAgent(token, agent, null, ref agentId, true));
            List<Agent> got = null;
            Assert.Equal(0, objects.GetAgents(token, new[] { (int)agentId }, new[] { "UserName" }, null, ref got));
            // No UserName was set, yet the answer is first and last name joined by a space.
            Assert.Equal("Ann Lee", got.Single().UserName);

            string agentToken = "";
            // LogIn takes the agent's id as its user name and the password given when the agent
            // was set.
            Assert.Equal(0, BackEnd.Client<ITalvavanService>().LogIn(agentId.ToString(), "annspass", ref agentToken));
            Assert.NotEmpty(agentToken);
        }

        [Fact]
        public void AGetOrSetWithAnUnknownTokenAnswersMinusOne()
        {
            List<Location> got = null;
            // An unknown token answers -1 on both get and set.
            Assert.Equal(-1, objects.GetLocations("unknown", null, null, null, ref got));
            long id = 0;
            Assert.Equal(-1, objects.SetEmailBox("unknown", new EmailBox() { Name = "box" }, null, ref id));
        }

        [Fact]
        public void ALockIsRefusedToASecondTokenUntilReleased()
        {
            // A second user's token, so the lock holder and the asker can differ.
            string other = BackEnd.Login("agent2", "pass2");
            // A lock held by one token is refused to another with 2, for both locking and
            // unlocking. Once the holder releases it, the other token can take it.
            Assert.Equal(0, objects.RequestLock(token, "Agent", "2", "1"));
            Assert.Equal(2, objects.RequestLock(other, "Agent", "2", "1"));
            Assert.Equal(2, objects.UnlockObj(other, "Agent", "2"));
            Assert.Equal(0, objects.UnlockObj(token, "Agent", "2"));
            Assert.Equal(0, objects.RequestLock(other, "Agent", "2", "1"));
            Assert.Equal(0, objects.UnlockObj(other, "Agent", "2"));
            // An unknown object id answers 1, and an unknown token answers -1.
            Assert.Equal(1, objects.RequestLock(token, "Agent", "999", "1"));
            Assert.Equal(-1, objects.RequestLock("unknown", "Agent", "2", "1"));
        }

        [Fact]
        public void ObserversAreRegisteredAndUnregistered()
        {
            Assert.Equal(0, objects.RegisterEvent(token, "7", "10"));
            Assert.Equal(0, objects.UnregisterEvent(token, "7"));
            // Unregistering the same id a second time answers -2.
            Assert.Equal(-2, objects.UnregisterEvent(token, "7"));
            Assert.Equal(-1, objects.RegisterEvent("unknown", "7", "10"));
        }

        [Fact]
        public void AddSurveyCreatesASurveyThatGetShows()
        {
            long id = 0;
            // Fields are given as name and value pairs, and the created survey must show both Name
            // and Desc.
            var parameters = new List<TalvavanProperty>() { new TalvavanProperty() { Field = "Name", Val = "Customer care" }, new TalvavanProperty() { Field = "Desc", Val = "After a call" } };
            Assert.Equal(0, objects.AddSurvey(token, parameters, ref id));
            Assert.True(id > 0);
            List<Survey> got = null;
            Assert.Equal(0, objects.GetSurveys(token, new[] { (int)id }, null, null, ref got));
            Assert.Equal("Customer care", got.Single().Name);
            Assert.Equal("After a call", got.Single().Desc);
        }

        [Fact]
        public void JsonObjectsListsTheAgents()
        {
            // The request names a command and its arguments as a JSON string; the answer carries
            // Result and a Response array.
            JObject answer = SessionTests.Json("Objects", "{\"Command\":\"LstAgents\",\"Arguments\":{\"Token\":\"" + token + "\",\"Ids\":[1,2],\"Properties\":[\"UserName\"]}}");
            Assert.Equal(0, (int)answer["Result"]);
            // Ids 1 and 2 must come back as the supervisor and agent2 users, in that order.
            Assert.Equal(new[] { "supervisor", "agent2" }, answer["Response"].Select(a => (string)a["UserName"]));
        }
    }
}
