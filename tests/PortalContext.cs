/*
 * Gives MVC controllers under test an HttpContextBase whose session, request, response and items
 * all live in memory. The session is a dictionary. Request reads come from one header collection,
 * a fixed URL and the test output folder. Response status, content type, headers and written bytes
 * are kept for the test to check. Controller wires a new controller to a given context, and Json
 * turns a JsonResult's data into its serialised text.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Script.Serialization;

namespace Tests
{
    /// <summary>
    /// A small fake of the web server's request, response and session for calling controllers.
    /// </summary>
    public class PortalContext : HttpContextBase
    {
        public class FakeSession : HttpSessionStateBase
        {
            private readonly Dictionary<string, object> values = new Dictionary<string, object>();
            public override object this[string name]
            {
                // A missing key reads as null instead of throwing.
                get { object value; return values.TryGetValue(name, out value) ? value : null; }
                set { values[name] = value; }
            }
            /// <summary>
            /// Abandon and Clear both empty the dictionary, so earlier values are gone.
            /// </summary>
            public override void Abandon() { values.Clear(); }
            public override void Clear() { values.Clear(); }
        }

        public class FakeRequest : HttpRequestBase
        {
            public readonly NameValueCollection headers = new NameValueCollection();
            public override NameValueCollection Headers { get { return headers; } }
            /// <summary>
            /// The indexer reads headers only, so query string, form and cookie values are never
            /// consulted.
            /// </summary>
            public override string this[string key] { get { return headers[key]; } }
            public override string PhysicalApplicationPath { get { return AppDomain.CurrentDomain.BaseDirectory; } }
            public override Uri Url { get { return new Uri("http://127.0.0.1/"); } }
        }

        public class FakeCache : HttpCachePolicyBase
        {
            /// <summary>
            /// Cache settings are accepted and ignored.
            /// </summary>
            public override void SetProxyMaxAge(TimeSpan delta) { }
            public override void AddValidationCallback(HttpCacheValidateHandler handler, object data) { }
        }

        public class FakeResponse : HttpResponseBase
        {
            public override int StatusCode { get; set; }
            public override string StatusDescription { get; set; }
            /// <summary>
            /// Each read answers a new cache object that ignores every setting.
            /// </summary>
            public override HttpCachePolicyBase Cache { get { return new FakeCache(); } }
            public override string ContentType { get; set; }
            public readonly NameValueCollection headers = new NameValueCollection();
            /// <summary>
            /// A repeated header name overwrites the earlier value.
            /// </summary>
            public override void AddHeader(string name, string value) { headers[name] = value; }
            public readonly MemoryStream Body = new MemoryStream();
            /// <summary>
            /// Written bytes pile up in Body, whose position stays at the end after each write.
            /// </summary>
            public override void BinaryWrite(byte[] buffer) { Body.Write(buffer, 0, buffer.Length); }
        }

        private readonly FakeSession session = new FakeSession();
        private readonly FakeRequest request = new FakeRequest();
        private readonly FakeResponse response = new FakeResponse();
        public override HttpSessionStateBase Session { get { return session; } }
        public override HttpRequestBase Request { get { return request; } }
        public override HttpResponseBase Response { get { return response; } }
        /// <summary>
        /// Each context gets its own empty Hashtable.
        /// </summary>
        public override System.Collections.IDictionary Items { get; } = new System.Collections.Hashtable();

        public static T Controller<T>(PortalContext context) where T : Controller, new()
        {
            T controller = new T();
            // Both the controller context and the UrlHelper use this context with empty route
            // data, so no route values reach the controller.
            controller.ControllerContext = new ControllerContext(context, new RouteData(), controller);
            controller.Url = new UrlHelper(new RequestContext(context, new RouteData()));
            return controller;
        }

        public static string Json(ActionResult result)
        {
            // The cast throws InvalidCastException if the action returned anything other than a
            // JsonResult.
            return new JavaScriptSerializer().Serialize(((JsonResult)result).Data);
        }
    }
}
