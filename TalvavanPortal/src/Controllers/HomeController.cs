/*
 * Serves the sign-in page, a few JSON endpoints and the two pages guarded by CustomAuthorize,
 * talking to a remote service through two WCF clients that each controller instance opens in its
 * constructor. Both clients are pointed at the "TalvavanService" app setting, which replaces the
 * configured address but keeps its identity and headers. Sign-in succeeds when UserLogIn hands
 * back a non-empty token by ref. The token, the matching Agent and the password then go into
 * session, where ServiceCheck, CustomAuthorize, Index and Supervisor later read them. Dispose
 * closes the clients after the request, or aborts any that is faulted.
 */
using System;
using System.Web.Mvc;
using System.ServiceModel;
using System.ServiceModel.Description;
using TalvavanPortal;
using TalvavanPortal.Models;
using TalvavanPortal.TalvavanServiceReference;
using System.Configuration;

namespace TalvavanPortal.Controllers
{
    public class HomeController : Controller
    {
        /// <summary>
        /// ccaservice handles sign-in and token checks, and ccaobjects lists agents; both stay open
        /// for the controller's lifetime.
        /// </summary>
        private TalvavanServiceClient ccaservice;
        private TalvavanObjectsClient ccaobjects;

        public HomeController()
        {
            ccaservice = new TalvavanServiceClient();
            // The address must be replaced before Open, because once the client is opened its
            // endpoint can no longer be changed.
            ccaservice.Endpoint.Address = new EndpointAddress(new Uri(ConfigurationManager.AppSettings.Get("TalvavanService")), ccaservice.Endpoint.Address.Identity, ccaservice.Endpoint.Address.Headers); 
            ccaservice.Open();
            ccaobjects = new TalvavanObjectsClient();
            ccaobjects.Endpoint.Address = new EndpointAddress(new Uri(ConfigurationManager.AppSettings.Get("TalvavanService")), ccaobjects.Endpoint.Address.Identity, ccaobjects.Endpoint.Address.Headers);
            ccaobjects.Open();
        }

        /// <summary>
        /// Only ccaservice's state decides here: if it is faulted, both clients are aborted, and
        /// otherwise both are closed.
        /// </summary>
        ~HomeController() 
        {
            if (ccaservice.State != CommunicationState.Faulted)
            {
                ccaservice.Close();
                ccaobjects.Close();
            }
            else
            {
                ccaservice.Abort();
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
                // Each client is checked on its own, since Close on a faulted channel throws while
                // Abort does not.
                foreach (ICommunicationObject client in new ICommunicationObject[] { ccaservice, ccaobjects })
                {
                    if (client.State != CommunicationState.Faulted)
                        client.Close();
                    else
                        client.Abort();
                }
            }
            base.Dispose(disposing);
        }

        public ActionResult Error()
        {
            return View();
        }

        public ActionResult LogOn()
        {
            ViewBag.Agents = new Agent[0];
            return View();
        }
        
        /// <summary>
        /// error is set before each stage, so the catch reports the stage that threw: a failed
        /// metadata fetch returns "Service unreachable", and a throwing CheckToken returns "Unable
        /// to connect with TALVAVAN". A full pass clears it.
        /// </summary>
        public JsonResult ServiceCheck()
        {
            bool result = true;
            string error = "";
            try
            {
                error = "Service unreachable";
                MetadataExchangeClient mexClient = new MetadataExchangeClient(new Uri(ConfigurationManager.AppSettings.Get("TalvavanService")), MetadataExchangeClientMode.HttpGet);
                mexClient.GetMetadata();
                error = "Unable to connect with TALVAVAN";
                if(ccaservice.State == CommunicationState.Opened)
                {
                    string token = (string)HttpContext.Session["Token"];
                    // With no token in session, "-1" is still sent so the call reaches the
                    // service. Only a return code of -2 fails the check; any other code, for
                    // example 0 or -1, leaves result true.
                    if(String.IsNullOrEmpty(token))
                    {
                        token = "-1";
                    }
                    short returncode = ccaservice.CheckToken(token);
                    if (returncode == -2)
                    {
                        result = false;
                    }
                }
                else
                {
                    result = false;
                }
                if(result)
                {
                    error = "";
                }
            }
            catch (Exception)
            {
                result = false;
            }
            // Without JsonRequestBehavior.AllowGet, MVC answers this only for POST; a GET is
            // refused.
            return Json(new { result = result, error = error });
        }

        public JsonResult Agents()
        {
            Agent[] agtLst = { };
            // The agents come back through the ref array, and the short return code is ignored.
            ccaobjects.LstAgents(ref agtLst);
            return Json(agtLst);
        }

        [HttpPost]
        public ActionResult LogOn(LogOnModel model, string returnUrl)
        {
            if (ModelState.IsValid)
            {
                bool validUser = false;
                string token = "";
                // The return code is ignored; success is judged only by whether a token came back.
                ccaservice.UserLogIn(model.Supervisor.UserName, model.Password, ref token);
                if (!String.IsNullOrEmpty(token))
                {
                    HttpContext.Session["Token"] = token;
                    // FindAgent lists all agents a second time to pick the one matching this user
                    // name.
                    HttpContext.Session["Agent"] = FindAgent(model.Supervisor.UserName);
                    HttpContext.Session["Pass"] = model.Password;
                    validUser = true;
                }

                if (validUser)
                {
                    // The URL must be local, longer than "/", and start with a single "/" not
                    // followed by "/" or "\", because browsers read those as another host.
                    // "/Home/Supervisor" passes, while "/" and "//x" fall back to Home.
                    if (Url.IsLocalUrl(returnUrl) && returnUrl.Length > 1 && returnUrl.StartsWith("/")
                        && !returnUrl.StartsWith("//") && !returnUrl.StartsWith("/\\"))
                    {
                        return Redirect(returnUrl);
                    }
                    else
                    {
                        return RedirectToAction("", "Home");
                    }
                }
                else
                {
                    // The empty key attaches the error to the whole model rather than to one
                    // field.
                    ModelState.AddModelError("", "The user name or password provided is incorrect.");
                }
            }

            return View(model);
        }


        /// <summary>
        /// The match is ordinal and so case-sensitive. A null list or no match yields a new Agent
        /// with only UserName set, so the session always gets a non-null Agent.
        /// </summary>
        private Agent FindAgent(string userName)
        {
            Agent[] agtLst = { };
            ccaobjects.LstAgents(ref agtLst);
            if (agtLst != null)
            {
                foreach (Agent agent in agtLst)
                {
                    if (agent != null && String.Equals(agent.UserName, userName, StringComparison.Ordinal))
                    {
                        return agent;
                    }
                }
            }
            return new Agent { UserName = userName };
        }

        public JsonResult Logout()
        {
            // Abandon ends the session only when the request finishes, so Clear empties its items
            // now for the rest of this request.
            Session.Abandon();
            Session.Clear();
            return Json(new { isRedirect = true }, JsonRequestBehavior.AllowGet);
        }

        [CustomAuthorize]
        public ActionResult Index()
        {
            // CustomAuthorize has already checked the token, and sign-in stored Agent together
            // with it.
            ViewBag.Agent = (Agent)HttpContext.Session["Agent"];
            ViewBag.ViewName = "Home";
            return View();
        }

        [CustomAuthorize]
        public ActionResult Supervisor()
        {
            ViewBag.ViewName = "Supervisor";
            ViewBag.Agent = (Agent)HttpContext.Session["Agent"];
            return View();
        }
    }
}
