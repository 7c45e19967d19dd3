using System;
using System.Collections.Generic;
using System.Linq;
using DrabeNo.Helpers;
using DrabeNo.Interfaces;
using DrabeNo.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    [Collection("back end")]
    public class ObjectTests
    {
        private readonly ITalvavanObjects objects = BackEnd.Client<ITalvavanObjects>();
        private readonly string token = BackEnd.Login();

        private delegate short Setter<T>(string token, T obj, string[] props, ref long objid);
        private delegate short Getter<T>(string token, int[] ids, string[] properties, BaseSettings settings, ref List<T> objLst);

        /// <summary>
        /// Sets two new objects, gets the second by its id and both by all ids.
        /// </summary>
        private void SetTwoThenGet<T>(Setter<T> set, Getter<T> get) where T : BaseObject
        {
            long first = 0, second = 0;
            T one = (T)Activator.CreateInstance(typeof(T), true), two = (T)Activator.CreateInstance(typeof(T), true);
            one.Name = typeof(T).Name + " one";
            two.Name = typeof(T).Name + " two";
            Assert.Equal(0, set(token, one, null, ref first));
            Assert.Equal(0, set(token, two, null, ref second));
            Assert.NotEqual(first, second);

            List<T> got = null;
            Assert.Equal(0, get(token, new[] { (int)second }, null, null, ref got));
            Assert.Equal(new[] { typeof(T).Name + " two" }, got.Select(o => o.Name));
            Assert.Equal(0, get(token, null, null, null, ref got));
            Assert.Contains(got, o => o.Id == first && o.Name == typeof(T).Name + " one");
        }

        [Fact]
        public void GroupsScriptsEmailBoxesAndSlasAreSetAndGot()
        {
            SetTwoThenGet<InboundGroup>(objects.SetInboundGroup, (string t, int[] i, string[] p, BaseSettings s, ref List<InboundGroup> l) => objects.GetInboundGroups(t, i, p, null, ref l));
            SetTwoThenGet<CTScript>(objects.SetCTScript, (string t, int[] i, string[] p, BaseSettings s, ref List<CTScript> l) => objects.GetCTScripts(t, i, p, null, ref l));
            SetTwoThenGet<EmailBox>(objects.SetEmailBox, (string t, int[] i, string[] p, BaseSettings s, ref List<EmailBox> l) => objects.GetEmailBoxes(t, i, p, null, ref l));
            SetTwoThenGet<Sla>(objects.SetSla, (string t, int[] i, string[] p, BaseSettings s, ref List<Sla> l) => objects.GetSlas(t, i, p, null, ref l));
        }

        [Fact]
        public void AnAgentSetWithAnEncryptedPasswordLogsIn()
        {
            SetTwoThenGet<Agent>((string t, Agent a, string[] p, ref long id) => objects.SetAgent(t, a, p, ref id, false),
                (string t, int[] i, string[] p, BaseSettings s, ref List<Agent> l) => objects.GetAgents(t, i, p, null, ref l));
            long agentId = 0;
            Agent agent = new Agent() { FirstName = "Ann", LastName = "Lee", EncryptedPassword = "annspass" };
            Assert.Equal(0, objects.SetAgent(token, agent, null, ref agentId, true));
            List<Agent> got = null;
            Assert.Equal(0, objects.GetAgents(token, new[] { (int)agentId }, new[] { "UserName" }, null, ref got));
            Assert.Equal("Ann Lee", got.Single().UserName);

            string agentToken = "";
            Assert.Equal(0, BackEnd.Client<ITalvavanService>().LogIn(agentId.ToString(), "annspass", ref agentToken));
            Assert.NotEmpty(agentToken);
        }

        [Fact]
        public void AGetWithAnUnknownTokenAnswersMinusOne()
        {
            List<Location> got = null;
            Assert.Equal(-1, objects.GetLocations("unknown", null, null, null, ref got));
        }

        [Fact]
        public void ALockIsRefusedToASecondTokenUntilReleased()
        {
            string other = BackEnd.Login("agent2", "pass2");
            Assert.Equal(0, objects.RequestLock(token, "Agent", "2", "1"));
            Assert.Equal(2, objects.RequestLock(other, "Agent", "2", "1"));
            Assert.Equal(2, objects.UnlockObj(other, "Agent", "2"));
            Assert.Equal(0, objects.UnlockObj(token, "Agent", "2"));
            Assert.Equal(0, objects.RequestLock(other, "Agent", "2", "1"));
            Assert.Equal(0, objects.UnlockObj(other, "Agent", "2"));
            Assert.Equal(1, objects.RequestLock(token, "Agent", "999", "1"));
            Assert.Equal(-1, objects.RequestLock("unknown", "Agent", "2", "1"));
        }

        [Fact]
        public void ObserversAreRegisteredAndUnregistered()
        {
            Assert.Equal(0, objects.RegisterEvent(token, "7", "10"));
            Assert.Equal(0, objects.UnregisterEvent(token, "7"));
            Assert.Equal(-2, objects.UnregisterEvent(token, "7"));
            Assert.Equal(-1, objects.RegisterEvent("unknown", "7", "10"));
        }

        [Fact]
        public void AddSurveyCreatesASurveyThatGetShows()
        {
            long id = 0;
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
            JObject answer = SessionTests.Json("Objects", "{\"Command\":\"LstAgents\",\"Arguments\":{\"Token\":\"" + token + "\",\"Ids\":[1,2],\"Properties\":[\"UserName\"]}}");
            Assert.Equal(0, (int)answer["Result"]);
            Assert.Equal(new[] { "supervisor", "agent2" }, answer["Response"].Select(a => (string)a["UserName"]));
        }
    }
}
