/*
 * Tests the home controller's logon form, agent list, logon and logout, service check and error
 * page, and also CustomAuthorizeAttribute, the ErrorMessage code table, and whether releasing a
 * controller closes its service clients. Each test instance owns a fresh PortalContext, so its
 * session starts empty unless the test logs in or sets a token. Home() builds a new controller on
 * that context for each call. The Authorize helper runs the attribute for Home/Index and returns
 * its result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Web.Mvc;
using System.Web.Routing;
using TalvavanPortal;
using TalvavanPortal.Controllers;
using TalvavanPortal.Models;
using TalvavanPortal.TalvavanServiceReference;
using Xunit;

namespace Tests
{
    [Collection("back end")]
    public class PortalTests
    {
        private readonly PortalContext context = new PortalContext();

        static PortalTests()
        {
            // Runs once, before the first test of the class, and its token is discarded. Tests
            // that need a session log in or set a token themselves.
            BackEnd.Login();
        }

        private HomeController Home()
        {
            return PortalContext.Controller<HomeController>(context);
        }

        [Fact]
        public void LogOnShowsTheFormAndAgentsListsTheSupervisors()
        {
            Assert.IsType<ViewResult>(Home().LogOn());
            Assert.Contains("\"UserName\":\"supervisor\"", PortalContext.Json(Home().Agents()));
        }

        [Fact]
        public void LogOnOpensTheSessionOnlyWithTheRightPassword()
        {
            // A wrong password redisplays the form with an invalid model state and stores no
            // token.
            ActionResult wrong = Home().LogOn(new LogOnModel() { Supervisor = new Agent() { UserName = "supervisor" }, Password = "nope" }, null);
            Assert.False(((ViewResult)wrong).ViewData.ModelState.IsValid);
            Assert.Null(context.Session["Token"]);

            // The right password redirects to Home and stores the token and the agent, whose Id is
            // 1.
            ActionResult right = Home().LogOn(new LogOnModel() { Supervisor = new Agent() { UserName = "supervisor" }, Password = "secret" }, null);
            Assert.Equal("Home", ((RedirectToRouteResult)right).RouteValues["controller"]);
            Assert.NotEmpty((string)context.Session["Token"]);
            Assert.Equal(1, ((Agent)context.Session["Agent"]).Id);

            // The controller is kept in a variable because its ViewBag is read after Index runs.
            HomeController home = Home();
            home.Index();
            Assert.Equal("supervisor", home.ViewBag.Agent.UserName);

            // Logout answers with an AJAX redirect flag and removes the token from the session.
            Assert.Equal("{\"isRedirect\":true}", PortalContext.Json(Home().Logout()));
            Assert.Null(context.Session["Token"]);
        }

        [Fact]
        public void ServiceCheckFindsAllUp()
        {
            Assert.Equal("{\"result\":true,\"error\":\"\"}", PortalContext.Json(Home().ServiceCheck()));
        }

        [Fact]
        public void ReleasedControllersCloseTheirClients()
        {
            foreach (Controller controller in new Controller[] { Home(), PortalContext.Controller<ReportController>(context), PortalContext.Controller<SetupController>(context) })
            {
                new DefaultControllerFactory().ReleaseController(controller);
                // Only non-public instance fields of the controller's own type are found, so
                // private fields declared in base classes are not checked.
                foreach (FieldInfo field in controller.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Where(f => typeof(ICommunicationObject).IsAssignableFrom(f.FieldType)))
                    Assert.Equal(CommunicationState.Closed, ((ICommunicationObject)field.GetValue(controller)).State);
            }
        }

        [Fact]
        public void ErrorShows()
        {
            Assert.IsType<ViewResult>(Home().Error());
        }

        /// <summary>
        /// What CustomAuthorize makes of a request for Home/Index, or null when it lets it through.
        /// </summary>
        private ActionResult Authorize(string token, bool ajax)
        {
            // A null token leaves whatever the session already holds.
            if (token != null)
                context.Session["Token"] = token;
            if (ajax)
                ((PortalContext.FakeRequest)context.Request).headers["X-Requested-With"] = "XMLHttpRequest";
            HomeController home = Home();
            AuthorizationContext authorization = new AuthorizationContext(home.ControllerContext, new ReflectedControllerDescriptor(typeof(HomeController)).FindAction(home.ControllerContext, "Index"));
            new CustomAuthorizeAttribute().OnAuthorization(authorization);
            // Null means the attribute let the request through.
            return authorization.Result;
        }

        [Fact]
        public void CustomAuthorizeLetsOnlyAValidTokenThrough()
        {
            Assert.IsType<HttpUnauthorizedResult>(Authorize(null, false));
            Assert.IsType<HttpUnauthorizedResult>(Authorize("", false));
            Assert.IsType<HttpUnauthorizedResult>(Authorize("unknown", false));
            Assert.Null(Authorize(BackEnd.Login(), false));
            // The earlier calls left a valid token in the session, and Authorize(null, ...) does
            // not remove it, so the session is cleared first.
            context.Session.Clear();
            // An AJAX request without a token gets a JSON error instead of a 401.
            Assert.Equal("{\"ErrorMessage\":\"NotAuthorized\"}", PortalContext.Json(Authorize(null, true)));
        }

        [Fact]
        public void ErrorMessagesCoverReportAndServiceCodes()
        {
            Assert.Equal("Succes", ErrorMessage.GetDetail(0));
            Assert.Equal("Report aborted", ErrorMessage.GetDetail(1));
            Assert.Equal("Unknown resource", ErrorMessage.GetDetail(-19));
            // A code missing from the table throws instead of giving a default text.
            Assert.Throws<KeyNotFoundException>(() => ErrorMessage.GetDetail(-23));
        }
    }
}
