/*
 * Lists, runs, tracks, stops and downloads reports for the session's user through three WCF
 * clients that all point at the address in the "TalvavanService" app setting. Most calls pass the
 * session's "Token" string. Run turns an '&'-joined list of name=value pairs into report
 * parameters and returns a request id. Progress, Open and Download read that request back through
 * the service client, and a non-empty answer[2] is the key passed to DownloadReport to fetch the
 * file bytes. The clients are opened when the controller is built and closed when MVC disposes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using TalvavanPortal.Models;
using TalvavanPortal.TalvavanServiceReference;
using System.ServiceModel;
using System.Configuration;

namespace TalvavanPortal.Controllers
{
    [CustomAuthorize]
    public class ReportController : Controller
    {
        /// <summary>
        /// Each controller instance opens its own three channels, so one request holds three
        /// connections for its whole lifetime.
        /// </summary>
        TalvavanServiceClient ccaservice = null;
        TalvavanReportsClient ccareports;
        TalvavanObjectsClient ccaobjects;

        public ReportController()
        {
            ccaservice = new TalvavanServiceClient();
            // Only the URI is replaced: the identity and headers come from the configured
            // endpoint. A missing app setting makes new Uri throw, so the controller cannot be
            // built.
            ccaservice.Endpoint.Address = new EndpointAddress(new Uri(ConfigurationManager.AppSettings.Get("TalvavanService")), ccaservice.Endpoint.Address.Identity, ccaservice.Endpoint.Address.Headers);
            // The channel is opened here, so every action can call it at once.
            ccaservice.Open();

            ccareports = new TalvavanReportsClient();
            ccareports.Endpoint.Address = new EndpointAddress(new Uri(ConfigurationManager.AppSettings.Get("TalvavanService")), ccareports.Endpoint.Address.Identity, ccareports.Endpoint.Address.Headers);
            ccareports.Open();

            ccaobjects = new TalvavanObjectsClient();
            ccaobjects.Endpoint.Address = new EndpointAddress(new Uri(ConfigurationManager.AppSettings.Get("TalvavanService")), ccaobjects.Endpoint.Address.Identity, ccaobjects.Endpoint.Address.Headers);
            ccaobjects.Open();
        }

        ~ReportController()
        {
            // The state of ccaservice alone decides whether all three clients are closed or
            // aborted.
            if (ccaservice.State != CommunicationState.Faulted)
            {
                ccaservice.Close();
                ccareports.Close();
                ccaobjects.Close();
            }
            else
            {
                ccaservice.Abort();
                ccareports.Abort();
                ccaobjects.Abort();
            }
        }

        /// <summary>
        /// MVC disposes each controller after its request: its clients are closed then.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Close on a faulted WCF channel throws, so each faulted client is aborted
                // instead, judged by its own state.
                foreach (ICommunicationObject client in new ICommunicationObject[] { ccaservice, ccareports, ccaobjects })
                {
                    if (client.State != CommunicationState.Faulted)
                        client.Close();
                    else
                        client.Abort();
                }
            }
            base.Dispose(disposing);
        }

        //
        // GET: /Report/

        public ActionResult Index()
        {
            return View();
        }

        //
        // Get: /Report/List

        [CustomAuthorize]
        public ActionResult List()
        {
            this.ViewBag.ViewName = "Reports";

            this.ViewBag.Agent = (Agent)this.HttpContext.Session["Agent"];

            ReportList Model = new ReportList();
            // The service replaces this empty array through ref. If it does not, the view gets an
            // empty list rather than null.
            var r = new Report[0];
            ccareports.LstReports(this.HttpContext.Session["Token"] as string, ref r);
            Model.Reports = r;

            return View(Model);
        }

        public JsonResult Progress(int id)
        {
            var request = new TalvavanRequest();
            ccaservice.GetTalvavanRequest(id, false, ref request);
            // The numeric returncode is narrowed to short to look up its text, which overwrites
            // any returnmessage the service sent.
            request.returnmessage = ErrorMessage.GetDetail((short)request.returncode);
            // MVC refuses JSON to GET requests unless AllowGet is given.
            return Json(request, JsonRequestBehavior.AllowGet);
        }

        [CustomAuthorize]
        public JsonResult Run(int id, string para)
        {
            ReportParam[] Params = new ReportParam[0];
            ccareports.LstReportParameters(this.HttpContext.Session["Token"] as string, id, ref Params);

            foreach (var Param in Params)
            {
                // para has the form "Region=North&Period_from=a&Period_to=b&Output=2". A null para
                // throws here.
                Param.Value = getParValue(Param, para.Split('&'));
            }

            var newpara = new List<ReportParam>();
            newpara.AddRange(Params);
            // Output is not in the service's parameter list. It is appended as an extra parameter
            // and read from the same pairs.
            var output = new ReportParam();
            output.Name = "Output";
            output.Value = getParValue(output, para.Split('&'));
            newpara.Add(output);

            long requestid = -1;
            var result = ccareports.RunReport(this.HttpContext.Session["Token"] as string, id, newpara.ToArray(), ref requestid);

            // Without AllowGet, this JSON is returned only for non-GET requests.
            return Json(new { requestid, result });
        }

        public PdfResult Open(string id)
        {
            var request = new TalvavanRequest();
            // The id has the form "123.pdf", and the part before the first dot is the request id.
            // A non-numeric prefix throws FormatException.
            int ReqId = Convert.ToInt32(id.Split('.')[0]);
            ccaservice.GetTalvavanRequest(ReqId, false, ref request);

            var fileContent = new byte[0];
            // answer must have at least three entries. An empty answer[2] means no file, and an
            // empty byte array is sent.
            if (request.answer[2] != "")
            {
                var Token = this.HttpContext.Session["Token"] as string;
                ccareports.DownloadReport(Token, request.answer[2], ref fileContent);
            }

            // The whole id string, extension included, follows today's date in the name.
            var filename = "Report_" + System.DateTime.Now.ToString("yyyyMMdd") + "_" + id;
            return new PdfResult(fileContent, filename);
        }

        public FileResult Download(int id)
        {
            var request = new TalvavanRequest();
            ccaservice.GetTalvavanRequest(id, false, ref request);
            var fileContent = new byte[0];
            if (request.answer[2] != "")
            {
                var Token = this.HttpContext.Session["Token"] as string;
                ccareports.DownloadReport(Token, request.answer[2], ref fileContent);
            }
            var format = request.args[4];
            // For args[4] = "fmt=\"2\"", the text after the last '=' is "\"2\"". Stripping form
            // feeds and quotes leaves "2", which selects .xls.
            var formatnumber = format.Split('=').Last().Replace("\f", "").Replace("\"", "");

            var filename = "";
            switch (formatnumber)
            {
                case "1":
                    filename = "Report_" + System.DateTime.Now.ToString("yyyyMMdd") + "_" + id.ToString() + ".pdf";
                    break;
                case "2":
                    filename = "Report_" + System.DateTime.Now.ToString("yyyyMMdd") + "_" + id.ToString() + ".xls";
                    break;
                case "3":
                    filename = "Report_" + System.DateTime.Now.ToString("yyyyMMdd") + "_" + id.ToString() + ".doc";
                    break;
                // An unknown format leaves the filename empty.
                default:
                    break;
            }

            return File(fileContent, System.Net.Mime.MediaTypeNames.Application.Octet, filename);
        }

        /// <summary>
        /// For a DateRange parameter named Period, the pairs Period_from=a and Period_to=b give
        /// "a;b". Only Period_to=b gives ";b". Other types take the value of the pair whose key
        /// equals Name exactly, and when there are duplicates the last one wins. A matching pair
        /// without '=' throws, and a value is cut at its first '='. Decoding comes after the split,
        /// so an encoded &amp; or = inside a value survives.
        /// </summary>
        private string getParValue(ReportParam prm, string[] pairs)
        {
            var result = "";
            var from = "";
            var to = "";
            foreach (var p in pairs)
            {
                if (p != "")
                {
                    if (prm.DataType == ReportDataType.DateRange)
                    {
                        if (prm.Name + "_from" == p.Split('=')[0])
                            from = p.Split('=')[1];
                        if (prm.Name + "_to" == p.Split('=')[0])
                            to = p.Split('=')[1];
                    }
                    else
                    {
                        if (prm.Name == p.Split('=')[0])
                            result = p.Split('=')[1];
                    }
                }
            }

            // For DateRange parameters result is still empty here, so this yields just "from;to".
            if (from != "" || to != "")
                result = result + from + ";" + to;

            // UrlDecode turns %xx escapes and '+' into their characters.
            return HttpUtility.UrlDecode(result);
        }

        public JsonResult Stop(int id)
        {
            var result = ccareports.StopReport(this.HttpContext.Session["Token"] as string, id);
            return Json(new { result }, JsonRequestBehavior.AllowGet);
        }

        public JsonResult Detail(int id)
        {

            ReportParam[] Params = new ReportParam[0];
            ccareports.LstReportParameters(this.HttpContext.Session["Token"] as string, id, ref Params);
            // The entries match DataType.ToString() only when the names are equal, case included.
            // The upper-cased name must then parse as an ObjectType member, or Enum.Parse throws.
            var filters = new[] { "agent", "list", "task", "survey", "vbscript", "ctscript", "inboundgroup" };
            foreach (var Param in Params)
            {
                // Defaults the service already supplied are kept, and only null ones are filled
                // from the objects service.
                if (filters.Contains(Param.DataType.ToString()) && Param.DefaultValues == null)
                {
                    Param.DefaultValues = GetBaseObjects((ObjectType)Enum.Parse(typeof(ObjectType), Param.DataType.ToString().ToUpper()));
                }
            }

            return Json(Params, JsonRequestBehavior.AllowGet);
        }

        private BaseObject[] GetBaseObjects(ObjectType objtype)
        {
            var baseobjects = new BaseObject[0];
            ccaobjects.LstBaseObjects(this.HttpContext.Session["Token"] as string, objtype, ref baseobjects);
            return baseobjects;
        }
    }
}
