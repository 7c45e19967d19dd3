/*
 * Drives the portal's report and setup controllers through a fake HTTP context against the shared
 * back end, covering the report list and detail, runs, PDF opening, spreadsheet download,
 * stopping, form parsing, and installer fetching and download. xUnit builds a new instance for
 * each test, so the constructor gives each test its own logged-in session. Reports() and Setup()
 * build a new controller on every call over the same context, so all calls in a test share one
 * session and one response. Run starts a report and returns its id, and Finished polls Progress
 * with that id until the request has an answer.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Web.Mvc;
using TalvavanPortal;
using TalvavanPortal.Controllers;
using TalvavanPortal.Models;
using TalvavanPortal.TalvavanServiceReference;
using Xunit;

namespace Tests
{
    [Collection("back end")]
    public class PortalPageTests
    {
        private readonly PortalContext context = new PortalContext();

        public PortalPageTests()
        {
            // A fresh token per test, with agent 1 and its password, is what Detail, Download and
            // the ClickAndGo command line read back later.
            context.Session["Token"] = BackEnd.Login();
            context.Session["Agent"] = new Agent() { Id = 1, UserName = "supervisor" };
            context.Session["Pass"] = "secret";
        }

        private ReportController Reports()
        {
            return PortalContext.Controller<ReportController>(context);
        }

        /// <summary>
        /// Polls up to 100 times at 100 ms, so about 10 seconds, and returns null if no answer
        /// arrived by then.
        /// </summary>
        private TalvavanRequest Finished(long id)
        {
            for (int i = 0; i < 100; i++)
            {
                JsonResult progress = Reports().Progress((int)id);
                if (((TalvavanRequest)progress.Data).answer != null)
                    return (TalvavanRequest)progress.Data;
                Thread.Sleep(100);
            }
            return null;
        }

        private long Run(int id, string para)
        {
            string json = PortalContext.Json(Reports().Run(id, para));
            // The id is the first property's value: a reply such as {"a":42,"result":0}, split on
            // ':' and ',', gives "{\"a\"", "42", ... so index 1 is "42".
            Assert.EndsWith(",\"result\":0}", json);
            return Convert.ToInt64(json.Split(':', ',')[1]);
        }

        [Fact]
        public void ReportsAreListedDetailedRunOpenedAndDownloaded()
        {
            ReportList list = (ReportList)((ViewResult)Reports().List()).Model;
            Assert.Equal(3, list.Reports.Length);
            // The detail of report 101 offers the session's agent, Id 1 "supervisor", as the
            // default.
            Assert.Contains("\"DefaultValues\":[{\"Id\":1,\"Name\":\"supervisor\"}", PortalContext.Json(Reports().Detail(101)));

            // Both runs are started before either is awaited, so they overlap on the back end.
            long pdf = Run(101, "Agent=2&Period_from=2026-12-01&Period_to=2026-12-02&Output=1");
            long xls = Run(102, "Title=&Output=2");
            TalvavanRequest request = Finished(pdf);
            Assert.Equal("Succes", request.returnmessage);
            // The result is executed against a controller context so the file is written into the
            // shared fake response, which is then read back.
            Reports().Open(pdf + ".pdf").ExecuteResult(Reports().ControllerContext);
            PortalContext.FakeResponse response = (PortalContext.FakeResponse)context.Response;
            Assert.Equal("application/pdf", response.ContentType);
            Assert.StartsWith("inline", response.headers["Content-Disposition"]);
            // The row for 2026-12-02 and agent 2 shows that Agent and Period_to from the form
            // reached the report.
            Assert.Contains("(2026-12-02  2  agent2)", Encoding.ASCII.GetString(response.Body.ToArray()));

            // The answer is ignored; the wait only makes sure the spreadsheet exists before
            // Download is called.
            Finished(xls);
            FileContentResult file = (FileContentResult)Reports().Download((int)xls);
            Assert.EndsWith("_" + xls + ".xls", file.FileDownloadName);
            Assert.StartsWith("Id\tName", Encoding.UTF8.GetString(file.FileContents));
        }

        [Fact]
        public void ARunIsStoppedFromItsPage()
        {
            long id = Run(103, "Agent=&Output=3");
            Assert.Equal("{\"result\":0}", PortalContext.Json(Reports().Stop((int)id)));
            Assert.Equal("Report aborted", Finished(id).returnmessage);
        }

        [Fact]
        public void RunParametersAreReadFromTheForm()
        {
            // The form decodes "1%2C3" to "1,3", joins Period_from and an empty Period_to into
            // "2026-12-01;", and drops Other. Each parameter becomes Name="Value" followed by a
            // form feed.
            long id = Run(101, "Agent=1%2C3&Period_from=2026-12-01&Period_to=&Output=0&Other=9");
            TalvavanRequest request = Finished(id);
            Assert.Equal("Agent=\"1,3\"\fPeriod=\"2026-12-01;\"\fOutput=\"0\"\f", request.args[4]);
            Assert.Equal("Invalid filter in report", request.returnmessage);
            // Parameters missing from the form still appear, with empty values.
            id = Run(101, "Output=0");
            Assert.Equal("Agent=\"\"\fPeriod=\"\"\fOutput=\"0\"\f", Finished(id).args[4]);
        }

        private SetupController Setup()
        {
            return PortalContext.Controller<SetupController>(context);
        }

        [Fact]
        public void InstallersAreFetchedAndTheClickAndGoCarriesTheSupervisor()
        {
            foreach (string app in new[] { "ReportingServiceSetup", "SupervisorClickAndGo" })
            {
                string json = PortalContext.Json(Setup().StartDownload(app));
                string progress = "";
                // Polls until progress starts with a current value of 100, at most about 10
                // seconds.
                for (int i = 0; i < 100 && !progress.StartsWith("{\"current\":100"); i++)
                {
                    Thread.Sleep(100);
                    // The key is the first value of StartDownload's reply in raw JSON text:
                    // {"a":7} split on ':' and '}' gives "7".
                    progress = PortalContext.Json(Setup().CheckProgress(json.Split(':', '}')[1]));
                }
                Assert.EndsWith("\"total\":0}", progress);
                string path = "";
                // Once the transfer ends, the file path can still be empty for a while, so GetFile
                // is polled until it names the Resources folder.
                for (int i = 0; i < 50 && !path.Contains("Resources"); i++)
                {
                    Thread.Sleep(100);
                    path = PortalContext.Json(Setup().GetFile(app));
                }
                Assert.Contains("Resources", path);
            }
            FileContentResult file = (FileContentResult)Setup().Download("SupervisorClickAndGo");
            // Decodes 1024 bytes as UTF-16, which is 512 characters, starting 1036 bytes before
            // the end, so the last 12 bytes are left out.
            string tail = Encoding.Unicode.GetString(file.FileContents, file.FileContents.Length - 1036, 1024);
            Assert.Contains("-user:\"supervisor\" -pwd:\"secret\"", tail);
            Assert.Contains("-setup:4.6.0.12", tail);
            Assert.Contains("-standalone", tail);

            // A 600-character password makes the download fail with status 500.
            context.Session["Pass"] = new string('p', 600);
            Setup().Download("SupervisorClickAndGo");
            Assert.Equal(500, context.Response.StatusCode);
        }

        [Fact]
        public void AnInstallerNeverFetchedIsNotFound()
        {
            // An installer that was never fetched has an empty path and downloads as 404.
            Assert.Equal("{\"filepath\":\"\"}", PortalContext.Json(Setup().GetFile("WebProdSetup")));
            Setup().Download("WebProdSetup");
            Assert.Equal(404, context.Response.StatusCode);
        }
    }
}
