/*
 * Delivers installer files from a "Resources" folder under the site root, where the id chosen by
 * the browser is a key into AppNames. StartDownload asks the service to place the file at that
 * path and returns a job id, and CheckProgress polls that job. GetFile deletes a cached copy older
 * than the service's version and returns the path, or an empty string when no file exists.
 * Download waits up to 30 seconds for the file and then streams it. For SupervisorClickAndGo it
 * first writes a command line into a reserved area near the end of the executable. An id missing
 * from AppNames throws KeyNotFoundException in each of these actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.IO;
using System.Diagnostics;
using System.Text;
using TalvavanPortal.Models;
using TalvavanPortal.TalvavanServiceReference;
using System.ServiceModel;
using System.Configuration;
using System.ServiceModel.Channels;

namespace TalvavanPortal.Controllers
{
    public class SetupController : Controller
    {
        /// <summary>
        /// One channel per controller instance. It is opened in the constructor and closed or
        /// aborted in Dispose.
        /// </summary>
        TalvavanServiceClient ccaservice;

        public SetupController()
        {
            ccaservice = new TalvavanServiceClient();
            // Only the URI is taken from the "TalvavanService" app setting, and the identity and
            // headers stay as configured.
            ccaservice.Endpoint.Address = new EndpointAddress(new Uri(ConfigurationManager.AppSettings.Get("TalvavanService")), ccaservice.Endpoint.Address.Identity, ccaservice.Endpoint.Address.Headers);
            ccaservice.Open();
        }

        ~SetupController()
        {
            if (ccaservice.State != CommunicationState.Faulted)
            {
                ccaservice.Close();
            }
            else
            {
                ccaservice.Abort();
            }
        }

        /// <summary>
        /// MVC disposes each controller after its request: its client is closed then.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (ccaservice.State != CommunicationState.Faulted)
                    ccaservice.Close();
                else
                    ccaservice.Abort();
            }
            base.Dispose(disposing);
        }

        //
        // GET: /Setup/

        private static Dictionary<string, string> AppNames = new Dictionary<string, string>
                                {
                                    { "CatiSetup", "CATI-setup.exe" },                           
                                    { "CatiUpdate", "CATI-Update.exe" },                          
                                    { "SyvonixFaceSetup", "SyvonixFace-Setup.exe" },                       
                                    { "SyvonixFaceUpdate", "SyvonixFace-Update.exe" },                      
                                    { "FaceForCESetup", "FaceForCE-Setup.exe" },                       
                                    { "FaceForCEUpdate", "FaceForCE-Update.exe" },                      
                                    { "ReportingServiceSetup", "ReportingService-Setup.exe" },               
                                    { "ReportingServiceUpdate", "ReportingService-Update.exe" },              
                                    { "SupervisorClickAndGo", "SupervisorClick&Go.exe" },                  
                                    { "SupervisorSetup", "Supervisor-Setup.exe" },                     
                                    { "SupervisorUpdate", "Supervisor-Update.exe" },                    
                                    { "WebProdSetup", "WebProd-Setup.exe" }, 
                                };

        private static Dictionary<string, AppFileName> AppFileNames = new Dictionary<string, AppFileName>
                                {
                                    { "CatiSetup", AppFileName.CatiSetup },                          
                                    { "CatiUpdate", AppFileName.CatiUpdate },                          
                                    { "SyvonixFaceSetup", AppFileName.SyvonixFaceSetup },                       
                                    { "SyvonixFaceUpdate", AppFileName.SyvonixFaceUpdate },                      
                                    { "FaceForCESetup", AppFileName.FaceForCESetup },                       
                                    { "FaceForCEUpdate", AppFileName.FaceForCEUpdate },                      
                                    { "ReportingServiceSetup", AppFileName.ReportingServiceSetup },               
                                    { "ReportingServiceUpdate", AppFileName.ReportingServiceUpdate },              
                                    { "SupervisorClickAndGo", AppFileName.SupervisorClickAndGo },                  
                                    { "SupervisorSetup", AppFileName.SupervisorSetup },                     
                                    { "SupervisorUpdate", AppFileName.SupervisorUpdate },                    
                                    { "WebProdSetup", AppFileName.WebProdSetup },
                                };

        public ActionResult Index()
        {
            return View();
        }

        //
        // GET: /Setup/List

        public ActionResult List()
        {
            this.ViewBag.Agent = (Agent)this.HttpContext.Session["Agent"];
            this.ViewBag.ViewName = "Setups";
            return View();
        }

        //
        // GET: /Setup/StartDownload/id

        public JsonResult StartDownload(string id)
        {
            var agent = (Agent)this.HttpContext.Session["Agent"];
            // A missing agent or password becomes an empty string before it is sent to the
            // service.
            string pass = (string)this.HttpContext.Session["Pass"];

            string username = "";
            if (agent != null)
                username = agent.UserName;
            if (pass == null)
                pass = "";

            // The folder is created when absent, so the first request on a fresh site does not
            // fail on the path.
            string filepath = Path.Combine(Request.PhysicalApplicationPath, "Resources");
            if (!Directory.Exists(filepath))
                Directory.CreateDirectory(filepath);

            filepath = Path.Combine(filepath, AppNames[id]);
            // The service gets the exact server path that GetFile and Download later look at. The
            // returned id is the key CheckProgress polls with.
            long objId = ccaservice.GetApplicationFile(id, filepath, username, pass);
            return Json(new { objId });
        }

        public JsonResult CheckProgress(string id)
        {
            int current = 0, total = 0, seconds = 0, result = 0;
            var objId = -1L;
            // TryParse sets objId to 0 when parsing fails, so a bad id polls job 0, not -1.
            long.TryParse(id, out objId);

            ccaservice.GetFileProgress(objId, ref total, ref current, ref seconds, ref result);
            // Without AllowGet, this JSON is returned only for non-GET requests.
            return Json(new { current, seconds, result, total });
        }

        public JsonResult GetFile(string id)
        {
            string filepath = Path.Combine(Request.PhysicalApplicationPath, "Resources");
            if (!Directory.Exists(filepath))
                Directory.CreateDirectory(filepath);
            filepath = Path.Combine(filepath, AppNames[id]);

            if (System.IO.File.Exists(filepath))
            {
                var version = ccaservice.GetApplicationFileVersion(id);
                var appver = FileVersionInfo.GetVersionInfo(filepath);
                string fileVer = string.Format("{0}.{1}.{2}.{3}", appver.FileMajorPart, appver.FileMinorPart, appver.FileBuildPart, appver.FilePrivatePart);
                Version ver = new Version(fileVer);
                Version usedver = new Version(version);

                if (usedver > ver)
                {
                    System.IO.File.Delete(filepath);
                }
            }

            // An empty path tells the caller that no usable copy is on disk.
            if (!System.IO.File.Exists(filepath))
                filepath = "";

            return Json(new { filepath });
        }

        public ActionResult Download(string id)
        {
            // The loop polls every 150 ms for at most 30000 ms, measured in milliseconds of local
            // wall-clock time.
            var maxtimeout = 30000;
            var timeout = false;
            var timebegin = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

            string filepath = Path.Combine(Request.PhysicalApplicationPath, "Resources");
            if (!Directory.Exists(filepath))
                Directory.CreateDirectory(filepath);

            filepath = Path.Combine(filepath, AppNames[id]);

            while (!System.IO.File.Exists(filepath))
            {
                var timenow = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                if (timenow > timebegin + maxtimeout)
                {
                    timeout = true;
                    break;
                }
                System.Threading.Thread.Sleep(150);
            }
            // One more 150 ms wait follows even when the file already existed.
            System.Threading.Thread.Sleep(150);

            if (timeout)
            {
                // A file that never appeared gets a 404 with an empty body.
                Response.StatusCode = 404;
                Response.StatusDescription = "File not found";
                return Content(string.Empty);
            }

            if (id == "SupervisorClickAndGo")
            {
                // Gets user information to constitute generic click and go file 
                var agent = (Agent)this.HttpContext.Session["Agent"];
                var pass = (string)this.HttpContext.Session["Pass"];
                var username = agent != null ? agent.UserName : "";

                // Reads generic click and go file content 
                var bytes = System.IO.File.ReadAllBytes(filepath);

                // Gets application version
                var appver = FileVersionInfo.GetVersionInfo(filepath);
                var version = string.Format("{0}.{1}.{2}.{3}", appver.FileMajorPart, appver.FileMinorPart, appver.FileBuildPart, appver.FilePrivatePart);

                // Constitutes arguments string to pass to supervisor
                var argument = string.Empty;

                // Combines two sizes (tail size)
                // A contains size of B
                // B contains size of B1
                // Combines them into size B for later byte shifting 

                // Size of bytes which will be shifted to check point
                var sizeA = BitConverter.ToInt32(bytes, bytes.Length - 4);

                var listB = new List<byte>();
                // Take a 1000-byte file with sizeA = 100. Bytes 996 to 999 hold sizeA and bytes
                // 896 to 995 are the A area. This loop copies bytes 892 to 895, which hold sizeB.
                for (int i = bytes.Length - (sizeA + 8); i < bytes.Length - (sizeA + 4); i++)
                {
                    listB.Add(bytes[i]);
                }

                // Usable tail size to shift the byte for command line parameters sizes
                var sizeB = BitConverter.ToInt32(listB.ToArray(), 0);

                // The external address, workspace and location in the command line come from the
                // service's configuration.
                var config = ccaservice.GetTalvavanConfiguration();

                argument = "supervisor.exe -talvavan:" + config.TalvavanExternalAddress;
                // An empty user name or the value "-1" leaves the user and password switches out.
                if (!string.IsNullOrEmpty(username) && !username.Equals("-1"))
                    argument = argument + " -user:\"" + username + "\" -pwd:\"" + pass + "\"";

                argument = argument + " -setup:" + version + " -workspace:" + config.DefaultWorkspace + " -locationid:" + config.DefaultTalvavanLocation + " -standalone";

                UnicodeEncoding unicode = new UnicodeEncoding();
                // UnicodeEncoding writes UTF-16 little-endian, two bytes per character, with no
                // byte-order mark, so a 300-character argument takes 600 bytes.
                byte[] argByteC = unicode.GetBytes(argument);

                // Arguments that do not fit the area would overwrite the sizes and the tail.
                if (argByteC.Length > sizeB)
                {
                    Response.StatusCode = 500;
                    Response.StatusDescription = "Arguments too long";
                    return Content(string.Empty);
                }

                // With sizeB = 512 in the example, the area runs from 1000 - 620 = 380 to 891,
                // ending just before the sizeB field at 892.
                int intBShifting = bytes.Length - (sizeA + sizeB + 8);
                for (int i = 0; i < argByteC.Length; i++)
                {
                    bytes[intBShifting] = argByteC[i];
                    intBShifting++;
                }

                // The rest of the area is zeroed, so no bytes from the file's own content remain
                // after the argument.
                for (int i = argByteC.Length; i < sizeB; i++)
                {
                    bytes[intBShifting] = 0x00;
                    intBShifting++;
                }

                // Forces click and go sequence to be launched
                bytes[bytes.Length - (sizeA + 9)] = 0x01;

                // Only the copy in memory is patched, and the file on disk keeps its generic
                // content for later requests.
                var file = new FileInfo(filepath);
                return File(bytes, System.Net.Mime.MediaTypeNames.Application.Octet, file.Name);
            }
            else
            {
                var file = new FileInfo(filepath);
                // Other files are streamed from disk unchanged, under their stored name.
                return File(filepath, System.Net.Mime.MediaTypeNames.Application.Octet, file.Name);
            }
        }

        public ActionResult Run(string id)
        {
            this.ViewBag.ViewName = "Supervisor";
            this.ViewBag.Agent = (Agent)this.HttpContext.Session["Agent"];
            return View();
        }

        private JsonResult GetFileSupervisor()
        {
            string filepath = Path.Combine(Request.PhysicalApplicationPath, "Resources");
            if (!Directory.Exists(filepath))
                Directory.CreateDirectory(filepath);

            return Json(new { filepath });
        }
    }
}
