/*
 * Calls the back end's report and service contracts directly through clients, without the portal.
 * The tests cover listing reports and their parameters, runs and their answers, whole-file
 * download, stopping, unknown reports, a second back-end process, the JSON endpoint and the
 * property-list helper. Each test instance gets new clients and a new login token. Run starts a
 * report and returns its query id, and Finished polls that id until the request is answered.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using DrabeNo.Enums;
using DrabeNo.Helpers;
using DrabeNo.Interfaces;
using DrabeNo.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    [Collection("back end")]
    public class ReportTests
    {
        private readonly ITalvavanReports reports = BackEnd.Client<ITalvavanReports>();
        private readonly ITalvavanService service = BackEnd.Client<ITalvavanService>();
        private readonly string token = BackEnd.Login();

        /// <summary>
        /// Sleeps before each poll and asserts that every poll returns 0. After 100 tries, about 10
        /// seconds, it returns the request even if it is still unanswered. Passing a service polls
        /// another back end.
        /// </summary>
        private TalvavanRequest Finished(long qid, ITalvavanService on = null)
        {
            TalvavanRequest request = null;
            for (int i = 0; i < 100 && (request == null || !request.Answered); i++)
            {
                Thread.Sleep(100);
                Assert.Equal(0, (on ?? service).GetTalvavanRequest(qid, false, ref request));
            }
            return request;
        }

        private long Run(int id, params ReportParam[] prms)
        {
            long qid = 0;
            Assert.Equal(0, reports.RunReport(token, id, prms.ToList(), ref qid));
            return qid;
        }

        [Fact]
        public void ReportsAndTheirParametersAreListed()
        {
            List<Report> list = null;
            // Null filters list all three reports in this order.
            Assert.Equal(0, reports.GetReports(token, null, null, null, ref list));
            Assert.Equal(new[] { "Agent activity", "Lists", "Full history" }, list.Select(r => r.Name));
            Assert.Equal(101, list[0].Id);

            List<ReportParam> prms = null;
            Assert.Equal(0, reports.LstReportParameters(token, 101, ref prms));
            // Output, which runs do pass, is not among the listed parameters of report 101.
            Assert.Equal(new[] { "Agent:agent", "Period:DateRange" }, prms.Select(p => p.Name + ":" + p.DataType));
            // An unknown report id returns 21 rather than throwing.
            Assert.Equal(21, reports.LstReportParameters(token, 999, ref prms));
        }

        [Fact]
        public void RunsEndWithTheirResultsAndDownloadWhole()
        {
            // Period carries both dates in one value, separated by ';'.
            long pdf = Run(101, new ReportParam() { Name = "Agent", Value = "2" }, new ReportParam() { Name = "Period", Value = "2026-12-01;2026-12-03" }, new ReportParam() { Name = "Output", Value = "1" });
            long xls = Run(102, new ReportParam() { Name = "Output", Value = "2" });
            TalvavanRequest request = Finished(pdf);
            Assert.Equal(0, request.ReturnCode);
            // Answer[2] names the output file, and that name is what DownloadReport takes.
            Assert.EndsWith(".pdf", request.Answer[2]);
            byte[] bytes = new byte[0];
            Assert.Equal(0, reports.DownloadReport(token, request.Answer[2], ref bytes));
            Assert.True(bytes.Length > 100);
            string text = Encoding.ASCII.GetString(bytes);
            Assert.StartsWith("%PDF", text);
            Assert.Contains("(2026-12-03  2  agent2)", text);
            // Only agent 2's rows are in the file, so the supervisor does not appear.
            Assert.DoesNotContain("supervisor", text);

            request = Finished(xls);
            Assert.EndsWith(".xls", request.Answer[2]);
            // A name that is not a report output, here an absolute system path, returns -19, the
            // "Unknown resource" code.
            Assert.Equal(-19, reports.DownloadReport(token, "/etc/passwd", ref bytes));
        }

        [Fact]
        public void ANewBackEndFollowsARunAcrossContractsOnOneConnection()
        {
            // A second back end is started as a separate process on its own port and is killed in
            // the finally block even if an assertion fails.
            string address = "http://127.0.0.1:18732/DrabeNo/";
            int connections = BackEnd.Talvavan.Connections;
            Process process = BackEnd.StartProcess(address);
            try
            {
                ITalvavanReports fresh = BackEnd.Client<ITalvavanReports>(address);
                long qid = 0;
                Assert.Equal(0, fresh.RunReport(token, 102, new List<ReportParam>(), ref qid));
                List<Location> locations = null;
                Assert.Equal(0, BackEnd.Client<ITalvavanObjects>(address).GetLocations(token, null, null, null, ref locations));
                // The query started through the reports contract is followed through the new
                // process's service contract.
                Assert.Equal(0, Finished(qid, BackEnd.Client<ITalvavanService>(address)).ReturnCode);
                List<ReportParam> prms = null;
                for (int i = 0; i < 25; i++)
                    Assert.Equal(21, fresh.LstReportParameters(token, 999, ref prms));
                // After a run, an objects query, polling and 25 more calls, the stub gained
                // exactly one connection, so every contract of the new process shares a single
                // one.
                Assert.Equal(connections + 1, BackEnd.Talvavan.Connections);
            }
            finally
            {
                process.Kill();
            }
        }

        [Fact]
        public void ALongRunIsStopped()
        {
            long qid = Run(103);
            // The wait lets report 103 get under way before it is stopped.
            Thread.Sleep(300);
            Assert.Equal(0, reports.StopReport(token, qid));
            TalvavanRequest request = Finished(qid);
            Assert.Equal((int)ReportReturnType.ABORTED, request.ReturnCode);
        }

        [Fact]
        public void AnUnknownReportIsNotRun()
        {
            // An unknown report is still accepted with code 0; the failure only shows in the
            // request's ReturnCode.
            long qid = Run(999);
            Assert.Equal((int)ReportReturnType.ERROR_INVALID_REPORT, Finished(qid).ReturnCode);
        }

        [Fact]
        public void JsonReportsListRunAndAnswerTheRows()
        {
            JObject list = SessionTests.Json("Reports", "{\"Command\":\"LstReports\",\"Arguments\":{\"Token\":\"" + token + "\",\"Ids\":[102],\"Properties\":[]}}");
            Assert.Equal("Lists", (string)list["Response"][0]["Name"]);

            // Agent "1,3" asks for agents 1 and 3, and the rows returned are named supervisor and
            // agent3.
            JObject run = SessionTests.Json("Reports", "{\"Command\":\"RunReport\",\"Arguments\":{\"Token\":\"" + token + "\",\"Id\":101,\"Parameters\":[{\"Name\":\"Agent\",\"Value\":\"1,3\"}]}}");
            Assert.Equal(0, (int)run["Result"]);
            int id = (int)run["Request"]["Id"];
            JObject progress = null;
            // Polls GetProgress until Request.Finished is true, at most about 5 seconds.
            for (int i = 0; i < 50 && (progress == null || !(bool)progress["Request"]["Finished"]); i++)
            {
                Thread.Sleep(100);
                progress = SessionTests.Json("Reports", "{\"Command\":\"GetProgress\",\"Arguments\":{\"Token\":\"" + token + "\",\"Id\":" + id + "}}");
            }
            Assert.Equal(new[] { "supervisor", "agent3" }, progress["Response"].Select(r => (string)r["Name"]));
        }

        [Fact]
        public void ParametersBecomeAPropertyList()
        {
            Assert.Equal("Agent=\"2\"\fOutput=\"1\"\f", ReportParam.ReportParamsToPL(new[] { new ReportParam() { Name = "Agent", Value = "2" }, new ReportParam() { Name = "Output", Value = "1" } }));
            // No parameters give an empty string.
            Assert.Equal("", ReportParam.ReportParamsToPL(new ReportParam[0]));
        }
    }
}
