/*
 * Guards actions by checking the session token with the remote service on every request, using a
 * fresh client that is opened and closed each time. Access is denied when there is no session,
 * when the token is missing or empty, or when CheckToken returns any code other than 0. For a
 * denied AJAX request the response is a JSON NotAuthorized payload instead of the base handling.
 */
using System.Web.Mvc;
using System.Web;
using System.ServiceModel;
using System.ServiceModel.Description;
using TalvavanPortal;
using System.Configuration;
using System;


namespace TalvavanPortal
{
    public class CustomAuthorizeAttribute : AuthorizeAttribute
    {
        protected override bool AuthorizeCore(HttpContextBase httpContext)
        {
            bool result = true;
            if (httpContext.Session != null && httpContext.Session["Token"] != null)
            {
                if (String.IsNullOrEmpty((string)httpContext.Session["Token"]))
                {
                    result = false;
                }
                else
                {
                    // The address is overridden from the "TalvavanService" app setting in the same
                    // way as in HomeController.
                    TalvavanServiceReference.TalvavanServiceClient ccaservice = new TalvavanServiceReference.TalvavanServiceClient();
                    ccaservice.Endpoint.Address = new EndpointAddress(new Uri(ConfigurationManager.AppSettings.Get("TalvavanService")), ccaservice.Endpoint.Address.Identity, ccaservice.Endpoint.Address.Headers);
                    ccaservice.Open();
                    short value;
                    // If CheckToken throws, the client is aborted and the exception propagates, so
                    // a service failure surfaces as an error rather than a denial.
                    try
                    {
                        value = ccaservice.CheckToken((string)httpContext.Session["Token"]);
                        ccaservice.Close();
                    }
                    catch (Exception)
                    {
                        ccaservice.Abort();
                        throw;
                    }
                    // Only 0 grants access; for example, -2 denies it.
                    if (value != 0)
                    {
                        result = false;
                    }
                }
            }
            else
            {
                result = false;
            }
            return result;
        }

        protected override void HandleUnauthorizedRequest(AuthorizationContext context)
        {
            if (context.HttpContext.Request.IsAjaxRequest())
            {
                context.Result = new JsonResult
                {
                    Data = new { ErrorMessage = "NotAuthorized" },
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
            }
            else
            {
                base.HandleUnauthorizedRequest(context);
            }
        }
        
    }
}
